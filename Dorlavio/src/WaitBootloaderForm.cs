using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Shown while a device restarts in its new bootloader. The user cannot close it; Stop closes
    /// it when the device is seen again, and may be called from any thread.
    /// </summary>
    public partial class WaitBootloaderForm : Form
    {
        public WaitBootloaderForm()
        {
            InitializeComponent();
        }

        public void Stop()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(Close));
            }
            else
            {
                Close();
            }
        }
    }
}
