/*
 * Names image formats, plus which image, firmware or bootloader, is chosen.
 */
using System.Windows.Forms;

namespace WelsaVik
{
	public enum ImageType
	{
		SREC,
		IHEX,
		BIN,
		BOOTLOADER
	}

    public enum ImageChoice
    {
        FIRMWARE,
        BOOTLOADER
    }
}
