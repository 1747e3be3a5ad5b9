/*
 * Reassembles incoming multi-frame CAN fast packets for each CAN ID, and builds and sends outgoing
 * ones. SetPGNsToReceive must run first: it fills the static PGN filter and creates the per-ID
 * state list, with a placeholder entry at index 0. Each received frame goes through
 * handleReceivedMsg. That method lets checkForNewCANID add an entry for a new ID whose PGN is in
 * the filter, copies the frame's bytes into that entry, and returns a copy of it, flagged
 * packet_ok once all frames have arrived. The send methods lay out fields frame by frame in one
 * reused message, hand each frame to Upgrade.TransmitCanMsg, and share the sequence_number
 * counter.
 */
using System;        
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using WelsaVik;
using System.Linq;

namespace Dorlavio
{
    class CanHandleFastPacket
    {
        //fastpacket                       
        #region FastpacketDefine

        public byte sequence_number;
        /// <summary>
        /// Every send method rewrites frame_count and number_of_bytes, and sequence_number advances
        /// by 0x20 per sent packet, so all outgoing fast packets, whatever their PGN, share one
        /// 3-bit sequence counter in bits 5 to 7.
        /// </summary>
        public byte frame_count;
        public byte number_of_bytes;

        //PGN Numbers for received packages
        public const uint PGN130816 = 33488896;
        public const uint PGN130817 = 33489152;
        public const uint PGN130821 = 33490176;
        public const uint PGN130822 = 33490432;
        public const uint PGN130823 = 33490688;
        public const uint PGN130824 = 33490944;
        public const uint PGN130825 = 33491200;
        public const uint PGN130819 = 33489664;
        /// <summary>
        /// The constants above equal the PGN times 256 (for example 130816 * 256 = 33488896), the
        /// form checkForNewCANID compares a masked ID with. These two are complete identifiers, set
        /// as msg.ID when sending.
        /// </summary>
        public const uint PGN130820 = 503252208;
        public const uint PGN126993 = 502272496;

        public const uint PGN59904_ISOREQUEST = 418054128;
     
        /// <summary>
        /// Reassembly state for one CAN ID. handleReceivedMsg returns this struct by value, so
        /// changes a caller makes to the returned copy do not reach the list.
        /// </summary>
        public struct FastPacketData
        {
            public uint ID;
            public int sequence_number;
            /// <summary>
            /// number_of_msg_to_read is the frame count expected, derived from the byte count in
            /// the first frame. msg_read counts frames accepted so far with the matching sequence
            /// number.
            /// </summary>
            public int number_of_msg_to_read;
            public int msg_read;
            /// <summary>
            /// The first frame sizes data to the announced byte count; it stays null for an entry
            /// that has not yet seen a first frame.
            /// </summary>
            public Byte[] data;
            /// <summary>
            /// packet_ok is true only on the copy returned for the frame that completed the packet.
            /// last_packet_ok records whether the stored entry was flagged complete when the next
            /// first frame arrived.
            /// </summary>
            public bool packet_ok;
            public bool last_packet_ok;
            public uint source_address;
        }
        /// <summary>
        /// Created by SetPGNsToReceive. Index 0 holds a placeholder with ID 0, and each other entry
        /// belongs to one full CAN ID, so the same PGN from different source addresses is tracked
        /// separately.
        /// </summary>
        private List<FastPacketData> fast_packet_data; //list for each source address


        /// <summary>
        /// Counter for the heartbeat sequence byte, kept apart from the fast packet
        /// sequence_number.
        /// </summary>
        private Byte hartbeatSequenceCounter;

        #endregion
        #region FastPacketList
        //PGN list
        private static uint[] PGNList;

        //fast_packet types
        public const ushort MESSAGE_TYPE_REQUEST_REGISTER = 0;
        /// <summary>
        /// These values go into the low nibble of byte 5 of the PGN130819 first frame; only
        /// MESSAGE_TYPE_SET_REGISTER adds a second frame carrying the register value.
        /// </summary>
        public const ushort MESSAGE_TYPE_ACK = 1;
        public const ushort MESSAGE_TYPE_SET_REGISTER = 2;
        public const ushort MESSAGE_TYPE_NACK_REGISTER = 3;
        public const ushort MESSAGE_TYPE_NACK_OUT_OF_RANGE = 4;

        #endregion
        #region constructor
        /// <summary>
        /// Init Variables for fastpacket handling
        /// </summary>
        public CanHandleFastPacket()
        {
            // Since the counter starts at 0 and each sender adds 0x20 before use, the first packet
            // sent uses sequence 0x20.
            sequence_number = 0x00;
            hartbeatSequenceCounter = 0x00;
        }

        #endregion
        #region HandleFastPacketFunctionss
        /// <summary>
        /// Clears the fastpacket list containing PGN information, keeping the placeholder entry
        /// with ID 0 that handleReceivedMsg returns for untracked frames
        /// </summary>
        public void ClearFastpacketList()
        {
            // Drops the partial reassembly state of every ID while the PGN filter stays, so
            // entries are added again as frames arrive. SetPGNsToReceive must have run, since it
            // creates the list.
            fast_packet_data.Clear();
            fast_packet_data.Add(new FastPacketData());
        }

        /// <summary>
        /// Handles Received FastPacket messages
        /// </summary>
        /// <param name="msg">received CAN frame</param>
        /// <returns>the packet state for the frame's CAN ID</returns>
        public FastPacketData handleReceivedMsg(TCLightMsg msg)
        {
            uint msgID = msg.ID;
            uint source;
            int i;

            try
            {
                // The low 8 bits of the 29-bit identifier are the sender's source address.
                source = msg.ID & 0xFF;
                // Byte 0 of a fast packet frame holds the sequence counter in bits 5 to 7 and the
                // frame number in bits 0 to 4; for example, 0x42 gives sequence 2, frame 2.
                int fast_packet_sequence_no = (msg.Data[0] & 0xE0) >> 5;
                int fast_packet_frame_number = (msg.Data[0] & 0x1F);
                int num_of_msg_to_read = 0;

                //check new ID should be added to list
                checkForNewCANID(msg.ID);

             
                // Only frame 0 carries the total payload byte count, in byte 1.
                if (fast_packet_frame_number == 0x00)
                {
                    num_of_msg_to_read = msg.Data[1];
                }

                // Looks up the entry for the full CAN ID. If checkForNewCANID added none because
                // the PGN is not in the filter, nothing matches and the placeholder at index 0 is
                // returned.
                for (i=0;i<fast_packet_data.Count;i++)
                {
                    // package is a copy of the struct, so its changes reach the list only through
                    // the write-back below.
                    var package = fast_packet_data[i];
                    package.packet_ok = false; //Need to check individual settings first

                    if (msgID == package.ID)
                    {                       
                        // The branches for later frames test data.Length. Before any first frame
                        // for this ID, data is still null, so that test throws and the catch
                        // returns the placeholder.
                        if (fast_packet_frame_number == 0x00) //first message
                        {
                            package.sequence_number = fast_packet_sequence_no;

                            // Frame 0 holds 6 payload bytes and each later frame 7, so the frame
                            // count is count/7 + 1. For 14 bytes that is 14/7 + 1 = 3 frames (6 +
                            // 7 + 1 bytes); for 13 it is 2. Counts up to 6 fit in frame 0 alone.
                            if (num_of_msg_to_read > 6)
                            {
                                package.number_of_msg_to_read = (num_of_msg_to_read / 7) + 1;
                            }
                            else
                            {
                                package.number_of_msg_to_read = 0x01;
                            }

                            package.data = new Byte[num_of_msg_to_read];
                            package.msg_read = 0x01;

                            // packet_ok was cleared at the top of the loop, so the state of
                            // the previous message is read from the stored entry.
                            if (fast_packet_data[i].packet_ok)
                            {
                                package.last_packet_ok = true;
                            }
                            else
                            {
                                package.last_packet_ok = false;
                            }

                            //Copy data
                            for (int k = 0x02; k < msg.Data.Length; k++)
                            {
                                // Bytes 2 onward go to data[0..5], limited to the announced
                                // length, so a 4-byte packet copies only frame bytes 2 to 5.
                                if (k < (package.data.Length + 2))
                                {
                                    package.data[k - 0x02] = msg.Data[k];
                                }
                            }

                            // A count of 0 gives an empty data array and one expected frame, so
                            // such a packet is complete at once.
                            if (package.msg_read == package.number_of_msg_to_read) //only 1 msg received
                            {
                                package.packet_ok = true;
                            }

                        }

                        else if ((fast_packet_frame_number == 0x01)&&(package.data.Length != 0)) //Second message
                        {
                            // A frame whose sequence number differs from the one stored by the
                            // last first frame belongs to another packet. It is not counted, and
                            // the partial data stays as it was.
                            if (package.sequence_number == fast_packet_sequence_no) //subsequent frame
                            {
                                package.msg_read++;

                                //Copy data, second package has index 1 in data array
                                for (int k = 0x01; k < msg.Data.Length; k++)
                                {
                                    // Frame 1 fills data[6..12]: the index is 1*6 + k - 1 for k =
                                    // 1 to 7, right after the 6 bytes of frame 0, and writes past
                                    // the announced length are dropped.
                                    if (((fast_packet_frame_number * 6) + (k-1)) < package.data.Length)
                                    {
                                        package.data[(fast_packet_frame_number * 6) + k - 0x01] = msg.Data[k];
                                    }
                                }

                                // Completion is judged by how many frames were counted, not by
                                // which frame numbers arrived.
                                if (package.msg_read == package.number_of_msg_to_read)
                                {
                                    package.packet_ok = true;
                                }
                            }
                            else
                            {
                                //Conflict in Package try to use next package
                                package.packet_ok = false;
                            }

                        }
                        else if(package.data.Length != 0)//Subsequent messages
                        {
                            if (package.sequence_number == fast_packet_sequence_no)
                            {
                                package.msg_read++;

                                //Copy data, second package has index 1 in data array
                                for (int k = 0x01; k < msg.Data.Length; k++)
                                {
                                    // Frame n (2 or more) fills data[7n - 1 .. 7n + 5]; for
                                    // example, frame 2 fills data[13..19], continuing where frame
                                    // 1 stopped.
                                    if (((fast_packet_frame_number * 7) + k - 0x02) < package.data.Length)
                                    {
                                        package.data[(fast_packet_frame_number * 7) + k - 0x02] = msg.Data[k];
                                    }
                                }

                                if (package.msg_read == package.number_of_msg_to_read)
                                {
                                    package.packet_ok = true;
                                }
                            }
                            else
                            {
                                //Conflict in Package try to use next package
                                package.packet_ok = false;
                            }
                        }

                        package.source_address = source;

                        // Stores the updated copy so msg_read, data and sequence_number carry over
                        // to the next frame of this ID.
                        fast_packet_data[i] = package; //write back package

                        // Returns a copy. Its packet_ok is true only if this frame completed the
                        // packet, and the flag is cleared again when the next frame for this ID is
                        // handled.
                        return fast_packet_data[i];
                    }                  
                }                           

            }
            catch (Exception ex)
            {
                // Any exception is only logged with the ID in hex, and control falls through to
                // return the placeholder.
                Console.WriteLine("fail to read fastpacket msg: " + msgID.ToString("X"));
            }

            // The placeholder is created with ID 0 and packet_ok false, which lets a caller see
            // that no packet was completed.
            return fast_packet_data[0];
        }

        /// <summary>
        /// Adds the CAN ID to the packet list when its PGN is one to receive
        /// and the ID is not in the list yet
        /// </summary>
        /// <param name="id"></param>
        private void checkForNewCANID(uint id)
        {
            bool addNewID = false;

            for (int i = 0; i < PGNList.Length; i++)
            {
                // The mask 0x1FFFF00 keeps bits 8 to 24 of the identifier, clearing the priority
                // bits and the source address, so the result can equal the PGN-times-256 values in
                // the filter.
                if ((id & 0x1FFFF00) == PGNList[i])
                {
                    addNewID = true;

                    // Entries are keyed by the full ID, so a known PGN arriving from a new source
                    // address or with another priority still gets its own entry.
                    foreach (FastPacketData package in fast_packet_data)
                    {
                        if (package.ID == id)
                        {
                            addNewID = false;
                            break;
                        }
                    }
                    // Stops at the first matching PGN, so a PGN listed twice adds at most one
                    // entry.
                    break;
                }
            }

            if (addNewID)
            {
                // The new entry keeps null data until a first frame arrives for it.
                var data = new FastPacketData();
                data.ID = id;
                fast_packet_data.Add(data);
            }
        }

        #endregion
        #region FastPacketTransmitFucntions
        /// <summary>
        ///      FAST packet with three frames containing 14 bytes data
        ///     Serial number, broadcasting PGN, rate and data define.
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="rate"></param>
        /// <param name="broadcastingPGN"></param>
        /// <param name="data_define_lsb"></param>
        /// <param name="data_define_msb"></param>
        public void SendFastPacketMessagePGN130820_Short(uint serial_number, ushort rate, byte broadcastingPGN, uint data_define_lsb, uint data_define_msb)
        {
            // Builds a 14-byte packet in three frames: frame 0 carries the count and 6 payload
            // bytes, frame 1 carries seven, and frame 2 carries the last byte followed by 0xFF
            // padding.
            TCLightMsg msg = new TCLightMsg();
            number_of_bytes = 14;
            frame_count = 0x00;
            // Adding 0x20 to the byte steps the 3-bit sequence counter in bits 5 to 7; after 0xE0
            // the byte wraps to 0x00.
            sequence_number += 0x20;

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = PGN130820;

            // Byte 0 is sequence plus frame number; for example, 0x40 + 2 = 0x42 for the third
            // frame of sequence 2.
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = number_of_bytes;
            msg.Data[2] = (byte)(serial_number & 0x000000FF); //lsb
            msg.Data[3] = (byte)((serial_number & 0x0000FF00) >> 8);
            // The serial number is packed into 21 bits, least significant byte first, and the top
            // 3 bits of byte 4 are set (0x7 << 5 = 0xE0). For example, 0x123456 gives bytes 0x56,
            // 0x34, 0xF2.
            msg.Data[4] = (byte)((serial_number & 0x001F0000) >> 16 | (0x7 << 5));
              // Only the low 4 bits of broadcastingPGN are sent; the high nibble is filled with
              // 1s.
              msg.Data[5] = (byte)((broadcastingPGN & 0x0F) | 0xF0 );
               msg.Data[6] = (byte)(rate & 0xFF); //lsb
            msg.Data[7] = (byte)((rate & 0xFF00) >> 8);
            
            // send first frame

            //Transmitter handles 00    
            Upgrade.TransmitCanMsg(msg);

            frame_count++;

            // second var_id
            msg.Data[0] = (byte)((sequence_number + frame_count));
            // data_define_lsb goes out whole, followed by the low 3 bytes of data_define_msb,
            // filling frame 1's seven bytes. The top byte of data_define_msb moves to frame 2.
            msg.Data[1] = (byte)((data_define_lsb) & 0x000000FF);//lsb
            msg.Data[2] = (byte)(((data_define_lsb) & 0x0000FF00) >> 8);
            msg.Data[3] = (byte)(((data_define_lsb) & 0x00FF0000) >> 16);
            msg.Data[4] = (byte)(((data_define_lsb) & 0xFF000000) >> 24);
            msg.Data[5] = (byte)((data_define_msb) & 0x000000FF);//lsb
            msg.Data[6] = (byte)(((data_define_msb) & 0x0000FF00) >> 8);
            msg.Data[7] = (byte)(((data_define_msb) & 0x00FF0000) >> 16);

            //Transmitter handles 01

            Upgrade.TransmitCanMsg(msg);
            frame_count++;

            //third var_id
            msg.Data[0] = (byte)(sequence_number + frame_count);
            msg.Data[1] = (byte)((data_define_msb & 0xFF000000) >> 24);
            msg.Data[2] = 0xFF;
            msg.Data[3] = 0xFF;
            msg.Data[4] = 0xFF;
            msg.Data[5] = 0xFF;
            msg.Data[6] = 0xFF;
            msg.Data[7] = 0xFF;
            //Transmitter handles 02



            Upgrade.TransmitCanMsg(msg);

        }

        /// <summary>
        /// Function used to send FastPacket with long data field
        /// DATA20 Message
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="rate"></param>
        /// <param name="broadcastingPGN"></param>
        /// <param name="data_define_lsb"></param>
        /// <param name="data_define_msb"></param>
        /// <param name="data_define_extra"></param>
        public void SendFastPacketMessagePGN130820_Long(uint serial_number, ushort rate, byte broadcastingPGN, uint data_define_lsb, uint data_define_msb, uint data_define_extra)
        {
            // Frames 0 and 1 use the same layout as the short form, but the count is 18, and frame
            // 2 adds the 4 bytes of data_define_extra after the top byte of data_define_msb,
            // leaving 2 padding bytes: 6 + 7 + 5 = 18.
            TCLightMsg msg = new TCLightMsg();
            number_of_bytes = 18;
            frame_count = 0x00;

            sequence_number += 0x20;

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = PGN130820;

            // first var_id, frame 0
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = number_of_bytes;
            msg.Data[2] = (byte)(serial_number & 0x000000FF); //lsb
            msg.Data[3] = (byte)((serial_number & 0x0000FF00) >> 8);
            msg.Data[4] = (byte)((serial_number & 0x001F0000) >> 16 | (0x7 << 5));
            msg.Data[5] = (byte)((broadcastingPGN & 0x0F) | 0xF0 );
            msg.Data[6] = (byte)(rate & 0xFF); //lsb
            msg.Data[7] = (byte)((rate & 0xFF00) >> 8);

            // send first frame

            //Transmitter handles 00

            Upgrade.TransmitCanMsg(msg);


            // second var_id, frame 1
            frame_count++;
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = (byte)((data_define_lsb) & 0x000000FF);//lsb
            msg.Data[2] = (byte)(((data_define_lsb) & 0x0000FF00) >> 8);
            msg.Data[3] = (byte)(((data_define_lsb) & 0x00FF0000) >> 16);
            msg.Data[4] = (byte)(((data_define_lsb) & 0xFF000000) >> 24);
            msg.Data[5] = (byte)((data_define_msb) & 0x000000FF);//lsb
            msg.Data[6] = (byte)(((data_define_msb) & 0x0000FF00) >> 8);
            msg.Data[7] = (byte)(((data_define_msb) & 0x00FF0000) >> 16);

            //Transmitter handles 01

            Upgrade.TransmitCanMsg(msg);
            frame_count++;

            Console.WriteLine("Data define extra" + data_define_extra.ToString());
            msg.Data[0] = (byte)(sequence_number + frame_count);
            msg.Data[1] = (byte)((data_define_msb & 0xFF000000) >> 24);
            msg.Data[2] = (byte)((data_define_extra) & 0x000000FF);
            msg.Data[3] = (byte)((data_define_extra & 0x0000FF00) >> 8);
            msg.Data[4] = (byte)((data_define_extra & 0x00FF0000) >> 16);
            msg.Data[5] = (byte)((data_define_extra & 0xFF000000) >> 24);
            msg.Data[6] = 0xFF;
            msg.Data[7] = 0xFF;
            //Transmitter handles 02
            Upgrade.TransmitCanMsg(msg);
        }


        /// <summary>
        /// Register request / set register message
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="msgType"></param>
        /// <param name="registerNumber"></param>
        /// <param name="registerValue"></param>
        public void SendFastPacketMessagePGN130819(uint serialNumber, ushort msgType, ushort registerNumber,
            UInt32 registerValue)
        {
            TCLightMsg msg = new TCLightMsg();
            // Without a value the packet is 6 bytes (serial 3, type 1, register 2) and fits in
            // frame 0 alone. MESSAGE_TYPE_SET_REGISTER adds the 4-byte value in a second frame,
            // making 10.
            number_of_bytes = 6;

            if (msgType == MESSAGE_TYPE_SET_REGISTER)
            {
                number_of_bytes = 10;
            }

            frame_count = 0x00;

            sequence_number += 0x20;

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 234816496;

            // first var_id, frame 0
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = number_of_bytes;
            msg.Data[2] = (byte)(serialNumber & 0x000000FF); //lsb
            msg.Data[3] = (byte)((serialNumber & 0x0000FF00) >> 8);
            msg.Data[4] = (byte)((serialNumber & 0x001F0000) >> 16 | (0x7 << 5));
            // The message type goes in the low nibble, and the high nibble is all 1s.
            msg.Data[5] = (byte)(msgType | 0xF0);
            msg.Data[6] = (byte)(registerNumber & 0xFF); //lsb
            msg.Data[7] = (byte)((registerNumber & 0xFF00) >> 8);


            // send first frame

            //Transmitter handles 00

            Upgrade.TransmitCanMsg(msg);

            if (msgType == MESSAGE_TYPE_SET_REGISTER)
            {
                // second var_id, frame 1
                frame_count++;
                msg.Data[0] = (byte)((sequence_number + frame_count));
                msg.Data[1] = (byte)((registerValue) & 0x000000FF);//lsb
                msg.Data[2] = (byte)(((registerValue) & 0x0000FF00) >> 8);
                msg.Data[3] = (byte)(((registerValue) & 0x00FF0000) >> 16);
                msg.Data[4] = (byte)(((registerValue) & 0xFF000000) >> 24);
                msg.Data[5] = 0xFF;
                msg.Data[6] = 0xFF;
                msg.Data[7] = 0xFF;

                //Transmitter handles 01

                Upgrade.TransmitCanMsg(msg);
            }
        }

        /// <summary>
        /// Sends the same frames as SendFastPacketMessagePGN130819, except that the register value
        /// is a float sent as its 4 bytes.
        /// </summary>
        public void SendFastPacketMessageFloatPGN130819(uint serialNumber, ushort msgType, ushort registerNumber,
            float registerValue)
        {
            TCLightMsg msg = new TCLightMsg();
            number_of_bytes = 6;

            if (msgType == MESSAGE_TYPE_SET_REGISTER)
            {
                number_of_bytes = 10;
            }

            frame_count = 0x00;

            sequence_number += 0x20;

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = 234816496;

            // first var_id, frame 0
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = number_of_bytes;
            msg.Data[2] = (byte)(serialNumber & 0x000000FF); //lsb
            msg.Data[3] = (byte)((serialNumber & 0x0000FF00) >> 8);
            msg.Data[4] = (byte)((serialNumber & 0x001F0000) >> 16 | (0x7 << 5));
            msg.Data[5] = (byte)(msgType | 0xF0);
            msg.Data[6] = (byte)(registerNumber & 0xFF); //lsb
            msg.Data[7] = (byte)((registerNumber & 0xFF00) >> 8);


            // send first frame

            //Transmitter handles 00

            Upgrade.TransmitCanMsg(msg);

            if (msgType == MESSAGE_TYPE_SET_REGISTER)
            {
                // second var_id, frame 1
                frame_count++;

                // BitConverter returns the bytes in the machine's byte order, which on
                // little-endian hardware is least significant first, the same order the integer
                // variant uses.
                byte[] floatBytes = BitConverter.GetBytes(registerValue);

                msg.Data[0] = (byte)((sequence_number + frame_count));
                msg.Data[1] = floatBytes[0];
                msg.Data[2] = floatBytes[1];
                msg.Data[3] = floatBytes[2];
                msg.Data[4] = floatBytes[3];
                msg.Data[5] = 0xFF;
                msg.Data[6] = 0xFF;
                msg.Data[7] = 0xFF;

                //Transmitter handles 01

                Upgrade.TransmitCanMsg(msg);
            }
        }


        /// <summary>
        /// Message 130825 sent when user have asked for faults
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="faultCodeEntery"></param>
        /// <param name="bankNumber"></param>
        public void SendFastPacketMessagePGN130825(uint serialNumber, ushort faultCodeEntery, byte bankNumber)
        {
            TCLightMsg msg = new TCLightMsg();
            byte MessageTypeNumber = 0;

            number_of_bytes = 6;

            frame_count = 0x00;

            sequence_number += 0x20;

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            // The byte count 6 fits in frame 0, so this fast packet is a single frame and no
            // further frame follows.
            msg.ID = 234818032;

            // first var_id, frame 0
            msg.Data[0] = (byte)((sequence_number + frame_count));
            msg.Data[1] = number_of_bytes;
            msg.Data[2] = (byte)(serialNumber & 0x000000FF); //lsb
            msg.Data[3] = (byte)((serialNumber & 0x0000FF00) >> 8);
            // Unlike the other senders, this one leaves the top 3 bits of byte 4 at 0.
            msg.Data[4] = (byte)((serialNumber & 0x001F0000) >> 16 | (0x0 << 5));
            // MessageTypeNumber, always 0 here, goes in the low nibble, and the low 4 bits of
            // bankNumber go in the high nibble; for example, bank 3 gives 0x30.
            msg.Data[5] = (byte)((MessageTypeNumber & 0x0F) | ((bankNumber & 0x0F) << 4));
            msg.Data[6] = (byte)(faultCodeEntery & 0xFF); //lsb
            msg.Data[7] = (byte)((faultCodeEntery & 0xFF00) >> 8);

            // send first frame

            //Transmitter handles 00

            Upgrade.TransmitCanMsg(msg);
        }

        /// <summary>
        /// PGN126993 Heartbeat
        /// </summary>
        /// <param name="updatRate"></param>
        public void SendMessagePGN126993(UInt16 updatRate)
        {
            // This is a plain single-frame message, not a fast packet: byte 0 starts the payload
            // with no sequence/frame byte, and sequence_number is not touched.
            TCLightMsg msg = new TCLightMsg();

            // The reset runs before sending and the increment after, so the values sent run 0, 1,
            // ... 0xFC and then 0 again.
            if(hartbeatSequenceCounter == 0xFD) //Sequence counter should only contain 0 to FD not FE and FF.
            {
                hartbeatSequenceCounter = 0x00;
            }

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            msg.Len = 8;
            msg.ID = PGN126993;

            // first var_id, frame 0
            msg.Data[0] = (byte)(updatRate & 0xFF); //lsb
            // The update rate goes out least significant byte first.
            msg.Data[1] = (byte)((updatRate & 0xFF00) >> 8);
            msg.Data[2] = hartbeatSequenceCounter;
            msg.Data[3] = 0xFF;
            msg.Data[4] = 0xFF;
            msg.Data[5] = 0xFF;
            msg.Data[6] = 0xFF;
            msg.Data[7] = 0xFF;


            // send first frame

            //Transmitter handles 00

            Upgrade.TransmitCanMsg(msg);
           hartbeatSequenceCounter++;
        }

            public void SendISORequest()
        {
            TCLightMsg msg = new TCLightMsg();

            msg.MsgType = MsgTypes.MSGTYPE_EXTENDED;
            // Only 3 data bytes are sent: the requested PGN, least significant byte first, which
            // here is 0x01FF00.
            msg.Len = 3;
            msg.ID = PGN59904_ISOREQUEST;


            msg.Data[0] = 0x00;
            msg.Data[1] = 0xFF;
            msg.Data[2] = 0x01;

            Upgrade.TransmitCanMsg(msg);
        }




        #endregion

        /// <summary>
        /// Sets the PGNs to receive and resets the packet list
        /// </summary>
        /// <param name="IdList"></param>
        public void SetPGNsToReceive(List<uint> IdList)
        {
            // PGNList is static, so the last call on any instance sets the filter for all
            // instances, while each instance gets its own new packet list here.
            PGNList = new uint[IdList.Count];
            PGNList = IdList.ToArray();
            fast_packet_data = new List<FastPacketData>();

            fast_packet_data.Clear();

            // This placeholder at index 0 is what handleReceivedMsg returns when a frame matches
            // no tracked ID or handling it throws.
            var data = new FastPacketData();
            data.ID = 0;
            fast_packet_data.Add(data);
        }
    }
}
