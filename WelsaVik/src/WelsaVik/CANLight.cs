/*
 * Wraps two CAN adapter libraries, PCAN-USB and USB2CAN, behind one static API, and callers choose
 * between them with a HardwareType argument on every call. TCLightMsg is the shared frame type: it
 * converts implicitly into each library's frame struct on the way out and is built from them on
 * the way in. Init must run first for the chosen hardware. For USB2CAN, Init keeps the opened
 * handle in a static field that Close, Write and BlockingRead reuse. Each library's status codes
 * are folded into the one CANResult enum.
 */
using static PCAN_USB;
using static Usb2can;
using System;

namespace WelsaVik
{

        // Baudrates, PEAK defines, note that baudrate also can be applied
        // when initializing, pleae se Help within PCAN USB

        public enum Baudrates
        {

            BAUD_1M = 0x0014,  //   1 MBit/sec
            BAUD_500K = 0x001C,  // 500 kBit/sec
            BAUD_250K = 0x011C,  // 250 kBit/sec
            BAUD_125K = 0x031C,  // 125 kBit/sec
            BAUD_100K = 0x432F,  // 100 kBit/sec
            BAUD_2M = 0x0001,  //   2 MBit/sec, no PCAN-USB code: such an adapter refuses it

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

            /// <summary>
            /// Takes ID, type, length and data straight from a PCAN frame; MSGTYPE's number is
            /// reused unchanged as the MsgTypes value.
            /// </summary>
            public TCLightMsg(TPCANMsg Msg)
            {
                this.ID = Msg.ID;
                this.MsgType = (MsgTypes)Msg.MSGTYPE;
                this.Len = Msg.LEN;
                this.Data = Msg.DATA;
            }

            public TCLightMsg(CanalMsg Msg)
            {
                this.ID = Msg.id;
                // CANAL flag bit 0 marks an extended ID and bit 1 a remote frame. Bit 0 is tested
                // first, so flags 3 yields MSGTYPE_EXTENDED and the RTR bit is dropped.
                if ((Msg.flags & 1) == 1)
                    this.MsgType = MsgTypes.MSGTYPE_EXTENDED;
                else if ((Msg.flags & 2) == 2)
                    this.MsgType = MsgTypes.MSGTYPE_RTR;
                else
                    this.MsgType = MsgTypes.MSGTYPE_STANDARD;
                this.Len = Msg.length;
                this.Data = Msg.data;
            }

            /// <summary>
            /// Builds the PCAN struct field by field, narrowing the MsgTypes value to the byte PCAN
            /// expects.
            /// </summary>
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
                // Flags start at zero and get at most one bit, since MsgType holds a single value:
                // extended sets 1, RTR sets 2 and standard leaves 0. obid and timestamp are
                // zeroed.
                newMsg.flags = 0;
                if (Msg.MsgType == MsgTypes.MSGTYPE_EXTENDED)
                    newMsg.flags |= 1;
                if (Msg.MsgType == MsgTypes.MSGTYPE_RTR)
                    newMsg.flags |= 2;
                newMsg.obid = 0;
                newMsg.timestamp = 0;
                return newMsg;
            }
        }

        /// <summary>
        /// Result of a CANLight call; the values mirror PCAN_USB's CAN_OK and CAN_ERR_* codes.
        /// </summary>
        public enum CANResult
        {
            OK = PCAN_USB.CAN_OK,
            ERR_XMTFULL = PCAN_USB.CAN_ERR_XMTFULL,
            ERR_ANYBUSERR = PCAN_USB.CAN_ERR_ANYBUSERR,
            ERR_QRCVEMPTY = PCAN_USB.CAN_ERR_QRCVEMPTY,
            ERR_NOVXD = PCAN_USB.CAN_ERR_NOVXD,
            ERR_ILLHANDLE = PCAN_USB.CAN_ERRMASK_ILLHANDLE,
            ERR_ILLPARAMVAL = PCAN_USB.CAN_ERR_ILLPARAMVAL
        }

        public enum MesageErrors
        {
            MSGERROR_EMPTY = 1
        }

        /// <summary>
        /// One front end over both dongles: PCAN-USB (PCAN_USB.dll) and USB2CAN (usb2can.dll).
        /// </summary>
        public static class CANLight
        {
            /// <summary>
            /// Handle returned by Usb2can.Open, 0 until Init succeeds on USB2CAN. A later Init
            /// replaces it, so only one USB2CAN adapter is addressed at a time.
            /// </summary>
            private static int usb2canHandle;

            /// <summary>
            /// PCAN receives the Baudrates value itself as its ushort timing code, and frames as an
            /// int. USB2CAN gets a kbit/s number from Kbps instead: BAUD_500K opens it with ";500".
            /// </summary>
            public static CANResult Init(HardwareType hw, Baudrates baudrate, FramesType frames)
            {
                try
                {
                    if (hw == HardwareType.PCAN)
                        return FromPcan(PCAN_USB.Init((ushort)baudrate, (int)frames));
                    // The CANAL configuration string is "serial;bit rate in kbit/s"; an empty
                    // serial takes the first adapter.
                    int handle = Usb2can.Open(";" + Kbps(baudrate), 0);
                    // Open gives a positive handle on success; zero or negative is reported as
                    // ERR_NOVXD, the same result as a missing driver DLL.
                    if (handle <= 0)
                        return CANResult.ERR_NOVXD;
                    usb2canHandle = handle;
                    return CANResult.OK;
                }
                catch (DllNotFoundException)
                {
                    // Only Init catches a missing native DLL; Close, Write and BlockingRead let
                    // DllNotFoundException propagate.
                    return CANResult.ERR_NOVXD;
                }
            }

            public static CANResult Close(HardwareType hw)
            {
                if (hw == HardwareType.PCAN)
                    return FromPcan(PCAN_USB.Close());
                return FromUsb2can(Usb2can.Close(usb2canHandle));
            }

            public static CANResult Write(HardwareType hw, TCLightMsg msg)
            {
                if (hw == HardwareType.PCAN)
                {
                    TPCANMsg pcanMsg = msg;
                    return FromPcan(PCAN_USB.Write(ref pcanMsg));
                }
                CanalMsg canalMsg = msg;
                return FromUsb2can(Usb2can.Send(usb2canHandle, ref canalMsg));
            }

            /// <summary>
            /// Waits up to timeout ms for one frame. When none came, msg is still an empty message
            /// with 8 data bytes.
            /// </summary>
            public static CANResult BlockingRead(HardwareType hw, out TCLightMsg msg, uint timeout)
            {
                CANResult result;
                if (hw == HardwareType.PCAN)
                {
                    // PCAN-USB has no blocking read, so the queue is polled until the timeout.
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    TPCANMsg pcanMsg;
                    // The loop ends on any result other than an empty queue, or once timeout ms
                    // have passed. Example: timeout 0 makes exactly one Read and no sleep. On
                    // timeout the result stays ERR_QRCVEMPTY, matching what USB2CAN reports
                    // through ERR_TIMEOUT.
                    while ((result = FromPcan(PCAN_USB.Read(out pcanMsg))) == CANResult.ERR_QRCVEMPTY && watch.ElapsedMilliseconds < timeout)
                        System.Threading.Thread.Sleep(1);
                    // Any result other than OK, not only a timeout, yields the blank message, so
                    // msg is never null.
                    msg = result == CANResult.OK ? new TCLightMsg(pcanMsg) : new TCLightMsg();
                    return result;
                }
                CanalMsg canalMsg;
                result = FromUsb2can(Usb2can.BlockingReceive(usb2canHandle, out canalMsg, timeout));
                msg = result == CANResult.OK ? new TCLightMsg(canalMsg) : new TCLightMsg();
                return result;
            }

            /// <summary>
            /// Maps each Baudrates member to kbit/s for the CANAL configuration string. BAUD_250K
            /// has no case and takes the default 250.
            /// </summary>
            private static int Kbps(Baudrates baudrate)
            {
                switch (baudrate)
                {
                    case Baudrates.BAUD_2M: return 2000;
                    case Baudrates.BAUD_1M: return 1000;
                    case Baudrates.BAUD_500K: return 500;
                    case Baudrates.BAUD_125K: return 125;
                    case Baudrates.BAUD_100K: return 100;
                    default: return 250;
                }
            }

            /// <summary>
            /// Statuses are bit masks tested in a fixed order, so the first match wins: a status
            /// with both the empty-queue bit and a bus-error bit becomes ERR_QRCVEMPTY. Both
            /// transmit-full bits map to ERR_XMTFULL and both illegal-parameter bits to
            /// ERR_ILLPARAMVAL. A nonzero status with none of these bits becomes ERR_NOVXD.
            /// </summary>
            private static CANResult FromPcan(uint status)
            {
                if (status == PCAN_USB.CAN_OK)
                    return CANResult.OK;
                if ((status & PCAN_USB.CAN_ERR_QRCVEMPTY) != 0)
                    return CANResult.ERR_QRCVEMPTY;
                if ((status & PCAN_USB.CAN_ERR_ANYBUSERR) != 0)
                    return CANResult.ERR_ANYBUSERR;
                if ((status & (PCAN_USB.CAN_ERR_XMTFULL | PCAN_USB.CAN_ERR_QXMTFULL)) != 0)
                    return CANResult.ERR_XMTFULL;
                if ((status & PCAN_USB.CAN_ERRMASK_ILLHANDLE) != 0)
                    return CANResult.ERR_ILLHANDLE;
                if ((status & (PCAN_USB.CAN_ERR_ILLPARAMVAL | PCAN_USB.CAN_ERR_ILLPARAMTYPE)) != 0)
                    return CANResult.ERR_ILLPARAMVAL;
                return CANResult.ERR_NOVXD;
            }

            /// <summary>
            /// USB2CAN codes are compared as exact values, not masks. An empty FIFO, an empty
            /// receive queue and a timeout all read as ERR_QRCVEMPTY, so BlockingRead's callers see
            /// the same result from either adapter; unlisted codes become ERR_NOVXD.
            /// </summary>
            private static CANResult FromUsb2can(int status)
            {
                switch ((EUsb2CanErrors)status)
                {
                    case EUsb2CanErrors.ERR_OK: return CANResult.OK;
                    case EUsb2CanErrors.ERR_FIFO_EMPTY:
                    case EUsb2CanErrors.ERR_RCV_EMPTY:
                    case EUsb2CanErrors.ERR_TIMEOUT: return CANResult.ERR_QRCVEMPTY;
                    case EUsb2CanErrors.ERR_BUS_OFF:
                    case EUsb2CanErrors.ERR_BUS_LIGHT:
                    case EUsb2CanErrors.ERR_BUS_HEAVY: return CANResult.ERR_ANYBUSERR;
                    case EUsb2CanErrors.ERR_FIFO_FULL:
                    case EUsb2CanErrors.ERR_TRM_FULL: return CANResult.ERR_XMTFULL;
                    case EUsb2CanErrors.ERR_INVALID_CHANNEL: return CANResult.ERR_ILLHANDLE;
                    case EUsb2CanErrors.ERR_BAUDRATE: return CANResult.ERR_ILLPARAMVAL;
                    default: return CANResult.ERR_NOVXD;
                }
            }
        }

}
