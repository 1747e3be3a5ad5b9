using System.Collections.Generic;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public partial class FaultCodeReader : Form
    {

        public FaultCodeReader(FaultCodeDeviceInfo faultCodeDeviceInfo, List<FaultCodeInfo> faultCodeInfo, List<FaultInstanceInfo> faultInstanceInfo, List<FaultConditionInfo> faultConditionInfo, Device device, DorlavioUserProfileInfo userProfileInfo, List<Device> devices, LoggerDeviceInfo loggerDeviceInfo)
        {
        }
    }
}
