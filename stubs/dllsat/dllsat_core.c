/*
 * More exports of the SAT device library stand-in (see dllsat.c): the serial port and session
 * calls that the core's SAT callers (013 *DllCaller behind SatDllCallFactory) make besides the
 * standard SAT functions. There is no serial port here; the port state is kept so that opening and
 * closing behave as with a device, and session numbers are drawn like a device does.
 */
#include <stdlib.h>
#include <time.h>

static int port_open;
static int last_session;

/* Opens the device's serial port; answers 1 when open. */
int AbreSerialSAT(int commPort, int baud, int nBits, int paridade, int nStops)
{
	if (commPort < 0 || baud <= 0)
		return 0;
	port_open = 1;
	return 1;
}

int AbreSerialSATM(int commPort, int baud, int nBits, int paridade, int nStops)
{
	return AbreSerialSAT(commPort, baud, nBits, paridade, nStops);
}

void CloseSerial(void)
{
	port_open = 0;
}

/* A six-digit session number, never the same as the one before. */
int GeraNumeroSessao(void)
{
	static int seeded;
	int session;
	if (!seeded) {
		srand((unsigned)time(NULL));
		seeded = 1;
	}
	do
		session = 100000 + rand() % 900000;
	while (session == last_session);
	last_session = session;
	return session;
}
