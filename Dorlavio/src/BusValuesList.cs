using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using WelsaVik;

namespace BusLogger
{
    /// <summary>
    /// A device on the bus that the logger can take bus values from.
    /// </summary>
    public class BusDevices
    {
        public byte type;
        public uint SerialNumber;
        public string fwVersion;
        public string hwVersion;
        public string instance;
    }

    public class BusDevicesInstance
    {
        public uint SerialNumber;
        public uint instance;
    }

    /// <summary>
    /// One bus value to log: where it is in which PGN of which device, and how to scale it.
    /// </summary>
    public class BusDeviceLoggingFilter
    {
        public uint serialNumber;
        public uint pgnID;
        public uint sourceAddress;
        public uint instance;
        public bool notNMEA200;
        public bool fastPacket;
        public bool useIndexFilter;
        public uint indexFilterID;
        public uint startBit;
        public uint bitLength;
        public float resolution;
        public float offset;
        public string dataType;
        public string unit;
        public string dataName;
        public string deviceName;
        public int loggerIndex;
    }

    /// <summary>
    /// The bus values of the loaded image file (busData.json): per device type, its PGN messages
    /// and the values in them.
    /// </summary>
    public class BusData
    {
        public List<SLinkDevice> SLinkDevices = new List<SLinkDevice>();
    }

    public class SLinkDevice
    {
        public byte DeviceType;
        public string DeviceName;
        public List<PGNMessage> PGNMessages = new List<PGNMessage>();
    }

    public class PGNMessage
    {
        public uint PGNID;
        public bool NotNMEA2000;
        public bool FastPacket;
        public bool UseIndexFilter;
        public uint IndexFilterID;
        public List<PGNValue> PGNData = new List<PGNValue>();
    }

    public class PGNValue
    {
        public string DataName;
        public string DataType;
        public string Unit;
        public uint StartBit;
        public uint BitFieldSize;
        public float Resolution;
        public float offset;
    }

    /// <summary>
    /// The bus values of the devices on the bus. Only devices whose type has bus data are kept,
    /// and getBusDevices, getSlinkData and the tree share one order.
    /// </summary>
    public class BusValuesList
    {
        private readonly List<BusDevices> busDevices = new List<BusDevices>();
        private readonly BusData slinkData = new BusData();

        public BusValuesList(List<BusDevices> devices)
        {
            BusData all = JsonConvert.DeserializeObject<BusData>(Upgrade.GetBusDataJsonString() ?? "") ?? new BusData();
            foreach (BusDevices device in devices)
            {
                SLinkDevice data = all.SLinkDevices.FirstOrDefault(d => d.DeviceType == device.type);
                if (data == null)
                    continue;
                busDevices.Add(device);
                slinkData.SLinkDevices.Add(data);
            }
        }

        public List<BusDevices> getBusDevices()
        {
            return busDevices;
        }

        public BusData getSlinkData()
        {
            return slinkData;
        }

        /// <summary>
        /// A checkable tree of devices, their PGN messages and values; the values the logger's
        /// BusData names for a device type are checked.
        /// </summary>
        public TreeView setupTreeView(LoggerDeviceInfo loggerDeviceInfo)
        {
            TreeView tree = new TreeView();
            tree.CheckBoxes = true;
            for (int i = 0; i < busDevices.Count; i++)
            {
                BusDevices device = busDevices[i];
                SLinkDevice data = slinkData.SLinkDevices[i];
                BusDataDefault defaults = loggerDeviceInfo?.BusDataDefault?.FirstOrDefault(d => d != null && d.DeviceId == device.type);
                TreeNode deviceNode = tree.Nodes.Add(string.Format("{0} SN{1} {2}", data.DeviceName, device.SerialNumber, device.instance).TrimEnd());
                foreach (PGNMessage message in data.PGNMessages)
                {
                    TreeNode messageNode = deviceNode.Nodes.Add(string.Format("PGN {0:X}", message.PGNID));
                    foreach (PGNValue value in message.PGNData)
                    {
                        TreeNode valueNode = messageNode.Nodes.Add(value.DataName + (string.IsNullOrEmpty(value.Unit) ? "" : " [" + value.Unit + "]"));
                        valueNode.Checked = defaults?.BusValueName != null && defaults.BusValueName.Contains(value.DataName);
                    }
                }
            }
            return tree;
        }
    }
}
