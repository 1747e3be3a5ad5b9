using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class AboutBox1 : Form
    {

        public AboutBox1()
        {
        }
    }
}
