/*
 * Stand-in for the PC/SC library (winscard), with one reader and one card, for machines that have
 * neither; it is not the real library. winscard.targets builds it into libwinscard.so beside the
 * programs that run ANamespace. It exports the nine functions that ModWinsCard declares, with
 * int-sized handles and results. Read at each call: STANDIN_READER=absent takes the reader away,
 * STANDIN_CARD=absent takes the card out of it, STANDIN_CARD=blank puts in a blank card at each
 * connect, and STANDIN_ATR, in hex, gives the card another ATR of up to 33 bytes.
 *
 * The card keeps its memory as long as the process: files FF 02, FF 04 and FF 07 exist from the
 * start, and record n of FF 04 (record length, record count, 00, 00, file id high, low) defines a
 * user file, whose records are slot n of the memory below.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE ((int)0x80100003)
#define SCARD_E_INVALID_PARAMETER ((int)0x80100004)
#define SCARD_E_NO_MEMORY ((int)0x80100006)
#define SCARD_E_INSUFFICIENT_BUFFER ((int)0x80100008)
#define SCARD_E_UNKNOWN_READER ((int)0x80100009)
#define SCARD_E_NO_SMARTCARD ((int)0x8010000C)
#define SCARD_E_PROTO_MISMATCH ((int)0x8010000F)
#define SCARD_E_NO_READERS_AVAILABLE ((int)0x8010002E)
#define SCARD_PROTOCOL_T0 1

#define HANDLES 64
#define SISTEMA 3
#define REGISTROS 16
#define LARGO 255

typedef struct { int dwProtocol; int cbPciLength; } SCARD_IO_REQUEST;

static const char LECTORA[] = "Lectora Sustituta 0";
static const unsigned char ATR[] = { 0x3B, 0x04, 0x01, 0x02, 0x03, 0x04 };
static const unsigned char IDS_SISTEMA[SISTEMA][2] = { { 0xFF, 0x02 }, { 0xFF, 0x04 }, { 0xFF, 0x07 } };

static int contextos[HANDLES], tarjetas[HANDLES], siguiente = 0x100;
static unsigned char memoria[SISTEMA + REGISTROS][REGISTROS][LARGO];
static int actual = -1;

static int vale(const char *variable, const char *esperado)
{
	const char *valor = getenv(variable);
	return valor != NULL && strcmp(valor, esperado) == 0;
}

/* The card's ATR into atr, which holds 33 bytes; gives its length. */
static int leerATR(unsigned char *atr)
{
	const char *hex = getenv("STANDIN_ATR");
	int largo = 0;
	if (hex == NULL) {
		memcpy(atr, ATR, sizeof ATR);
		return sizeof ATR;
	}
	while (largo < 33 && strlen(hex) >= 2 * largo + 2 && sscanf(hex + 2 * largo, "%2hhx", &atr[largo]) == 1) largo++;
	return largo;
}

static int abrir(int *tabla, int *handle)
{
	for (int i = 0; i < HANDLES; i++) {
		if (tabla[i] == 0) {
			tabla[i] = *handle = siguiente++;
			return SCARD_S_SUCCESS;
		}
	}
	return SCARD_E_NO_MEMORY;
}

static int *buscar(int *tabla, int handle)
{
	for (int i = 0; i < HANDLES; i++) {
		if (handle != 0 && tabla[i] == handle) return &tabla[i];
	}
	return NULL;
}

static int cerrar(int *tabla, int handle)
{
	int *abierto = buscar(tabla, handle);
	if (abierto == NULL) return SCARD_E_INVALID_HANDLE;
	*abierto = 0;
	return SCARD_S_SUCCESS;
}

/* The file with that id, as an index into memoria, or -1 where it does not exist. */
static int archivo(unsigned char hi, unsigned char lo)
{
	for (int i = 0; i < SISTEMA; i++) {
		if (IDS_SISTEMA[i][0] == hi && IDS_SISTEMA[i][1] == lo) return i;
	}
	for (int n = 0; n < REGISTROS; n++) {
		unsigned char *definicion = memoria[1][n];
		if (definicion[0] != 0 && definicion[4] == hi && definicion[5] == lo) return SISTEMA + n;
	}
	return -1;
}

int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, int *phContext)
{
	return abrir(contextos, phContext);
}

int SCardReleaseContext(int hContext)
{
	return cerrar(contextos, hContext);
}

int SCardListReaders(int hContext, const char *mszGroups, char **mszReaders, int *pcchReaders)
{
	if (buscar(contextos, hContext) == NULL) return SCARD_E_INVALID_HANDLE;
	if (vale("STANDIN_READER", "absent")) return SCARD_E_NO_READERS_AVAILABLE;
	if (*pcchReaders != -1) return SCARD_E_INVALID_PARAMETER;
	*pcchReaders = sizeof LECTORA + 1;
	*mszReaders = calloc(1, sizeof LECTORA + 1);
	if (*mszReaders == NULL) return SCARD_E_NO_MEMORY;
	memcpy(*mszReaders, LECTORA, sizeof LECTORA);
	return SCARD_S_SUCCESS;
}

int SCardConnect(int hContext, const char *szReader, int dwShareMode, int dwPreferredProtocols, int *phCard, int *pdwActiveProtocol)
{
	if (buscar(contextos, hContext) == NULL) return SCARD_E_INVALID_HANDLE;
	if (szReader == NULL || strcmp(szReader, LECTORA) != 0) return SCARD_E_UNKNOWN_READER;
	if (vale("STANDIN_CARD", "absent")) return SCARD_E_NO_SMARTCARD;
	if (vale("STANDIN_CARD", "blank")) memset(memoria, 0, sizeof memoria);
	int resultado = abrir(tarjetas, phCard);
	if (resultado != SCARD_S_SUCCESS) return resultado;
	actual = -1;
	*pdwActiveProtocol = SCARD_PROTOCOL_T0;
	return SCARD_S_SUCCESS;
}

int SCardDisconnect(int hCard, int dwDisposition)
{
	return cerrar(tarjetas, hCard);
}

int SCardBeginTransaction(int hCard)
{
	return buscar(tarjetas, hCard) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

int SCardEndTransaction(int hCard, int dwDisposition)
{
	return buscar(tarjetas, hCard) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

int SCardStatus(int hCard, const char *szReaderName, int *pcchReaderLen, int *pdwState, int *pdwProtocol, unsigned char *pbAtr, int *pcbAtrLen)
{
	unsigned char atr[33];
	int largo = leerATR(atr);

	if (buscar(tarjetas, hCard) == NULL) return SCARD_E_INVALID_HANDLE;
	if (*pcbAtrLen < largo) return SCARD_E_INSUFFICIENT_BUFFER;
	memcpy(pbAtr, atr, largo);
	*pcbAtrLen = largo;
	return SCARD_S_SUCCESS;
}

/* Runs one command of the card on its memory; the answer is data, if any, then SW1 SW2. */
int SCardTransmit(int hCard, const SCARD_IO_REQUEST *pioSendPci, const unsigned char *pbSendBuffer, int cbSendLength,
	SCARD_IO_REQUEST *pioRecvPci, unsigned char *pbRecvBuffer, int *pcbRecvLength)
{
	unsigned char respuesta[LARGO + 2] = { 0 };
	int largo = 0;

	if (buscar(tarjetas, hCard) == NULL) return SCARD_E_INVALID_HANDLE;
	if (pioSendPci->dwProtocol != SCARD_PROTOCOL_T0) return SCARD_E_PROTO_MISMATCH;
	if (cbSendLength < 5) return SCARD_E_INVALID_PARAMETER;

	/* P3 is Lc, the length of the data that follow, except for a read, where it is Le */
	unsigned char ins = pbSendBuffer[1], p1 = pbSendBuffer[2], p3 = pbSendBuffer[4];
	const unsigned char *datos = pbSendBuffer + 5;

	if (ins != 0xB2 && cbSendLength < 5 + p3) {
		respuesta[0] = 0x67;                                  /* wrong length */
	} else if (ins == 0x20) {                                 /* submit code */
		respuesta[0] = 0x90;
	} else if (ins == 0xA4) {                                 /* select file */
		int elegido = p3 == 2 ? archivo(datos[0], datos[1]) : -1;
		if (elegido < 0) { respuesta[0] = 0x6A; respuesta[1] = 0x82; }
		else { actual = elegido; respuesta[0] = 0x90; }
	} else if (ins == 0xD2 || ins == 0xB2) {                  /* write record, read record */
		if (actual < 0) { respuesta[0] = 0x6A; respuesta[1] = 0x82; }
		else if (p1 >= REGISTROS) { respuesta[0] = 0x6A; respuesta[1] = 0x83; }
		else if (ins == 0xD2) { memcpy(memoria[actual][p1], datos, p3); respuesta[0] = 0x90; }
		else { memcpy(respuesta, memoria[actual][p1], p3); largo = p3; respuesta[largo] = 0x90; }
	} else {
		respuesta[0] = 0x6D;
	}

	if (*pcbRecvLength < largo + 2) return SCARD_E_INSUFFICIENT_BUFFER;
	memcpy(pbRecvBuffer, respuesta, largo + 2);
	*pcbRecvLength = largo + 2;
	return SCARD_S_SUCCESS;
}
