/*
 * pcan_usb.c - stand-in for the PCAN-USB dongle's driver DLL (PCAN_USB.dll).
 * A virtual bus port over UDP loopback, with no real hardware: CAN_Init
 * listens on 127.0.0.1:$PCAN_USB_PORT and CAN_Write sends to
 * 127.0.0.1:$PCAN_USB_PEER, one frame per datagram in candump text form
 * (see udpbus.h). Without both variables the dongle is absent.
 */
#include "udpbus.h"

#define CAN_OK              0x0000
#define CAN_ERR_XMTFULL     0x0001
#define CAN_ERR_QRCVEMPTY   0x0020
#define CAN_ERR_ILLHW       0x1400
#define CAN_ERR_ILLPARAMVAL 0x8000

#define MSGTYPE_RTR         0x01
#define MSGTYPE_EXTENDED    0x02

#pragma pack(push, 1)
typedef struct {
	unsigned int ID;
	unsigned char MSGTYPE;
	unsigned char LEN;
	unsigned char DATA[8];
} TPCANMsg;
#pragma pack(pop)

_Static_assert(sizeof(TPCANMsg) == 14, "TPCANMsg must be 14 bytes");

static int device_nr;

static int valid_btr0btr1(unsigned short code)
{
	switch (code) {
	case 0x0014: case 0x001C: case 0x011C: case 0x031C: case 0x432F:
	case 0x472F: case 0x532F: case 0x672F: case 0x7F7F:
		return 1;
	}
	return 0;
}

unsigned int CAN_Init(unsigned short btr0btr1, int msg_type)
{
	(void)msg_type;
	if (!valid_btr0btr1(btr0btr1))
		return CAN_ERR_ILLPARAMVAL;
	if (bus_open("PCAN_USB_PORT", "PCAN_USB_PEER") != 0)
		return CAN_ERR_ILLHW;
	return CAN_OK;
}

unsigned int CAN_Close(void)
{
	bus_close();
	return CAN_OK;
}

unsigned int CAN_Status(void)
{
	return bus_is_open() ? CAN_OK : CAN_ERR_ILLHW;
}

unsigned int CAN_Write(const TPCANMsg *msg)
{
	struct bus_frame f;

	if (!bus_is_open())
		return CAN_ERR_ILLHW;
	if (msg == NULL || msg->LEN > 8
		|| (msg->MSGTYPE & ~(MSGTYPE_RTR | MSGTYPE_EXTENDED)) != 0)
		return CAN_ERR_ILLPARAMVAL;
	memset(&f, 0, sizeof f);
	f.id = msg->ID;
	f.ext = (msg->MSGTYPE & MSGTYPE_EXTENDED) != 0;
	f.rtr = (msg->MSGTYPE & MSGTYPE_RTR) != 0;
	f.len = msg->LEN;
	if (f.id > (f.ext ? 0x1FFFFFFFu : 0x7FFu))
		return CAN_ERR_ILLPARAMVAL;
	memcpy(f.data, msg->DATA, f.len);
	return bus_send(&f) == 0 ? CAN_OK : CAN_ERR_XMTFULL;
}

unsigned int CAN_Read(TPCANMsg *msg)
{
	struct bus_frame f;

	if (!bus_is_open())
		return CAN_ERR_ILLHW;
	if (msg == NULL)
		return CAN_ERR_ILLPARAMVAL;
	if (!bus_take(&f))
		return CAN_ERR_QRCVEMPTY;
	memset(msg, 0, sizeof *msg);
	msg->ID = f.id;
	msg->MSGTYPE = (f.ext ? MSGTYPE_EXTENDED : 0) | (f.rtr ? MSGTYPE_RTR : 0);
	msg->LEN = (unsigned char)f.len;
	memcpy(msg->DATA, f.data, sizeof msg->DATA);
	return CAN_OK;
}

unsigned int CAN_VersionInfo(char *buffer)
{
	/* Short: a default StringBuilder holds only 16 characters. */
	if (buffer != NULL)
		strcpy(buffer, "PCAN-USB stub");
	return CAN_OK;
}

unsigned int CAN_SpecialFunktion(unsigned long long distributorcode, unsigned int codenumber)
{
	(void)distributorcode;
	(void)codenumber;
	return CAN_OK;
}

unsigned int CAN_ResetClient(void)
{
	return CAN_OK;
}

unsigned int CAN_MsgFilter(unsigned int from_id, unsigned int to_id, int type)
{
	(void)from_id;
	(void)to_id;
	(void)type;
	return CAN_OK;
}

unsigned int CAN_ResetFilter(void)
{
	return CAN_OK;
}

unsigned int SetUSBDeviceNr(int nr)
{
	device_nr = nr;
	return CAN_OK;
}

unsigned int GetUSBDeviceNr(int *nr)
{
	if (nr != NULL)
		*nr = device_nr;
	return CAN_OK;
}
