using System;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Asks for a user key; GetUserKey holds what was typed when the user pressed OK, else null.
    /// </summary>
    public partial class EnterUserKeyForm : Form
    {
        public string GetUserKey { get; private set; }

        public EnterUserKeyForm(DorlavioUserProfileInfo userProfileInfo)
        {
            InitializeComponent();
            if (userProfileInfo.IsUserFound())
            {
                currentUserLabel.Text = "Current user: " + userProfileInfo.GetUser() + " : " + userProfileInfo.GetCompany();
            }
            else
            {
                currentUserLabel.Text = "No user key entered.";
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            GetUserKey = keyTextBox.Text;
        }
    }
}
