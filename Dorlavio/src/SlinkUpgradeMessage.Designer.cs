using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class SlinkUpgradeMessage
    {
        private IContainer components = null;
        private Label messageLabel;
        private Panel alertPanel;
        private PictureBox alertPictureBox;
        private Label alertLabel;
        private Button yesButton;
        private Button noButton;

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
            this.alertPanel = new Panel();
            this.alertPictureBox = new PictureBox();
            this.alertLabel = new Label();
            this.yesButton = new Button();
            this.noButton = new Button();
            this.alertPanel.SuspendLayout();
            ((ISupportInitialize)(this.alertPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(400, 60);
            this.messageLabel.TabIndex = 0;
            // 
            // alertPanel
            // 
            this.alertPanel.BackColor = Color.LightYellow;
            this.alertPanel.BorderStyle = BorderStyle.FixedSingle;
            this.alertPanel.Controls.Add(this.alertPictureBox);
            this.alertPanel.Controls.Add(this.alertLabel);
            this.alertPanel.Location = new Point(12, 84);
            this.alertPanel.Name = "alertPanel";
            this.alertPanel.Size = new Size(400, 56);
            this.alertPanel.TabIndex = 1;
            // 
            // alertPictureBox
            // 
            this.alertPictureBox.Image = global::Dorlavio.Properties.Resources.warning_yellow;
            this.alertPictureBox.Location = new Point(8, 8);
            this.alertPictureBox.Name = "alertPictureBox";
            this.alertPictureBox.Size = new Size(40, 40);
            this.alertPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.alertPictureBox.TabIndex = 0;
            this.alertPictureBox.TabStop = false;
            // 
            // alertLabel
            // 
            this.alertLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.alertLabel.ForeColor = Color.DarkRed;
            this.alertLabel.Location = new Point(56, 8);
            this.alertLabel.Name = "alertLabel";
            this.alertLabel.Size = new Size(334, 40);
            this.alertLabel.TabIndex = 1;
            // 
            // yesButton
            // 
            this.yesButton.DialogResult = DialogResult.Yes;
            this.yesButton.Location = new Point(256, 152);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new Size(75, 23);
            this.yesButton.TabIndex = 2;
            this.yesButton.Text = "Yes";
            this.yesButton.UseVisualStyleBackColor = true;
            // 
            // noButton
            // 
            this.noButton.DialogResult = DialogResult.No;
            this.noButton.Location = new Point(337, 152);
            this.noButton.Name = "noButton";
            this.noButton.Size = new Size(75, 23);
            this.noButton.TabIndex = 3;
            this.noButton.Text = "No";
            this.noButton.UseVisualStyleBackColor = true;
            // 
            // SlinkUpgradeMessage
            // 
            this.AcceptButton = this.yesButton;
            this.CancelButton = this.noButton;
            this.ClientSize = new Size(424, 187);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.alertPanel);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SlinkUpgradeMessage";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "S-Link Firmware upgrade";
            this.alertPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.alertPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
