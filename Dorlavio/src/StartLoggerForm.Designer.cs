using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class StartLoggerForm
    {
        private IContainer components = null;
        private Label boatNameLabel;
        private TextBox boatNameTextBox;
        private Label purposeLabel;
        private TextBox purposeTextBox;
        private Button startButton;
        private Button cancelButton;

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
            this.boatNameLabel = new Label();
            this.boatNameTextBox = new TextBox();
            this.purposeLabel = new Label();
            this.purposeTextBox = new TextBox();
            this.startButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // boatNameLabel
            // 
            this.boatNameLabel.AutoSize = true;
            this.boatNameLabel.Location = new Point(12, 15);
            this.boatNameLabel.Name = "boatNameLabel";
            this.boatNameLabel.Size = new Size(62, 13);
            this.boatNameLabel.TabIndex = 0;
            this.boatNameLabel.Text = "Boat name:";
            // 
            // boatNameTextBox
            // 
            this.boatNameTextBox.Location = new Point(80, 12);
            this.boatNameTextBox.Name = "boatNameTextBox";
            this.boatNameTextBox.Size = new Size(252, 20);
            this.boatNameTextBox.TabIndex = 1;
            // 
            // purposeLabel
            // 
            this.purposeLabel.AutoSize = true;
            this.purposeLabel.Location = new Point(12, 41);
            this.purposeLabel.Name = "purposeLabel";
            this.purposeLabel.Size = new Size(49, 13);
            this.purposeLabel.TabIndex = 2;
            this.purposeLabel.Text = "Purpose:";
            // 
            // purposeTextBox
            // 
            this.purposeTextBox.Location = new Point(80, 38);
            this.purposeTextBox.Name = "purposeTextBox";
            this.purposeTextBox.Size = new Size(252, 20);
            this.purposeTextBox.TabIndex = 3;
            // 
            // startButton
            // 
            this.startButton.Location = new Point(176, 70);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.TabIndex = 4;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(257, 70);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // StartLoggerForm
            // 
            this.AcceptButton = this.startButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(344, 105);
            this.Controls.Add(this.boatNameLabel);
            this.Controls.Add(this.boatNameTextBox);
            this.Controls.Add(this.purposeLabel);
            this.Controls.Add(this.purposeTextBox);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartLoggerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Start Logging";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
