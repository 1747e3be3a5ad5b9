using System;
using System.Collections.Generic;
using SifManagement;
using Force.DeepCloner;

namespace WelsaVik
{
	/// <summary>
	/// A type for identifying a DeviceType
	/// </summary>
	public class DeviceType
	{
		public byte Type { get; private set; }
		public SifVersionRange Hardware { get; private set; }
		public DeviceType(SifManagement.Device device)
		{
			// Unparsable or missing hardware bounds come back from SifVersion.FromString as
			// whatever it yields; nothing here clamps them, unlike the firmware path.
			Type = device.Type;
			SifVersion lower = SifVersion.FromString(device.MinimumHardwareVersion);
			SifVersion upper = SifVersion.FromString(device.MaximumHardwareVersion);
			Hardware = new SifVersionRange(lower, upper);
		}
	}

	/// <summary>
	/// Class containing metadata about the image
	/// </summary>
	public class ImageInfo
	{
		/// <summary>
		/// The version number of the image as dispayed in SAC. A version can be compared to another with > operator.
		/// </summary>
		public SifVersion Version { get; private set; }
		/// <summary>
		/// FileName of the image that can be flashed
		/// </summary>
		public string FileName { get; private set; }
		/// <summary>
		/// The type of the file
		/// </summary>
		public ImageType FileType { get; private set; }
		/// <summary>
		/// A string containing a description of the image
		/// </summary>
		public string Description { get; private set; }
		internal ImageInfo(SifVersion version, string fileName, ImageType fileType, string description)
		{
			Version = version;
			FileName = fileName;
			FileType = fileType;
			Description = description;
		}
	}

	/// <summary>
	/// Class containing metadata about the firmware image
	/// </summary>
	public class Firmware : ImageInfo
	{
		/// <summary>
		/// The DeviceType of the Firmware
		/// </summary>
		public byte DeviceType { get; private set; }
		/// <summary>
		/// The lower required version of the bootloader to flash this firmware directly.
		/// </summary>
		public SifVersion RequiredBootloader { get; private set; }
		/// <summary>
		/// The lower hardware version for which this firmware is valid.
		/// </summary>
		public SifVersion HardwareMinimum { get; private set; }
		/// <summary>
		/// The upper hardware version for which this firmware is valid.
		/// </summary>
		public SifVersion HardwareMaximum { get; private set; }

        public string ALevel { get; set; }
        public string AMessage { get; set; }

        public bool FileHasCRC { get; private set; }

        public byte DeviceOption { get; private set; }

        public DataPackageList DataPackagesList { get; set; }

        public bool CustomBuild { get; set; }
        public string CustomBuildDescription { get; set; }

		internal Firmware(byte deviceType, SifVersion version, byte deviceOption, SifVersion requiredBootloader, SifVersion hardwareMinimum, SifVersion hardwareMaximum,
            string aLevel, string aMessage, string fileName, ImageType fileType, bool fileHasCRC, string description, bool customBuild, string customBuildDescription,
            DataPackageList dataPackagesList)
			: base(version, fileName, fileType, description)
		{
			DeviceType = deviceType;
			DeviceOption = deviceOption;
			RequiredBootloader = requiredBootloader;
			HardwareMinimum = hardwareMinimum;
			HardwareMaximum = hardwareMaximum;
			FileHasCRC = fileHasCRC;
            ALevel = aLevel;
            AMessage = aMessage;
            DataPackagesList = dataPackagesList;
            CustomBuild = customBuild;
            CustomBuildDescription = customBuildDescription;
		}
	}

	/// <summary>
	/// Class containing metadata about the bootloader image
	/// </summary>
	public class Bootloader : ImageInfo
	{
		/// <summary>
		/// A list of devices for which this bootloader can be flashed. 
		/// </summary>
		public List<DeviceType> DeviceTypes { get; private set; }
		internal Bootloader(List<DeviceType> deviceTypes, SifVersion version, string fileName, ImageType fileType, string description)
			: base(version, fileName, fileType, description)
		{
			DeviceTypes = deviceTypes;
		}
	}

	/// <summary>
	/// Metadata used in flashing the Seatalk NG devices.
	/// Normally generated from Meta<SIFNAME>.xml file that is part of a SIF.
	/// </summary>
	public class MetaInfo
	{
		/// <summary>
		/// A list of Firmware images that can be flashed
		/// </summary>
		public List<Firmware> Firmwares { get; private set; }
		/// <summary>
		/// Deep copy of Firmwares taken after loading; resetFirmware restores Firmwares from it.
		/// </summary>
		public List<Firmware> FirmwaresBackup { get; private set; }
		public List<Firmware> CustomFirmwares { get; private set; }
		/// <summary>
		/// A list of Bootloader images that can be flashed
		/// </summary>
		public List<Bootloader> Bootloaders { get; private set; }

        private DeviceDescription _devices;

        public MetaInfo()
		{
			Firmwares = new List<Firmware>();
            FirmwaresBackup = new List<Firmware>();
            CustomFirmwares = new List<Firmware>();
			Bootloaders = new List<Bootloader>();
		}

        internal void PopulateFromCustomBuild(CustomFiles entry)
        {
            if(entry == null)
            {
                return;
            }

            foreach (FirmwareFileCustom imp in entry.Firmware)
            {
                // A file type outside the three handled values falls back to SREC.
                ImageType imageType = ImageType.SREC;
                switch (imp.FileType)
                {
                    case FirmwareFileType.srec:
                        imageType = ImageType.SREC;
                        break;
                    case FirmwareFileType.ihex:
                        imageType = ImageType.IHEX;
                        break;
                    case FirmwareFileType.bin:
                        imageType = ImageType.BIN;
                        break;
                }
                SifVersion higher = SifVersion.FromString(imp.MaximumHardwareVersion);
                // A missing or too-high upper hardware bound is treated as no upper limit.
                if (higher == SifVersion.Unavailable || higher > SifVersion.MaxValue)
                {
                    higher = SifVersion.MaxValue;
                }
                // 255 marks a firmware with no specific device option. Byte.Parse throws if the
                // text is not 0-255.
                byte deviceOption = 255;
                if (imp.DeviceOption != null)
                {
                    deviceOption = Byte.Parse(imp.DeviceOption);
                }
                Firmware imageData = new Firmware(imp.DeviceType, SifVersion.FromString(imp.Version), deviceOption, SifVersion.FromString(imp.RequiredBootloader), SifVersion.FromString(imp.MinimumHardwareVersion), higher, imp.alertLevel, imp.alertMessage, imp.FileName, imageType, imp.ContainsCrc, imp.Description, imp.CustomBuild, imp.CustomBuildDescription, imp.dataPackageList);
                // Custom builds go only into CustomFirmwares and are never returned by the
                // AvailableFirmware lookups.
                CustomFirmwares.Add(imageData);
            }
        }

		internal void PopulateFromContent(Dorlavio content)
		{
			// The device name table is rebuilt on each call, so names from an earlier package are
			// dropped.
			_devices = new DeviceDescription();
			_devices.ClearList();
			foreach (SifManagement.DeviceInfo entry in content.Devices.DeviceInfo)
			{
				_devices.AddElement(entry.Type, new WelsaVik.DeviceInfo(entry.Name, entry.Description));
            }
			foreach (var item in content.Files.Items)
			{

				// The exact type test skips subclasses and any other item types.
				if (item.GetType() == typeof(SifManagement.BootloaderFile))
				{
					BootloaderFile imp = (BootloaderFile)item;
					List<DeviceType> deviceType = new List<DeviceType>();
					for (int i = 0; i < imp.Devices.Device.Length; i++)
					{
						deviceType.Add(new DeviceType(imp.Devices.Device[i]));
					}
					Bootloader imageData = new Bootloader(deviceType, SifVersion.FromString(imp.Version), imp.FileName, ImageType.BOOTLOADER, imp.Description);
					Bootloaders.Add(imageData);
				}
				else if (item.GetType() == typeof(SifManagement.FirmwareFile))
				{
					FirmwareFile imp = (FirmwareFile)item;
					ImageType imageType = ImageType.SREC;
					switch (imp.FileType)
					{
						case FirmwareFileType.srec:
							imageType = ImageType.SREC;
							break;
						case FirmwareFileType.ihex:
							imageType = ImageType.IHEX;
							break;
						case FirmwareFileType.bin:
							imageType = ImageType.BIN;
							break;
					}
					SifVersion higher = SifVersion.FromString(imp.MaximumHardwareVersion);
					if (higher == SifVersion.Unavailable || higher > SifVersion.MaxValue)
					{
						higher = SifVersion.MaxValue;
					}
					byte deviceOption = 255;
					if(imp.DeviceOption != null)
					{
						deviceOption = Byte.Parse(imp.DeviceOption);
					}
					// Package firmware is never marked as a custom build.
					Firmware imageData = new Firmware(imp.DeviceType, SifVersion.FromString(imp.Version), deviceOption, SifVersion.FromString(imp.RequiredBootloader), SifVersion.FromString(imp.MinimumHardwareVersion), higher, imp.alertLevel, imp.alertMessage, imp.FileName, imageType, imp.ContainsCrc, imp.Description, false, null, imp.dataPackageList);
					Firmwares.Add(imageData);
				}
			}

            // The backup is taken after all firmware is read, so resetFirmware returns to the
            // package as loaded and drops later edits to Firmwares.
            FirmwaresBackup.Clear();
            foreach (var imp in this.Firmwares)
            {
                FirmwaresBackup.Add(imp.DeepClone());
            }
            Console.WriteLine("COPIED FW");
        }

		/// <summary>
		/// Determines if any firmware images are available for the supplied device,
		/// by matching DeviceType and checks if the device hardware is within the supplied upper and lower bounds.
		/// </summary>
		/// <param name="device">Device to determine if update is available for</param>
		/// <returns>Firmware object with information about available firmware, null if none.</returns>
		public Firmware AvailableFirmware(Device device)
		{
            List<Firmware> availableFirmwares = new List<Firmware>();
            foreach (Firmware entry in Firmwares)
            {
                // Both hardware bounds are inclusive.
                if (entry.DeviceType == device.DeviceType && device.HardwareRevision >= entry.HardwareMinimum && device.HardwareRevision <= entry.HardwareMaximum)
                {
                    availableFirmwares.Add(entry);
                }
            }
            // When the device reports a real option (not 0 or 255), a firmware with the same
            // option wins. Otherwise, or if none matches, the first generic firmware (option 0 or
            // 255) in list order is used. A firmware built for another specific option is never
            // chosen.
            if (device.DeviceOptions != 0 && device.DeviceOptions != 255)
            {
                foreach (Firmware item in availableFirmwares)
                {
                    if (item.DeviceOption == device.DeviceOptions)
                    {
                        return item;
                    }
                }
            }
            foreach (Firmware item in availableFirmwares)
            {
                if (item.DeviceOption == 255 || item.DeviceOption == 0)
                {
                    return item;
                }
            }
            Console.WriteLine("No FW Available.");
            return null;
		}

        /// <summary>
        /// Uses the same selection as AvailableFirmware but returns the position in Firmwares, or
        /// -1 when nothing matches.
        /// </summary>
        public int AvailableFirmwareIndex(Device device)
        {
            List<Firmware> availableFirmwares = new List<Firmware>();
            foreach (Firmware entry in Firmwares)
            {
                if (entry.DeviceType == device.DeviceType && device.HardwareRevision >= entry.HardwareMinimum && device.HardwareRevision <= entry.HardwareMaximum)
                {
                    availableFirmwares.Add(entry);
                }
            }
            if (device.DeviceOptions != 0 && device.DeviceOptions != 255)
            {
                for (int i = 0; i < availableFirmwares.Count; i++)
                {
                    Firmware item = availableFirmwares[i];
                    if (item.DeviceOption == device.DeviceOptions)
                    {
                        return Firmwares.IndexOf(item);
                    }
                }
            }
            foreach (Firmware item in availableFirmwares)
            {
                if (item.DeviceOption == 255 || item.DeviceOption == 0)
                {
                    return Firmwares.IndexOf(item);
                }
            }
            Console.WriteLine("No FW Available.");
            return -1;
        }

        public Firmware AvailableDataPackage(Device device)
        {
            List<Firmware> availableFirmwares = new List<Firmware>();
            foreach (Firmware entry in Firmwares)
            {
                // Same selection as AvailableFirmware, limited to entries that carry a data
                // package list.
                if (entry.DeviceType == device.DeviceType && device.HardwareRevision >= entry.HardwareMinimum && device.HardwareRevision <= entry.HardwareMaximum && entry.DataPackagesList != null)
                {
                    availableFirmwares.Add(entry);
                }
            }
            if (device.DeviceOptions != 0 && device.DeviceOptions != 255)
            {
                foreach (Firmware item in availableFirmwares)
                {
                    if (item.DeviceOption == device.DeviceOptions)
                    {
                        return item;
                    }
                }
            }
            foreach (Firmware item in availableFirmwares)
            {
                if (item.DeviceOption == 255 || item.DeviceOption == 0)
                {
                    return item;
                }
            }
            Console.WriteLine("No FW Available.");
            return null;
        }

		/// <summary>
		/// Determines if any bootloader images are available for the supplied device, 
		/// by matching DeviceType and checks if the device hardware is within the supplied upper and lower bounds.
		/// </summary>
		/// <param name="device">Device to determine if update is available for</param>
		/// <returns>Bootloader object with information about available bootloader, null if none</returns>
		public Bootloader AvailableBootloader(Device device)
		{
            List<Bootloader> availableBootloaders = new List<Bootloader>();
            foreach (Bootloader entry in Bootloaders)
            {
                foreach (DeviceType dev in entry.DeviceTypes)
                {
                    if (dev.Type == device.DeviceType && dev.Hardware.Contains(device.HardwareRevision))
                    {
                        availableBootloaders.Add(entry);
                    }
                }
            }
            // An ambiguous match, or no match, gives null. A bootloader that lists the same type
            // twice with matching ranges is added twice and so also counts as ambiguous.
            if(availableBootloaders.Count != 1)
            {
                return null;
            }
            return availableBootloaders[0];
		}

        public string DeviceName(Device device)
        {
            // Throws NullReferenceException if PopulateFromContent has not run yet.
            return _devices.getName(device.DeviceType);
        }

        public string DeviceDescription(Device device)
        {
            return _devices.getDescription(device.DeviceType);
        }

		/// <summary>
		/// Check if the Bootloader and Firmware meta data is consistent in that no firmware or bootloader image
		/// have ambiguous upper and lower bound definitions.
		/// </summary>
		/// <returns>True if no overlaps are found, otherwise false</returns>
		public bool isConsistent()
		{
			// Firmware ranges for one device type must not overlap at all, even when the device
			// options differ, because option 0/255 and a specific option would otherwise compete.
			Dictionary<byte, List<SifVersionRange>> dict = new Dictionary<byte, List<SifVersionRange>>();
			foreach (Firmware entry in Firmwares)
			{
				byte key = entry.DeviceType;
				SifVersionRange range = new SifVersionRange(entry.HardwareMinimum, entry.HardwareMaximum);
				// Returns on the first inverted range or overlap; later entries are not checked.
				if (!range.Valid())
				{
					return false;
				}
				if (dict.ContainsKey(key))
				{
					foreach (var item in dict[entry.DeviceType])
					{
						if (range.Intersects(item))
						{
							return false;
						}
					}
					dict[entry.DeviceType].Add(range);
				}
				else
				{
					dict.Add(key, new List<SifVersionRange>());
					dict[key].Add(range);
				}
			}
            // Bootloader ranges are compared across all bootloaders and also within one
            // bootloader.
            List<DeviceType> list = new List<DeviceType>();
            foreach (Bootloader bl in Bootloaders)
            {
                foreach (DeviceType dev in bl.DeviceTypes)
                {
                    foreach (DeviceType devLoop in list)
                    {
                        if(devLoop.Type == dev.Type && devLoop.Hardware.Intersects(dev.Hardware))
                        {
                            return false;
                        }
                    }
                    list.Add(dev);
                }
            }
			return true;
		}

        public void resetFirmware()
        {
            // Restores a fresh deep copy, so the backup can be used again for a later reset.
            this.Firmwares = this.FirmwaresBackup.DeepClone();
        }
	}
}
