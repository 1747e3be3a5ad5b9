using System.Collections.Generic;
using System.Linq;
using WelsaVik;

namespace Dorlavio
{
    static class ConfigManager
    {
        /// <summary>
        /// The configuration of the image file for the device's type and coding; null when none
        /// matches or there is no list.
        /// </summary>
        public static DorlavioDeviceConfig FindDeviceConfig(List<DorlavioDeviceConfig> configs, Device device)
        {
            if (configs == null || device == null)
                return null;
            return configs.FirstOrDefault(c => c.header.deviceType == device.DeviceType && c.header.deviceCoding == device.DeviceOptions);
        }
    }
}
