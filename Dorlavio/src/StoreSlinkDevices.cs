/*
 * Saves a list of devices as JSON to "S-link devices.json" in the given folder. Store maps each
 * Device to a small private record holding its type, serial number, firmware and hardware version
 * text, and a location label from setInstance. It then serializes the whole list with Json.NET and
 * writes it, replacing any earlier file. setDeviceInstance finds a label for a device by serial
 * number in a list of BusDevicesInstance entries.
 */
namespace Dorlavio
{
    using global::BusLogger;
    using Newtonsoft.Json;
    using WelsaVik;
    using System;
    using System.Collections.Generic;
    using System.IO;

    class StoreSlinkDevices
    {
        
        List<slinkBusDevicesClass> slinkBusDevices;


        public StoreSlinkDevices()
        {
        }

        public void Store(List<Device> sLinkDevices, List<BusDevicesInstance> busDevicesInstance, string path)
        {
            // The name is appended directly, so path must end with a directory separator.
            string filename = path + "S-link devices.json";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);


            // A new list on each call, so the file holds only the devices passed this time.
            slinkBusDevices = new List<slinkBusDevicesClass>();

            for (int i = 0; i < sLinkDevices.Count; i++)
            {
                System.Console.WriteLine("serial number: " + sLinkDevices[i].SerialNumber.ToString());
                Device device = sLinkDevices[i];
                slinkBusDevicesClass tempSlinkBusDevice = new slinkBusDevicesClass();

                tempSlinkBusDevice.type = device.DeviceType;
                tempSlinkBusDevice.SerialNumber = device.SerialNumber.ToUInt32();
                tempSlinkBusDevice.fwVersion = device.FirmwareVersion.ToString();
                tempSlinkBusDevice.hwVersion = device.HardwareRevision.ToString();
                // The label comes from the device's own instance value.
                tempSlinkBusDevice.instance = setInstance(device.instance);
                slinkBusDevices.Add(tempSlinkBusDevice);
            }
                

            // Json.NET writes the record's public fields under their field names. For example, one
            // device with instance 1 gives [{"type":…,"SerialNumber":…,"instance":"Bow",…}], and
            // an empty input gives [].
            string jsonSlinkDevice = JsonConvert.SerializeObject(slinkBusDevices);
            // This constructor overwrites an existing file with the same name.
            StreamWriter file = new StreamWriter(filename);
            file.WriteLine(jsonSlinkDevice);
            file.Close();
        }

        /// <summary>
        /// Maps codes 0 to 6 to location labels, so 3 gives "Bow Starboard". Both 0 and any other
        /// value give "-".
        /// </summary>
        private string setInstance(UInt32 instance)
        {
            string instanceString="-";
            switch (instance)
            {
                case 0:
                    instanceString = "-";
                    break;
                case 1:
                    instanceString = "Bow";
                    break;
                case 2:
                    instanceString = "Stern";
                    break;
                case 3:
                    instanceString = "Bow Starboard";
                    break;
                case 4:
                    instanceString = "Stern Starboard";
                    break;
                case 5:
                    instanceString = "Port";
                    break;
                case 6:
                    instanceString = "Starboard";
                    break;
                default:
                    instanceString = "-";
                    break;
            }
            return instanceString;
        }

        /// <summary>
        /// When several entries share the serial number, the last one wins. When none matches, the
        /// result is an empty string. Codes 1 and 2 give "Bow Port" and "Stern Port" here, unlike
        /// setInstance.
        /// </summary>
        private string setDeviceInstance(Device device, List<BusDevicesInstance> busDevicesInstance)
        {
            string instance = "";
            foreach(BusDevicesInstance busDeviceInstance in busDevicesInstance)
            {
                if (busDeviceInstance.SerialNumber == device.SerialNumber.ToUInt32()) {
                    if (busDeviceInstance.instance == 0) {
                        instance = "-";
                    }else if (busDeviceInstance.instance == 1){
                        instance = "Bow Port";
                    }else if (busDeviceInstance.instance == 2){
                        instance = "Stern Port";
                    }else if (busDeviceInstance.instance == 3){
                        instance = "Bow Starboard";
                    }else if(busDeviceInstance.instance == 4){
                        instance = "Stern Starboard";
                    }else if (busDeviceInstance.instance == 5){
                        instance = "Port";
                    }else if (busDeviceInstance.instance == 6){
                        instance = "Starboard";
                    }else{
                        instance = "-";
                    }
                }
            }
            return instance;
        }
        /// <summary>
        /// Defines the shape of each JSON element, so renaming a field changes its key in the saved
        /// file.
        /// </summary>
        private class slinkBusDevicesClass
        {

            public UInt32 type;
            public UInt32 SerialNumber;
            public string instance;
            public string fwVersion;
            public string hwVersion;
        }
    }
}
