using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests.Library
{
    /// <summary>Hand-made .sif image files (plain zips) and the firmware images in them.</summary>
    static class Sif
    {
        // The files are made for this pump: type 33, hardware 2.001.
        public const byte Type = 33;
        public const ushort Hw = 2001;
        public const uint Serial = 0x0A0B0C;
        public static readonly WelsaVik.Device Pump = new WelsaVik.Device(Type, Serial, Hw, 1005, 1100);

        public const string V5Versions = "<SlinkProgrammerVersion><RequiredVersion>3.0</RequiredVersion>"
            + "<AvailableVersion>3.2.1</AvailableVersion><DownloadLink>https://example.com/v5</DownloadLink></SlinkProgrammerVersion>";

        public static string Content(string files, string slinkProgrammer = "") =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><Dorlavio xmlns=\"dorlavio-2.0\">" + slinkProgrammer
            + "<Devices><DeviceInfo><Type>33</Type><Name>Pump</Name><Description>Bilge pump</Description></DeviceInfo></Devices>"
            + "<Files>" + files + "</Files></Dorlavio>";

        public static string Firmware(string file, string fileType, string version = "1.200", string minHw = "2.0", string maxHw = "2.999", string more = "") =>
            $"<Firmware><FileName>{file}</FileName><DeviceType>33</DeviceType><Version>{version}</Version><FileType>{fileType}</FileType>"
            + $"<MinimumHardwareVersion>{minHw}</MinimumHardwareVersion><MaximumHardwareVersion>{maxHw}</MaximumHardwareVersion>{more}</Firmware>";

        /// <summary>A content5.xml image file with these Files items and further entries.</summary>
        public static string Image(string files, params (string, object)[] entries) =>
            Build(new[] { ("content5.xml", (object)Content(files)), ("S-LinkProgrammerVersion.xml", V5Versions) }.Concat(entries).ToArray());

        /// <summary>The entries (string or byte[]) and an empty fault code file, in a .sif file.</summary>
        public static string Build(params (string, object)[] entries)
        {
            string path = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + ".sif");
            File.WriteAllBytes(path, TestFiles.Zip(entries.Concat(new[] { ("faultCodeContent.xml", (object)"<DorlavioFaultCode/>") }).ToArray()));
            return path;
        }

        public static byte[] Bytes(int count, int seed)
        {
            var bytes = new byte[count];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        static string Hex(IEnumerable<byte> bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));
        static byte[] BigEndian(uint value, int size) => Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();

        static string SRecord(string type, uint address, int size, IEnumerable<byte> data)
        {
            byte[] body = new[] { (byte)(size + data.Count() + 1) }.Concat(BigEndian(address, size)).Concat(data).ToArray();
            return type + Hex(body) + ((byte)~body.Sum(b => b)).ToString("X2") + "\n";
        }

        /// <summary>S0 header, S3 records of 16 bytes, S7 end.</summary>
        public static string Srec(uint address, byte[] data)
        {
            var text = new StringBuilder(SRecord("S0", 0, 2, Encoding.ASCII.GetBytes("test")));
            for (int i = 0; i < data.Length; i += 16)
                text.Append(SRecord("S3", address + (uint)i, 4, data.Skip(i).Take(16)));
            return text.Append(SRecord("S7", address, 4, new byte[0])).ToString();
        }

        static string HexRecord(uint address, byte type, IEnumerable<byte> data)
        {
            byte[] body = new[] { (byte)data.Count() }.Concat(BigEndian(address & 0xFFFF, 2)).Concat(new[] { type }).Concat(data).ToArray();
            return ":" + Hex(body) + ((byte)-body.Sum(b => b)).ToString("X2") + "\n";
        }

        /// <summary>
        /// Intel hex, with an extended linear address record (or, with segments, an extended
        /// segment address record) wherever the upper 16 bits change.
        /// </summary>
        public static string Ihex(uint address, byte[] data, bool segments = false)
        {
            var text = new StringBuilder();
            for (int i = 0, count; i < data.Length; i += count)
            {
                uint at = address + (uint)i;
                if (i == 0 || (at & 0xFFFF) == 0)
                    text.Append(segments ? HexRecord(0, 2, BigEndian((at >> 16) << 12, 2)) : HexRecord(0, 4, BigEndian(at >> 16, 2)));
                count = Math.Min(16, (int)(0x10000 - (at & 0xFFFF)));
                text.Append(HexRecord(at, 0, data.Skip(i).Take(count)));
            }
            return text.Append(HexRecord(0, 1, new byte[0])).ToString();
        }

        /// <summary>CRC-32 (poly 0x04C11DB7, init all ones, MSB first) over little-endian 32-bit words.</summary>
        public static uint Crc(byte[] data)
        {
            uint crc = uint.MaxValue;
            for (int i = 0; i + 4 <= data.Length; i += 4)
            {
                crc ^= BitConverter.ToUInt32(data, i);
                for (int bit = 0; bit < 32; bit++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }
    }

    /// <summary>A frame in candump's compact text form, as the stand-in dongles carry it.</summary>
    sealed class CanFrame
    {
        public uint Id;
        public bool Ext;
        public byte[] Data;

        public CanFrame(uint id, bool ext, params byte[] data) { Id = id; Ext = ext; Data = data; }

        public static CanFrame Parse(string text)
        {
            int hash = text.IndexOf('#');
            string hex = text.Substring(hash + 1).StartsWith("R") ? "" : text.Substring(hash + 1);
            return new CanFrame(Convert.ToUInt32(text.Substring(0, hash), 16), hash == 8,
                Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray());
        }

        public bool Is(uint id) => Id == id && !Ext;
        public override string ToString() => Id.ToString(Ext ? "X8" : "X3") + "#" + string.Concat(Data.Select(b => b.ToString("X2")));

        /// <summary>6-byte device id [type, hw(2), serial(3)] and a 2-byte version.</summary>
        public static CanFrame Announce(uint id, byte type, ushort hw, uint serial, ushort version) =>
            new CanFrame(id, false, DeviceId(type, hw, serial).Concat(new[] { (byte)(version >> 8), (byte)version }).ToArray());

        public static byte[] DeviceId(byte type, ushort hw, uint serial) =>
            new[] { type, (byte)(hw >> 8), (byte)hw, (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial };
    }

    /// <summary>
    /// The far end of a stand-in dongle's virtual bus. Each frame the program sends goes to
    /// OnFrame (on the receiving thread, so a device can answer at once) and is queued for
    /// WaitFor. Dispose disconnects the program and takes the dongle away.
    /// </summary>
    sealed class BusPeer : IDisposable
    {
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly IPEndPoint dongle;
        readonly BlockingCollection<CanFrame> inbox = new BlockingCollection<CanFrame>();
        public volatile Action<CanFrame> OnFrame;

        BusPeer()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                dongle = (IPEndPoint)probe.Client.LocalEndPoint;
            new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    while (true)
                    {
                        CanFrame frame = CanFrame.Parse(Encoding.ASCII.GetString(udp.Receive(ref from)));
                        OnFrame?.Invoke(frame);
                        inbox.Add(frame);
                    }
                }
                catch (Exception) { } // closed
            }) { IsBackground = true }.Start();
        }

        public static void ClearPorts()
        {
            foreach (string variable in new[] { "PCAN_USB_PORT", "PCAN_USB_PEER", "USB2CAN_PORT", "USB2CAN_PEER" })
                Environment.SetEnvironmentVariable(variable, null);
        }

        /// <summary>The stand-in dongle (PCAN_USB or USB2CAN) plugged in, on a new bus.</summary>
        public static BusPeer Open(string dongleName = "PCAN_USB")
        {
            var bus = new BusPeer();
            Environment.SetEnvironmentVariable(dongleName + "_PORT", bus.dongle.Port.ToString());
            Environment.SetEnvironmentVariable(dongleName + "_PEER", ((IPEndPoint)bus.udp.Client.LocalEndPoint).Port.ToString());
            return bus;
        }

        /// <summary>Upgrade.Connect with the stand-in dongle (PCAN_USB or USB2CAN) on a new bus.</summary>
        public static BusPeer Connect(string dongleName = "PCAN_USB")
        {
            BusPeer bus = Open(dongleName);
            Assert.Equal(CANResult.OK, Upgrade.Connect());
            return bus;
        }

        public void Send(CanFrame frame)
        {
            byte[] text = Encoding.ASCII.GetBytes(frame.ToString());
            udp.Send(text, text.Length, dongle);
        }

        public void Send(uint id, bool ext, params byte[] data) => Send(new CanFrame(id, ext, data));

        /// <summary>The first frame from the program, since the last call, that matches.</summary>
        public CanFrame WaitFor(Func<CanFrame, bool> match, int ms = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (inbox.TryTake(out CanFrame frame, Math.Max(0, ms - (int)watch.ElapsedMilliseconds)))
                if (match(frame))
                    return frame;
            throw new TimeoutException("no matching frame from the program");
        }

        /// <summary>Announces a device and returns it as Upgrade lists it.</summary>
        public WelsaVik.Device Discover(byte type, ushort hw, uint serial, ushort firmware)
        {
            Send(CanFrame.Announce(0x185, type, hw, serial, firmware));
            WelsaVik.Device found = null;
            Eventually(() => (found = Upgrade.GetConnectedDevices().FirstOrDefault(d => d.SerialNumber.ToUInt32() == serial)) != null);
            return found;
        }

        public static void Eventually(Func<bool> condition, int ms = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms)
                Thread.Sleep(10);
            Assert.True(condition(), "condition not met in time");
        }

        public void Dispose()
        {
            OnFrame = null;
            Upgrade.Disconnect();
            ClearPorts();
            udp.Close();
        }
    }

    /// <summary>
    /// Plays a device's side of the upgrade: its speed (frame 2033, when Speed is set) and node
    /// ready on the upgrade frame, session open and close on select node, the given answer to
    /// program start (0: ack each frame, n: ack each n * 256 frames, 255: NACK), data acks, and
    /// once the session closes a request (frame 2035) for each queued package id, then "all done".
    /// </summary>
    sealed class FakeDevice
    {
        public sealed class Transfer { public uint Begin, End; public List<byte> Data = new List<byte>(); }

        readonly BusPeer bus;
        readonly byte[] id;
        readonly byte answer;
        public readonly Queue<byte> Packages = new Queue<byte>();
        public readonly List<Transfer> Transfers = new List<Transfer>();
        /// <summary>The fastest rate it takes: 1 for 500 kbit/s.</summary>
        public byte? Speed;
        bool open, requested;
        int window;

        public FakeDevice(BusPeer bus, byte type, ushort hw, uint serial, byte programStartAnswer)
        {
            this.bus = bus;
            id = CanFrame.DeviceId(type, hw, serial);
            answer = programStartAnswer;
            bus.OnFrame = Handle;
        }

        bool ForMe(CanFrame f) => f.Data.Length >= 6 && f.Data.Take(6).SequenceEqual(id);
        void Reply(uint canId, params byte[] data) => bus.Send(canId, false, data);
        static uint BigEndian(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        void Handle(CanFrame f)
        {
            if ((f.Is(0x004) || f.Is(0x007)) && ForMe(f))
            {
                open = false; // a new attempt, or an abort
                if (f.Id == 0x004 && Speed != null)
                    Reply(0x7F1, id.Skip(3).Concat(new[] { Speed.Value }).ToArray());
                if (f.Id == 0x004)
                    Reply(0x285, id.Concat(new byte[] { 0x04, 0x4C }).ToArray());
            }
            else if (f.Is(0x000) && f.Data.Length == 8 && ForMe(f))
            {
                open = !open;
                Reply(0x005, new[] { (byte)(open ? 1 : 0) }.Concat(id).ToArray());
                if (!open && (Packages.Count > 0 || requested))
                {
                    Reply(0x7F3, id.Skip(3).Concat(Packages.Count > 0 ? new byte[] { Packages.Dequeue(), 1 } : new byte[] { 0, 0 }).ToArray());
                    requested = true;
                }
            }
            else if (f.Is(0x001) && f.Data.Length == 8 && open)
            {
                Transfers.Add(new Transfer { Begin = BigEndian(f.Data, 0), End = BigEndian(f.Data, 4) });
                window = 0;
                Reply(0x085, answer);
            }
            else if (f.Is(0x002) && Transfers.Count > 0)
            {
                Transfer t = Transfers.Last();
                t.Data.AddRange(f.Data);
                if (t.Data.Count >= t.End - t.Begin)
                    Reply(0x105, 0);
                else if (answer == 0 || ++window == answer * 256)
                {
                    window = 0;
                    Reply(0x105, 2);
                }
            }
        }

        /// <summary>Upgrade.UpgradeDevice as the program calls it; fails the test if it hangs.</summary>
        public static bool Run(WelsaVik.Device device, ushort baudRate = 250)
        {
            var run = Task.Run(() => Upgrade.UpgradeDevice(device, ImageChoice.FIRMWARE, baudRate));
            Assert.True(run.Wait(30000), "UpgradeDevice did not return");
            return run.Result;
        }
    }
}
