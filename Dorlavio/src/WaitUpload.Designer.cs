using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class WaitUpload
    {
        private IContainer components = null;
        private Label waitLabel;
        private ProgressBar uploadProgressBar;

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
            this.uploadProgressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // waitLabel
            // 
            this.waitLabel.Location = new Point(12, 12);
            this.waitLabel.Name = "waitLabel";
            this.waitLabel.Size = new Size(320, 20);
            this.waitLabel.TabIndex = 0;
            this.waitLabel.Text = "Uploading files, please wait...";
            // 
            // uploadProgressBar
            // 
            this.uploadProgressBar.Location = new Point(12, 40);
            this.uploadProgressBar.Name = "uploadProgressBar";
            this.uploadProgressBar.Size = new Size(320, 20);
            this.uploadProgressBar.TabIndex = 1;
            // 
            // WaitUpload
            // 
            this.ClientSize = new Size(344, 74);
            this.ControlBox = false;
            this.Controls.Add(this.waitLabel);
            this.Controls.Add(this.uploadProgressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "WaitUpload";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Upload";
            this.ResumeLayout(false);
        }
    }
}
