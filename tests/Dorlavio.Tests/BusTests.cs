using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests.Library
{
    // Device discovery and upgrades through Upgrade, with the test playing the devices on a
    // stand-in dongle's virtual bus.
    public class BusTests
    {
        /// <summary>
        /// A second device whose identity differs from Sif's pump, so the assertions can tell the
        /// two apart in the connected list and in the events.
        /// </summary>
        const byte TypeB = 0x30;
        const ushort HwB = 1000;
        const uint SerialB = 0x0D0E0F;

        /// <summary>Runs body with the DeviceChanged events (what, serial, ms) it raises.</summary>
        static void Watching(Action<ConcurrentQueue<(WhatHappened what, uint serial, long ms)>> body)
        {
            // The queue is concurrent because the test reads it while the handler adds to it; the
            // stopwatch starts before subscribing, so every ms is measured from the start of
            // Watching.
            var events = new ConcurrentQueue<(WhatHappened, uint, long)>();
            var clock = Stopwatch.StartNew();
            Upgrade.DeviceChangedDelegate record = (what, device) => events.Enqueue((what, device.SerialNumber.ToUInt32(), clock.ElapsedMilliseconds));
            // Removed in finally: DeviceChanged is static, and a handler left behind by a failing
            // body would record into a queue no test reads.
            Upgrade.DeviceChanged += record;
            try { body(events); }
            finally { Upgrade.DeviceChanged -= record; }
        }

        [Theory]
        [InlineData("PCAN_USB")]
        [InlineData("USB2CAN")]
        public void ConnectFindsDevicesWithVersionsNamesAndInstance(string dongle) => Watching(events =>
        {
            using (var bus = BusPeer.Connect(dongle))
            {
                // GetCurrentHW names the dongle without its "_USB" suffix: "PCAN_USB" gives
                // "PCAN", while "USB2CAN" stays as it is.
                Assert.Equal(dongle.Replace("_USB", ""), Upgrade.GetCurrentHW());
                bus.WaitFor(f => f.Is(0x003) && f.Data.Length == 0); // the search
                bus.Send(CanFrame.Announce(0x185, Sif.Type, Sif.Hw, Sif.Serial, 1100)); // 3: firmware version
                bus.Send(CanFrame.Announce(0x305, Sif.Type, Sif.Hw, Sif.Serial, 1005)); // 6: bootloader version
                bus.Send(CanFrame.Announce(0x2A0, TypeB, HwB, SerialB, 3040));           // 5: firmware version
                bus.Send(CanFrame.Announce(0x320, TypeB, HwB, SerialB, 2002));
                // The three bytes are the ones the product name replies repeat, and the test
                // expects the name "PumpX" on the Sif device, so the request is for that device.
                bus.WaitFor(f => f.Is(0x7E1) && f.Data.SequenceEqual(new byte[] { 0x0A, 0x0B, 0x0C })); // product name asked for
                bus.Send(0x18FFE1A5, true, 0x0A, 0x0B, 0x0C, 0, (byte)'P', (byte)'u', (byte)'m', (byte)'p');
                bus.Send(0x18FFE1A5, true, 0x0A, 0x0B, 0x0C, 1, (byte)'X');
                bus.Send(0x18FFE3A5, true, 0x0A, 0x0B, 0x0C, 2, 7);

                Func<uint, WelsaVik.Device> listed = serial => Upgrade.GetConnectedDevices().FirstOrDefault(d => d.SerialNumber.ToUInt32() == serial);
                // Frames are handled asynchronously, so this waits until the last frame for each
                // device has taken effect before reading any field.
                BusPeer.Eventually(() => listed(SerialB)?.BootloaderVersion.ToUInt16() == 2002 && listed(Sif.Serial)?.instance == 2);
                WelsaVik.Device a = listed(Sif.Serial), b = listed(SerialB);
                Assert.Equal((Sif.Type, (ushort)1100, (ushort)1005, "PumpX"), (a.DeviceType, a.FirmwareVersion.ToUInt16(), a.BootloaderVersion.ToUInt16(), string.Join("", a.ProductNameString)));
                Assert.Equal((TypeB, HwB, (ushort)3040, (ushort)2002), (b.DeviceType, b.HardwareRevision.ToUInt16(), b.FirmwareVersion.ToUInt16(), b.BootloaderVersion.ToUInt16()));
                Assert.Equal(2, Upgrade.GetConnectedDevices().Count);
                // ADDED events come in order of first announcement, and none is REMOVED because
                // every check here finishes well inside the timeout.
                Assert.Equal(new[] { Sif.Serial, SerialB }, events.Where(e => e.what == WhatHappened.ADDED).Select(e => e.serial));
                Assert.DoesNotContain(events, e => e.what == WhatHappened.REMOVED);
            }
        });

        [Fact]
        public void SilentDeviceIsRemovedAfterTimeout() => Watching(events =>
        {
            using (var bus = BusPeer.Connect())
            {
                // Caps the loop at 8 s, so a removal that never comes fails the test instead of
                // hanging it.
                var clock = Stopwatch.StartNew();
                bus.Send(CanFrame.Announce(0x185, Sif.Type, Sif.Hw, Sif.Serial, 1100));
                bus.Send(CanFrame.Announce(0x185, TypeB, HwB, SerialB, 3040));
                BusPeer.Eventually(() => events.Count(e => e.what == WhatHappened.ADDED) == 2);
                // Only the two ADDED events exist at this point, so the last one marks when device
                // B was added and its silence began.
                long added = events.Last().ms;
                // Only device A keeps announcing itself.
                while (!events.Any(e => e.what == WhatHappened.REMOVED) && clock.ElapsedMilliseconds < 8000)
                {
                    // Re-announcing A every 400 ms keeps it far inside the 3 s window, so only B
                    // can lapse.
                    Thread.Sleep(400);
                    bus.Send(CanFrame.Announce(0x185, Sif.Type, Sif.Hw, Sif.Serial, 1100));
                }
                var removed = Assert.Single(events, e => e.what == WhatHappened.REMOVED);
                Assert.Equal(SerialB, removed.serial);
                // The range allows for how often expiry is checked; a removal 3400 ms after the
                // add passes, one at 2000 ms fails.
                Assert.InRange(removed.ms - added, 2800, 6000); // deviceTimeout is 3 s
                Assert.Equal(Sif.Serial, Assert.Single(Upgrade.GetConnectedDevices()).SerialNumber.ToUInt32());
            }
        });

        [Fact]
        public void ConnectWithoutDongleFails()
        {
            // Without ports Connect finds no dongle; Disconnect in finally resets Upgrade's static
            // state for the next test.
            BusPeer.ClearPorts();
            try { Assert.NotEqual(CANResult.OK, Upgrade.Connect()); }
            finally { Upgrade.Disconnect(); }
        }

        [Fact]
        public void ModuleQueueGetsOnlyTheFramesItsFiltersTake()
        {
            var single = new ConcurrentQueue<TCLightMsg>();
            var fast = new ConcurrentQueue<TCLightMsg>();
            // Masking with 0x1FFFF00 drops the priority bits and the source byte: 0x1DF80122 gives
            // 0x1F80100, the single filter's PGN, 0x19FF0323 gives 0x1FF0300, the fast filter's
            // PGN, and 0x09F80210 gives 0x1F80200, which neither filter lists.
            var queue = new ModuleQueue(single, fast, new List<uint> { 0x1F80100 }, new List<uint> { 0x1FF0300 });
            using (var bus = BusPeer.Connect())
            {
                MessageSorter.AddModuleQueue(queue);
                try
                {
                    bus.Send(0x09F80110, true, 1);        // taken as single frame
                    bus.Send(0x09F80210, true, 2);        // neighbouring PGN
                    bus.Send(0x19FF0323, true, 3, 4);     // taken as fast packet
                    bus.Send(0x180, false, 5);            // standard frame
                    bus.Send(0x1DF80122, true, 6);        // other priority and source, same PGN
                    bus.Send(0x19FF0311, true, 7);        // the last one
                    // Once the fast queue holds the last frame sent, every earlier frame has been
                    // sorted; the extra 100 ms lets any wrongly routed frame arrive before the
                    // exact contents are checked.
                    BusPeer.Eventually(() => fast.Count == 2);
                    Thread.Sleep(100);
                    Assert.Equal(new[] { (0x09F80110u, (byte)1), (0x1DF80122u, (byte)6) }, single.Select(m => (m.ID, m.Data[0])));
                    Assert.Equal(new[] { (0x19FF0323u, (byte)3), (0x19FF0311u, (byte)7) }, fast.Select(m => (m.ID, m.Data[0])));
                }
                finally { MessageSorter.RemoveModuleQueue(queue); }
            }
        }

        /// <summary>Sets the image file, connects, announces the pump and runs the upgrade with a fake pump.</summary>
        static (bool ok, FakeDevice pump, BusPeer bus) RunUpgrade(string sif, byte programStartAnswer, params byte[] packages) =>
            RunUpgrade(sif, programStartAnswer, 250, packages);

        /// <summary>The same at baudRate, the pump taking 500 kbit/s.</summary>
        static (bool ok, FakeDevice pump, BusPeer bus) RunUpgrade(string sif, byte programStartAnswer, ushort baudRate, params byte[] packages)
        {
            // The image file is set before connecting, so the upgrade that follows reads it.
            Upgrade.SetSifFile(sif);
            var bus = BusPeer.Connect();
            try
            {
                WelsaVik.Device device = bus.Discover(Sif.Type, Sif.Hw, Sif.Serial, 1100);
                var pump = new FakeDevice(bus, Sif.Type, Sif.Hw, Sif.Serial, programStartAnswer) { Speed = 1 };
                foreach (byte id in packages)
                    pump.Packages.Enqueue(id);
                // The bus is returned open and the caller disposes it; it is disposed here only
                // when setup throws, and the exception is rethrown.
                return (FakeDevice.Run(device, baudRate), pump, bus);
            }
            catch
            {
                bus.Dispose();
                throw;
            }
        }

        [Theory]
        [InlineData(0)] // an ack for every frame
        [InlineData(1)] // an ack for every 256 frames
        public void UpgradeSendsTheImage(byte programStartAnswer)
        {
            byte[] image = Sif.Bytes(3000, 3);
            var (ok, pump, bus) = RunUpgrade(Sif.Image(Sif.Firmware("fw.srec", "srec"), ("fw.srec", Sif.Srec(0x08004000, image))), programStartAnswer);
            using (bus)
            {
                Assert.True(ok);
                var sent = Assert.Single(pump.Transfers);
                // 3000 bytes from 0x08004000 end at 0x08004BB8, since 3000 is 0xBB8.
                Assert.Equal((0x08004000u, 0x08004000u + 3000), (sent.Begin, sent.End));
                Assert.Equal(image, sent.Data);
                // The blocking upgrade no longer waits for later upgrades' ends.
                var ends = (Delegate)typeof(Upgrade).GetField("UpgradeComplete", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Assert.DoesNotContain(ends.GetInvocationList(), handler => handler.Target?.GetType().Name == "SyncUpgrader");
            }
        }

        [Theory]
        [InlineData(250)]
        [InlineData(500)] // the bus goes back to 250 kbit/s after each attempt
        public void NackedProgramStartFails(ushort baudRate)
        {
            var (ok, pump, bus) = RunUpgrade(Sif.Image(Sif.Firmware("fw.srec", "srec"), ("fw.srec", Sif.Srec(0x08004000, Sif.Bytes(64, 4)))), 0xFF, baudRate);
            using (bus)
            {
                Assert.False(ok);
                Assert.Equal(UpgradeResult.DEVICE_NACK, Upgrade.GetLastUpgradeStatus());
                // One nacked attempt plus one retry gives two transfers.
                Assert.Equal(2, pump.Transfers.Count); // tried once more
                bus.WaitFor(f => f.Is(0x007) && f.Data.SequenceEqual(CanFrame.DeviceId(Sif.Type, Sif.Hw, Sif.Serial))); // told to abort
                // Even when the upgrade ran at 500 kbit/s, the default baud rate must be back at
                // 250 kbit/s afterwards.
                Assert.Equal(Baudrates.BAUD_250K, SLink.defaultBaudRate);
            }
        }

        [Fact]
        public void RequestedDataPackageFollowsTheFirmware()
        {
            byte[] firmware = Sif.Bytes(100, 5), package = Sif.Bytes(50, 6);
            // Package id 7 matches the id queued for the pump below, so the pump requests this
            // package after the firmware.
            string packages = "<DataPackageList><DataPackage><id>7</id><FileName>pkg.bin</FileName><FileType>bin</FileType></DataPackage></DataPackageList>";
            var (ok, pump, bus) = RunUpgrade(Sif.Image(Sif.Firmware("fw.srec", "srec", more: packages),
                ("fw.srec", Sif.Srec(0x08004000, firmware)), ("pkg.bin", package)), 0, 7);
            using (bus)
            {
                Assert.True(ok);
                Assert.Equal(new[] { firmware, package }, pump.Transfers.Select(t => t.Data.ToArray()));
                // The test expects the bin package to be sent over the range 0 to 50, its own
                // length, rather than at the firmware's address.
                Assert.Equal((0u, 50u), (pump.Transfers[1].Begin, pump.Transfers[1].End));
            }
        }
    }
}
