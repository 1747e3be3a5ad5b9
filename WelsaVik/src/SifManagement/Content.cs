using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SifManagement
{
	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( AnonymousType = true, Namespace = "dorlavio-2.0" )]
	[XmlRootAttribute( Namespace = "dorlavio-2.0", IsNullable = false )]
	public class Dorlavio
	{
		public ApplicationInfo SlinkProgrammer;

		public DeviceInfoList Devices;

		public FileEntryList Files;
	}


	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class ApplicationInfo
	{
		public string RequiredVersion;

		public string AvailableVersion;

		[XmlElementAttribute( DataType = "anyURI" )]
		public string DownloadLink;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class Device
	{
		public byte Type;

		[DefaultValueAttribute( "0.0" )]
		public string MinimumHardwareVersion;

		[DefaultValueAttribute( "65535.65535" )]
		public string MaximumHardwareVersion;

		public Device()
		{
			this.MinimumHardwareVersion = "0.0";
			this.MaximumHardwareVersion = "65535.65535";
		}
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class DeviceList
	{
		[XmlElementAttribute( "Device" )]
		public Device[] Device;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class BootloaderFile
	{
		public string FileName;

		public DeviceList Devices;

		public string Version;

		[DefaultValueAttribute( "" )]
		public string Description;

		public BootloaderFile()
		{
			this.Description = "";
		}

	}

	// Firmware file
	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class FirmwareFile
	{
		public string FileName;

		public byte DeviceType;

		public string Version;

		[DefaultValueAttribute( "" )]
		public string Description;

		public FirmwareFileType FileType;

		public string MinimumHardwareVersion;

		[DefaultValueAttribute( "0.0" )]
		public string MaximumHardwareVersion;

		[DefaultValueAttribute( "0.0" )]
		public string RequiredBootloader;

		[DefaultValueAttribute( false )]
		public bool ContainsCrc;

		[DefaultValueAttribute( "0" )]
		public string alertLevel;

		[DefaultValueAttribute( "No message" )]
		public string alertMessage;

		[XmlElement( "DataPackageList", typeof( DataPackageList ) )]
		public DataPackageList dataPackageList;


		[XmlElement( "DeviceOption" )]
		public string DeviceOption
		{
			get;
			set;
		}

		public FirmwareFile()
		{
			this.Description = "";
			this.MaximumHardwareVersion = "0.0";
			this.RequiredBootloader = "0.0";
			this.ContainsCrc = false;
			this.alertLevel = "0";
			this.alertMessage = "No message";
		}
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class DataPackageList
	{
		[XmlElement( "DataPackage", typeof( DataPackage ) )]
		public DataPackage[] dataPackages;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class DataPackage
	{
		public int id;

		public string FileName;

		public FirmwareFileType FileType;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class FileEntryList
	{
		[XmlElement( "Bootloader", typeof( BootloaderFile ) )]
		[XmlElement( "Firmware", typeof( FirmwareFile ) )]
		public object[] Items;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class DeviceInfo
	{
		public byte Type;

		public string Name;

		public string Description;
	}

	[GeneratedCodeAttribute( "xsd", "4.0.30319.1" )]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute( "code" )]
	[XmlTypeAttribute( Namespace = "dorlavio-2.0" )]
	public class DeviceInfoList
	{
		[XmlElement( "DeviceInfo" )]
		public DeviceInfo[] DeviceInfo;
	}
}
