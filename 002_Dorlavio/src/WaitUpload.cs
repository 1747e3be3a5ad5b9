using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class WaitUpload : Form
    {
        public void update_bar()
        {
        }

        public WaitUpload(int count)
        {
        }
    }
}
