/*
 * Defines the classes XmlSerializer maps the fault code XML onto. The root holds lists of numbered
 * fault code, instance and condition texts, plus per-device definitions. Each device lists
 * firmware versions, each with two banks of fault code variable descriptions, and its counter
 * registers. Device options nest under a device as items with the same fields.
 * FaultDeviceInfoItem.GetFaultCodeDeviceInfo turns one into a standalone device record so it can
 * be handled like a top-level device.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;

namespace WelsaVik
{
    /// <summary>
    /// This class is used to deserialize the fault code content XML file
    /// Root node DorlavioFaultCode
    /// </summary> 
    [Serializable]
    [XmlRoot("DorlavioFaultCode")]
    public class DorlavioXmlFaultCodeData
    {
       
        /// <summary>
        /// XmlArray names the wrapper element and XmlArrayItem the element for each entry, so the
        /// XML reads FaultCodes containing FaultCodeInfo elements. If the wrapper is absent, the
        /// list stays null.
        /// </summary>
        [XmlArray("FaultCodes")]
        [XmlArrayItem("FaultCodeInfo", typeof(FaultCodeInfo))]
        public List<FaultCodeInfo> FaultCodes { get; set; }

        [XmlArray("FaultInstance")]
        [XmlArrayItem("FaultInstanceInfo", typeof(FaultInstanceInfo))]
        public List<FaultInstanceInfo> FaultInstance { get; set; }

        [XmlArray("FaultCondition")]
        [XmlArrayItem("FaultConditionInfo", typeof(FaultConditionInfo))]
        public List<FaultConditionInfo> FaultCondition { get; set; }

        [XmlArray("Devices")]
        [XmlArrayItem("DeviceInfo", typeof(FaultCodeDeviceInfo))]
        public List<FaultCodeDeviceInfo> DeviceInfo { get; set; }

    }

    [Serializable()]
    public class FaultCodeInfo
    {
        /// <summary>
        /// The number comes from an attribute and the text from the element content. For example, a
        /// FaultCodeInfo element with number="5" and content Overheat gives number 5 and text
        /// "Overheat".
        /// </summary>
        [XmlAttribute("number")]
        public int number { get; set; }
        [XmlText]
        public string text { get; set; }
    }


    [Serializable()]
    public class FaultInstanceInfo
    {
        [XmlAttribute("number")]
        public int number { get; set; }
        [XmlText]
        public string text { get; set; }
    }

    [Serializable()]
    public class FaultConditionInfo
    {
        [XmlAttribute("number")]
        public int number { get; set; }
        [XmlText]
        public string text { get; set; }
    }

    [Serializable()]
    public class FaultCodeDeviceInfo
    {
        /// <summary>
        /// Type is read as a byte, so an attribute value outside 0 to 255 makes deserialization
        /// fail.
        /// </summary>
        [XmlAttribute("Type")]
        public byte type { get; set; }
        [XmlAttribute("Name")]
        public string name { get; set; }
        [XmlAttribute("Description")]
        public string description { get; set; }
        [XmlArray("FwVersionStruct")]
        [XmlArrayItem("FwVersion", typeof(FwVersionStruct))]
        public List<FwVersionStruct> FwVersionItem { get; set; }
        /// <summary>
        /// The item element shares the name of its wrapper, so the XML nests CounterRegister
        /// elements inside a CounterRegister element.
        /// </summary>
        [XmlArray("CounterRegister")]
        [XmlArrayItem("CounterRegister", typeof(CounterRegister))]
        public List<CounterRegister> CounterRegister { get; set; }
        /// <summary>
        /// IsNullable lets an item marked xsi:nil come through as a null entry in the list, so
        /// callers walking this list must allow for nulls.
        /// </summary>
        [XmlArray("DeviceInfoArray")]
        [XmlArrayItem("DeviceInfoItem", typeof(FaultDeviceInfoItem), IsNullable = true)]
        public List<FaultDeviceInfoItem> FaultDeviceInfoItem { get; set; }
    }

    [Serializable()]
    public class FaultDeviceInfoItem
    {

        /// <summary>
        /// DeviceOption is read from a child element, while the remaining scalar fields come from
        /// attributes.
        /// </summary>
        [XmlElement("DeviceOption")]
        public string DeviceOption { get; set; }
        [XmlAttribute("Type")]
        public byte type { get; set; }
        [XmlAttribute("Name")]
        public string name { get; set; }
        [XmlAttribute("Description")]
        public string description { get; set; }
        [XmlArray("FwVersionStruct")]
        [XmlArrayItem("FwVersion", typeof(FwVersionStruct))]
        public List<FwVersionStruct> FwVersionItem { get; set; }

        [XmlArray("CounterRegister")]
        [XmlArrayItem("CounterRegister", typeof(CounterRegister))]
        public List<CounterRegister> CounterRegister { get; set; }

        /// <summary>
        /// The new record shares this item's list instances rather than copies, so changes to them
        /// show in both objects. DeviceOption is not carried over.
        /// </summary>
        public FaultCodeDeviceInfo GetFaultCodeDeviceInfo()
        {
            return new FaultCodeDeviceInfo()
            {
                type = type,
                name = name,
                description = description,
                FwVersionItem = FwVersionItem,
                CounterRegister = CounterRegister

            };
        }
    }



    [Serializable()]
    public class FwVersionStruct
    {

        [XmlAttribute("fwVersion")]
        public int fw_version { get; set; }

        /// <summary>
        /// Both banks use the item name FaultCodeStruct; which class an entry becomes depends only
        /// on the wrapper element it sits in.
        /// </summary>
        [XmlArray("FaultCodeBank0")]
        [XmlArrayItem("FaultCodeStruct", typeof(FaultCodeStructBank0))]
        public List<FaultCodeStructBank0> FaultCodeBank0 { get; set; }

        [XmlArray("FaultCodeBank1")]
        [XmlArrayItem("FaultCodeStruct", typeof(FaultCodeStructBank1))]
        public List<FaultCodeStructBank1> FaultCodeBank1 { get; set; }

    }

    /// <summary>
    /// This class has the same attributes as FaultCodeStructBank1, so a bank 0 entry can be read
    /// with the same field names.
    /// </summary>
    [Serializable()]
    public class FaultCodeStructBank0
    {
        [XmlAttribute("var_type")]
        public string var_type { get; set; }
        [XmlAttribute("var_name")]
        public string var_name { get; set; }
        [XmlAttribute("designation")]
        public string designation { get; set; }
    }

    [Serializable()]
    public class FaultCodeStructBank1
    {
        [XmlAttribute("var_type")]
        public string var_type { get; set; }
        [XmlAttribute("var_name")]
        public string var_name { get; set; }
        [XmlAttribute("designation")]
        public string designation { get; set; }
    }

    [Serializable()]
    public class CounterRegister
    {
        [XmlAttribute("var_type")]
        public string var_type { get; set; }
        /// <summary>
        /// register_number is parsed as an int, so non-numeric text fails deserialization.
        /// </summary>
        [XmlAttribute("register_number")]
        public int register_number { get; set; }
        [XmlAttribute("register_name")]
        public string register_name { get; set; }
        [XmlAttribute("designation")]
        public string designation { get; set; }
    }

}
