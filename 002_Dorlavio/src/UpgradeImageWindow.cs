using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class UpgradeImageWindow : Form
    {
        public bool updateOk;

        public UpgradeImageWindow()
        {
        }
    }
}
