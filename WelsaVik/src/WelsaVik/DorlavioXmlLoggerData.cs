/*
 * Describes the logger profile XML as classes that XmlSerializer fills. Devices are keyed by a
 * DeviceType byte, and each carries channels, default setups, parameters and bus defaults. A
 * device may list option items carrying the same data. LoggerDeviceInfoItem.GetLoggerDeviceInfo
 * turns an option into a LoggerDeviceInfo under a caller-given type, so options and base devices
 * can be handled alike. Unlike the fault code classes, collections here are arrays and scalar
 * fields are child elements rather than attributes.
 */
using System.Xml.Serialization;
using System;

namespace WelsaVik
{
    /// <summary>
    /// This class is used to deserialize LoggerProfiles.xml file
    /// Root node DorlavioLogger
    /// </summary> 
    [Serializable]
    [XmlRoot("DorlavioLogger")]
    public class DorlavioXmlLoggerData
    {
        /// <summary>
        /// Each DeviceInfo element under Devices becomes one array entry; without a Devices wrapper
        /// the array stays null.
        /// </summary>
        [XmlArray("Devices")]
        [XmlArrayItem("DeviceInfo", typeof(LoggerDeviceInfo))]
        public LoggerDeviceInfo[] DeviceInfo { get; set; }


    }

    [Serializable()]
    public class LoggerDeviceInfo
    {
        [XmlElement("DeviceType")]
        public byte DeviceType { get; set; }

        /// <summary>
        /// IsNullable lets an option marked xsi:nil appear as a null array entry, so code iterating
        /// options must check each one.
        /// </summary>
        [XmlArray("DeviceInfoArray")]
        [XmlArrayItem("DeviceInfoItem", typeof(LoggerDeviceInfoItem), IsNullable = true)]
        public LoggerDeviceInfoItem[] LoggerDeviceInfoItem { get; set; }

        /// <summary>
        /// The nullable float distinguishes a profile that omits RequiredFw, which leaves null,
        /// from one that states 0.
        /// </summary>
        [XmlElement("RequiredFw")]
        public float? RequiredFw { get; set; }

        [XmlElement("DeviceName")]
        public string DeviceName { get; set; }

        [XmlElement("DeviceDescription")]
        public string DeviceDescription { get; set; }

        [XmlArray("Channels")]
        [XmlArrayItem("ChannelInfo", typeof(ChannelInfo))]
        public ChannelInfo[] ChannelInfo { get; set; }

        [XmlArray("DefaultSetups")]
        [XmlArrayItem("DefaultSetupInfo", typeof(DefaultSetupInfo))]
        public DefaultSetupInfo[] DefaultSetupInfo { get; set; }

        [XmlArray("Parameters")]
        [XmlArrayItem("ParameterInfo", typeof(ParameterInfo))]
        public ParameterInfo[] ParameterInfo { get; set; }

        [XmlArray("BusData")]
        [XmlArrayItem("BusDataDefault", typeof(BusDataDefault))]
        public BusDataDefault[] BusDataDefault { get; set; }

    }




    [Serializable()]
    public class LoggerDeviceInfoItem
    {

        [XmlElement("DeviceOption")]
        public string DeviceOption { get; set; }

        [XmlElement("RequiredFw")]
        public float? RequiredFw { get; set; }

        [XmlElement("DeviceName")]
        public string DeviceName { get; set; }

        [XmlElement("DeviceDescription")]
        public string DeviceDescription { get; set; }

        [XmlArray("Channels")]
        [XmlArrayItem("ChannelInfo", typeof(ChannelInfo))]
        public ChannelInfo[] ChannelInfo { get; set; }

        /// <summary>
        /// Here the items may be nil and come through as null entries, unlike the same arrays on
        /// LoggerDeviceInfo, which do not allow nil.
        /// </summary>
        [XmlArray("DefaultSetups")]
        [XmlArrayItem("DefaultSetupInfo", typeof(DefaultSetupInfo), IsNullable = true)]
        public DefaultSetupInfo[] DefaultSetupInfo { get; set; }

        [XmlArray("Parameters")]
        [XmlArrayItem("ParameterInfo", typeof(ParameterInfo), IsNullable = true)]
        public ParameterInfo[] ParameterInfo { get; set; }

        [XmlArray("BusData")]
        [XmlArrayItem("BusDataDefault", typeof(BusDataDefault), IsNullable = true)]
        public BusDataDefault[] BusDataDefault { get; set; }

        /// <summary>
        /// An option item has no DeviceType of its own, so the caller supplies one. The arrays are
        /// shared rather than copied, DeviceOption is dropped, and the result has no option items
        /// of its own.
        /// </summary>
        public LoggerDeviceInfo GetLoggerDeviceInfo(byte deviceType)
        {
            return new LoggerDeviceInfo()
            {
                DeviceType = deviceType,
                DeviceName = this.DeviceName,
                DeviceDescription = this.DeviceDescription,
                RequiredFw = this.RequiredFw,
                ChannelInfo = this.ChannelInfo,
                DefaultSetupInfo = this.DefaultSetupInfo,
                ParameterInfo = this.ParameterInfo,
                BusDataDefault = this.BusDataDefault
            };
        }

    }








    [Serializable()]
    public class ChannelInfo
    {
        [XmlElement("ChName")]
        public string ChName { get; set; }

        [XmlElement("ChRate")]
        public int ChRate { get; set; }

        [XmlElement("ChUnit")]
        public string ChUnit { get; set; }

        [XmlElement("ChDataType")]
        public string ChDataType { get; set; }

        [XmlElement("ChDataBitNr")]
        public int ChDataBitNr { get; set; }
    }

    [Serializable()]
    public class DefaultSetupInfo
    {
        [XmlElement("DefaultName")]
        public string DefaultName { get; set; }

        /// <summary>
        /// Each integer sits in its own Value element inside DefaultValues; text that is not an
        /// integer fails deserialization.
        /// </summary>
        [XmlArray("DefaultValues")]
        [XmlArrayItem("Value", typeof(int))]
        public int[] Value { get; set; }
    }

    [Serializable()]
    public class ParameterInfo
    {
        [XmlElement("ParameterName")]
        public string ParameterName { get; set; }

        [XmlElement("ParameterRegisterNumber")]
        public int ParameterRegisterNumber { get; set; }

        [XmlElement("RegisterDataType")]
        public string RegisterDataType { get; set; }

        [XmlElement("RegisterUnit")]
        public string RegisterUnit { get; set; }
    }

    [Serializable()]
    public class BusDataDefault
    {
        /// <summary>
        /// DeviceId is parsed as an unsigned 32-bit value, so a negative number in the XML fails
        /// deserialization.
        /// </summary>
        [XmlElement("DeviceId")]
        public uint DeviceId { get; set; }

        /// <summary>
        /// Each name is a BusValueName element inside the BusDefaultValues wrapper.
        /// </summary>
        [XmlArray("BusDefaultValues")]
        [XmlArrayItem("BusValueName", typeof(string))]
        public string[] BusValueName { get; set; }
    }


}
