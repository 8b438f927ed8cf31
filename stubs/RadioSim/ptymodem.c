/* Stand-in for the modem-control lines of a serial port (DTR, RTS, CTS, DSR, CD), for the pty
 * pairs that take the place of the radios' serial ports. Loaded with LD_PRELOAD: when the
 * kernel refuses a modem-control ioctl on a terminal that has none (a pty), the lines are kept
 * here per descriptor instead, so Mono's SerialPort can open and drive the pty. Other ioctls and
 * real serial ports go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define MAX_FD 1024

static int lines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == 0 || errno != ENOTTY || fd < 0 || fd >= MAX_FD)
		return result;

	/* The far end (the simulated radio) is always ready: CTS, DSR and CD stay up. */
	switch (request) {
	case TIOCMGET:
		*(int *)arg = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
		return 0;
	case TIOCMSET:
		lines[fd] = *(int *)arg;
		return 0;
	case TIOCMBIS:
		lines[fd] |= *(int *)arg;
		return 0;
	case TIOCMBIC:
		lines[fd] &= ~*(int *)arg;
		return 0;
	case TIOCSBRK:
	case TIOCCBRK:
		return 0;
	}
	return result;
}
