/*
 * Maps a standalone SlinkProgrammerVersion element with the same three strings as ApplicationInfo,
 * but without its namespace or anyURI typing.
 */
using System.Xml.Serialization;

namespace SifManagement
{
	[XmlRoot( "SlinkProgrammerVersion" )]
	public class SlinkProgrammerVersion
	{
		[XmlElement( "RequiredVersion" )]
		public string RequiredVersion
		{
			get;
			set;
		}

		[XmlElement( "AvailableVersion" )]
		public string AvailableVersion
		{
			get;
			set;
		}

		[XmlElement( "DownloadLink" )]
		public string DownloadLink
		{
			get;
			set;
		}
	}
}
