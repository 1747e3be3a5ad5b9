using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// The progress of a parameter read. ParameterReader creates, shows, steps and closes it on
    /// the thread that reads, which busy-waits and pumps no messages, so each step repaints the
    /// window itself. The user cannot close it while the reader still steps it.
    /// </summary>
    public partial class LoggerParameterProgressBar : Form
    {
        public LoggerParameterProgressBar()
        {
            InitializeComponent();
        }

        public void SetLength(int length)
        {
            parameterProgressBar.Maximum = length;
        }

        public void SetStep(int step)
        {
            parameterProgressBar.Step = step;
        }

        public void PerformStep()
        {
            parameterProgressBar.PerformStep();
            Refresh();
        }
    }
}
