using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class ConfigurationFileManager : Form
    {

        public ConfigurationFileManager(DorlavioDeviceConfig deviceConfig, Device device, DorlavioUserProfileInfo userProfileInfo)
        {
        }
    }
}
