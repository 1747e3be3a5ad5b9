using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class WaitConnect
    {
        private IContainer components = null;
        private Label waitLabel;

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
            this.SuspendLayout();
            // 
            // waitLabel
            // 
            this.waitLabel.Location = new Point(12, 12);
            this.waitLabel.Name = "waitLabel";
            this.waitLabel.Size = new Size(260, 40);
            this.waitLabel.TabIndex = 0;
            this.waitLabel.Text = "Connecting, please wait...";
            this.waitLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // WaitConnect
            // 
            this.ClientSize = new Size(284, 64);
            this.ControlBox = false;
            this.Controls.Add(this.waitLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "WaitConnect";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Please wait";
            this.ResumeLayout(false);
        }
    }
}
