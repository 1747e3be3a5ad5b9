using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// A "please wait" window for the time a connection is made.
    /// </summary>
    public partial class WaitConnect : Form
    {
        public WaitConnect()
        {
            InitializeComponent();
        }
    }
}
