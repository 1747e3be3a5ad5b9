using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class FirmwarePickerForm : Form
    {

        public FirmwarePickerForm(Device device, MainForm mainForm)
        {
        }
    }
}
