/*
 * Bundles what one upgrade needs: the target device, its image data, a list of image data
 * packages, and a baud rate.
 */
using System.Collections.Generic;

namespace WelsaVik
{
	class UpgradeDescription
	{
		public Device device;
		public ImageData imageData;
		public List<ImageData> dataPackagesImageFw;
		public ushort baudRate;

		public UpgradeDescription(Device d, ImageData img, List<ImageData> dataPAckagesImg, ushort baud)
		{
			device = d;
			imageData = img;
			dataPackagesImageFw = dataPAckagesImg;
			baudRate = baud;
		}
	}
}
