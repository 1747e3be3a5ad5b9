using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class NonSlinkUpgradableDevicesForm
    {
        private IContainer components = null;
        private Label messageLabel;
        private Button openButton;
        private Button closeButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.openButton = new Button();
            this.closeButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(360, 64);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "This device is not upgraded over S-Link. It is upgraded with the Download Manager." +
                "\r\n\r\nDo you want to open the Download Manager?";
            // 
            // openButton
            // 
            this.openButton.DialogResult = DialogResult.Yes;
            this.openButton.Location = new Point(131, 84);
            this.openButton.Name = "openButton";
            this.openButton.Size = new Size(160, 23);
            this.openButton.TabIndex = 1;
            this.openButton.Text = "Open Download Manager";
            this.openButton.UseVisualStyleBackColor = true;
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = DialogResult.No;
            this.closeButton.Location = new Point(297, 84);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // NonSlinkUpgradableDevicesForm
            // 
            this.AcceptButton = this.openButton;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(384, 119);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NonSlinkUpgradableDevicesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Firmware Upgrade";
            this.ResumeLayout(false);
        }
    }
}
