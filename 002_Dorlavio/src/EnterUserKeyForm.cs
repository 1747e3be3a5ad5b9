using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class EnterUserKeyForm : Form
    {
        public string GetUserKey { get; private set; }

        public EnterUserKeyForm(DorlavioUserProfileInfo userProfileInfo)
        {
        }
    }
}
