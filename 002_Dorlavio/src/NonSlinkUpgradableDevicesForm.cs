using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class NonSlinkUpgradableDevicesForm : Form
    {
        public bool startDowloadManager()
        {
            return false;
        }

        public NonSlinkUpgradableDevicesForm()
        {
        }
    }
}
