/*
 * Collects the custom firmwares whose device type matches the device and lists each by version and
 * build description. On Select, the chosen firmware goes into the firmware list from
 * Upgrade.GetDeviceInfo(), then the main form reloads and shows its custom-firmware warning.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Special Purpose Firmware: lists the image file's custom firmwares for the device's type;
    /// the chosen one takes the place of the device's available firmware until Reset.
    /// </summary>
    public partial class FirmwarePickerForm : Form
    {
        private readonly Device device;
        private readonly MainForm mainForm;
        /// <summary>
        /// Filled in the same order as the list box items, so a list box index picks the matching
        /// firmware.
        /// </summary>
        private readonly List<Firmware> firmwares = new List<Firmware>();

        public FirmwarePickerForm(Device device, MainForm mainForm)
        {
            InitializeComponent();
            this.device = device;
            this.mainForm = mainForm;
            foreach (Firmware firmware in Upgrade.GetDeviceInfo().CustomFirmwares)
            {
                if (firmware.DeviceType == device.DeviceType)
                {
                    firmwares.Add(firmware);
                    firmwareListBox.Items.Add(firmware.Version + "  " + firmware.CustomBuildDescription);
                }
            }
        }

        private void selectButton_Click(object sender, EventArgs e)
        {
            // With nothing selected, the form stays open and no firmware list is changed.
            if (firmwareListBox.SelectedIndex < 0)
            {
                return;
            }
            MetaInfo metaInfo = Upgrade.GetDeviceInfo();
            Firmware chosen = firmwares[firmwareListBox.SelectedIndex];
            // A negative index means the device has no entry, so the chosen firmware is appended
            // instead of replacing one.
            int index = metaInfo.AvailableFirmwareIndex(device);
            if (index >= 0)
            {
                metaInfo.Firmwares[index] = chosen;
            }
            else
            {
                metaInfo.Firmwares.Add(chosen);
            }
            // Called only after the list is changed, so the reload sees the chosen firmware.
            mainForm.ReloadMetaInfo();
            mainForm.SetCustomFirmwareWarningVisible(true);
            Close();
        }
    }
}
