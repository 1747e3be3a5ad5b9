using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Device Coding: shows the coding the device reports (byte 4 of its instance frame) and the
    /// codings the image file has firmware for, for the device's type and hardware. A coding is
    /// set by flashing the firmware built for it, the one Upgrade picks for a device of that
    /// coding; options 0 and 255 both mean the uncoded firmware, as MetaInfo treats them.
    /// </summary>
    public partial class DeviceOptionForm : Form
    {
        private const ushort BAUD_RATE = 250;
        private const byte NO_CODING = 255;

        private readonly Device device;
        private readonly List<Firmware> codings = new List<Firmware>();

        public DeviceOptionForm(Device device)
        {
            InitializeComponent();
            this.device = device;

            deviceLabel.Text = String.Format("Device: {0}  type {1}  S-Link SNR {2}", string.Join("", device.ProductNameString), device.DeviceType, device.SerialNumber);

            foreach (Firmware firmware in Upgrade.GetDeviceInfo().Firmwares)
            {
                if (firmware.DeviceType == device.DeviceType && device.HardwareRevision >= firmware.HardwareMinimum && device.HardwareRevision <= firmware.HardwareMaximum
                    && !codings.Any(c => Coding(c.DeviceOption) == Coding(firmware.DeviceOption)))
                {
                    codings.Add(firmware);
                    codingComboBox.Items.Add(String.Format("{0}  (firmware {1}{2})", CodingText(firmware.DeviceOption), firmware.Version,
                                                           string.IsNullOrEmpty(firmware.Description) ? "" : ", " + firmware.Description));
                    if (Coding(firmware.DeviceOption) == Coding(device.DeviceOptions))
                    {
                        codingComboBox.SelectedIndex = codingComboBox.Items.Count - 1;
                    }
                }
            }
            setButton.Enabled = codings.Count > 0;
            ShowCurrentCoding();
        }

        private static byte Coding(byte deviceOption)
        {
            return deviceOption == 0 ? NO_CODING : deviceOption;
        }

        private static string CodingText(byte deviceOption)
        {
            return Coding(deviceOption) == NO_CODING ? "No coding" : "Coding " + deviceOption;
        }

        /// <summary>
        /// The coding the device reports now; after a flash it is listed again as a new Device.
        /// </summary>
        private void ShowCurrentCoding()
        {
            Device current = Upgrade.GetConnectedDevices().FirstOrDefault(d => d.Equals(device)) ?? device;
            currentCodingLabel.Text = "Current: " + CodingText(current.DeviceOptions);
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            ShowCurrentCoding();
        }

        private void setButton_Click(object sender, EventArgs e)
        {
            if (codingComboBox.SelectedIndex < 0)
            {
                return;
            }
            Firmware firmware = codings[codingComboBox.SelectedIndex];

            if (!device.BootloaderVersion.newerOrEqualThan(firmware.RequiredBootloader))
            {
                MessageBox.Show(this, "The firmware for this coding needs bootloader " + firmware.RequiredBootloader + " or newer.\r\nUpgrade the bootloader first.",
                                "Device Coding", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (MessageBox.Show(this, String.Format("The device is coded by flashing firmware {0} for {1}.\r\n\r\nMake sure power is not disconnected during the upgrade procedure! Continue?",
                                                    firmware.Version, CodingText(firmware.DeviceOption)),
                                "Device Coding", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            WelsaVik.ExceptionHandler.LogAction("Set Device Coding " + firmware.DeviceOption);
            // A copy of the device with the chosen coding: Upgrade picks the firmware by the
            // device's coding, and addresses the device by its type, hardware and serial number.
            Device codedDevice = device.Clone();
            codedDevice.updateDeviceOptions(firmware.DeviceOption);

            setButton.Enabled = false;
            codingComboBox.Enabled = false;
            progressBar.Visible = true;
            Task.Run(() => Upgrade.UpgradeDevice(codedDevice, ImageChoice.FIRMWARE, BAUD_RATE)).ContinueWith(t =>
            {
                BeginInvoke(new Action(() =>
                {
                    progressBar.Visible = false;
                    setButton.Enabled = true;
                    codingComboBox.Enabled = true;
                    if (t.Result)
                    {
                        MessageBox.Show(this, CodingText(firmware.DeviceOption) + " set.", "Device Coding", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(this, "Setting the coding failed: " + Upgrade.GetLastUpgradeStatus(), "Device Coding", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }));
            });
        }
    }
}
