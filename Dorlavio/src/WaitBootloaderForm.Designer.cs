using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class WaitBootloaderForm
    {
        private IContainer components = null;
        private Label waitLabel;
        private ProgressBar waitProgressBar;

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
            this.waitLabel = new Label();
            this.waitProgressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // waitLabel
            // 
            this.waitLabel.Location = new Point(12, 12);
            this.waitLabel.Name = "waitLabel";
            this.waitLabel.Size = new Size(320, 40);
            this.waitLabel.TabIndex = 0;
            this.waitLabel.Text = "Bootloader upgraded. Waiting for the device to restart...";
            this.waitLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // waitProgressBar
            // 
            this.waitProgressBar.Location = new Point(12, 60);
            this.waitProgressBar.Name = "waitProgressBar";
            this.waitProgressBar.Size = new Size(320, 20);
            this.waitProgressBar.Style = ProgressBarStyle.Marquee;
            this.waitProgressBar.TabIndex = 1;
            // 
            // WaitBootloaderForm
            // 
            this.ClientSize = new Size(344, 94);
            this.ControlBox = false;
            this.Controls.Add(this.waitLabel);
            this.Controls.Add(this.waitProgressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "WaitBootloaderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Bootloader Upgrade";
            this.ResumeLayout(false);
        }
    }
}
