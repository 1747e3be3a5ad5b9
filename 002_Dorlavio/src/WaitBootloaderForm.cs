using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class WaitBootloaderForm : Form
    {
        public void Stop()
        {
            Close();
        }

        public WaitBootloaderForm()
        {
        }
    }
}
