using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class FirmwarePickerForm
    {
        private IContainer components = null;
        private ListBox firmwareListBox;
        private Button selectButton;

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
            this.firmwareListBox = new ListBox();
            this.selectButton = new Button();
            this.SuspendLayout();
            // 
            // firmwareListBox
            // 
            this.firmwareListBox.Location = new Point(12, 12);
            this.firmwareListBox.Name = "firmwareListBox";
            this.firmwareListBox.Size = new Size(360, 160);
            this.firmwareListBox.TabIndex = 0;
            // 
            // selectButton
            // 
            this.selectButton.Location = new Point(297, 182);
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new Size(75, 23);
            this.selectButton.TabIndex = 1;
            this.selectButton.Text = "Select";
            this.selectButton.UseVisualStyleBackColor = true;
            this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
            // 
            // FirmwarePickerForm
            // 
            this.ClientSize = new Size(384, 217);
            this.Controls.Add(this.firmwareListBox);
            this.Controls.Add(this.selectButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FirmwarePickerForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Special Purpose Firmware";
            this.ResumeLayout(false);
        }
    }
}
