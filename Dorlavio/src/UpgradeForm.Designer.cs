using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class UpgradeForm
    {
        private IContainer components = null;
        private Label deviceLabel;
        private Label stateLabel;
        private Label packageLabel;
        private ProgressBar upgradeProgressBar;
        private Label percentLabel;
        private Label speedLabel;
        private ComboBox speedComboBox;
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
            this.deviceLabel = new Label();
            this.stateLabel = new Label();
            this.packageLabel = new Label();
            this.upgradeProgressBar = new ProgressBar();
            this.percentLabel = new Label();
            this.speedLabel = new Label();
            this.speedComboBox = new ComboBox();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.Location = new Point(12, 12);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new Size(360, 20);
            this.deviceLabel.TabIndex = 0;
            // 
            // stateLabel
            // 
            this.stateLabel.Location = new Point(12, 36);
            this.stateLabel.Name = "stateLabel";
            this.stateLabel.Size = new Size(230, 20);
            this.stateLabel.TabIndex = 1;
            // 
            // packageLabel
            // 
            this.packageLabel.Location = new Point(242, 36);
            this.packageLabel.Name = "packageLabel";
            this.packageLabel.Size = new Size(130, 20);
            this.packageLabel.TabIndex = 2;
            this.packageLabel.TextAlign = ContentAlignment.TopRight;
            // 
            // upgradeProgressBar
            // 
            this.upgradeProgressBar.Location = new Point(12, 60);
            this.upgradeProgressBar.Name = "upgradeProgressBar";
            this.upgradeProgressBar.Size = new Size(310, 20);
            this.upgradeProgressBar.TabIndex = 3;
            // 
            // percentLabel
            // 
            this.percentLabel.Location = new Point(328, 62);
            this.percentLabel.Name = "percentLabel";
            this.percentLabel.Size = new Size(44, 18);
            this.percentLabel.TabIndex = 4;
            this.percentLabel.Text = "0 %";
            this.percentLabel.TextAlign = ContentAlignment.TopRight;
            // 
            // speedLabel
            // 
            this.speedLabel.AutoSize = true;
            this.speedLabel.Location = new Point(12, 97);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new Size(166, 13);
            this.speedLabel.TabIndex = 5;
            this.speedLabel.Text = "Speed of next upgrades (kbit/s):";
            // 
            // speedComboBox
            // 
            this.speedComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.speedComboBox.Items.AddRange(new object[] {
            "250",
            "500",
            "1000",
            "2000"});
            this.speedComboBox.Location = new Point(204, 94);
            this.speedComboBox.Name = "speedComboBox";
            this.speedComboBox.Size = new Size(70, 21);
            this.speedComboBox.TabIndex = 6;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(297, 93);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // UpgradeForm
            // 
            this.ClientSize = new Size(384, 128);
            this.Controls.Add(this.deviceLabel);
            this.Controls.Add(this.stateLabel);
            this.Controls.Add(this.packageLabel);
            this.Controls.Add(this.upgradeProgressBar);
            this.Controls.Add(this.percentLabel);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.speedComboBox);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Firmware Upgrade";
            this.FormClosing += new FormClosingEventHandler(this.UpgradeForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.UpgradeForm_FormClosed);
            this.Shown += new System.EventHandler(this.UpgradeForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
