using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// A progress bar of count steps shown while files are uploaded. The uploads run on the UI
    /// thread, so update_bar repaints the window itself.
    /// </summary>
    public partial class WaitUpload : Form
    {
        public WaitUpload(int count)
        {
            InitializeComponent();
            uploadProgressBar.Maximum = count;
            uploadProgressBar.Step = 1;
        }

        public void update_bar()
        {
            uploadProgressBar.PerformStep();
            Refresh();
        }
    }
}
