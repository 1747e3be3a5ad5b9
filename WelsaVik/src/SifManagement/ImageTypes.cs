using System;
using System.Xml.Serialization;

namespace SifManagement
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "dorlavio-2.0")]
    public enum FirmwareFileType
    {
        /// <remarks/>
        srec,

        /// <remarks/>
        ihex,

        /// <remarks/>
        bin,
    }
}

namespace WelsaVik
{
    public enum UpgradeResult
	{
		NONE,
		SUCCESS,
		CANCELLED,
		INCOMPATIBLE_BOOTLOADER,
        MESSAGES_LOST,
		DEVICE_NACK,
		DEVICE_ERROR,
		INCOMPLETE_TRANSFER,
		COUNT_MISMATCH,
		UPGRADE_TIMEOUT,
		WAIT_TIMEOUT,
        MISSING_FILE,
        INVALID_IMAGE
    }

    public enum UpgradeStatus
    {
        NONE,
        IN_PROGRESS,
        CANCELLED,
        UPGRADE_OK,
        UPGRADE_FAILED,
        UPGRADE_RETRYING,
        INVALID_DEVICE
    }
}
