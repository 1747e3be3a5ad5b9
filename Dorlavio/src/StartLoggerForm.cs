using System;
using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Asks for the boat name and the purpose of a log. Start sets isStarted and closes; closing
    /// any other way leaves isStarted false.
    /// </summary>
    public partial class StartLoggerForm : Form
    {
        public bool isStarted;
        public string BoatName;
        public string Purpose;

        public StartLoggerForm()
        {
            InitializeComponent();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            BoatName = boatNameTextBox.Text;
            Purpose = purposeTextBox.Text;
            isStarted = true;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
