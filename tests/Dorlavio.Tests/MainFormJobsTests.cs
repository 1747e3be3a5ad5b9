/*
 * Runs the main window's device jobs from end to end. Each test starts the window through
 * WithMainForm, has a device announce itself on the bus, and selects it. It then presses the job's
 * button or menu item, with any dialog answered beforehand by Ui.Answer. Finally it checks what
 * reached the FakeDevice, the server's filer folders or the program's data folder. The flash
 * checks compare the first 48 transferred bytes with the S1 data bytes of the sample srec files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dorlavio.Tests.Library;
using Xunit;

namespace Dorlavio.Tests
{
    /// <summary>
    /// The main window's upgrade, upload and plug-in jobs, each started from its own button or
    /// menu item, with a device of the sample image file played on the CAN stand-in.
    /// </summary>
    public partial class MainFormTests
    {
        /// <summary>
        /// The data bytes of a sample image's srec file.
        /// </summary>
        internal static byte[] SampleImage(string file)
        {
            // Only S1 records are kept, and the hex pairs are read between the 8-character header
            // (type, count and 16-bit address) and the 2-character checksum. For example, a
            // 42-character line gives (42 - 10) / 2 = 16 bytes, read from offset 8. Other record
            // types add nothing.
            return File.ReadAllLines(Path.Combine(Repo, "stubs/server/image", file)).Where(l => l.StartsWith("S1"))
                .SelectMany(l => Enumerable.Range(0, (l.Length - 10) / 2).Select(i => System.Convert.ToByte(l.Substring(8 + 2 * i, 2), 16)))
                .ToArray();
        }

        /// <summary>
        /// Announces a device with the given type and firmware and the default bootloader, then
        /// selects it, which needs it to be the only device listed.
        /// </summary>
        internal static void Select(MainForm form, BusPeer peer, byte type, ushort firmware)
        {
            Announce(peer, type, firmware);
            SelectTheListedDevice(form);
        }

        /// <summary>
        /// Plugs the window's dongle into peer's bus, where a device of this type and serial
        /// announces itself, and selects it in the list.
        /// </summary>
        internal static void SelectOn(CanPeer peer, MainForm form, byte type, uint serial)
        {
            PlugInto(peer, form);
            LoggerFormTests.Announce(peer, type, serial);
            SelectTheListedDevice(form);
        }

        /// <summary>Plugs the window's dongle into peer's bus: Connect pressed twice (disconnect, connect).</summary>
        internal static void PlugInto(CanPeer peer, MainForm form)
        {
            // The window starts connected, so the first click disconnects and the second connects
            // again.
            Click(form, "connectToolStripButton");
            Click(form, "connectToolStripButton");
        }

        static void SelectTheListedDevice(MainForm form)
        {
            // Waits for exactly one listed device, so a second device on the bus fails the
            // assertion instead of leaving the wrong row selected. The selection is then awaited
            // too, because the list may report it later.
            Assert.True(Ui.Pump(() => Devices(form).Items.Count == 1));
            Devices(form).Items[0].Selected = true;
            Assert.True(Ui.Pump(() => Devices(form).DeviceIsSelected()));
        }

        static int ServerFiles(string folder)
        {
            string path = Path.Combine(SupportTests.ServerRoot, "filer", folder);
            // A folder the server has not made yet counts as 0, so a count taken before any push
            // still serves as a baseline.
            return Directory.Exists(path) ? Directory.GetFiles(path).Length : 0;
        }

        [Fact]
        public void UpgradeDeviceFlashesTheFirmwareAndTheUploadTimerPushesItsLog()
        {
            SupportTests.StartServer();
            // Taken before the window starts, so only a log pushed during this test raises the
            // count.
            int pushed = ServerFiles("Upgrade Logs");
            WithMainForm((form, peer) =>
            {
                // The fake device answers transfers for type 16 with the shared serial, and the
                // announce that follows lists it with firmware 1002.
                var device = new FakeDevice(peer, 16, 1, Serial, 0);
                Select(form, peer, 16, 1002);
                // The upgrade prompt opens inside the click, so its Yes answer must be set up
                // before the click.
                using (Ui.Answer<SlinkUpgradeMessage>(m => Ui.Field<Button>(m, "yesButton").PerformClick()))
                    Click(form, "upgradeToolStripButton");
                // Exactly one transfer must reach the device, and its first 48 bytes must equal
                // all the S1 data of the firmware sample.
                Assert.Equal(SampleImage("ThrusterFirmware_1_3.srec"), device.Transfers.Single().Data.Take(48));
                // The log is pushed by the window's upload timer rather than by the upgrade
                // itself, hence the long wait (timeout 25000) for the server's folder to grow.
                Assert.True(Ui.Pump(() => ServerFiles("Upgrade Logs") > pushed, 25000));
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the bootloader is older than the firmware needs, and is not upgraded either
        public void DeclinedUpgradeIsNotRecordedAsDone(bool oldBootloader)
        {
            string log = Path.Combine(Data, "Exception Log", "ExceptionLog.txt");
            // Counts upgrade-success records in the exception log, giving 0 while the log does not
            // exist.
            System.Func<int> done = () => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Contains("Action: Upgrade Success")) : 0;
            WithMainForm((form, peer) =>
            {
                // Taken after start-up, so only records written during the declined upgrade can
                // change it.
                int before = done();
                Announce(peer, 16, 1002, oldBootloader ? (ushort)1000 : (ushort)1001);
                SelectTheListedDevice(form);
                // No on the upgrade prompt, with No on every message box, must leave the count
                // unchanged for both bootloader versions.
                using (Ui.Answer<SlinkUpgradeMessage>(m => Ui.Field<Button>(m, "noButton").PerformClick()))
                    Click(form, "upgradeToolStripButton");
                Assert.Equal(before, done());
            }, boxAnswer: DialogResult.No);
        }

        [Fact]
        public void UpgradeAllDevicesFlashesEachDeviceWithNewerFirmware()
        {
            var messages = new List<string>();
            WithMainForm((form, peer) =>
            {
                var device = new FakeDevice(peer, 16, 1, Serial, 0);
                Select(form, peer, 16, 1002);
                // No prompt is answered here; boxAnswer Yes accepts the window's message boxes,
                // and their texts are collected in messages.
                Click(form, "upgradeAllToolStripButton");
                Assert.Equal(SampleImage("ThrusterFirmware_1_3.srec"), device.Transfers.Single().Data.Take(48));
                Assert.Contains(messages, m => m.Contains("Finished upgrading all devices."));
            }, messages: messages, boxAnswer: DialogResult.Yes);
        }

        [Fact]
        public void UpgradeBootloaderThenTheFirmwareOnceTheDeviceIsBack()
        {
            WithMainForm((form, peer) =>
            {
                var device = new FakeDevice(peer, 16, 1, Serial, 0);
                Select(form, peer, 16, 1002);
                // Flashing the bootloader leaves the window showing WaitBootloaderForm until the
                // device announces itself again.
                Click(form, "upgradeBootloaderToolStripMenuItem");
                Assert.Equal(SampleImage("ThrusterBootloader_1_1.srec"), device.Transfers.Single().Data.Take(48));
                Assert.NotNull(Ui.Find<WaitBootloaderForm>());
                Announce(peer, 16, 1002);
                // Waits up to 30000 for the second transfer and for the window to be enabled
                // again, which together mark the whole job as done.
                Assert.True(Ui.Pump(() => device.Transfers.Count == 2 && form.Enabled, 30000));
                Assert.Equal(SampleImage("ThrusterFirmware_1_3.srec"), device.Transfers[1].Data.Take(48));
                Assert.Null(Ui.Find<WaitBootloaderForm>());
            }, boxAnswer: DialogResult.Yes);
        }

        [Fact]
        public void UploadDataSendsTheStoredFilesAndDeletesThem()
        {
            SupportTests.StartServer();
            // A GUID in N format (32 hex digits, no hyphens) keeps this run's file names apart
            // from files left on the server by earlier runs.
            string name = "upload-" + System.Guid.NewGuid().ToString("N");
            // Keys are paths under the data folder, and values are the folders the server files
            // them under, so the text log lands beside the zipped logs.
            var files = new Dictionary<string, string>
            {
                ["Logs/" + name + ".zip"] = "log data",
                ["Read log/" + name + ".txt"] = "log data",
                ["Fault Codes/" + name + ".zip"] = "faultcode data",
                ["Trace/" + name + ".zip"] = "Trace",
            };
            foreach (string file in files.Keys)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Data, file)));
                // The contents do not matter; only where each file ends up is checked.
                File.WriteAllText(Path.Combine(Data, file), "sample");
            }
            WithMainForm((form, peer) =>
            {
                Click(form, "uploadToolStripButton");
                foreach (var file in files)
                {
                    Assert.False(File.Exists(Path.Combine(Data, file.Key)), file.Key);
                    // Sample Technician is the user that the sample key resolves to, so the
                    // uploads land in that user's folder.
                    Assert.True(File.Exists(Path.Combine(SupportTests.ServerRoot, "filer/Users/Sample Technician", file.Value, Path.GetFileName(file.Key))), file.Key);
                }
            }, userKey: "SAMPLE-SERVICE-KEY");
        }

        [Fact]
        public void DeviceControlOpensForAListedDevice()
        {
            // The plug-in is copied into the data folder before the window starts, overwriting any
            // copy left by an earlier run.
            File.Copy(Path.Combine(Repo, "stubs/plugins/DeviceControl/bin/Debug/net48/DeviceControl.dll"), Path.Combine(Data, "DeviceControl.dll"), true);
            WithMainForm((form, peer) =>
            {
                Select(form, peer, 16, 1002);
                // The button's state is awaited because it may change only after the selection has
                // been handled.
                Assert.True(Ui.Pump(() => Ui.Field<ToolStripButton>(form, "deviceControlButton").Enabled));
                Click(form, "deviceControlButton");
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "Device Control" && f.Visible);
            }, userKey: "SAMPLE-SERVICE-KEY");
        }

        [Fact]
        public void DownloadManagerOpensFromItsMenuAndForADeviceUpgradedOutsideSLink()
        {
            WithMainForm((form, peer) =>
            {
                int shown = 0;
                // Each matching DownloadManager form is counted and closed at once, so the count
                // tells the two openings apart.
                using (Ui.Answer<Form>(f => { shown++; f.Close(); }, "DownloadManager"))
                {
                    Click(form, "downloadManagerToolStripMenuItem");
                    Assert.Equal(1, shown);
                    // Type 48 with firmware 2000 is a device that, going by this test, the window
                    // treats as upgraded outside S-LINK, so Upgrade opens the list of such devices
                    // and does not flash.
                    Select(form, peer, 48, 2000);
                    using (Ui.Answer<NonSlinkUpgradableDevicesForm>(f => Ui.Field<Button>(f, "openButton").PerformClick()))
                        Click(form, "upgradeToolStripButton");
                    Assert.Equal(2, shown);
                }
            });
        }

        [Fact]
        public void AnImageFileThatNeedsANewerProgramFetchesItsSetup()
        {
            string sif = ImageFile("9.0", "9.0");
            string setup = Path.Combine(Data, "setup", "SLI.msi");
            // Deleted first, so the existence check afterwards proves that this run fetched the
            // setup.
            File.Delete(setup);
            var messages = new List<string>();
            WithMainForm((form, peer) =>
            {
                using (Ui.AnswerFileDialog(sif))
                    Click(form, "openToolStripButton");
                Assert.True(File.Exists(setup));
                Assert.Contains(messages, m => m.Contains("not compatible with current S-LINK Programmer"));
            }, messages: messages, boxAnswer: DialogResult.Yes);
        }
    }
}
