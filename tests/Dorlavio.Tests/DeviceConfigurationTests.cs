using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dorlavio.Tests.Library;
using Newtonsoft.Json;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    /// <summary>
    /// Device › Configure Device (ConfigurationFileManager) and Device › Device Coding
    /// (DeviceOptionForm), opened from the main window and driven through their controls as a
    /// user would.
    /// </summary>
    public class DeviceConfigurationTests
    {
        /// <summary>
        /// Serial shared by every device in this class; 0x012345 is 74565 in decimal.
        /// </summary>
        const uint Serial = 0x012345;

        static WelsaVik.Device Pump() => new WelsaVik.Device(33, Serial, 2001, 1005, 1100);

        /// <summary>
        /// Reinterprets a float's IEEE bits as a uint, which is how a float register value is
        /// stored in RegisterPeer.Sets. For example, 2.25f gives the word expected for register
        /// 4003.
        /// </summary>
        static uint Bits(float value) => BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

        /// <summary>
        /// One register per data type the manager handles (uint32, int32, float, binary). The
        /// values are boxed as uint, int, float and uint, and SavedConfigurationLoadsBack expects
        /// exactly those CLR types back from the JSON.
        /// </summary>
        static DorlavioDeviceConfig Config()
        {
            var config = new DorlavioDeviceConfig();
            config.header.deviceType = 33;
            config.registers.Add(new Register { registerNumber = 4001, registerName = "Delay", dataType = "uint32", unit = "s", value = 10u });
            config.registers.Add(new Register { registerNumber = 4002, registerName = "Offset", dataType = "int32", unit = "mm", value = -5 });
            config.registers.Add(new Register { registerNumber = 4003, registerName = "Gain", dataType = "float", unit = "", value = 1.5f });
            config.registers.Add(new Register { registerNumber = 4004, registerName = "Mode", dataType = "binary", unit = "", value = 3u });
            return config;
        }

        /// <summary>
        /// Searches the whole control tree, nested panels included. Single() throws if the name
        /// matches no control or several, so a renamed or duplicated control fails the test at
        /// once.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Reads one grid column as text, top row first. Convert.ToString turns an empty cell into
        /// "", which is how an unwritten row's status shows up in the asserts.
        /// </summary>
        static string[] Column(Form form, string column) =>
            Find<DataGridView>(form, "registerGridView").Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();

        /// <summary>
        /// Puts the text straight into the grid cell, as typing would, so the form has to parse it
        /// when writing or saving.
        /// </summary>
        static void SetValue(Form form, int row, string text) => Find<DataGridView>(form, "registerGridView").Rows[row].Cells["valueColumn"].Value = text;

        /// <summary>
        /// Configure Device as the user opens it from the main window's Device menu, for the
        /// sample thruster with the sample image file's configuration (4001 Max thrust, 4002 Trim
        /// offset, 4003 Ramp time).
        /// </summary>
        [Fact]
        public void ReadsRegistersAndWritesChangedValuesCheckedByTheDevice()
        {
            // Every message box text in order; its count is the signal that a write has finished.
            var texts = new List<string>();
            // Declared outside the lambda so that Sets can still be checked after the main window
            // has closed and the peer has been disposed.
            RegisterPeer device = null;
            MainFormTests.WithMainForm((main, bus) =>
            {
                using (var peer = new CanPeer())
                using (device = new RegisterPeer(peer, Serial))
                {
                    // 4002 holds -2 as a two's-complement word, so the grid must show it as a
                    // signed "-2". Register 4003 is refused, which the read shows as "Not
                    // available".
                    device.Registers[4001] = 80;
                    device.Registers[4002] = unchecked((uint)-2);
                    device.Nack.Add(4003);
                    // Puts the device on the bus and selects it in the main window, so that the
                    // Device menu acts on it.
                    MainFormTests.SelectOn(peer, main, 16, Serial);
                    MainFormTests.Click(main, "configureDeviceToolStripMenuItem");
                    var form = Ui.Find<ConfigurationFileManager>();
                    Button read = Find<Button>(form, "readButton"), write = Find<Button>(form, "writeButton");
                    // The read button is disabled while the read runs, so it being enabled again
                    // marks the end of the read.
                    read.PerformClick();
                    Assert.True(Ui.Pump(() => read.Enabled), "read did not finish");
                    Assert.Equal(new[] { "80", "-2", "Not available" }, Column(form, "deviceValueColumn"));

                    // 4001 keeps the device's value and is not written; 4003 is refused.
                    SetValue(form, 1, "-7");
                    // Uses the current culture's decimal separator, the same one the grid parses
                    // with.
                    SetValue(form, 2, 2.25f.ToString());
                    write.PerformClick();
                    // One message box per write, giving the summary of that write.
                    Assert.True(Ui.Pump(() => texts.Count == 1), "no write result");
                    // Row 0 still holds the value read from the device, so it is not written and
                    // its status stays empty. Row 1 is accepted and row 2 is refused by the peer.
                    Assert.Equal(new[] { "", "Written", "Failed: Register not supported" }, Column(form, "statusColumn"));

                    // A device that does not answer: the write fails.
                    device.Dispose();
                    SetValue(form, 0, "81");
                    write.PerformClick();
                    Assert.True(Ui.Pump(() => texts.Count == 2), "no write result");
                }
            }, messages: texts, userKey: "SAMPLE-SERVICE-KEY");
            // Every set request the peer received, in order. 4003 is listed even though it was
            // refused, and the later write of 81 to 4001 is missing because the peer was already
            // disposed.
            Assert.Equal(new[] { (4002, unchecked((uint)-7)), (4003, Bits(2.25f)) }, device.Sets.Select(s => ((int)s.Key, s.Value)));
            Assert.Contains("1 registers written, 1 failed", texts[0]);
            Assert.Contains("4003, Ramp time: Register not supported", texts[0]);
            Assert.Contains("4001, Max thrust: No reply", texts[1]);
        }

        [Fact]
        public void SavedConfigurationLoadsBack()
        {
            // A unique file name, so the test never loads or overwrites a file from another run.
            string name = "test-" + Guid.NewGuid().ToString("N") + ".json";
            // The folder the manager saves to: "Configuration" under the parent of the local app
            // data path.
            string path = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Configuration", name);
            try
            {
                Ui.Run(() =>
                {
                    // Starts from Config() and changes only Offset to -7, so the file must hold
                    // the edited value and not the configured one.
                    var saving = new ConfigurationFileManager(Config(), Pump(), new DorlavioUserProfileInfo());
                    saving.Show();
                    SetValue(saving, 1, "-7");
                    // Typing a name into the combo box text, not picking an item, is enough for
                    // Save.
                    Find<ComboBox>(saving, "fileComboBox").Text = name;
                    Find<Button>(saving, "saveButton").PerformClick();

                    // Without a configuration from the image file there is nothing to show until one is loaded.
                    var loading = new ConfigurationFileManager(null, Pump(), new DorlavioUserProfileInfo());
                    loading.Show();
                    // Built with a null configuration, the grid is empty and Write stays disabled
                    // until a file is loaded.
                    Assert.Empty(Column(loading, "numberColumn"));
                    Assert.False(Find<Button>(loading, "writeButton").Enabled);
                    ComboBox files = Find<ComboBox>(loading, "fileComboBox");
                    // The saved file has to show up in the file list for this selection to take
                    // effect.
                    files.SelectedItem = name;
                    Find<Button>(loading, "loadButton").PerformClick();
                    Assert.Equal(new[] { "4001", "4002", "4003", "4004" }, Column(loading, "numberColumn"));
                    Assert.Equal(new[] { "Delay", "Offset", "Gain", "Mode" }, Column(loading, "nameColumn"));
                    // Text formatted in the current culture, as the grid shows it.
                    Assert.Equal(new[] { "10", "-7", 1.5f.ToString(), "3" }, Column(loading, "valueColumn"));
                    Assert.True(Find<Button>(loading, "writeButton").Enabled);
                });
                // Reads the file with the same ConfigJsonManager converter the code uses, so typed
                // values come back as their own CLR types.
                var saved = JsonConvert.DeserializeObject<DorlavioDeviceConfig>(File.ReadAllText(path), new ConfigJsonManager());
                Assert.Equal(new object[] { 10u, -7, 1.5f, 3u }, saved.registers.Select(r => r.value));
                // Coding 255 is written although neither Config() nor the form set one.
                Assert.Equal((33, 255), (saved.header.deviceType, saved.header.deviceCoding));
            }
            finally
            {
                // Always removes the file, even when an assert above has failed.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Device Coding as the user opens it from the main window's Device menu, for the sample
        /// thruster, whose firmware the sample image file has uncoded and for coding 2.
        /// </summary>
        [Fact]
        public void DeviceCodingFlashesTheFirmwareOfTheChosenCoding()
        {
            // Each message box text; the test waits for two of them, the second being the result
            // of the flash.
            var texts = new List<string>();
            FakeDevice thruster = null;
            MainFormTests.WithMainForm((main, bus) =>
            {
                // Takes part in the flash on the bus and records each transfer it receives.
                thruster = new FakeDevice(bus, 16, 1, Serial, 0);
                MainFormTests.Select(main, bus, 16, 1002);
                MainFormTests.Click(main, "deviceOptionToolStripMenuItem");
                var form = Ui.Find<DeviceOptionForm>();
                ComboBox codings = Find<ComboBox>(form, "codingComboBox");
                // Two codings are offered: "No coding" first and selected, then coding 2.
                Assert.Equal(2, codings.Items.Count);
                Assert.StartsWith("No coding", (string)codings.SelectedItem);
                // Index 1 is coding 2, as the final message confirms.
                codings.SelectedIndex = 1;
                Find<Button>(form, "setButton").PerformClick();
                // Flashing is slow, hence the wait of up to 30 seconds. The confirmation box is
                // answered Yes through boxAnswer.
                Assert.True(Ui.Pump(() => texts.Count == 2, 30000), "no result");
            }, messages: texts, userKey: "SAMPLE-SERVICE-KEY", boxAnswer: DialogResult.Yes);
            // A single transfer, whose first 48 bytes match the start of the twin-coded firmware
            // file in the sample image. This shows the chosen coding's firmware was sent, not the
            // uncoded one.
            Assert.Equal(MainFormTests.SampleImage("ThrusterFirmware_1_3_twin.srec"), Assert.Single(thruster.Transfers).Data.Take(48));
            Assert.Contains("Coding 2 set.", texts[1]);
        }
    }
}
