/*
 * Loads image files through Upgrade.SetSifFile and checks what the program reads from them
 * afterwards. This covers firmware and bootloader choice by hardware, device names, programmer
 * versions for content versions 4 and 5, schema refusal, image bytes and addresses in srec, ihex
 * and bin, CRC checking, and device configs saved and read back as JSON. Each test loads its own
 * file, and GetDeviceInfo, GetConfigList and Upgrade.sifFile then read that loaded file.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests.Library
{
    // Image files (.sif) as the program loads them: Upgrade.SetSifFile, then what it reads back.
    public class SifFileTests
    {
        /// <summary>
        /// There is one bootloader for device type 33 on hardware 2.0 to 2.999, so hardware outside
        /// that range gets no bootloader.
        /// </summary>
        const string Files =
            "<Bootloader><FileName>bl.srec</FileName><Devices><Device><Type>33</Type><MinimumHardwareVersion>2.0</MinimumHardwareVersion>"
            + "<MaximumHardwareVersion>2.999</MaximumHardwareVersion></Device></Devices><Version>1.010</Version></Bootloader>";

        /// <summary>
        /// These are the versions and link that content4.xml is expected to report. The content5
        /// case expects other values.
        /// </summary>
        const string SlinkProgrammer = "<SlinkProgrammer><RequiredVersion>2.1</RequiredVersion><AvailableVersion>2.4.1</AvailableVersion>"
            + "<DownloadLink>https://example.com/v4</DownloadLink></SlinkProgrammer>";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ImageFileIsRead(bool content5)
        {
            // fw-old.srec is limited to hardware 1.0 to 1.999. The newer fw.srec, version 1.200,
            // is the one the pump is expected to get.
            string files = Files + Sif.Firmware("fw-old.srec", "srec", "1.100", "1.0", "1.999") + Sif.Firmware("fw.srec", "srec", "1.200");
            // The zip holds one JSON config and one text file. GetConfigList is expected to return
            // only the config.
            byte[] configs = TestFiles.Zip(new[] { ("pump.json", (object)"{\"header\":{\"deviceType\":33,\"deviceCoding\":2},"
                + "\"registers\":[{\"registerNumber\":5,\"registerName\":\"Gain\",\"dataType\":\"float\",\"unit\":\"%\",\"value\":2.5}]}"),
                ("readme.txt", (object)"not a config") });
            // content5.xml takes the programmer versions from S-LinkProgrammerVersion.xml, not from its own SlinkProgrammer.
            Upgrade.SetSifFile(content5
                ? Sif.Build(("content5.xml", Sif.Content(files, SlinkProgrammer)), ("S-LinkProgrammerVersion.xml", Sif.V5Versions), ("DeviceConfigs.zip", configs))
                : Sif.Build(("content4.xml", Sif.Content(files, SlinkProgrammer)), ("DeviceConfigs.zip", configs)));

            MetaInfo info = Upgrade.GetDeviceInfo();
            // This device is expected to fall inside fw-old.srec's hardware range and outside the
            // bootloader's.
            var oldHardware = new WelsaVik.Device(Sif.Type, 7, 1500, 0, 0);
            Assert.Equal(("fw.srec", "1.200"), (info.AvailableFirmware(Sif.Pump).FileName, info.AvailableFirmware(Sif.Pump).Version.ToString()));
            Assert.Equal("fw-old.srec", info.AvailableFirmware(oldHardware).FileName);
            Assert.Equal(("bl.srec", "1.010"), (info.AvailableBootloader(Sif.Pump).FileName, info.AvailableBootloader(Sif.Pump).Version.ToString()));
            Assert.Null(info.AvailableBootloader(oldHardware));
            Assert.Equal(("Pump", "Bilge pump"), (info.DeviceName(Sif.Pump), info.DeviceDescription(Sif.Pump)));
            // Type 34 has no entry in the file, so its name falls back to Unknown Device.
            Assert.Equal("Unknown Device", info.DeviceName(new WelsaVik.Device(34, 7, 2001, 0, 0)));
            Assert.Equal(content5 ? "5" : "4", Upgrade.GetSifContentVersion());
            Assert.Equal(content5 ? new Version(3, 0) : new Version(2, 1), Upgrade.SifRequiredVersion());
            Assert.Equal(content5 ? new Version(3, 2, 1) : new Version(2, 4, 1), Upgrade.SifAvailableVersion());
            Assert.Equal(content5 ? "https://example.com/v5" : "https://example.com/v4", Upgrade.SifDownloadLink());
            DorlavioDeviceConfig config = Assert.Single(Upgrade.GetConfigList());
            Assert.Equal(33, config.header.deviceType);
            // The register declared with dataType float must come back as 2.5f, a float and not a
            // double, for the tuples to be equal.
            Assert.Equal(("Gain", (object)2.5f), (config.registers.Single().registerName, config.registers.Single().value));
        }

        [Fact]
        public void Content5BreakingTheSchemaIsRefused()
        {
            // A DeviceInfo without its Name would otherwise load.
            string content = Sif.Content(Sif.Firmware("fw.srec", "srec")).Replace("<Name>Pump</Name>", "");
            // The versions file is included, so the missing Name is the only thing that breaks the
            // schema.
            string path = Sif.Build(("content5.xml", content), ("S-LinkProgrammerVersion.xml", Sif.V5Versions));
            Assert.Throws<IOException>(() => Upgrade.SetSifFile(path));

            // One validator takes content after content.
            var validator = new SifManagement.ContentValidator();
            // Each call wraps the text in a new UTF-8 stream and discards the validation message.
            Func<string, bool> valid = text => validator.Validate(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)), out _);
            Assert.True(valid(Sif.Content(Sif.Firmware("fw.srec", "srec"))));
            // Valid content is checked first, which shows that an earlier success lets no broken
            // content through.
            Assert.False(valid(content));
        }

        [Fact]
        public void VersionsAndSerialNumbersCompareWithNone()
        {
            SifVersion noVersion = null;
            SerialNumber noSerial = null;
            // The operators must accept null on either side. Null equals null but equals neither
            // Unavailable nor Invalid, and a parsed version never equals null.
            Assert.True(noVersion == null);
            Assert.True(noVersion != SifVersion.Unavailable);
            Assert.True(noSerial == null);
            Assert.True(noSerial != SerialNumber.Invalid);
            Assert.False(SifVersion.FromString("1.2") == null);
        }

        [Theory]
        [InlineData("srec", 0x0800FFF0u)]
        [InlineData("ihex", 0x0800FFF0u)]
        [InlineData("ihex", 0x0008FFF0u, true)] // segment records reach the first MiB
        [InlineData("bin", 0u)]
        public void FirmwareImageGivesBytesAndAddresses(string fileType, uint begin, bool segments = false)
        {
            byte[] bytes = Sif.Bytes(40, 1); // the text formats cross a 64 KiB boundary after 16 bytes
            object file = fileType == "srec" ? Sif.Srec(begin, bytes) : fileType == "ihex" ? Sif.Ihex(begin, bytes, segments) : (object)bytes;
            Upgrade.SetSifFile(Sif.Image(Sif.Firmware("fw." + fileType, fileType), ("fw." + fileType, file)));

            Firmware firmware = Upgrade.GetDeviceInfo().AvailableFirmware(Sif.Pump);
            var image = Upgrade.sifFile.getImageFile(firmware.FileName, firmware.FileType, firmware.FileHasCRC);
            Assert.Equal(bytes, image.data);
            // endAddress is exclusive: 0x0800FFF0 + 40 gives 0x08010018.
            Assert.Equal((begin, begin + 40), (image.beginAddress, image.endAddress));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FirmwareCrcIsChecked(bool corrupt)
        {
            byte[] bytes = Sif.Bytes(32, 2);
            // Four CRC bytes from BitConverter are added after the 32 data bytes, so the image is
            // 36 bytes.
            byte[] withCrc = bytes.Concat(BitConverter.GetBytes(Sif.Crc(bytes))).ToArray();
            // Flipping the low bit of byte 5 makes the stored CRC no longer match the data.
            if (corrupt)
                withCrc[5] ^= 1;
            Upgrade.SetSifFile(Sif.Image(Sif.Firmware("fw.srec", "srec", more: "<ContainsCrc>true</ContainsCrc>"), ("fw.srec", Sif.Srec(0x08004000, withCrc))));

            Firmware firmware = Upgrade.GetDeviceInfo().AvailableFirmware(Sif.Pump);
            Func<object> load = () => Upgrade.sifFile.getImageFile(firmware.FileName, firmware.FileType, firmware.FileHasCRC).data;
            // Corrupt data must throw an IOException whose message names the CRC. Intact data
            // comes back with its four CRC bytes still attached.
            if (corrupt)
                Assert.Contains("CRC", Assert.Throws<IOException>(load).Message);
            else
                Assert.Equal(withCrc, load());
        }

        [Fact]
        public void SavedDeviceConfigReadsBackWithValueTypes()
        {
            var config = new DorlavioDeviceConfig();
            config.header.deviceType = 33;
            config.deviceData.fwVersion = "1.200";
            // Register numbers 0 to 4 come from the list count. The values cover a uint above the
            // int range, a negative int, a float, a binary value with its top bit set, and a null.
            foreach (var (type, value) in new (string, object)[] { ("uint32", 4000000000u), ("int32", -7), ("float", 0.1f), ("binary", 0x80000001u), ("float", null) })
                config.registers.Add(new Register { registerNumber = config.registers.Count, registerName = "r", dataType = type, unit = "u", value = value });
            // The folder is new for every run, so the save is expected to create it.
            string path = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"), "Config_Pump.json");

            ConfigJsonManager.SaveJsonToFile(config, path);
            var back = JsonConvert.DeserializeObject<DorlavioDeviceConfig>(File.ReadAllText(path), new ConfigJsonManager());

            Assert.Equal((33, "1.200"), (back.header.deviceType, back.deviceData.fwVersion));
            // This only passes if each value comes back in its original type, for example
            // 4000000000 as uint and 0.1f as float.
            Assert.Equal(config.registers.Select(r => (r.registerNumber, r.dataType, r.value)), back.registers.Select(r => (r.registerNumber, r.dataType, r.value)));
        }
    }
}
