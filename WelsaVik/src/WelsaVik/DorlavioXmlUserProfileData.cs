using System.Xml.Serialization;
using System;

namespace WelsaVik
{
    /// <summary>
    /// This class is used to deserialize DorlavioUserProfileContent.xml file
    /// Root node DorlavioUserProfiles
    /// </summary> 
    [Serializable]
    [XmlRoot("DorlavioUserProfiles")]
    public class DorlavioXmlUserProfileData
    {
        /// <summary>
        /// DorlavioUserProfileInfo sizes its user array from this count, not from the number of
        /// UserInfo elements.
        /// </summary>
        [XmlElement("UsersInTheList")]
        public int usersInTheList { get; set; }

        [XmlArray("Users")]
        [XmlArrayItem("UserInfo", typeof(UserInfo))]
        public UserInfo[] userInfo { get; set; }
    }

    [Serializable()]
    public class UserInfo
    {
        [XmlElement("Key")]
        public string key { get; set; }
        [XmlElement("User")]
        public string user { get; set; }
        [XmlElement("Company")]
        public string company { get; set; }
        /// <summary>
        /// Access fields are integers. Most rights need exactly 1, while device control grants
        /// access for any positive level.
        /// </summary>
        [XmlElement("LoggerAccess")]
        public int loggerAccess { get; set; }
        /// <summary>
        /// The element name is spelled LogerGraphAccess, and the XML must use that spelling.
        /// </summary>
        [XmlElement("LogerGraphAccess")]
        public int loggerGraphAccess { get; set; }
        [XmlElement("FaultCodeAccess")]
        public int faultCodeAccess { get; set; }
        [XmlElement("FaultCodeResetAccess")]
        public int faultCodeResetAccess { get; set; }
        [XmlElement("DeviceControlAccess")]
        public int deviceControlAccess { get; set; }
    }
}
