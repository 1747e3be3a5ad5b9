using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Label = System.Windows.Forms.Label;

namespace Dorlavio
{
    partial class DeviceOptionForm
    {
        private IContainer components = null;
        private Label deviceLabel;
        private Label currentCodingLabel;
        private Label codingLabel;
        private ComboBox codingComboBox;
        private Button setButton;
        private ProgressBar progressBar;
        private Timer refreshTimer;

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
            this.components = new Container();
            this.deviceLabel = new Label();
            this.currentCodingLabel = new Label();
            this.codingLabel = new Label();
            this.codingComboBox = new ComboBox();
            this.setButton = new Button();
            this.progressBar = new ProgressBar();
            this.refreshTimer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new Point(12, 12);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new Size(44, 13);
            this.deviceLabel.TabIndex = 0;
            this.deviceLabel.Text = "Device:";
            // 
            // currentCodingLabel
            // 
            this.currentCodingLabel.AutoSize = true;
            this.currentCodingLabel.Location = new Point(12, 36);
            this.currentCodingLabel.Name = "currentCodingLabel";
            this.currentCodingLabel.Size = new Size(44, 13);
            this.currentCodingLabel.TabIndex = 1;
            this.currentCodingLabel.Text = "Current:";
            // 
            // codingLabel
            // 
            this.codingLabel.AutoSize = true;
            this.codingLabel.Location = new Point(12, 65);
            this.codingLabel.Name = "codingLabel";
            this.codingLabel.Size = new Size(43, 13);
            this.codingLabel.TabIndex = 2;
            this.codingLabel.Text = "Coding:";
            // 
            // codingComboBox
            // 
            this.codingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.codingComboBox.Location = new Point(61, 62);
            this.codingComboBox.Name = "codingComboBox";
            this.codingComboBox.Size = new Size(290, 21);
            this.codingComboBox.TabIndex = 3;
            // 
            // setButton
            // 
            this.setButton.Location = new Point(357, 61);
            this.setButton.Name = "setButton";
            this.setButton.Size = new Size(75, 23);
            this.setButton.TabIndex = 4;
            this.setButton.Text = "Set";
            this.setButton.UseVisualStyleBackColor = true;
            this.setButton.Click += new System.EventHandler(this.setButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(12, 95);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(420, 16);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 5;
            this.progressBar.Visible = false;
            // 
            // refreshTimer
            // 
            this.refreshTimer.Enabled = true;
            this.refreshTimer.Interval = 1000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // DeviceOptionForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(444, 123);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.setButton);
            this.Controls.Add(this.codingComboBox);
            this.Controls.Add(this.codingLabel);
            this.Controls.Add(this.currentCodingLabel);
            this.Controls.Add(this.deviceLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "DeviceOptionForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Device Coding";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
