/*
 * Runs a background thread that reads frames from a CanPeer, rebuilds fast packets of PGN 130819
 * per CAN ID and passes each complete one to Handle, which replies only for its own serial number.
 * A request for PGN 130816 is answered from Instances and still goes on to Other, like every frame
 * that is not 130819. Tests fill Registers, Nack and Instances and read Sets and Other while the
 * thread runs. Dispose stops the thread and joins it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Dorlavio.Tests
{
    /// <summary>
    /// Plays an S-Link device's register side of PGN 130819 on a CanPeer: it answers register
    /// requests for its serial number with the values in Registers (an ACK, command 1), answers
    /// NACK (command 3) for registers in Nack, and records each set request it receives. A request
    /// (PGN 59904) for PGN 130816 it answers with the 130816 payloads in Instances, each from its
    /// source address. Frames it does not handle go to Other.
    /// </summary>
    public sealed class RegisterPeer : IDisposable
    {
        public const uint PGN130819 = 0x1FF0300;
        public readonly ConcurrentDictionary<ushort, uint> Registers = new ConcurrentDictionary<ushort, uint>();
        public readonly HashSet<ushort> Nack = new HashSet<ushort>();
        public readonly ConcurrentQueue<KeyValuePair<ushort, uint>> Sets = new ConcurrentQueue<KeyValuePair<ushort, uint>>();
        public readonly BlockingCollection<Frame> Other = new BlockingCollection<Frame>();
        public readonly ConcurrentDictionary<byte, byte[]> Instances = new ConcurrentDictionary<byte, byte[]>();
        private readonly CanPeer peer;
        private readonly uint serial;
        private readonly byte source;
        private readonly Thread thread;
        private volatile bool running = true;

        public RegisterPeer(CanPeer peer, uint serial, byte source = 0x23)
        {
            this.peer = peer;
            this.serial = serial;
            this.source = source;
            thread = new Thread(Run) { IsBackground = true, Name = "Register peer" };
            thread.Start();
        }

        private void Run()
        {
            var pending = new Dictionary<uint, List<byte>>();
            while (running)
            {
                // The 100 ms receive timeout lets the loop see running go false, so Dispose
                // returns within about that time after the current frame.
                Frame frame = peer.Receive(100);
                if (frame == null)
                    continue;
                // The requested PGN comes low byte first. Only its upper bytes 0xFF and 0x01 are
                // checked, which give 0x1FF00 = 130816 with a low byte of zero. Each reply puts
                // its Instances key into the ID's low byte as the source address.
                if ((frame.Id & 0x1FFFF00) == 0x0EAFF00 && frame.Data.Length == 3 && frame.Data[1] == 0xFF && frame.Data[2] == 0x01)
                    foreach (var instance in Instances)
                        peer.SendFastPacket(0x09FF0000u | instance.Key, instance.Value);
                if ((frame.Id & 0x1FFFF00) != PGN130819)
                {
                    Other.Add(frame);
                    continue;
                }
                // A zero frame counter (the low five bits of byte 0) starts a packet. Byte 1 is
                // the total length, kept as packet[0], and six data bytes follow; later frames
                // bring seven. A frame with no started packet for its ID is dropped.
                if ((frame.Data[0] & 0x1F) == 0)
                    pending[frame.Id] = new List<byte> { frame.Data[1] };
                if (!pending.TryGetValue(frame.Id, out List<byte> packet))
                    continue;
                for (int i = (frame.Data[0] & 0x1F) == 0 ? 2 : 1; i < 8; i++)
                    packet.Add(frame.Data[i]);
                // Whole frames can run past the length, so only packet[0] bytes are kept. A
                // 10-byte payload completes after two frames holding 6 + 7 = 13 bytes.
                if (packet.Count - 1 < packet[0])
                    continue;
                pending.Remove(frame.Id);
                Handle(packet.GetRange(1, packet[0]).ToArray());
            }
        }

        private void Handle(byte[] p)
        {
            // The target serial is 21 bits, using the low five bits of byte 2. A request for any
            // other serial gets no reply.
            uint to = (uint)(p[0] | p[1] << 8 | (p[2] & 0x1F) << 16);
            int command = p[3] & 0x0F;
            ushort register = (ushort)(p[4] | p[5] << 8);
            if (to != serial)
                return;
            uint value = 0;
            // A set (command 2) is recorded and stored, then answered like a read (command 0).
            // Every other command is ignored.
            if (command == 2)
            {
                value = (uint)(p[6] | p[7] << 8 | p[8] << 16 | p[9] << 24);
                Sets.Enqueue(new KeyValuePair<ushort, uint>(register, value));
                Registers[register] = value;
            }
            else if (command != 0)
                return;
            // A failed TryGetValue sets value to 0, so a NACK carries 0 unless a set of a register
            // in Nack kept its written value.
            bool nack = Nack.Contains(register) || !Registers.TryGetValue(register, out value);
            byte[] reply = { (byte)serial, (byte)(serial >> 8), (byte)((serial >> 16) & 0x1F), (byte)(nack ? 3 : 1),
                             (byte)register, (byte)(register >> 8), (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
            peer.SendFastPacket(0x09FF0300u | source, reply);
        }

        public void Dispose()
        {
            running = false;
            thread.Join();
        }
    }
}
