/*
 * Builds the CAN frames sent to devices and writes them through CANLight on the hardware held in
 * currentHw. Standard-ID frames carry a device ID's low 48 bits, a firmware version, a firmware
 * address range, a baud code, or up to 8 bytes taken from a byte list. Extended-ID frames carry
 * fixed payloads or the current UTC time. Device IDs, versions and addresses go out most
 * significant byte first, while the baud code and the time fields keep BitConverter's order. Every
 * builder starts from a fresh TCLightMsg, so data bytes it does not set are zero.
 */
using System;
using System.Collections.Generic;
using static WelsaVik.TCLightMsg;

namespace WelsaVik
{
    class SLink
    {
        //Standard messages
        public static Baudrates defaultBaudRate = Baudrates.BAUD_250K;
        /// <summary>
        /// Must name the same hardware that was passed to CANLight.Init, because every frame sent
        /// through TransmitMessage goes to this adapter.
        /// </summary>
        public static HardwareType currentHw = HardwareType.PCAN;
        public const uint ID_SELECT_NODE = 0x000;
        public const uint ID_PROG_START = 0x001;
        public const uint ID_PROG_DATA = 0x002;
        public const uint ID_SEARCH_NETWORK = 0x003;
        public const uint ID_UPGRADE = 0x004;
        public const uint ID_NODE_READY = 0x005;
        public const uint ID_BOOT_FW = 0x006;
        public const uint ID_ERROR = 0x007;

        // Device information messages
        public const uint ID_DEVICE_CONFIG_STRING = 0x7E0;
        public const uint ID_PRODUCT_NAME_STRING = 0x7E1;
        public const uint ID_SERIAL_NUMBER_STRING = 0x7E2;
        public const uint ID_CHANGE_BAUD = 0x7F0;
        public const uint ID_SUPPORTED_BAUD_RATE = 0x7F1;
        public const uint ID_DATA_PACKAGE = 0x7F3;

        // Device information response messages
        public const uint ID_DEVICE_CONFIG_STRING_RETURN = 0xFFE000;
        public const uint ID_PRODUCT_NAME_STRING_RETURN = 0xFFE100;
        public const uint ID_SERIAL_NUMBER_STRING_RETURN = 0xFFE200;
        public const uint ID_DEVICE_INFO_RETURN = 0xFFE300;

        public const byte COMMUNICATION_OPENED = 1;
        public const byte COMMUNICATION_CLOSED = 0;

        //Program start acknowledge
        public const byte PROG_START_ACK = 0x00;
        public const byte PROG_START_NACK = 0xFF;

        public const byte END_OF_TRANSFER = 0x00;
        public const byte NEW_DATA_EXPECTED = 0x02;

        const uint HIGHEST_PRIORITY = 0x08000000;
        const uint PROGRAMMER_SRC_ADDRESS = 0xF0;

        public static void TransmitMessage(TCLightMsg msg)
        {
            CANLight.Write(currentHw, msg);
        }

        /// <summary>
        /// Same ID and payload as MainSwitchOffMessage except Data[3], which is 0xF1 here and 0xF0
        /// there.
        /// </summary>
        public static TCLightMsg MainSwitchOnMessage()
        {
            TCLightMsg msg = new TCLightMsg();
            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 0x8FF02F0;
            msg.Data[0] = 0x32;
            msg.Data[1] = 0x99;
            msg.Data[2] = 1;
            msg.Data[3] = 0xF1;
            msg.Data[4] = 0xFF;
            msg.Data[5] = 0x00;
            msg.Data[6] = 0x00;
            msg.Data[7] = 0x00;

            return msg;
        }

        /// <summary>
        /// Fixed 8-byte extended frame that shares its first two data bytes with the main switch
        /// frames.
        /// </summary>
        public static TCLightMsg PCUChannelControl()
        {
            TCLightMsg msg = new TCLightMsg();
            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 0x8FF16F0;


            msg.ID = 0x8FF16F0;
            msg.Data[0] = 0x32;
            msg.Data[1] = 0x99;
            msg.Data[2] = 0xFF;
            msg.Data[3] = 0xFF;
            msg.Data[4] = 0x00;
            msg.Data[5] = 0x00;
            msg.Data[6] = 0x00;
            msg.Data[7] = 0x00;

            return msg;
        }

        public static TCLightMsg SystemTimeMessage()
        {
            var msg = new TCLightMsg();
            TimeSpan t = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            // Whole days since the Unix epoch, truncated; only the two low bytes of this count
            // reach the frame.
            uint days = (uint)t.TotalDays;

            // Time of day is cut to whole seconds before scaling, so the field steps by 10000. Its
            // largest value, 86399 × 10000 = 863,990,000, fits in a uint.
            uint day_time = (uint)DateTime.UtcNow.TimeOfDay.TotalSeconds * 10000; //UTC time since midnight in seconds * 10000

            // BitConverter uses host byte order, least significant first on little-endian
            // machines. Example: days 20000 (0x4E20) puts 0x20 in Data[2] and 0x4E in Data[3].
            byte[] sdom = BitConverter.GetBytes(days);
            byte[] sdot = BitConverter.GetBytes(day_time);


            //MESSAGE FORMAT
            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 0xDF010F0;
            msg.Data[0] = 0x0;
            msg.Data[1] = 0xF5;
            msg.Data[2] = sdom[0];
            msg.Data[3] = sdom[1];
            msg.Data[4] = sdot[0];
            msg.Data[5] = sdot[1];
            msg.Data[6] = sdot[2];
            msg.Data[7] = sdot[3];

            return msg;
        }

        public static TCLightMsg MainSwitchOffMessage()
        {
            TCLightMsg msg = new TCLightMsg();
            
            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 0x8FF02F0;
            msg.Data[0] = 0x32;
            msg.Data[1] = 0x99;
            msg.Data[2] = 1;
            msg.Data[3] = 0xF0;
            msg.Data[4] = 0xFF;
            msg.Data[5] = 0x00;
            msg.Data[6] = 0x00;
            msg.Data[7] = 0x00;
            
            return msg;
        }
        
        /**
        * Creates an error message
        */
        public static TCLightMsg ErrorMessage(ulong deviceId)
        {
            TCLightMsg msg = new TCLightMsg();
            // On a little-endian host BitConverter gives eight bytes, least significant first.
            // Reversing the first six and copying them sends the low 48 bits most significant
            // first and drops the top two bytes. Example: 0x112233445566 becomes 11 22 33 44 55 66
            // in Data[0..5].
            byte[] devId = BitConverter.GetBytes(deviceId);
            Array.Reverse(devId, 0, 6);
            Array.Copy(devId, 0, msg.Data, 0, 6);

            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.Len = 6;
            msg.ID = ID_ERROR;

            return msg;
        }

        public static TCLightMsg SearchMessage()
        {
            // Zero-length frame: Data still holds the constructor's 8 zero bytes, but none of them
            // are sent.
            return new TCLightMsg { MsgType = MsgTypes.MSGTYPE_STANDARD, ID = ID_SEARCH_NETWORK, Len = 0 };
        }

        /**
        * Creates an upgrade message
        */
        public static TCLightMsg UpgradeMessage(ulong deviceId)
        {
            TCLightMsg msg = new TCLightMsg();
            // Uses the same 48-bit, most-significant-first device ID layout as ErrorMessage, sent
            // under ID_UPGRADE.
            byte[] devId = BitConverter.GetBytes(deviceId);
            Array.Reverse(devId, 0, 6);
            Array.Copy(devId, 0, msg.Data, 0, 6);

            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.Len = 6;
            msg.ID = ID_UPGRADE;

            return msg;
        }

        /// <summary>
        /// Returns how many bytes went out, so the caller can add it to dataPos. A return of 0
        /// means dataPos was already at or past the end of data.
        /// </summary>
        public static uint TransmitDataMsg(List<byte> data, uint dataPos)
        {
            var msg = DataMessage(data, dataPos);
            TransmitMessage(msg);
            return msg.Len;
        }

        public static TCLightMsg DataMessage(List<byte> data, uint dataPos)
        {
            TCLightMsg msg = new TCLightMsg();
            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.ID = ID_PROG_DATA;

            byte Len = 0;
            // Copies at most 8 bytes starting at dataPos. Example: with 20 bytes and dataPos 16,
            // four bytes are copied and Len becomes 4.
            for (Len = 0; Len < 8 && (dataPos + Len) < (ulong)data.Count; Len++)
            {
                msg.Data[Len] = data[(int)(dataPos + Len)];
            }

            msg.Len = Len;
            return msg;
        }

        /**
        * Creates a selectNode-message for the device. This is needed before an upgrade can start.
        * It enables the following messages to be received by the UC3
        * MUST use the upgradeMessage first!!
        */
        public static TCLightMsg SelectNodeMessage(ulong deviceId, ushort firmwareVersion)
        {
            TCLightMsg msg = new TCLightMsg();
            byte[] devId = BitConverter.GetBytes(deviceId);
            byte[] fwVer = new byte[2];
            fwVer = BitConverter.GetBytes(firmwareVersion);
            // Puts the device ID in Data[0..5] as ErrorMessage does, then the 16-bit firmware
            // version most significant first in Data[6..7]: version 0x0102 gives 01 02.
            Array.Reverse(devId, 0, 6);
            Array.Reverse(fwVer, 0, 2);
            Array.Copy(devId, 0, msg.Data, 0, 6);
            Array.Copy(fwVer, 0, msg.Data, 6, 2);
            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.Len = 8;
            msg.ID = ID_SELECT_NODE;

            return msg;
        }


        /**
        * Creates a Program Start message for the device
        */
        public static TCLightMsg ProgramStartMessage(ImageData firmwareData)
        {
            TCLightMsg msg = new TCLightMsg();
            byte[] data = new byte[4];
            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.ID = ID_PROG_START;
            msg.Len = 8;
            // Each address is converted and fully reversed so its most significant byte comes
            // first, and the first four bytes are used. A 32-bit begin address 0x00012000 becomes
            // 00 01 20 00; the end address fills Data[4..7] the same way.
            data = BitConverter.GetBytes(firmwareData.beginAddress);
            Array.Reverse(data);
            msg.Data[0] = data[0];
            msg.Data[1] = data[1];
            msg.Data[2] = data[2];
            msg.Data[3] = data[3];
            data = BitConverter.GetBytes(firmwareData.endAddress);
            Array.Reverse(data);
            msg.Data[4] = data[0];
            msg.Data[5] = data[1];
            msg.Data[6] = data[2];
            msg.Data[7] = data[3];

            return msg;
        }

        /**
        * Creates a message to change the current baudrate - 
        * when this message has been sent the computer has to change baudrate
        * also on the PCAN USB-stick
        */
        public static TCLightMsg ChangeBaudrateMessage(ushort baudRate)
        {
            TCLightMsg msg = new TCLightMsg();
            byte[] data = new byte[2];

            msg.MsgType = MsgTypes.MSGTYPE_STANDARD;
            msg.ID = ID_CHANGE_BAUD;
            msg.Len = 8;
            // Unlike the device ID, the baud code is not reversed: its two bytes go out in
            // BitConverter's order, followed by six zero bytes that make up an 8-byte frame.
            data = BitConverter.GetBytes(baudRate);

            msg.Data[0] = data[0];
            msg.Data[1] = data[1];
            msg.Data[2] = 0x00;
            msg.Data[3] = 0x00;
            msg.Data[4] = 0x00;
            msg.Data[5] = 0x00;
            msg.Data[6] = 0x00;
            msg.Data[7] = 0x00;

            return msg;
        }


        /// <summary>
        /// Copies data[3], data[4] and data[5] into a 3-byte request, so data needs at least six
        /// elements or indexing throws IndexOutOfRangeException. The product name and serial number
        /// requests below do the same under their own IDs.
        /// </summary>
        public static TCLightMsg RequestDeviceStringMessage(byte[] data)
        {
            TCLightMsg msg = new TCLightMsg { MsgType = MsgTypes.MSGTYPE_STANDARD, ID = ID_DEVICE_CONFIG_STRING, Len = 3 };
            msg.Data[0] = data[3];
            msg.Data[1] = data[4];
            msg.Data[2] = data[5];
            return msg;
        }

        public static TCLightMsg RequestProductNameMessage(byte[] data)
        {
            TCLightMsg msg = new TCLightMsg { MsgType = MsgTypes.MSGTYPE_STANDARD, ID = ID_PRODUCT_NAME_STRING, Len = 3 };
            msg.Data[0] = data[3];
            msg.Data[1] = data[4];
            msg.Data[2] = data[5];
            return msg;
        }

        public static TCLightMsg RequestSerialNumberMessage(byte[] data)
        {

            TCLightMsg msg = new TCLightMsg { MsgType = MsgTypes.MSGTYPE_STANDARD, ID = ID_SERIAL_NUMBER_STRING, Len = 3 };
            msg.Data[0] = data[3];
            msg.Data[1] = data[4];
            msg.Data[2] = data[5];
            return msg;
        }
    }

}
