using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Dorlavio.Tests.Library;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    /// <summary>
    /// The upgrade window over the CAN stand-in, with the test pump played by FakeDevice.
    /// </summary>
    public class UpgradeFormTests
    {
        static readonly byte[] FirmwareImage = Sif.Bytes(600, 7), BootloaderImage = Sif.Bytes(300, 8);
        const string Bootloader = "<Bootloader><FileName>bl.srec</FileName><Devices><Device><Type>33</Type></Device></Devices>"
            + "<Version>1.2</Version></Bootloader>";

        /// <summary>
        /// Shows the upgrade window for the pump until it closes (closed after 30 s, so a test
        /// fails if it hangs); message boxes are answered OK. The image file has the bootloader
        /// and the firmware (or this firmware, or none), and after runs on the bus once it closed.
        /// </summary>
        static (DialogResult result, FakeDevice pump) Show(ImageChoice choice, byte programStartAnswer, List<string> messages = null,
            bool withFirmware = true, byte[] firmware = null, Action<BusPeer> after = null)
        {
            Upgrade.SetSifFile(Sif.Image(Bootloader + (withFirmware ? Sif.Firmware("fw.srec", "srec") : ""),
                ("fw.srec", Sif.Srec(0x08004000, firmware ?? FirmwareImage)), ("bl.srec", Sif.Srec(0x08000000, BootloaderImage))));
            using (BusPeer bus = BusPeer.Connect())
            {
                Device device = bus.Discover(Sif.Type, Sif.Hw, Sif.Serial, 1100);
                var pump = new FakeDevice(bus, Sif.Type, Sif.Hw, Sif.Serial, programStartAnswer);
                DialogResult result = DialogResult.None;
                Ui.Run(() =>
                {
                    using (Ui.AnswerMessageBoxes(DialogResult.OK, messages))
                    using (var watchdog = new Timer { Interval = 30000 })
                    {
                        var form = new UpgradeForm(device, choice);
                        watchdog.Tick += (s, e) => { form.Close(); form.Close(); };
                        watchdog.Start();
                        result = form.ShowDialog();
                    }
                });
                after?.Invoke(bus);
                return (result, pump);
            }
        }

        [Fact]
        public void ClosesWithOkAfterASuccessfulFirmwareUpgrade()
        {
            var (result, pump) = Show(ImageChoice.FIRMWARE, 0);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(FirmwareImage, pump.Transfers.Single().Data);
        }

        [Fact]
        public void ShowsTheResultAndClosesWithAbortWhenTheDeviceAborts()
        {
            var messages = new List<string>();
            var (result, pump) = Show(ImageChoice.FIRMWARE, 0xFF, messages);
            Assert.Equal(DialogResult.Abort, result);
            Assert.Contains(messages, m => m.Contains("The upgrade failed: " + UpgradeResult.DEVICE_NACK));
        }

        [Fact]
        public void AFailureInTheUpgradeEndsItAndTheSearchGoesOn()
        {
            // An image without data, which the progress cannot be counted for.
            var messages = new List<string>();
            var (result, pump) = Show(ImageChoice.FIRMWARE, 0, messages, firmware: new byte[0],
                after: bus => bus.WaitFor(f => f.Is(SLink.ID_SEARCH_NETWORK)));
            Assert.Equal(DialogResult.Abort, result);
            Assert.Contains(messages, m => m.Contains("The upgrade failed"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // the image file lists no firmware for the pump
        public void BootloaderUpgradeSendsTheBootloaderImage(bool withFirmware)
        {
            var (result, pump) = Show(ImageChoice.BOOTLOADER, 0, withFirmware: withFirmware);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(BootloaderImage, pump.Transfers.Single().Data);
        }
    }
}
