using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class StartLoggerForm : Form
    {
        public bool isStarted;
        public string BoatName;
        public string Purpose;

        public StartLoggerForm()
        {
        }
    }
}
