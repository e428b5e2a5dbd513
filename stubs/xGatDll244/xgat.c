/*
 * Stand-in for "xGatDll244.dll", the native library of the Ruby Maxima scales that the core's
 * MaximaManager (013 Scales/MaximaManager.cs, through Scales/xGatDLL.cs) calls; the scale bridge
 * RalnoRa.Scales.exe (018) runs it. There is no Maxima scale here: this plain replacement talks to
 * whatever listens at the scale's address, over TCP, in a plain form of its own:
 *  - AddIPRelTableEntry keeps the scale's address; opensocket connects to it (port_des), with the
 *    timeout of settimeouts (seconds; 10 when none), and closesockets closes the connection.
 *    They return 0, or -1 when there is no address or the scale cannot be reached.
 *  - Every register call sends one line "<call> <Dest> <NDest> <first> <last> <flag> <length>",
 *    then <length> bytes: the records of a write call. The scale answers a line "<code> <length>"
 *    and <length> bytes, copied into the buffer of a read call (at most the size its caller gives
 *    it, the rest of it cleared); the call returns <code> (0 done, 8 no more tickets), -1 when the
 *    scale does not answer.
 *  - A write call's buffer carries no length: its records ("S ..." lines, as every writer makes
 *    them) are taken one after another while one starts, at most one per register of the range.
 *
 * Build: gcc -shared -fPIC -o libxGatDll244.so xgat.c (xGatDll244.targets does it for the projects
 * that import it). 013_RalnoRa/app.config maps DllImport("xGatDll244.dll") to it.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/time.h>

static char address[256];
static int timeout_seconds = 10;
static int fd = -1;

int AddIPRelTableEntry(int nTerm, int nSecc, int master, const char *ip)
{
	if (ip == NULL || ip[0] == '\0')
		return -1;
	snprintf(address, sizeof address, "%s", ip);
	return 0;
}

int settimeouts(int timeOut, int nmaxintents, int nummaq, int traduccio)
{
	timeout_seconds = timeOut > 0 ? timeOut : 10;
	return 0;
}

int closesockets(void)
{
	if (fd >= 0)
		close(fd);
	fd = -1;
	return 0;
}

int opensocket(const char *ip, int port_local, int port_des, int ingredients)
{
	struct addrinfo hints, *found, *a;
	char service[16];
	closesockets();
	memset(&hints, 0, sizeof hints);
	hints.ai_family = AF_UNSPEC;
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%d", port_des);
	if (ip == NULL || getaddrinfo(ip[0] ? ip : address, service, &hints, &found) != 0)
		return -1;
	for (a = found; a != NULL && fd < 0; a = a->ai_next) {
		fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
		if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0) {
			close(fd);
			fd = -1;
		}
	}
	freeaddrinfo(found);
	if (fd < 0)
		return -1;
	struct timeval tv = { timeout_seconds, 0 };
	setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
	return 0;
}

static int send_all(const char *data, int length)
{
	int n;
	while (length > 0) {
		n = send(fd, data, length, 0);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0)
			return -1;
		data += n;
		length -= n;
	}
	return 0;
}

static int recv_byte(void)
{
	unsigned char c;
	int n;
	/* A signal of the runtime (its garbage collector's) may interrupt the wait: read on. */
	while ((n = recv(fd, &c, 1, 0)) < 0 && errno == EINTR)
		;
	return n == 1 ? c : -1;
}

/* The length of the records of a write buffer: lines starting with "S ", at most max of them. */
static int records_length(const unsigned char *buff, int max)
{
	int length = 0, records = 0;
	while (records < max && buff[length] == 'S' && buff[length + 1] == ' ') {
		while (buff[length] >= ' ' || buff[length] == '\r')
			length++;
		if (buff[length] == '\n')
			length++;
		records++;
	}
	return length;
}

/* One register call: the request, then the answer's code and data (into buff, up to capacity). */
static int call(const char *name, int dest, int ndest, int first, int last, int flag,
	unsigned char *buff, int capacity, int writing)
{
	char line[128];
	int length = writing ? records_length(buff, last - first + 1) : 0;
	int code, answered, c, i = 0;
	if (fd < 0)
		return -1;
	snprintf(line, sizeof line, "%s %d %d %d %d %d %d\n", name, dest, ndest, first, last, flag, length);
	if (send_all(line, strlen(line)) != 0 || send_all((const char *)buff, length) != 0)
		return -1;
	while ((c = recv_byte()) >= 0 && c != '\n')
		if (i < (int)sizeof line - 1)
			line[i++] = c;
	line[i] = '\0';
	if (c < 0 || sscanf(line, "%d %d", &code, &answered) != 2)
		return -1;
	for (i = 0; i < answered; i++) {
		if ((c = recv_byte()) < 0)
			return -1;
		if (!writing && i < capacity)
			buff[i] = c;
	}
	for (; !writing && i < capacity; i++)
		buff[i] = 0;
	return code;
}

/* The reads, with the buffer sizes their callers give. */
int car(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("car", Dest, NDest, inireg, fireg, 0, Buff, 210, 0); }
int fimr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("fimr", Dest, NDest, inireg, fireg, 0, Buff, 210, 0); }
int ivar(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("ivar", Dest, NDest, inireg, fireg, 0, Buff, 22 * fireg, 0); }
int cbr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("cbr", Dest, NDest, inireg, fireg, 0, Buff, 32 * fireg, 0); }
int pldr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("pldr", Dest, NDest, inireg, fireg, 0, Buff, 2048, 0); }
int plr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff, int nrevia) { return call("plr", Dest, NDest, inireg, fireg, nrevia, Buff, 140 * fireg, 0); }
int famr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("famr", Dest, NDest, inireg, fireg, 0, Buff, 40 * fireg, 0); }
int vnr(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("vnr", Dest, NDest, inireg, fireg, 0, Buff, 40 * fireg, 0); }
int totik(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff, int borrado) { return call("totik", Dest, NDest, inireg, fireg, borrado, Buff, 109, 0); }
int Displayr(int Dest, int NDest, unsigned char *Buff) { return call("Displayr", Dest, NDest, 0, 0, 0, Buff, 69, 0); }
int clrgt(int Dest, int NDest, int nrevia) { return call("clrgt", Dest, NDest, 0, 0, nrevia, NULL, 0, 0); }

/* The writes. */
int caw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("caw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int fimw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("fimw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int ivaw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("ivaw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int cbw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("cbw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int pldw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("pldw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int plw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("plw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int famw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("famw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int vnw(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("vnw", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
int delplu(int Dest, int NDest, int inireg, int fireg, unsigned char *Buff) { return call("delplu", Dest, NDest, inireg, fireg, 0, Buff, 0, 1); }
