/* Stand-in for Windows' IP Helper library (Iphlpapi.dll), loaded by Mono as libIphlpapi.so:
 * SendARP only, the one function the IFHE plug-in calls. It looks the address up in the
 * kernel's neighbour table (/proc/net/arp, complete entries only); when it is not there, it
 * sends the address one UDP datagram so that the kernel resolves it, and looks again for a
 * second. Returns 0 and the 6-byte hardware address, or a non-zero error code. */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87
#define ATF_COM 0x02

/* Copies the hardware address of a complete neighbour entry for dest into mac; 1 if found. */
static int lookup(struct in_addr dest, unsigned char *mac)
{
	char line[256], ip[64], hw[32];
	unsigned int type, flags, b[6];
	struct in_addr addr;
	int found = 0, i;
	FILE *table = fopen("/proc/net/arp", "r");

	if (!table)
		return 0;
	fgets(line, sizeof line, table); /* the column names */
	while (!found && fgets(line, sizeof line, table)) {
		if (sscanf(line, "%63s %x %x %31s", ip, &type, &flags, hw) != 4 || !(flags & ATF_COM)
		    || !inet_aton(ip, &addr) || addr.s_addr != dest.s_addr
		    || sscanf(hw, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
			continue;
		for (i = 0; i < 6; ++i)
			mac[i] = (unsigned char)b[i];
		found = 1;
	}
	fclose(table);
	return found;
}

uint32_t SendARP(uint32_t DestIP, uint32_t SrcIP, void *pMacAddr, uint32_t *PhyAddrLen)
{
	struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(9) };
	unsigned char mac[6];
	int tries, s;

	if (!pMacAddr || !PhyAddrLen || *PhyAddrLen < sizeof mac)
		return ERROR_INVALID_PARAMETER;
	to.sin_addr.s_addr = DestIP;
	if (!lookup(to.sin_addr, mac)) {
		s = socket(AF_INET, SOCK_DGRAM, 0);
		if (s >= 0) {
			sendto(s, "", 0, 0, (struct sockaddr *)&to, sizeof to);
			close(s);
		}
		for (tries = 0; tries < 50 && !lookup(to.sin_addr, mac); ++tries)
			usleep(20000);
		if (tries == 50)
			return ERROR_BAD_NET_NAME;
	}
	memcpy(pMacAddr, mac, sizeof mac);
	*PhyAddrLen = sizeof mac;
	return 0;
}
