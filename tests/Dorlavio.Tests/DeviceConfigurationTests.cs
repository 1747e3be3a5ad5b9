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
    /// (DeviceOptionForm), driven through their controls as a user would.
    /// </summary>
    public class DeviceConfigurationTests
    {
        const uint Serial = 0x012345;

        static WelsaVik.Device Pump() => new WelsaVik.Device(33, Serial, 2001, 1005, 1100);

        static uint Bits(float value) => BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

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

        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        static string[] Column(Form form, string column) =>
            Find<DataGridView>(form, "registerGridView").Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();

        static void SetValue(Form form, int row, string text) => Find<DataGridView>(form, "registerGridView").Rows[row].Cells["valueColumn"].Value = text;

        [Fact]
        public void ReadsRegistersAndWritesChangedValuesCheckedByTheDevice()
        {
            using (var peer = new CanPeer())
            {
                Assert.Equal(CANResult.OK, Upgrade.Connect());
                var device = new RegisterPeer(peer, Serial);
                try
                {
                    device.Registers[4001] = 10;
                    device.Registers[4002] = unchecked((uint)-5);
                    device.Registers[4003] = Bits(1.5f);
                    device.Registers[4004] = 3;
                    device.Nack.Add(4004);
                    var texts = new List<string>();
                    Ui.Run(() =>
                    {
                        var form = new ConfigurationFileManager(Config(), Pump(), new DorlavioUserProfileInfo());
                        form.Show();
                        Button read = Find<Button>(form, "readButton"), write = Find<Button>(form, "writeButton");
                        read.PerformClick();
                        Assert.True(Ui.Pump(() => read.Enabled), "read did not finish");
                        Assert.Equal(new[] { "10", "-5", 1.5f.ToString(), "Not available" }, Column(form, "deviceValueColumn"));

                        // 4001 keeps the device's value and is not written; 4004 is refused.
                        SetValue(form, 1, "-7");
                        SetValue(form, 2, 2.25f.ToString());
                        SetValue(form, 3, "5");
                        using (Ui.AnswerMessageBoxes(DialogResult.OK, texts))
                        {
                            write.PerformClick();
                            Assert.True(Ui.Pump(() => texts.Count == 1), "no write result");
                            Assert.Equal(new[] { "", "Written", "Written", "Failed: Register not supported" }, Column(form, "statusColumn"));

                            // A device that does not answer: the write fails.
                            device.Dispose();
                            SetValue(form, 0, "11");
                            write.PerformClick();
                            Assert.True(Ui.Pump(() => texts.Count == 2), "no write result");
                        }
                    });
                    Assert.Equal(new[] { (4002, unchecked((uint)-7)), (4003, Bits(2.25f)), (4004, 5u) },
                                 device.Sets.Select(s => ((int)s.Key, s.Value)));
                    Assert.Contains("2 registers written, 1 failed", texts[0]);
                    Assert.Contains("4004, Mode: Register not supported", texts[0]);
                    Assert.Contains("4001, Delay: No reply", texts[1]);
                }
                finally
                {
                    device.Dispose();
                    Upgrade.Disconnect();
                }
            }
        }

        [Fact]
        public void SavedConfigurationLoadsBack()
        {
            string name = "test-" + Guid.NewGuid().ToString("N") + ".json";
            string path = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Configuration", name);
            try
            {
                Ui.Run(() =>
                {
                    var saving = new ConfigurationFileManager(Config(), Pump(), new DorlavioUserProfileInfo());
                    saving.Show();
                    SetValue(saving, 1, "-7");
                    Find<ComboBox>(saving, "fileComboBox").Text = name;
                    Find<Button>(saving, "saveButton").PerformClick();

                    // Without a configuration from the image file there is nothing to show until one is loaded.
                    var loading = new ConfigurationFileManager(null, Pump(), new DorlavioUserProfileInfo());
                    loading.Show();
                    Assert.Empty(Column(loading, "numberColumn"));
                    Assert.False(Find<Button>(loading, "writeButton").Enabled);
                    ComboBox files = Find<ComboBox>(loading, "fileComboBox");
                    files.SelectedItem = name;
                    Find<Button>(loading, "loadButton").PerformClick();
                    Assert.Equal(new[] { "4001", "4002", "4003", "4004" }, Column(loading, "numberColumn"));
                    Assert.Equal(new[] { "Delay", "Offset", "Gain", "Mode" }, Column(loading, "nameColumn"));
                    Assert.Equal(new[] { "10", "-7", 1.5f.ToString(), "3" }, Column(loading, "valueColumn"));
                    Assert.True(Find<Button>(loading, "writeButton").Enabled);
                });
                var saved = JsonConvert.DeserializeObject<DorlavioDeviceConfig>(File.ReadAllText(path), new ConfigJsonManager());
                Assert.Equal(new object[] { 10u, -7, 1.5f, 3u }, saved.registers.Select(r => r.value));
                Assert.Equal((33, 255), (saved.header.deviceType, saved.header.deviceCoding));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DeviceCodingFlashesTheFirmwareOfTheChosenCoding()
        {
            byte[] uncoded = Sif.Bytes(64, 1), coded = Sif.Bytes(80, 2);
            Upgrade.SetSifFile(Sif.Image(Sif.Firmware("uncoded.srec", "srec") + Sif.Firmware("coded.srec", "srec", more: "<DeviceOption>2</DeviceOption>"),
                ("uncoded.srec", Sif.Srec(0x08004000, uncoded)), ("coded.srec", Sif.Srec(0x08004000, coded))));
            using (BusPeer bus = BusPeer.Connect())
            {
                WelsaVik.Device device = bus.Discover(Sif.Type, Sif.Hw, Sif.Serial, 1100);
                var pump = new FakeDevice(bus, Sif.Type, Sif.Hw, Sif.Serial, 0);
                var texts = new List<string>();
                Ui.Run(() =>
                {
                    var form = new DeviceOptionForm(device);
                    form.Show();
                    ComboBox codings = Find<ComboBox>(form, "codingComboBox");
                    Assert.Equal(2, codings.Items.Count);
                    Assert.StartsWith("No coding", (string)codings.SelectedItem);
                    codings.SelectedIndex = 1;
                    using (Ui.AnswerMessageBoxes(DialogResult.Yes, texts))
                    {
                        Find<Button>(form, "setButton").PerformClick();
                        Assert.True(Ui.Pump(() => texts.Count == 2, 30000), "no result");
                    }
                });
                Assert.Equal(coded, Assert.Single(pump.Transfers).Data);
                Assert.Contains("Coding 2 set.", texts[1]);
            }
        }
    }
}
