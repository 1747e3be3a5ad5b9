/*
 * usb2can.c - stand-in for the USB2CAN dongle's driver DLL (usb2can.dll,
 * CANAL API). A virtual bus port over UDP loopback, with no real hardware:
 * CanalOpen listens on 127.0.0.1:$USB2CAN_PORT and CanalSend sends to
 * 127.0.0.1:$USB2CAN_PEER, one frame per datagram in candump text form
 * (see udpbus.h). Without both variables the dongle is absent. One port can
 * be open at a time; its handle is 1.
 */
#include "udpbus.h"

/* Values of EUsb2CanErrors (WelsaVik/src/EUsb2CanErrors.cs). */
#define ERR_OK              0
#define ERR_BAUDRATE        1
#define ERR_INVALID_MESSAGE 6
#define ERR_INVALID_CHANNEL 7
#define ERR_FIFO_EMPTY      8
#define ERR_TRM_FULL        21
#define ERR_TIMEOUT         31

#define CANAL_EXTENDED      0x01
#define CANAL_REMOTE        0x02

#define HANDLE              1

#pragma pack(push, 1)
typedef struct {
	unsigned int flags;
	unsigned int obid;
	unsigned int id;
	unsigned char length;
	unsigned char data[8];
	unsigned int timestamp;
} CanalMsg;

typedef struct {
	unsigned int status;
	unsigned int lastErrorCode;
	unsigned int lastErrorSubCode;
	char lastErrorStr[80];
} CanalStatus;
#pragma pack(pop)

_Static_assert(sizeof(CanalMsg) == 25, "CanalMsg must be 25 bytes");
_Static_assert(sizeof(CanalStatus) == 92, "CanalStatus must be 92 bytes");

static int valid_kbits(long kbits)
{
	switch (kbits) {
	case 10: case 20: case 50: case 100: case 125:
	case 250: case 500: case 800: case 1000:
		return 1;
	}
	return 0;
}

static int is_open(int handle)
{
	return handle == HANDLE && bus_is_open();
}

/* config: "<serial>;<bitrate in kbit/s>"; the last ';' field is the bitrate. */
int CanalOpen(const char *config, unsigned int flags)
{
	const char *s;
	char *end;
	long kbits;

	(void)flags;
	if (config == NULL)
		return -ERR_BAUDRATE;
	s = strrchr(config, ';');
	s = s != NULL ? s + 1 : config;
	while (*s == ' ')
		s++;
	kbits = strtol(s, &end, 10);
	while (*end == ' ')
		end++;
	if (end == s || *end != '\0' || !valid_kbits(kbits))
		return -ERR_BAUDRATE;
	if (bus_open("USB2CAN_PORT", "USB2CAN_PEER") != 0)
		return 0;
	return HANDLE;
}

short CanalClose(int handle)
{
	if (!is_open(handle))
		return ERR_INVALID_CHANNEL;
	bus_close();
	return ERR_OK;
}

short CanalSend(int handle, const CanalMsg *msg)
{
	struct bus_frame f;

	if (!is_open(handle))
		return ERR_INVALID_CHANNEL;
	if (msg == NULL || msg->length > 8)
		return ERR_INVALID_MESSAGE;
	memset(&f, 0, sizeof f);
	f.id = msg->id;
	f.ext = (msg->flags & CANAL_EXTENDED) != 0;
	f.rtr = (msg->flags & CANAL_REMOTE) != 0;
	f.len = msg->length;
	if (f.id > (f.ext ? 0x1FFFFFFFu : 0x7FFu))
		return ERR_INVALID_MESSAGE;
	memcpy(f.data, msg->data, f.len);
	return bus_send(&f) == 0 ? ERR_OK : ERR_TRM_FULL;
}

short CanalBlockingSend(int handle, const CanalMsg *msg, unsigned int timeout)
{
	(void)timeout;
	return CanalSend(handle, msg);
}

static void to_canal(const struct bus_frame *f, CanalMsg *msg)
{
	memset(msg, 0, sizeof *msg);
	msg->flags = (f->ext ? CANAL_EXTENDED : 0) | (f->rtr ? CANAL_REMOTE : 0);
	msg->id = f->id;
	msg->length = (unsigned char)f->len;
	memcpy(msg->data, f->data, sizeof msg->data);
	msg->timestamp = bus_stamp_us();
}

short CanalReceive(int handle, CanalMsg *msg)
{
	struct bus_frame f;

	if (!is_open(handle))
		return ERR_INVALID_CHANNEL;
	if (msg == NULL)
		return ERR_INVALID_MESSAGE;
	if (!bus_take(&f))
		return ERR_FIFO_EMPTY;
	to_canal(&f, msg);
	return ERR_OK;
}

/* Waits up to timeout ms; a timeout of 0 does not wait. */
short CanalBlockingReceive(int handle, CanalMsg *msg, unsigned int timeout)
{
	struct bus_frame f;

	if (!is_open(handle))
		return ERR_INVALID_CHANNEL;
	if (msg == NULL)
		return ERR_INVALID_MESSAGE;
	if (!bus_wait(&f, timeout))
		return ERR_TIMEOUT;
	to_canal(&f, msg);
	return ERR_OK;
}

short CanalDataAvailable(int handle)
{
	int count;

	if (!is_open(handle))
		return 0;
	count = bus_pending();
	return (short)(count > 32767 ? 32767 : count);
}

int CanalGetStatus(int handle, CanalStatus *status)
{
	if (!is_open(handle))
		return ERR_INVALID_CHANNEL;
	if (status != NULL)
		memset(status, 0, sizeof *status);
	return ERR_OK;
}
