using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Runs one firmware or bootloader upgrade and shows its progress. The upgrade starts when the
    /// form is shown; the form closes with DialogResult.OK when it succeeded, Cancel when the user
    /// cancelled it, and Abort when it failed or could not start.
    /// </summary>
    public partial class UpgradeForm : Form
    {
        /// <summary>
        /// The bus speed in kbit/s an upgrade asks for. The user's choice is kept for the
        /// upgrades that follow, also those started without a question (Upgrade All, firmware
        /// after a bootloader); Upgrade lowers it to what the device reports.
        /// </summary>
        private static ushort baudRate = 250;
        private static readonly ushort[] baudRates = { 250, 500, 1000, 2000 };

        private readonly Device device;
        private readonly ImageChoice imageChoice;
        private bool running;

        public UpgradeForm(Device device, ImageChoice imageChoice)
        {
            InitializeComponent();
            this.device = device;
            this.imageChoice = imageChoice;

            Text = imageChoice == ImageChoice.BOOTLOADER ? "Bootloader Upgrade" : "Firmware Upgrade";
            deviceLabel.Text = "Device serial number: " + device.SerialNumber;
            speedComboBox.SelectedIndex = Array.IndexOf(baudRates, baudRate);
            speedComboBox.SelectedIndexChanged += new EventHandler(speedComboBox_SelectedIndexChanged);
        }

        private void UpgradeForm_Shown(object sender, EventArgs e)
        {
            Upgrade.AddProgressChangedEventHandler(Upgrade_ProgressChanged);
            Upgrade.UpgradeComplete += Upgrade_UpgradeComplete;
            stateLabel.Text = "Starting the upgrade at " + baudRate + " kbit/s...";
            try
            {
                if (imageChoice == ImageChoice.BOOTLOADER)
                {
                    Upgrade.UpgradeBootloaderAsync(device, baudRate);
                }
                else
                {
                    Upgrade.UpgradeFirmwareAsync(device, baudRate);
                }
                running = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Error reading image file:\r\n" + exc.Message,
                    "Image file error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DialogResult = DialogResult.Abort;
            }
        }

        private void Upgrade_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ProgressChangedEventHandler(Upgrade_ProgressChanged), sender, e);
                return;
            }
            if (e.UserState is Upgrade.UpgradeState)
            {
                stateLabel.Text = StateText((Upgrade.UpgradeState)e.UserState);
                // A data package's progress is counted on from the main image's frames, so the
                // percentage may pass 100.
                upgradeProgressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                percentLabel.Text = upgradeProgressBar.Value + " %";
            }
            else if (e.UserState is int)
            {
                packageLabel.Text = "Data package " + (int)e.UserState;
            }
            else if ("PAKAGES_DONE".Equals(e.UserState))
            {
                packageLabel.Text = "All data packages sent";
            }
        }

        private static string StateText(Upgrade.UpgradeState state)
        {
            switch (state)
            {
                case Upgrade.UpgradeState.NodeSelect:
                    return "Selecting the device...";
                case Upgrade.UpgradeState.ProgramStart:
                    return "Starting programming...";
                case Upgrade.UpgradeState.SendingData:
                    return "Sending data...";
                default:
                    return "Finishing the transfer...";
            }
        }

        private void Upgrade_UpgradeComplete(object sender, UpgradeCompleteEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<UpgradeCompleteEventArgs>(Upgrade_UpgradeComplete), sender, e);
                return;
            }
            running = false;
            if (e.Success)
            {
                DialogResult = DialogResult.OK;
            }
            else if (e.MoreInfo == UpgradeResult.CANCELLED)
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                MessageBox.Show(this, "The upgrade failed: " + e.MoreInfo, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DialogResult = DialogResult.Abort;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            CancelUpgrade();
        }

        private void CancelUpgrade()
        {
            cancelButton.Enabled = false;
            stateLabel.Text = "Cancelling...";
            Upgrade.CancelAsyncUpgrade();
        }

        /// <summary>
        /// Closing the form while the upgrade runs asks Upgrade to cancel, and the form closes when
        /// Upgrade reports the end. A second close after that closes it at once, for an upgrade
        /// whose end is never reported (an exception in the worker).
        /// </summary>
        private void UpgradeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (running && cancelButton.Enabled)
            {
                e.Cancel = true;
                CancelUpgrade();
            }
        }

        private void UpgradeForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Upgrade.RemoveProgressChangedEventHandler(Upgrade_ProgressChanged);
            Upgrade.UpgradeComplete -= Upgrade_UpgradeComplete;
        }

        private void speedComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            baudRate = baudRates[speedComboBox.SelectedIndex];
        }
    }
}
