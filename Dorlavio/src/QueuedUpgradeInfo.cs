/*
 * Holds a serial number and bootloader version for a queued upgrade. Matches compares only the
 * serial number against a device's.
 */
using WelsaVik;

namespace Dorlavio
{
    public class QueuedUpgradeInfo
    {
        SerialNumber serialNumber;
        SifVersion bootloaderVersion;

        public QueuedUpgradeInfo(SerialNumber serialNumber, SifVersion bootloaderVersion)
        {
            this.serialNumber = serialNumber;
            this.bootloaderVersion = bootloaderVersion;
        }

        internal bool Matches(Device device)
        {
            return device.SerialNumber == serialNumber;
        }
    }
}
