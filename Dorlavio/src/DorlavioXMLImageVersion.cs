using System;

using System.Xml.Serialization;

namespace Dorlavio
{
    /// <summary>
    /// Reads or writes &lt;DorlavioImageVersion Version="..."/&gt; through XmlSerializer.
    /// </summary>
    [Serializable()]
    [XmlRoot("DorlavioImageVersion")]
    public class DorlavioXMLImageVersion
    {
        [XmlAttribute("Version")]
        public UInt32 version { get; set; }
    }
}
