using System.Collections.Generic;

namespace WelsaVik
{
    public class DeviceInfo
    {
        public string Name { get; private set; }
        public string Description { get; private set; }

        public DeviceInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }

    /// <summary>
    /// The device names and descriptions of the loaded image file, by device type.
    /// </summary>
    public class DeviceDescription
    {
        private readonly Dictionary<byte, DeviceInfo> devices = new Dictionary<byte, DeviceInfo>();

        public void ClearList()
        {
            devices.Clear();
        }

        public void AddElement(byte type, DeviceInfo info)
        {
            devices[type] = info;
        }

        public string getName(byte type)
        {
            DeviceInfo info;
            return devices.TryGetValue(type, out info) ? info.Name : "Unknown Device";
        }

        public string getDescription(byte type)
        {
            DeviceInfo info;
            return devices.TryGetValue(type, out info) ? info.Description : "";
        }
    }
}
