using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dorlavio.Tests
{
    /// <summary>
    /// A CAN frame as the stand-in dongles carry it: candump's compact text form.
    /// </summary>
    public class Frame
    {
        public uint Id;
        public bool Extended;
        public byte[] Data = new byte[0];

        public static Frame Parse(string text)
        {
            string[] parts = text.Trim().Split('#');
            var frame = new Frame { Id = uint.Parse(parts[0], NumberStyles.HexNumber), Extended = parts[0].Length == 8 };
            string hex = parts[1].StartsWith("R") ? "" : parts[1].Replace(".", "");
            frame.Data = new byte[hex.Length / 2];
            for (int i = 0; i < frame.Data.Length; i++)
                frame.Data[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            return frame;
        }

        public override string ToString()
        {
            return Id.ToString(Extended ? "X8" : "X3") + "#" + BitConverter.ToString(Data).Replace("-", "");
        }
    }

    /// <summary>
    /// The other end of the PCAN-USB stand-in's virtual bus: a test plays the devices from here.
    /// Creating it points the stand-in at its port; Dispose takes the dongle away again.
    /// </summary>
    public sealed class CanPeer : IDisposable
    {
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly IPEndPoint dongle;

        public CanPeer()
        {
            int dongleListenPort = FreePort();
            dongle = new IPEndPoint(IPAddress.Loopback, dongleListenPort);
            Environment.SetEnvironmentVariable("PCAN_USB_PORT", dongleListenPort.ToString());
            Environment.SetEnvironmentVariable("PCAN_USB_PEER", ((IPEndPoint)udp.Client.LocalEndPoint).Port.ToString());
        }

        private static int FreePort()
        {
            var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            return port;
        }

        public void Send(uint id, bool extended, params byte[] data)
        {
            byte[] text = Encoding.ASCII.GetBytes(new Frame { Id = id, Extended = extended, Data = data }.ToString());
            udp.Send(text, text.Length, dongle);
        }

        /// <summary>
        /// The next frame the program sends within timeoutMs, or null.
        /// </summary>
        public Frame Receive(int timeoutMs = 2000)
        {
            udp.Client.ReceiveTimeout = Math.Max(1, timeoutMs);
            try
            {
                IPEndPoint from = null;
                return Frame.Parse(Encoding.ASCII.GetString(udp.Receive(ref from)));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first frame that matches within timeoutMs, skipping others (periodic frames).
        /// </summary>
        public Frame WaitFor(Func<Frame, bool> match, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                Frame frame = Receive((int)(end - DateTime.Now).TotalMilliseconds);
                if (frame != null && match(frame))
                    return frame;
            }
            return null;
        }

        /// <summary>
        /// Sends payload as one fast packet: frame 0 carries the length and 6 bytes, later
        /// frames 7 bytes each, padded with 0xFF; sequence is the 3-bit message counter.
        /// </summary>
        public void SendFastPacket(uint id, byte[] payload, int sequence = 0)
        {
            foreach (byte[] data in FastPacketFrames(payload, sequence))
                Send(id, true, data);
        }

        /// <summary>
        /// The 8-byte frames of one fast packet, as SendFastPacket sends them.
        /// </summary>
        public static List<byte[]> FastPacketFrames(byte[] payload, int sequence = 0)
        {
            var frames = new List<byte[]>();
            int sent = 0;
            for (int frame = 0; sent < payload.Length || frame == 0; frame++)
            {
                var data = new List<byte> { (byte)((sequence << 5) | frame) };
                if (frame == 0)
                    data.Add((byte)payload.Length);
                while (data.Count < 8)
                    data.Add(sent < payload.Length ? payload[sent++] : (byte)0xFF);
                frames.Add(data.ToArray());
            }
            return frames;
        }

        /// <summary>
        /// The payload of the next fast packet the program sends with this PGN (ID &amp; 0x1FFFF00),
        /// within timeoutMs, or null.
        /// </summary>
        public byte[] ReceiveFastPacket(uint pgn, int timeoutMs = 5000)
        {
            Frame first = WaitFor(f => (f.Id & 0x1FFFF00) == pgn && (f.Data[0] & 0x1F) == 0, timeoutMs);
            if (first == null)
                return null;
            var payload = new List<byte>(first.Data.Skip(2));
            while (payload.Count < first.Data[1])
            {
                Frame next = WaitFor(f => f.Id == first.Id, timeoutMs);
                if (next == null)
                    return null;
                payload.AddRange(next.Data.Skip(1));
            }
            return payload.Take(first.Data[1]).ToArray();
        }

        public void Dispose()
        {
            udp.Close();
            Environment.SetEnvironmentVariable("PCAN_USB_PORT", null);
            Environment.SetEnvironmentVariable("PCAN_USB_PEER", null);
        }
    }
}
