using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class SlinkUpgradeMessage : Form
    {

        public SlinkUpgradeMessage(int aLevel, string message, string aMessage)
        {
        }
    }
}
