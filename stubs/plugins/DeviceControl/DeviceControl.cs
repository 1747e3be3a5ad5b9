// Stand-in for the maker's DeviceControl.dll plug-in that the image file ships: the program
// loads it from its data folder. It lists the device types it controls (the sample image file's
// Sample Thruster Controller) and its DeviceForm shows itself with what the program hands it.
using System.Windows.Forms;
using WelsaVik;

namespace DeviceControl
{
    public class deviceControlDevices
    {
        private readonly byte[] controlledTypes = { 16 };

        public bool isDeviceInDeviceControlList(byte deviceType)
        {
            return System.Array.IndexOf(controlledTypes, deviceType) >= 0;
        }
    }

    public class DeviceForm : Form
    {
        public DeviceForm(byte deviceType, Device device, int accessLevel)
        {
            Text = "Device Control";
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = string.Format("Device Control stand-in\nType {0}, serial {1}, firmware {2}\nAccess level {3}",
                    deviceType, device.SerialNumber, device.FirmwareVersion, accessLevel)
            });
            Show();
        }

        public bool isDisposed()
        {
            return IsDisposed;
        }
    }
}
