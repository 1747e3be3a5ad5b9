using System.Xml.Serialization;
using System;

namespace WelsaVik
{
    /// <summary>
    /// This class is used to deserialize DorlavioNonSlinkDevices.xml file
    /// Root node NonSlikDevices
    /// </summary> 
    [Serializable]
    [XmlRoot("NonSlikDevices")]
    public class DorlavioXmlNonSlinkDevices
    {
        /// <summary>
        /// Each Device element under Devices becomes one entry. DorlavioNoSlinkInfo searches these
        /// entries by DeviceType.
        /// </summary>
        [XmlArray("Devices")]
        [XmlArrayItem("Device", typeof(NoSlinkDevice))]
        public NoSlinkDevice[] noSlinkDevice { get; set; }
    }

    [Serializable()]
    public class NoSlinkDevice
    {
        [XmlElement("DeviceType")]
        public byte DeviceType { get; set; }

        /// <summary>
        /// Read from the NonSlinkUpgrade element, which takes XML boolean text such as "true" or
        /// "1".
        /// </summary>
        [XmlElement("NonSlinkUpgrade")]
        public bool NoSlinkUpgrade { get; set; }

        [XmlElement("Description")]
        public string description { get; set; }
    }
}
