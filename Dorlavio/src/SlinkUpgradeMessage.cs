using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Asks whether to go on with a firmware upgrade. The message tells about the device; with an
    /// alert level above 0 the firmware's alert message is shown below it with a warning look.
    /// Yes and No close it with DialogResult Yes and No.
    /// </summary>
    public partial class SlinkUpgradeMessage : Form
    {
        public SlinkUpgradeMessage(int aLevel, string message, string aMessage)
        {
            InitializeComponent();

            messageLabel.Text = message + "\r\n\r\nMake sure power is not disconnected during the upgrade procedure! Continue?";
            messageLabel.Height = TextHeight(messageLabel);
            int y = messageLabel.Bottom + 12;

            if (aLevel > 0)
            {
                alertLabel.Text = aMessage;
                alertLabel.Height = TextHeight(alertLabel);
                alertPanel.Top = y;
                alertPanel.Height = System.Math.Max(alertLabel.Bottom, alertPictureBox.Bottom) + 8;
                y = alertPanel.Bottom + 12;
            }
            else
            {
                alertPanel.Visible = false;
            }

            yesButton.Top = y;
            noButton.Top = y;
            ClientSize = new Size(ClientSize.Width, noButton.Bottom + 12);
        }

        private static int TextHeight(Label label)
        {
            return TextRenderer.MeasureText(label.Text, label.Font, new Size(label.Width, int.MaxValue), TextFormatFlags.WordBreak).Height + 4;
        }
    }
}
