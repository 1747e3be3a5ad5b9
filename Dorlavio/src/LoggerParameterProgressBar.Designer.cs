using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class LoggerParameterProgressBar
    {
        private IContainer components = null;
        private Label readLabel;
        private ProgressBar parameterProgressBar;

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
            this.readLabel = new Label();
            this.parameterProgressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // readLabel
            // 
            this.readLabel.Location = new Point(12, 12);
            this.readLabel.Name = "readLabel";
            this.readLabel.Size = new Size(320, 20);
            this.readLabel.TabIndex = 0;
            this.readLabel.Text = "Reading parameters, please wait...";
            // 
            // parameterProgressBar
            // 
            this.parameterProgressBar.Location = new Point(12, 40);
            this.parameterProgressBar.Name = "parameterProgressBar";
            this.parameterProgressBar.Size = new Size(320, 20);
            this.parameterProgressBar.TabIndex = 1;
            // 
            // LoggerParameterProgressBar
            // 
            this.ClientSize = new Size(344, 74);
            this.ControlBox = false;
            this.Controls.Add(this.readLabel);
            this.Controls.Add(this.parameterProgressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "LoggerParameterProgressBar";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Parameter Read";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
