using System;
using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Asks whether to download the newer image file; updateOk tells whether the user said Yes.
    /// </summary>
    public partial class UpgradeImageWindow : Form
    {
        public bool updateOk;

        public UpgradeImageWindow()
        {
            InitializeComponent();
        }

        private void yesButton_Click(object sender, EventArgs e)
        {
            updateOk = true;
        }
    }
}
