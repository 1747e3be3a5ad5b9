using System;

using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke wrapper over usb2can.dll; Open returns a handle that every other call takes.
/// </summary>
public class Usb2can{

	/// <summary>
	/// Pack = 1 keeps the fields back to back, so the layout must match the driver's struct field
	/// for field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]

	public struct CanalMsg{
		public uint  flags;     // Description used by driver
    	public uint  obid;    	// Used by driver to keep track of CAN messages
    	public uint  id;
    	public byte  length;    // Lehgth of data
    	/// <summary>
    	/// data must be an 8-byte array before Send, whatever length says.
    	/// </summary>
    	[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
    	public byte[] data;
    	public uint  timestamp; // Relative time stamp for received CAN messages (us resolution) 
	}

	[StructLayout( LayoutKind.Sequential, Pack = 1)]

	public struct CanalStatus{
		public uint status;  	// The CAN channel status
    	public uint lastErrorCode;   	// The last error code
    	public uint lastErrorSubCode;   // The subsubsystem that caused the last error
    	/// <summary>
    	/// ByValTStr marshals at most 80 characters, counting the terminator, so longer driver
    	/// messages are cut.
    	/// </summary>
    	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
    	public string lastErrorStr;  	// Last error string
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

	// Error Codes
	//
	public const int CAN_OK = 0x0000;	
	//***********************************************
	// Usb2can DLL Import

	[DllImport("usb2can.dll", EntryPoint="CanalOpen")]
	public static extern int Open(string ConfgiStr, UInt32 Flags);

	[DllImport("usb2can.dll", EntryPoint="CanalClose")]
	public static extern Int16 Close(int Handle);

	[DllImport("usb2can.dll", EntryPoint="CanalSend")]
	public static extern Int16 Send(int Handle, ref CanalMsg msg);

	/// <summary>
	/// BlockingSend and BlockingReceive wait up to timeout for the driver instead of returning at
	/// once.
	/// </summary>
	[DllImport("usb2can.dll", EntryPoint="CanalBlockingSend")]
	public static extern Int16 BlockingSend(int Handle, ref CanalMsg msg, UInt32 timeout);

	[DllImport("usb2can.dll", EntryPoint="CanalReceive")]
	public static extern Int16 Receive(int Handle, out CanalMsg msg);

	[DllImport("usb2can.dll", EntryPoint="CanalBlockingReceive")]
	public static extern Int16 BlockingReceive(int Handle, out CanalMsg msg, UInt32 timeout);

	[DllImport("usb2can.dll", EntryPoint="CanalDataAvailable")]
	public static extern Int16 DataAvailable(int Handle);

	[DllImport("usb2can.dll", EntryPoint="CanalGetStatus")]
	public static extern Int32 GetStatus(int Handle, out CanalStatus status);
}
