/*
 * Stand-in for WtOPCSvr.dll, the native OPC DA server toolkit that OPCToolKitWrapper calls.
 * Built as libWtOPCSvr.so; Mono loads it for "WtOPCSvr.dll". It keeps the OPC address space
 * (tags by handle: name, VARIANT value, quality, writable, timestamp), calls the callbacks the
 * application registers, and stands in for the OPC clients with a line protocol on a loopback
 * port. Deactivate30MinTimer accepts no key, so the 30-minute evaluation limit stays: 30 minutes
 * after InitWTOPCsvr clients get no more answers.
 *
 * Values are Win32 VARIANTs: in values arrive as VARIANT*, out and ref values as VARIANT**.
 * A null value is VT_EMPTY. Strings are char* (ANSI). The COM registration is kept as lines
 * "{CLSID} name exepath" and "LocalService name" in WtOPCSvr.reg in Mono's registry folder
 * ($MONO_REGISTRY_PATH, else /etc/mono/registry).
 *
 * Line protocol, when WTOPCSVR_PORT is set: InitWTOPCsvr listens on 127.0.0.1:$WTOPCSVR_PORT
 * (one connection at a time, any number of requests on it, UninitWTOPCsvr stops it). A request
 * is one line; its fields are separated by TABs, or by single spaces when the line has no TAB
 * (the value of WRITE is then the rest of the line).
 *   LIST                 -> one line per tag: name TAB value TAB quality TAB writable(1/0), then END
 *   WRITE name value     -> value converted to the tag's VARIANT type and stored, then the write
 *                           notification called (handle, VARIANT**, device error; with an error
 *                           the tag keeps the value it hands back): OK <deviceError>
 *                           | ERR unknown tag | ERR not writable | ERR bad value
 *   SUBSCRIBE name rate  -> rate notification (handle, rate in ms): OK | ERR unknown tag
 *   REMOVE name          -> item removal notification (handle, access path "", item name): OK
 *                           | ERR unknown tag
 *   CONNECT              -> one more client: OK <clients>
 *   DISCONNECT           -> one client less, disconnect notification with the clients left:
 *                           OK <clients> | ERR no client
 *   otherwise            -> ERR unknown command; after the evaluation time: ERR evaluation expired
 * WRITE and SUBSCRIBE of a name not in the address space first call the unknown item notification
 * (access path "", name). Values are listed as numbers, true/false, or the string itself. Each
 * request line also goes to the event message notification.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <sys/socket.h>

enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_BSTR = 8, VT_BOOL = 11, VT_I1 = 16,
	VT_UI1, VT_UI2, VT_UI4, VT_I8, VT_UI8, VT_INT, VT_UINT };
#define EVALUATION_SECONDS (30 * 60)

typedef struct { uint16_t vt, r1, r2, r3; union { int64_t i; double d; float f; uint16_t *bstr; void *rec[2]; } v; } VARIANT;
typedef struct { uint32_t low, high; } FILETIME;
typedef struct { char *name; VARIANT val, next; uint16_t quality, nextQuality; int writable, suspended, pending; FILETIME time, nextTime; } Tag;

typedef void (*WriteProc)(void *h, VARIANT **v, uint32_t *err);
typedef void (*Write2Proc)(void *h, VARIANT **v, uint32_t *err, const char *user);
typedef void (*UnknownProc)(const char *path, const char *name);
typedef void (*RemovedProc)(void *h, const char *path, const char *name);
typedef void (*DisconnectProc)(uint32_t clients);
typedef void (*MsgProc)(const char *msg);
typedef void (*RateProc)(void *h, uint32_t rate);
typedef void (*DeviceReadProc)(void *h, VARIANT **v, uint16_t *q, FILETIME *t);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Tag **tags;			/* handle n is tags[n - 1]; handles are never reused */
static size_t tagCount;
static int inited, caseSensitive, clients, listenFd = -1, connFd = -1;
static char qualifier = '$', *vendor;
static uint32_t serverRate, threadingModel, serverState;
static uint64_t hashSize;
static time_t initTime;
static pthread_t listener;
static WriteProc onWrite;
static Write2Proc onWrite2;
static UnknownProc onUnknown;
static RemovedProc onRemoved;
static DisconnectProc onDisconnect;
static MsgProc onMsg;
static RateProc onRate;
static DeviceReadProc onDeviceRead;

/* ---- VARIANT values ---- */

static uint16_t *bstr_alloc(size_t units)
{
	uint32_t *p = calloc(1, 4 + units * 2 + 2);
	*p = (uint32_t)(units * 2);
	return (uint16_t *)(p + 1);
}

static void vclear(VARIANT *v)
{
	if (v->vt == VT_BSTR && v->v.bstr)
		free((uint32_t *)v->v.bstr - 1);
	memset(v, 0, sizeof *v);
}

static void vcopy(VARIANT *dst, const VARIANT *src)
{
	*dst = *src;
	if (src->vt == VT_BSTR && src->v.bstr) {
		size_t units = ((uint32_t *)src->v.bstr)[-1] / 2;
		dst->v.bstr = bstr_alloc(units);
		memcpy(dst->v.bstr, src->v.bstr, units * 2);
	}
}

/* VARIANT as text (strings UTF-16 to UTF-8); returns buf */
static char *vformat(const VARIANT *v, char *buf, size_t size)
{
	size_t n = 0, i, units;
	switch (v->vt) {
	case VT_I1: snprintf(buf, size, "%d", (int8_t)v->v.i); break;
	case VT_I2: snprintf(buf, size, "%d", (int16_t)v->v.i); break;
	case VT_I4: case VT_INT: snprintf(buf, size, "%d", (int32_t)v->v.i); break;
	case VT_I8: snprintf(buf, size, "%lld", (long long)v->v.i); break;
	case VT_UI1: snprintf(buf, size, "%u", (uint8_t)v->v.i); break;
	case VT_UI2: snprintf(buf, size, "%u", (uint16_t)v->v.i); break;
	case VT_UI4: case VT_UINT: snprintf(buf, size, "%u", (uint32_t)v->v.i); break;
	case VT_UI8: snprintf(buf, size, "%llu", (unsigned long long)v->v.i); break;
	case VT_R4: snprintf(buf, size, "%.7g", v->v.f); break;
	case VT_R8: snprintf(buf, size, "%.15g", v->v.d); break;
	case VT_BOOL: snprintf(buf, size, "%s", (int16_t)v->v.i ? "true" : "false"); break;
	case VT_BSTR:
		units = v->v.bstr ? ((uint32_t *)v->v.bstr)[-1] / 2 : 0;
		for (i = 0; i < units && n + 4 < size; i++) {
			unsigned c = v->v.bstr[i];
			if (c < 0x80) buf[n++] = (char)c;
			else if (c < 0x800) { buf[n++] = (char)(0xC0 | c >> 6); buf[n++] = (char)(0x80 | (c & 0x3F)); }
			else { buf[n++] = (char)(0xE0 | c >> 12); buf[n++] = (char)(0x80 | (c >> 6 & 0x3F)); buf[n++] = (char)(0x80 | (c & 0x3F)); }
		}
		buf[n] = 0;
		break;
	default: buf[0] = 0;
	}
	return buf;
}

/* text (UTF-8) to a VARIANT of type vt; an empty tag takes the text as a string; 0 if it does not convert */
static int vparse(const char *s, uint16_t vt, VARIANT *out)
{
	char *end = NULL;
	size_t n = 0;
	memset(out, 0, sizeof *out);
	out->vt = vt;
	switch (vt) {
	case VT_I1: case VT_I2: case VT_I4: case VT_INT: case VT_I8: out->v.i = strtoll(s, &end, 10); break;
	case VT_UI1: case VT_UI2: case VT_UI4: case VT_UINT: case VT_UI8: out->v.i = (int64_t)strtoull(s, &end, 10); break;
	case VT_R4: out->v.f = strtof(s, &end); break;
	case VT_R8: out->v.d = strtod(s, &end); break;
	case VT_BOOL:
		if (!strcasecmp(s, "true") || !strcmp(s, "1") || !strcmp(s, "-1")) out->v.i = -1;
		else if (strcasecmp(s, "false") && strcmp(s, "0")) return 0;
		return 1;
	default:
		out->vt = VT_BSTR;
		out->v.bstr = bstr_alloc(strlen(s));
		while (*s) {
			unsigned char c = (unsigned char)*s++;
			unsigned u = c < 0x80 ? c : c < 0xE0 ? (c & 0x1F) : (c & 0x0F);
			for (int more = c < 0x80 ? 0 : c < 0xE0 ? 1 : 2; more && (*s & 0xC0) == 0x80; more--)
				u = u << 6 | (*s++ & 0x3F);
			out->v.bstr[n++] = (uint16_t)u;
		}
		((uint32_t *)out->v.bstr)[-1] = (uint32_t)(n * 2);
		return 1;
	}
	return *s && !*end;
}

static FILETIME now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	uint64_t t = ((uint64_t)ts.tv_sec + 11644473600ULL) * 10000000ULL + (uint64_t)ts.tv_nsec / 100;
	return (FILETIME){ (uint32_t)t, (uint32_t)(t >> 32) };
}

/* ---- address space (call with the lock held) ---- */

static Tag *find(void *handle)
{
	size_t h = (size_t)handle;
	return h >= 1 && h <= tagCount ? tags[h - 1] : NULL;
}

static void *find_name(const char *name)
{
	for (size_t i = 0; i < tagCount; i++)
		if (tags[i] && !(caseSensitive ? strcmp : strcasecmp)(tags[i]->name, name))
			return (void *)(i + 1);
	return NULL;
}

/* a null VARIANT* is a null object: VT_EMPTY */
static int update(void *handle, const VARIANT *v, uint16_t quality, FILETIME time, int toList)
{
	static const VARIANT empty;
	pthread_mutex_lock(&lock);
	Tag *t = find(handle);
	int ok = t && !t->suspended;
	if (ok) {
		VARIANT *dst = toList ? &t->next : &t->val;
		vclear(dst);
		vcopy(dst, v ? v : &empty);
		*(toList ? &t->nextQuality : &t->quality) = quality;
		*(toList ? &t->nextTime : &t->time) = time;
		t->pending |= toList;
	}
	pthread_mutex_unlock(&lock);
	return ok;
}

static void free_tag(Tag *t)
{
	vclear(&t->val);
	vclear(&t->next);
	free(t->name);
	free(t);
}

/* ---- registration file ---- */

/* Rewrites the registration file without the lines that start with drop, then appends line add;
 * returns whether a line was dropped or added */
static int registry_edit(const char *drop, const char *add)
{
	const char *dir = getenv("MONO_REGISTRY_PATH");
	char path[1024], tmp[1040], line[2048];
	int found = 0;
	snprintf(path, sizeof path, "%s/WtOPCSvr.reg", dir ? dir : "/etc/mono/registry");
	snprintf(tmp, sizeof tmp, "%s.new", path);
	FILE *in = fopen(path, "r"), *out = fopen(tmp, "w");
	while (out && in && fgets(line, sizeof line, in))
		if (strncasecmp(line, drop, strlen(drop)))
			fputs(line, out);
		else
			found = 1;
	if (in)
		fclose(in);
	if (!out)
		return 0;
	if (add)
		fputs(add, out);
	fclose(out);
	return rename(tmp, path) == 0 && (found || add);
}

static char *clsid_text(const uint8_t *c, char *buf)
{
	sprintf(buf, "{%02X%02X%02X%02X-%02X%02X-%02X%02X-%02X%02X-%02X%02X%02X%02X%02X%02X} ", c[3], c[2], c[1], c[0],
		c[5], c[4], c[7], c[6], c[8], c[9], c[10], c[11], c[12], c[13], c[14], c[15]);
	return buf;
}

/* ---- line protocol ---- */

static void reply(int fd, const char *text)
{
	send(fd, text, strlen(text), MSG_NOSIGNAL);
}

/* handle of a tag a client names, asking the application through the unknown item notification */
static void *client_item(const char *name)
{
	pthread_mutex_lock(&lock);
	void *h = find_name(name);
	UnknownProc unknown = onUnknown;
	pthread_mutex_unlock(&lock);
	if (!h && unknown) {
		unknown("", name);
		pthread_mutex_lock(&lock);
		h = find_name(name);
		pthread_mutex_unlock(&lock);
	}
	return h;
}

static void client_write(int fd, const char *name, const char *text)
{
	char buf[64];
	const char *error = NULL;
	VARIANT v, *pv = calloc(1, sizeof *pv), *sent = pv;
	uint32_t err = 0;
	uint16_t quality = 0;
	void *h = client_item(name);
	pthread_mutex_lock(&lock);
	Tag *t = find(h);
	if (!t || !t->writable || !vparse(text, t->val.vt, &v)) {
		error = !t ? "ERR unknown tag\n" : !t->writable ? "ERR not writable\n" : "ERR bad value\n";
	} else {
		vclear(&t->val);
		vcopy(&t->val, &v);
		vcopy(pv, &v);
		vclear(&v);
		t->time = now();
		quality = t->quality;
	}
	WriteProc write = onWrite;
	Write2Proc write2 = onWrite2;
	pthread_mutex_unlock(&lock);
	if (!error && write2)
		write2(h, &pv, &err, "127.0.0.1");
	else if (!error && write)
		write(h, &pv, &err);
	/* The runtime hands back a new VARIANT and leaves the one sent to us; with an error the
	 * value handed back is the one the tag keeps */
	if (pv != sent) {
		vclear(sent), free(sent);
		if (err && pv)
			update(h, pv, quality, now(), 0);
	}
	if (pv)
		vclear(pv), free(pv);
	snprintf(buf, sizeof buf, "OK %u\n", err);
	reply(fd, error ? error : buf);
}

static void serve(int fd, char *line)
{
	char buf[64], *f[3] = { line, NULL, NULL };
	const char *sep = strchr(line, '\t') ? "\t" : " ";
	line[strcspn(line, "\r\n")] = 0;
	for (int i = 1; i < 3 && (f[i] = strstr(f[i - 1], sep)); i++)
		*f[i]++ = 0;
	if (onMsg)
		onMsg(line);
	if (time(NULL) - initTime >= EVALUATION_SECONDS) {
		reply(fd, "ERR evaluation expired\n");
	} else if (!strcasecmp(f[0], "LIST")) {
		char *text, value[2048];
		size_t size;
		FILE *out = open_memstream(&text, &size);
		pthread_mutex_lock(&lock);
		for (size_t i = 0; i < tagCount; i++)
			if (tags[i])
				fprintf(out, "%s\t%s\t%u\t%d\n", tags[i]->name, vformat(&tags[i]->val, value, sizeof value),
					tags[i]->quality, tags[i]->writable);
		pthread_mutex_unlock(&lock);
		fputs("END\n", out);
		fclose(out);
		reply(fd, text);
		free(text);
	} else if (!strcasecmp(f[0], "WRITE") && f[2]) {
		client_write(fd, f[1], f[2]);
	} else if (!strcasecmp(f[0], "SUBSCRIBE") && f[2]) {
		void *h = client_item(f[1]);
		RateProc rate = onRate;
		if (h && rate)
			rate(h, (uint32_t)strtoul(f[2], NULL, 10));
		reply(fd, h ? "OK\n" : "ERR unknown tag\n");
	} else if (!strcasecmp(f[0], "REMOVE") && f[1]) {
		pthread_mutex_lock(&lock);
		void *h = find_name(f[1]);
		char *name = h ? strdup(find(h)->name) : NULL;
		RemovedProc removed = onRemoved;
		pthread_mutex_unlock(&lock);
		if (h && removed)
			removed(h, "", name);
		free(name);
		reply(fd, h ? "OK\n" : "ERR unknown tag\n");
	} else if (!strcasecmp(f[0], "CONNECT") || !strcasecmp(f[0], "DISCONNECT")) {
		int up = !strcasecmp(f[0], "CONNECT");
		pthread_mutex_lock(&lock);
		int ok = up || clients > 0;
		int count = clients += ok ? (up ? 1 : -1) : 0;
		DisconnectProc disconnect = onDisconnect;
		pthread_mutex_unlock(&lock);
		if (ok && !up && disconnect)
			disconnect((uint32_t)count);
		snprintf(buf, sizeof buf, ok ? "OK %d\n" : "ERR no client\n", count);
		reply(fd, buf);
	} else {
		reply(fd, "ERR unknown command\n");
	}
}

/* Serves one connection at a time until UninitWTOPCsvr takes its socket away */
static void *listen_loop(void *arg)
{
	int lfd = (int)(intptr_t)arg, fd;
	char line[4096];
	while ((fd = accept(lfd, NULL, NULL)) >= 0 || errno == EINTR) {
		if (fd < 0)
			continue;
		pthread_mutex_lock(&lock);
		connFd = fd;
		pthread_mutex_unlock(&lock);
		FILE *in = fdopen(fd, "r");
		while (lfd == listenFd && fgets(line, sizeof line, in))
			serve(fd, line);
		pthread_mutex_lock(&lock);
		if (connFd == fd)
			connFd = -1;
		fclose(in);
		pthread_mutex_unlock(&lock);
	}
	close(lfd);
	return NULL;
}

static int start_listener(const char *port)
{
	struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons((uint16_t)atoi(port)) };
	int yes = 1, fd = socket(AF_INET, SOCK_STREAM, 0);
	addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &yes, sizeof yes);
	listenFd = fd;
	if (bind(fd, (struct sockaddr *)&addr, sizeof addr) || listen(fd, 4)
		|| pthread_create(&listener, NULL, listen_loop, (void *)(intptr_t)fd)) {
		close(fd);
		return listenFd = -1, 0;
	}
	return 1;
}

/* ---- toolkit entry points ---- */

uint16_t WTOPCsvrRevision(void) { return 0x0100; }

int32_t SetThreadingModel(uint32_t coInit) { threadingModel = coInit; return 1; }

int32_t InitWTOPCsvr(const uint8_t *clsid, uint32_t rate)
{
	const char *port = getenv("WTOPCSVR_PORT");
	if (inited || !clsid || (port && !start_listener(port)))
		return 0;
	pthread_mutex_lock(&lock);
	inited = 1;
	serverRate = rate;
	initTime = time(NULL);
	pthread_mutex_unlock(&lock);
	return 1;
}

int32_t UninitWTOPCsvr(void)
{
	if (!inited)
		return 0;
	pthread_mutex_lock(&lock);
	int lfd = listenFd, self = lfd >= 0 && pthread_equal(pthread_self(), listener);
	listenFd = -1;
	if (lfd >= 0)
		shutdown(lfd, SHUT_RDWR);
	/* a notification on the listener thread lets its own connection finish the reply */
	if (connFd >= 0 && !self)
		shutdown(connFd, SHUT_RDWR);
	pthread_mutex_unlock(&lock);
	if (self)
		pthread_detach(listener);
	else if (lfd >= 0)
		pthread_join(listener, NULL);
	pthread_mutex_lock(&lock);
	for (size_t i = 0; i < tagCount; i++)
		if (tags[i])
			free_tag(tags[i]), tags[i] = NULL;
	inited = clients = 0;
	pthread_mutex_unlock(&lock);
	return 1;
}

int32_t ResetServerRate(uint32_t rate)
{
	if (inited)
		serverRate = rate;
	return inited;
}

int32_t UpdateRegistry(const uint8_t *clsid, const char *name, const char *descr, const char *exePath)
{
	char id[48], line[2048];
	if (!clsid || !name || !exePath)
		return 0;
	snprintf(line, sizeof line, "%s%s %s\n", clsid_text(clsid, id), name, exePath);
	(void)descr;
	return registry_edit(id, line);
}

int32_t WTUpdateRegistry(const uint8_t *clsid, const char *name, const char *descr, const char *exePath)
{
	return UpdateRegistry(clsid, name, descr, exePath);
}

int32_t AddLocalServiceKeysToRegistry(const char *name)
{
	char line[1024];
	snprintf(line, sizeof line, "LocalService %s\n", name ? name : "");
	return name && registry_edit(line, line);
}

int32_t UnregisterServer(const uint8_t *clsid, const char *name)
{
	char id[48], line[1024];
	if (!clsid || !name)
		return 0;
	snprintf(line, sizeof line, "LocalService %s\n", name);
	registry_edit(line, NULL);
	return registry_edit(clsid_text(clsid, id), NULL);
}

void SetVendorInfo(const char *info)
{
	pthread_mutex_lock(&lock);
	free(vendor);
	vendor = info ? strdup(info) : NULL;
	pthread_mutex_unlock(&lock);
}

int32_t SetCaseSensitivity(int32_t on) { caseSensitive = on != 0; return 1; }

char SetWtOPCsvrQualifier(char q)
{
	char old = qualifier;
	qualifier = q;
	return old;
}

void *CreateTag(const char *name, const VARIANT *value, uint16_t quality, int32_t writable)
{
	Tag *t;
	void *h = NULL;
	if (!name)
		return NULL;
	pthread_mutex_lock(&lock);
	Tag **grown = inited ? realloc(tags, (tagCount + 1) * sizeof *tags) : NULL;
	if (grown && (t = calloc(1, sizeof *t))) {
		tags = grown;
		t->name = strdup(name);
		if (value)
			vcopy(&t->val, value);
		t->quality = quality;
		t->writable = writable != 0;
		t->time = now();
		tags[tagCount++] = t;
		h = (void *)tagCount;
	}
	pthread_mutex_unlock(&lock);
	return h;
}

void *CreateSecureTag(const char *name, const VARIANT *value, uint16_t quality, uint32_t readLevel, uint32_t writeLevel)
{
	(void)readLevel, (void)writeLevel;
	return CreateTag(name, value, quality, 1);
}

int32_t UpdateTag(void *h, const VARIANT *v, uint16_t q) { return update(h, v, q, now(), 0); }

int32_t UpdateTagWithTimeStamp(void *h, const VARIANT *v, uint16_t q, FILETIME t) { return update(h, v, q, t, 0); }

int32_t UpdateTagToList(void *h, const VARIANT *v, uint16_t q) { return update(h, v, q, now(), 1); }

int32_t UpdateTagWithTimeStampToList(void *h, const VARIANT *v, uint16_t q, FILETIME t) { return update(h, v, q, t, 1); }

int32_t UpdateTagByName(const char *name, const VARIANT *v, uint16_t q)
{
	pthread_mutex_lock(&lock);
	void *h = name ? find_name(name) : NULL;
	pthread_mutex_unlock(&lock);
	return update(h, v, q, now(), 0);
}

int32_t StartUpdateTags(void) { return inited; }

int32_t EndUpdateTags(void)
{
	pthread_mutex_lock(&lock);
	for (size_t i = 0; i < tagCount; i++) {
		Tag *t = tags[i];
		if (t && t->pending) {
			vclear(&t->val);
			t->val = t->next;
			memset(&t->next, 0, sizeof t->next);
			t->quality = t->nextQuality;
			t->time = t->nextTime;
			t->pending = 0;
		}
	}
	pthread_mutex_unlock(&lock);
	return inited;
}

int32_t SetTagProperties(void *h, uint32_t propertyId, const char *description, const VARIANT *v)
{
	pthread_mutex_lock(&lock);
	int ok = find(h) && description;
	pthread_mutex_unlock(&lock);
	(void)propertyId, (void)v;
	return ok;
}

int32_t ReadTagWithTimeStamp(void *h, VARIANT **value, uint16_t *quality, FILETIME *time)
{
	pthread_mutex_lock(&lock);
	Tag *t = find(h);
	*value = calloc(1, sizeof **value);	/* VT_EMPTY when there is no such tag */
	if (t) {
		vcopy(*value, &t->val);
		*quality = t->quality;
		*time = t->time;
	}
	pthread_mutex_unlock(&lock);
	return t != NULL;
}

int32_t ReadTag(void *h, VARIANT **value)
{
	uint16_t q;
	FILETIME t;
	return ReadTagWithTimeStamp(h, value, &q, &t);
}

int32_t SuspendTagUpdates(void *h, int32_t on)
{
	pthread_mutex_lock(&lock);
	Tag *t = find(h);
	if (t)
		t->suspended = on != 0;
	pthread_mutex_unlock(&lock);
	return t != NULL;
}

int32_t RemoveTag(void *h)
{
	pthread_mutex_lock(&lock);
	Tag *t = find(h);
	if (t)
		free_tag(t), tags[(size_t)h - 1] = NULL;
	pthread_mutex_unlock(&lock);
	return t != NULL;
}

void SetServerState(uint32_t state) { serverState = state; }

uint64_t SetHashing(uint64_t size)
{
	uint64_t old = hashSize;
	hashSize = size;
	return old;
}

int32_t NumbrClientConnections(void) { return clients; }

void RequestDisconnect(void)
{
	pthread_mutex_lock(&lock);
	DisconnectProc disconnect = onDisconnect;
	uint32_t count = (uint32_t)clients;
	pthread_mutex_unlock(&lock);
	if (disconnect)
		disconnect(count);
}

int32_t RefreshAllClients(void) { return inited; }

int32_t EnableWriteNotification(WriteProc cb, int32_t convert) { (void)convert; onWrite = cb; return 1; }
int32_t EnableWriteNotification2(Write2Proc cb, int32_t convert) { (void)convert; onWrite2 = cb; return 1; }
int32_t EnableUnknownItemNotification(UnknownProc cb) { onUnknown = cb; return 1; }
int32_t EnableItemRemovalNotification(RemovedProc cb) { onRemoved = cb; return 1; }
int32_t EnableDisconnectNotification(DisconnectProc cb) { onDisconnect = cb; return 1; }
int32_t EnableEventMsgs(MsgProc cb) { onMsg = cb; return 1; }
int32_t EnableRateNotification(RateProc cb) { onRate = cb; return 1; }
int32_t EnableDeviceRead(DeviceReadProc cb) { onDeviceRead = cb; return 1; }

int32_t EnableNTSecurity(int32_t enable, uint32_t minImpersonationLevel)
{
	(void)enable, (void)minImpersonationLevel;
	return 0;
}

/* No key is accepted: the evaluation limit stays. */
int32_t Deactivate30MinTimer(const char *authorization)
{
	(void)authorization;
	return 0;
}
