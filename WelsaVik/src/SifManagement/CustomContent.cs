/*
 * Gives XmlSerializer the shape for a Files root holding repeated Firmware elements. Each element
 * is read into a FirmwareFileCustom, whose properties mirror FirmwareFile's fields and add
 * CustomBuild and CustomBuildDescription. Unlike the content classes, these types declare no XML
 * namespace.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

using System.Xml.Serialization;

namespace SifManagement
{
	[Serializable()]
	[XmlRoot( "Files" )]
	public class CustomFiles
	{
		[XmlElement( "Firmware" )]
		public FirmwareFileCustom[] Firmware
		{
			get;
			set;
		}
	}
	
	public class FirmwareFileCustom
	{
		public FirmwareFileType FileType
		{
			get;
			set;
		}

		public string FileName
		{
			get;
			set;
		}

		public byte DeviceType
		{
			get;
			set;
		}

		public string Version
		{
			get;
			set;
		}

		public String RequiredBootloader
		{
			get;
			set;
		}

		public String MinimumHardwareVersion
		{
			get;
			set;
		}

		public String MaximumHardwareVersion
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public Boolean ContainsCrc
		{
			get;
			set;
		}

		public String alertLevel
		{
			get;
			set;
		}

		public string DeviceOption
		{
			get;
			set;
		}

		public Boolean CustomBuild
		{
			get;
			set;
		}

		public String CustomBuildDescription
		{
			get;
			set;
		}

		public string alertMessage
		{
			get;
			set;
		}

		public DataPackageList dataPackageList;

		/// <summary>
		/// XmlSerializer runs this before reading elements, so any element missing from the input
		/// keeps these defaults; for example, a missing RequiredBootloader gives "0.0".
		/// </summary>
		public FirmwareFileCustom()
		{
			this.Description = "";
			this.MaximumHardwareVersion = "0.0";
			this.RequiredBootloader = "0.0";
			this.ContainsCrc = false;
			this.alertLevel = "0";
			this.alertMessage = "No message";
		}
	}
}
