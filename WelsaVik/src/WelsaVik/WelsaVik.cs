using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using SifManagement;
using System.IO.Ports;

namespace WelsaVik
{
    public enum HardwareType
    {
        /// <summary>
        /// The numbers are explicit, so reordering the members leaves them unchanged.
        /// </summary>
        PCAN = 6,
        USB2CAN = 1
    }

    /// <summary>
    /// Under Flags, HasFlag(MSGTYPE_STANDARD) is true for every value because STANDARD is zero.
    /// CANBUSERROR (0xff) contains the RTR, EXTENDED and STATUS bits.
    /// </summary>
    [Flags]
    public enum MsgTypes
    {
        MSGTYPE_STANDARD = 0x00,
        MSGTYPE_RTR = 0x01,
        MSGTYPE_EXTENDED = 0x02,
        MSGTYPE_STATUS = 0x80,
        MSGTYPE_CANBUSERROR = 0xff
        }

    /// <summary>
    /// Defines whether 11 bit or 29 bit IDs are intended.
    /// </summary>
    public enum FramesType
    {
        /// <summary>
        /// Standard, 11 bit IDs
        /// </summary>
        INIT_TYPE_ST = 0x00,        
        /// <summary>
        /// Extended, 29 bit IDs
        /// </summary>
        INIT_TYPE_EX = 0x01,        
    }

	public enum MaxIDValues
	{
		MAX_STANDARD_ID = 0x7FF,
		MAX_EXTENDED_ID = 0x1FFFFFFF
	}

    public enum WhatHappened
    {
        ADDED,
        REMOVED,
        CHANGED
    }
}
