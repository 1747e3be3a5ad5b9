using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class DeviceOptionForm : Form
    {

        public DeviceOptionForm(Device device)
        {
        }
    }
}
