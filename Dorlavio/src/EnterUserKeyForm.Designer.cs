using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class EnterUserKeyForm
    {
        private IContainer components = null;
        private Label currentUserLabel;
        private Label keyLabel;
        private TextBox keyTextBox;
        private Button okButton;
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
            this.currentUserLabel = new Label();
            this.keyLabel = new Label();
            this.keyTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // currentUserLabel
            // 
            this.currentUserLabel.Location = new Point(12, 12);
            this.currentUserLabel.Name = "currentUserLabel";
            this.currentUserLabel.Size = new Size(320, 20);
            this.currentUserLabel.TabIndex = 0;
            // 
            // keyLabel
            // 
            this.keyLabel.AutoSize = true;
            this.keyLabel.Location = new Point(12, 43);
            this.keyLabel.Name = "keyLabel";
            this.keyLabel.Size = new Size(51, 13);
            this.keyLabel.TabIndex = 1;
            this.keyLabel.Text = "User key:";
            // 
            // keyTextBox
            // 
            this.keyTextBox.Location = new Point(80, 40);
            this.keyTextBox.Name = "keyTextBox";
            this.keyTextBox.Size = new Size(252, 20);
            this.keyTextBox.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(176, 72);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(257, 72);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // EnterUserKeyForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(344, 107);
            this.Controls.Add(this.currentUserLabel);
            this.Controls.Add(this.keyLabel);
            this.Controls.Add(this.keyTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterUserKeyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Enter User Key";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
