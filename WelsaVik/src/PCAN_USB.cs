/*
 * Exposes a native CAN adapter library to C#: a message struct laid out for the native side, int
 * constants for message types, Init timing values and status bits, and static externs bound by
 * entry-point name to PCAN_USB.dll. Callers pass the constants into the externs and test each
 * UInt32 result against the CAN_ERR_* bits. The private helper only picks a file name from the
 * process pointer size.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;

public class PCAN_USB
{
	/// <summary>
	/// Pack = 1 removes padding, so the native side sees 14 bytes: 4 for ID, 1 each for MSGTYPE and
	/// LEN, then 8 for DATA.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, Pack = 1 )]
	public struct TPCANMsg
	{
		public uint ID;        // 11/29-bit message identifier
		public byte MSGTYPE;       // Bits of the message type (MSGTYPE_*)
		public byte LEN;           // Count of data bytes (0..8)
		/// <summary>
		/// DATA is copied inline as a fixed eight-byte block, not as a pointer, so the array is
		/// expected to hold eight elements whatever LEN says.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
		public byte[] DATA;        // Data bytes, up to 8
	}

	// Init Type
	public const int CAN_INIT_TYPE_EX = 0x01;		// Init Type via CAN_InitializeEx
	public const int CAN_INIT_TYPE_ST = 0x00;		// Init Type via CAN_Initialize

	// Maximum allowed standart and extended CAN-ID
	//
	public const int CAN_MAX_STANDARD_ID = 0x7FF;
	public const int CAN_MAX_EXTENDED_ID = 0x1FFFFFFF;

	// Message Types (MsgType)
	//
	public const int MSGTYPE_STANDARD = 0x00;
	public const int MSGTYPE_RTR = 0x01;
	public const int MSGTYPE_EXTENDED = 0x02;
	public const int MSGTYPE_STATUS = 0x80;

	// Baudrates for initialization CAN_Initialize
	//
	public const int CAN_BAUD_1M = 0x0014;
	/// <summary>
	/// Init takes these as its UInt16 argument, so each int needs a cast; all of them fit in 16
	/// bits.
	/// </summary>
	public const int CAN_BAUD_500K = 0x001C;
	public const int CAN_BAUD_250K = 0x011C;
	public const int CAN_BAUD_125K = 0x031C;
	public const int CAN_BAUD_100K = 0x432F;
	public const int CAN_BAUD_50K = 0x472F;
	public const int CAN_BAUD_20K = 0x532F;
	public const int CAN_BAUD_10K = 0x672F;
	public const int CAN_BAUD_5K = 0x7F7F;

	// Error Codes
	//
	public const int CAN_OK = 0x0000;
	/// <summary>
	/// Codes are single bits, so one result can hold several at once and is tested with &amp;
	/// rather than ==.
	/// </summary>
	public const int CAN_ERR_XMTFULL = 0x0001;
	public const int CAN_ERR_OVERRUN = 0x0002;
	public const int CAN_ERR_BUSLIGHT = 0x0004;
	public const int CAN_ERR_BUSHEAVY = 0x0008;
	public const int CAN_ERR_BUSOFF = 0x0010;
	public const int CAN_ERR_QRCVEMPTY = 0x0020;
	public const int CAN_ERR_QOVERRUN = 0x0040;
	public const int CAN_ERR_QXMTFULL = 0x0080;
	public const int CAN_ERR_REGTEST = 0x0100;
	public const int CAN_ERR_NOVXD = 0x0200;
	public const int CAN_ERR_RESOURCE = 0x2000;
	public const int CAN_ERR_ILLPARAMTYPE = 0x4000;
	public const int CAN_ERR_ILLPARAMVAL = 0x8000;
	public const int CAN_ERRMASK_ILLHANDLE = 0x1C00;
	/// <summary>
	/// Example: a result of 0x0014 (BUSLIGHT | BUSOFF) &amp; 0x001C is non-zero, so a bus error is
	/// flagged.
	/// </summary>
	public const int CAN_ERR_ANYBUSERR = CAN_ERR_BUSLIGHT | CAN_ERR_BUSHEAVY | CAN_ERR_BUSOFF;


	//***********************************************
	// PcanDll Import of native functions

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_Init" )]
	public static extern UInt32 Init( UInt16 BTR0BTR1, int CANMsgType );

	/// <summary>
	/// Calls bind to the EntryPoint export, not the C# name, and the DLL loads on the first call,
	/// so a missing file or export throws at that call rather than at startup.
	/// </summary>
	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_Close" )]
	public static extern UInt32 Close();

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_Status" )]
	public static extern UInt32 Status();

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_Write" )]
	public static extern UInt32 Write( ref TPCANMsg msg );

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_Read" )]
	public static extern UInt32 Read( out TPCANMsg msg );

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_VersionInfo" )]
	public static extern UInt32 VersionInfo( StringBuilder buffer );

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_SpecialFunktion" )]
	public static extern UInt32 SpecialFunktion( UInt64 distributorcode, UInt32 codenumber );

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_ResetClient" )]
	public static extern UInt32 ResetClient();

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_MsgFilter" )]
	public static extern UInt32 MsgFilter( UInt32 FromID, UInt32 ToID, int Type );

	[DllImport( "PCAN_USB.dll", EntryPoint = "CAN_ResetFilter" )]
	public static extern UInt32 ResetFilter();

	[DllImport( "PCAN_USB.dll", EntryPoint = "SetUSBDeviceNr" )]
	public static extern UInt32 SetUSBDeviceNr( int DevNum );

	[DllImport( "PCAN_USB.dll", EntryPoint = "GetUSBDeviceNr" )]
	public static extern UInt32 GetUSBDeviceNr( out int DevNum );


	//***********************************************
	// Dll-File Handling

	private static String getDllString()
	{
		// IntPtr is 8 bytes only in a 64-bit process, so an x86 build running on 64-bit Windows
		// gets the 32-bit name.
		if ( Marshal.SizeOf( typeof( System.IntPtr ) ) == 8 ) // 64bit or 32bit Windows version
		{
			return "PCAN_USB_64.dll";
		}
		return "PCAN_USB_32.dll";
	}
}
