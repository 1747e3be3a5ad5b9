using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Tells that the device is upgraded with the Download Manager, not over S-Link, and offers to
    /// open it.
    /// </summary>
    public partial class NonSlinkUpgradableDevicesForm : Form
    {
        public NonSlinkUpgradableDevicesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the user chose to open the Download Manager.
        /// </summary>
        public bool startDowloadManager()
        {
            return DialogResult == DialogResult.Yes;
        }
    }
}
