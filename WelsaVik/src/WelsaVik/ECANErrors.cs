/*
 * Enumerates CAN error conditions; NONE is first, so it is the default zero value.
 */
using Newtonsoft.Json;
using Renci.SshNet;
using System.Management;

namespace WelsaVik
{
	public enum ECANErrors
	{
		NONE,
		TRANSMIT_QUEUE_OVERRUN,
		RECEIVE_QUEUE_FULL,
		BUSLIGHT,
		BUSHEAVY,
		BUSOFF,
		ID_FAULT,
		ERROR_FRAME,
		GENERIC
	}
}
