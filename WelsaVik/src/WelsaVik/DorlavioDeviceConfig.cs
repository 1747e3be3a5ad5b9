using System.Collections.Generic;

namespace WelsaVik
{
    /// <summary>
    /// A device configuration as JSON: who made it, for which device type and coding, from which
    /// device, and its register values. Image files ship them in DeviceConfigs.zip.
    /// </summary>
    public class DorlavioDeviceConfig
    {
        public DeviceConfigMetaInfo metaInfo = new DeviceConfigMetaInfo();
        public DeviceConfigHeader header = new DeviceConfigHeader();
        public DeviceConfigData deviceData = new DeviceConfigData();
        public List<Register> registers = new List<Register>();
    }

    public class DeviceConfigMetaInfo
    {
        public string sLinkProgrammerVersion;
        public string dateTime;
        public string company;
        public string user;
        public string purpose;
        public string boatName;
    }

    public class DeviceConfigHeader
    {
        public int deviceType;
        public int deviceCoding;
    }

    public class DeviceConfigData
    {
        public string deviceName;
        public string slinkSerialNumber;
        public string productSerialNumber;
        public string hwVersion;
        public string fwVersion;
        public string blVersion;
    }

    /// <summary>
    /// One device register; value is a uint ("uint32", "binary"), an int ("int32") or a float
    /// ("float").
    /// </summary>
    public class Register
    {
        public int? registerNumber;
        public string registerName;
        public string dataType;
        public string unit;
        public object value;
    }
}
