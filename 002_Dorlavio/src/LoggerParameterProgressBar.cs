using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class LoggerParameterProgressBar : Form
    {
        public void SetLength(int length)
        {
        }

        public void SetStep(int step)
        {
        }

        public void PerformStep()
        {
        }

        public LoggerParameterProgressBar()
        {
        }
    }
}
