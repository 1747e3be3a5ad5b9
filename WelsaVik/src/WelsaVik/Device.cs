/*
 * Holds the identity, versions and descriptive strings of one discovered device, built either from
 * separate fields or from a packed 64-bit ID that DeviceId() can rebuild. Equality uses only type,
 * serial number and hardware revision, so the same unit seen again compares equal even when its
 * versions differ. The Update and update methods merge newer information into a stored device and
 * set the public updated flag when something changes. Nothing in this class clears that flag after
 * construction, so the owner must reset it. DeviceStuff pairs a stored device with a TimeoutTimer
 * for expiry.
 */
using System;

namespace WelsaVik
{
	/// <summary>
	/// Represents a disceverd Seatalk NG device
	/// </summary>
	public class Device
	{
        public byte DeviceType { get; private set; }
        public byte DeviceOptions { get; private set; }
        public SerialNumber SerialNumber { get; private set; }
		public SifVersion HardwareRevision { get; private set; }
		public SifVersion BootloaderVersion { get; private set; }
		public SifVersion FirmwareVersion { get; private set; }
        /// <summary>
        /// Each string array has 10 slots, indexed by byte 3 of an incoming string message; slots
        /// stay null until filled.
        /// </summary>
        public String[] DeviceInfoString { get; private set; }
        public String[] ProductNameString { get; private set; }
        public String[] SerialNumberString { get; private set; }

        public byte instance { get; private set; }

        /// <summary>
        /// The update methods only ever set this to true; callers are responsible for resetting it.
        /// </summary>
        public bool updated { get; set; }

        /// <summary>
        /// Builds new SerialNumber and SifVersion objects from their raw values. The three string
        /// arrays are assigned by reference, so the clone and the original share them, and a string
        /// update on either shows in both. updated starts false on the clone.
        /// </summary>
        private Device(Device dv)
        {
            this.DeviceType = dv.DeviceType;
            this.SerialNumber = new SerialNumber(dv.SerialNumber.getSerialNumber());
            this.HardwareRevision = new SifVersion(dv.HardwareRevision.getAsUInt16());
            this.BootloaderVersion = new SifVersion(dv.BootloaderVersion.getAsUInt16());
            this.FirmwareVersion = new SifVersion(dv.FirmwareVersion.getAsUInt16());
            this.DeviceInfoString = dv.DeviceInfoString;
            this.ProductNameString = dv.ProductNameString;
            this.SerialNumberString = dv.SerialNumberString;
            this.instance = dv.instance;
            this.DeviceOptions = dv.DeviceOptions;
            this.updated = false;
        }

        /// <summary>
        /// Starts with empty string slots, instance 0 and DeviceOptions 255, the value the firmware
        /// lookups treat as no option.
        /// </summary>
        public Device(byte deviceType, uint serialNumber, ushort hardwareRevision, ushort bootloaderVersion, ushort firmwareVersion)
		{
			this.DeviceType = deviceType;
			this.SerialNumber = new SerialNumber(serialNumber);
			this.HardwareRevision = new SifVersion(hardwareRevision);
			this.BootloaderVersion = new SifVersion(bootloaderVersion);
			this.FirmwareVersion = new SifVersion(firmwareVersion);
            this.DeviceInfoString = new string[10];
            this.ProductNameString = new string[10];
            this.SerialNumberString = new string[10];
            this.DeviceOptions = 255;
            this.instance = 0;
            this.updated = false;
        }

        public Device(ulong deviceId, ushort bootVersion, ushort fwVersion, byte[] stringData = null)
        {
            // A zero deviceId leaves DeviceType at 0 and SerialNumber null, but the hardware
            // revision is still read from it, as version 0.
            if (deviceId != 0)
            {
                // Unpacks the layout DeviceId() builds. For example, 0x05010200ABCD gives type
                // 0x05, hardware revision 0x0102 and serial 0x00ABCD.
                this.DeviceType = (byte)((deviceId >> 40) & 0xFF);
                this.SerialNumber = new SerialNumber((uint)(deviceId & 0xFFFFFF));
            }
            this.HardwareRevision = new SifVersion((ushort)((deviceId >> 24) & 0xFFFF));
            // A zero version is stored as SifVersion.Unavailable, which Update never copies over a
            // known value.
            this.BootloaderVersion = (bootVersion == 0) ? SifVersion.Unavailable : new SifVersion(bootVersion);
            this.FirmwareVersion = (fwVersion == 0) ? SifVersion.Unavailable : new SifVersion(fwVersion);
            this.DeviceOptions = 255;
            this.instance = 0;
            this.DeviceInfoString = new string[10];
            this.ProductNameString = new string[10];
            this.SerialNumberString = new string[10];
            this.updated = false;
        }

		/// <summary>
		/// Clone the device
		/// </summary>
		/// <returns>The cloned device</returns>
		public Device Clone()
		{
			return new Device(this);
		}

		/// <summary>
		/// Get a unique ID for this device
		/// </summary>
		/// <returns>Unique ID for this device</returns>
		public ulong DeviceId()
		{
			// Packs the type into bits 40 to 47 and the hardware revision into bits 24 to 39, then
			// ORs in the serial number. This is the same layout the deviceId constructor unpacks.
			ulong id = 0;
			id |= (((ulong)DeviceType) << 40);
			id |= (((ulong)HardwareRevision.ToUInt16()) << 24);
			id |= SerialNumber.ToUInt32();
			return id;
		}

		public override bool Equals(object obj)
		{
			// If parameter is null return false.
			if (obj == null || GetType() != obj.GetType()) 
			{
				return false;
			}

			Device other = (Device)obj;

			// Versions, strings, instance and options are not compared, so a device whose firmware
			// changed still matches its stored entry.
			return this.DeviceType == other.DeviceType && this.SerialNumber == other.SerialNumber && this.HardwareRevision == other.HardwareRevision;
		}
		
		public override int GetHashCode()
		{
			return this.SerialNumber.GetHashCode() ^ (this.HardwareRevision.ToUInt16() << 8 & DeviceType);
		}

		public void Update(Device incoming)
		{
			// Copies a version only when the incoming one is known and differs, so a message
			// reporting Unavailable never erases a known version.
			if (incoming.BootloaderVersion != SifVersion.Unavailable && incoming.BootloaderVersion != this.BootloaderVersion)
			{
				this.BootloaderVersion = incoming.BootloaderVersion;
                this.updated = true;
			}
			if (incoming.FirmwareVersion != SifVersion.Unavailable && incoming.FirmwareVersion != this.FirmwareVersion)
			{
				this.FirmwareVersion = incoming.FirmwareVersion;
                this.updated = true;
            }
		}
        /// <summary>
        /// Performs the same merge as Update(Device).
        /// </summary>
        public void Update(Device incoming, uint a)
        {
            if (incoming.BootloaderVersion != SifVersion.Unavailable && incoming.BootloaderVersion != this.BootloaderVersion)
            {
                this.BootloaderVersion = incoming.BootloaderVersion;
                this.updated = true;
            }
            if (incoming.FirmwareVersion != SifVersion.Unavailable && incoming.FirmwareVersion != this.FirmwareVersion)
            {
                this.FirmwareVersion = incoming.FirmwareVersion;
                this.updated = true;
            }
        }

		/// <summary>
		/// Update some of the name string for the device
		/// </summary>
		/// <param name="incoming">Incoming statement to be updated from</param>
		public bool updateDeviceInfoString(Device incoming, byte[] stringData)
        {
            // Byte 3 selects the slot (0 to 9) and the characters start at byte 4. Messages of 3
            // bytes or fewer, or with a slot number of 10 or more, are ignored.
            if (stringData != null && stringData.Length > 3 && stringData[3] < this.DeviceInfoString.Length)
            {
                String tmp = "";
                // Each byte becomes one char by its value, and reading stops at the first zero
                // byte or at the end. For example, bytes [_, _, _, 2, 0x41, 0x42, 0] store "AB" in
                // slot 2, and a 4-byte message stores an empty string.
                for (int i = 4; i < stringData.Length; i++)
                {
                    byte data = stringData[i];
                    if (data == 0)
                    {
                        break;
                    }
                    else
                    {
                        char c = (char)data;
                        tmp += c.ToString();
                    }
                }
                // Reports a change through the return value rather than the updated flag, unlike
                // the product name and serial number variants.
                if (this.DeviceInfoString[stringData[3]] != tmp)
                {
                    this.DeviceInfoString[stringData[3]] = tmp;
                    return true;
                }
            }
            return false;
        }
        public void updateProductNameString(Device incoming, byte[] stringData)
        {
            // Uses the same message layout and limits as updateDeviceInfoString, but a change sets
            // updated instead of being returned.
            if (stringData != null && stringData.Length > 3 && stringData[3] < this.ProductNameString.Length)
            {
                String tmp = "";
                for (int i = 4; i < stringData.Length; i++)
                {
                    byte data = stringData[i];
                    if (data == 0)
                    {
                        break;
                    }
                    else
                    {
                        char c = (char)data;
                        tmp += c.ToString();
                    }
                }
                if (this.ProductNameString[stringData[3]] != tmp)
                {
                    this.ProductNameString[stringData[3]] = tmp;
                    this.updated = true;
                }
            }
        }
        public void updateSerialNumberString(Device incoming, byte[] stringData)
        {
            // Same parsing as the other string updates; a changed slot sets updated.
            if (stringData != null && stringData.Length > 3 && stringData[3] < this.SerialNumberString.Length)
            {
                String tmp = "";
                for (int i = 4; i < stringData.Length; i++)
                {
                    byte data = stringData[i];
                    if (data == 0)
                    {
                        break;
                    }
                    else
                    {
                        char c = (char)data;
                        tmp += c.ToString();
                    }
                }
                if (this.SerialNumberString[stringData[3]] != tmp)
                {
                    this.SerialNumberString[stringData[3]] = tmp;
                    this.updated = true;
                }
            }
        }

        public void updateInstance(byte instance)
        {
            // updated is set only on an actual change, so repeated identical messages do not mark
            // the device.
            if (this.instance != instance)
            {
                this.instance = instance;
                this.updated = true;
            }
        }

        public void updateDeviceOptions(byte deviceOption)
        {
            if (this.DeviceOptions != deviceOption)
            {
                this.DeviceOptions = deviceOption;
                this.updated = true;
            }
        }
    }

    /// <summary>
    /// Helper class for Device with an additional timer for timing out devices
    /// </summary>
    internal class DeviceStuff
	{
		public Device Data;
		public TimeoutTimer Timeout;
		/// <summary>
		/// This flag is separate from Data.updated, and each must be managed on its own.
		/// </summary>
		public bool updated = false;
		public DeviceStuff(Device device, int timeout)
		{
			Data = device;
			Timeout = new TimeoutTimer(timeout);
		}
	}
}
