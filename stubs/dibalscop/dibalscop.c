/*
 * Stand-in for "Dibalscop.dll", the native library of the Dibal label scales that the core's Dibal
 * scale driver (013 Scales/DibalScaleDriver.cs, DibalSendItemsFunction.cs) calls through P/Invoke.
 * There is no Dibal scale here: this plain replacement talks to whatever listens at the scale's
 * address, over TCP, in a plain form of its own:
 *  - ReadRegister connects to the scale's transmit port (scaleIpAddress:scalePortTx) and reads the
 *    scale's register records, 130 bytes each, one per call; the connection is kept in
 *    *serverHandle between calls. It returns 1 for a record read, 0 when the scale sends no more
 *    (it closes the connection or stays silent for timeOut seconds; the connection is then closed
 *    and *serverHandle cleared), and -2 when the scale cannot be reached. The PC address and port
 *    are where a real scale sends to; this stand-in reads over the connection it opens.
 *  - CancelReadRegister ends the reading session (closes the connection, clears *serverHandle).
 *  - ItemsSend2 connects to each scale's receive port (IpAddress:rxPort) and writes one line per
 *    item, the item's fields separated by ';'. It answers "OK", or the errors separated by ';'.
 *
 * Build: gcc -shared -fPIC -o libdibalscop.so dibalscop.c (dibalscop.targets does it for the
 * projects that import it). 013_RalnoRa/app.config maps DllImport("Dibalscop.dll") to it.
 */
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/time.h>

#define RECORD_SIZE 130

/* The layouts the driver marshals (DibalScale, DibalItem2): strings as ANSI pointers. */
typedef struct {
	int masterAddress; const char *IpAddress; int txPort; int rxPort;
	const char *model; const char *display; const char *section; int group; const char *logsPath;
} DibalScale;

typedef struct {
	char operation; int code; int directKey; double price; const char *itemName; const char *scaleMessage;
	int type; int extraField1; int extraField2; int extraField3; int extraField4; double offerPrice;
	const char *lastSellDate; const char *offerDateLimit; double offerNumber; const char *barcode;
	int extraField5; int barcodeType; int extraField6; const char *labelGonderPlace;
} DibalItem2;

static char result[4096];

/* Connects to host:port, with timeOut seconds for each read; -1 when it cannot. */
static int connect_to(const char *host, int port, int timeOut)
{
	struct addrinfo hints, *found, *a;
	char service[16];
	int fd = -1;
	memset(&hints, 0, sizeof hints);
	hints.ai_family = AF_UNSPEC;
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%d", port);
	if (host == NULL || getaddrinfo(host, service, &hints, &found) != 0)
		return -1;
	for (a = found; a != NULL && fd < 0; a = a->ai_next) {
		fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
		if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0) {
			close(fd);
			fd = -1;
		}
	}
	freeaddrinfo(found);
	if (fd >= 0) {
		struct timeval tv = { timeOut > 0 ? timeOut : 10, 0 };
		setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
	}
	return fd;
}

int CancelReadRegister(int *serverHandle, const char *pathLogs)
{
	if (*serverHandle > 0)
		close(*serverHandle);
	*serverHandle = 0;
	return 0;
}

int ReadRegister(int *serverHandle, unsigned char *reg, const char *scaleIpAddress, int scalePortTx,
	const char *pcIpAddress, int pcPorRx, int timeOut, const char *pathLogs)
{
	int got = 0, n;
	if (*serverHandle <= 0) {
		*serverHandle = connect_to(scaleIpAddress, scalePortTx, timeOut);
		if (*serverHandle < 0) {
			*serverHandle = 0;
			return -2;
		}
	}
	/* A signal of the runtime (its garbage collector's) may interrupt the wait: read on. */
	while (got < RECORD_SIZE && ((n = recv(*serverHandle, reg + got, RECORD_SIZE - got, 0)) > 0 || (n < 0 && errno == EINTR)))
		if (n > 0)
			got += n;
	if (got < RECORD_SIZE) {
		CancelReadRegister(serverHandle, pathLogs);
		return 0;
	}
	return 1;
}

const char *ItemsSend2(DibalScale *scales, int numberScales, DibalItem2 *items, int numberItems, int showWindow, int closeTime)
{
	char line[1024];
	int s, i;
	result[0] = '\0';
	for (s = 0; s < numberScales; s++) {
		int fd = connect_to(scales[s].IpAddress, scales[s].rxPort, closeTime);
		if (fd < 0) {
			snprintf(result + strlen(result), sizeof result - strlen(result), "%s%s:%d not reached",
				result[0] ? ";" : "", scales[s].IpAddress ? scales[s].IpAddress : "", scales[s].rxPort);
			continue;
		}
		for (i = 0; i < numberItems; i++) {
			DibalItem2 *it = &items[i];
			int len = snprintf(line, sizeof line, "%c;%d;%d;%.2f;%s;%s;%d;%.2f;%s;%s;%.2f;%s;%d\n",
				it->operation, it->code, it->directKey, it->price, it->itemName ? it->itemName : "",
				it->scaleMessage ? it->scaleMessage : "", it->type, it->offerPrice,
				it->lastSellDate ? it->lastSellDate : "", it->offerDateLimit ? it->offerDateLimit : "",
				it->offerNumber, it->barcode ? it->barcode : "", it->barcodeType);
			send(fd, line, len < (int)sizeof line ? len : (int)sizeof line - 1, 0);
		}
		close(fd);
	}
	return result[0] ? result : "OK";
}
