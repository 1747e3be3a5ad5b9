using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class WaitConnect : Form
    {

        public WaitConnect()
        {
        }
    }
}
