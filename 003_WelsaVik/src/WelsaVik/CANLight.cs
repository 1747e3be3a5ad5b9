using PCAN_USB;
using Usb2can;

namespace WelsaVik
{
    /* PCAN message type identification*/
        public enum MsgTypes
        {

            /// <summary>
            /// These values are passed as-is as the PCAN MSGTYPE byte. The Canal conversion uses
            /// only EXTENDED and RTR.
            /// </summary>
            MSGTYPE_STANDARD = 0x00,	// Standard Message Frame
	        MSGTYPE_EXTENDED = 0x02,    // Extended Message Frame
	        MSGTYPE_RTR = 0x01,		// Remote Transmission Request Message Frame
	        MSGTYPE_DATA = 0xFB,   // PCAN-VCI Data Message Frame (CAL, CCP, XCP)
	        MSGTYPE_INFO = 0xFD,    // PCAN-VCI Info Message Frame

        }

        // Baudrates, PEAK defines, note that baudrate also can be applied
        // when initializing, pleae se Help within PCAN USB

        public enum Baudrates
        {

            /// <summary>
            /// These are adapter register codes, not bit rates, so they cannot be compared by size.
            /// </summary>
            BAUD_1M = 0x0014,  //   1 MBit/sec
            BAUD_500K = 0x001C,  // 500 kBit/sec
            BAUD_250K = 0x011C,  // 250 kBit/sec
            BAUD_125K = 0x031C,  // 125 kBit/sec
            BAUD_100K = 0x432F,  // 100 kBit/sec

        }

        public class TCLightMsg
        {
            public uint ID;
            public MsgTypes MsgType;
            public byte Len; //Data length
            public byte[] Data;
            public uint sourceAddress;
            public CANResult result;
            //----------------------------------------------------------------

            public TCLightMsg()
            {
                Data = new byte[8]; //You need to manually create a byte array with 8 indexes
            }

            public TCLightMsg(TPCANMsg Msg)
            {
                this.ID = Msg.ID;
                this.MsgType = (MsgTypes)Msg.MSGTYPE;
                this.Len = Msg.LEN;
                // The data array is shared with the source message, not copied. The same applies
                // to the Canal constructor and both conversions.
                this.Data = Msg.DATA;
            }

            public TCLightMsg(CanalMsg Msg)
            {
                this.ID = Msg.id;
                // Flag bit 0 marks an extended frame and bit 1 an RTR frame. If both bits are set,
                // only EXTENDED is kept.
                if ((Msg.flags & 1) == 1)
                    this.MsgType = MsgTypes.MSGTYPE_EXTENDED;
                else if ((Msg.flags & 2) == 2)
                    this.MsgType = MsgTypes.MSGTYPE_RTR;
                else
                    this.MsgType = MsgTypes.MSGTYPE_STANDARD;
                this.Len = Msg.length;
                this.Data = Msg.data;
            }

            public static implicit operator TPCANMsg(TCLightMsg Msg)
            {
                TPCANMsg newMsg;
                newMsg.ID = Msg.ID;
                newMsg.LEN = Msg.Len;
                newMsg.MSGTYPE = (byte)Msg.MsgType;
                newMsg.DATA = Msg.Data;
                return newMsg;
            }

            public static implicit operator CanalMsg(TCLightMsg Msg)
            {
                CanalMsg newMsg = new CanalMsg();
                newMsg.id = Msg.ID;
                newMsg.length = Msg.Len;
                newMsg.data = Msg.Data;
                newMsg.flags = 0;
                // A TCLightMsg can carry only one type, so at most one of these two flags is ever
                // set here.
                if (Msg.MsgType == MsgTypes.MSGTYPE_EXTENDED)
                    newMsg.flags |= 1;
                if (Msg.MsgType == MsgTypes.MSGTYPE_RTR)
                    newMsg.flags |= 2;
                newMsg.obid = 0;
                newMsg.timestamp = 0;
                return newMsg;
            }
        }

}
