using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class UpgradeForm : Form
    {

        public UpgradeForm(Device device, ImageChoice imageChoice)
        {
        }
    }
}
