using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    // The Fault Code Reader window, from MainForm or as MainForm opens it, reading a device the
    // test plays on the CAN stand-in: fault banks over PGN 130825, counters over PGN 130819.
    public class FaultCodeReaderTests
    {
        /// <summary>
        /// 0x012345 is 74565 in decimal, the serial number in the saved zip's name.
        /// </summary>
        const uint Serial = 0x012345;
        /// <summary>
        /// PGN 130825 (0x1FF09) shifted past the source address byte, for comparing against a frame
        /// id masked with 0x1FFFF00.
        /// </summary>
        const uint PGN130825 = 0x1FF0900;

        /// <summary>
        /// Folder where the reader saves its zip reports.
        /// </summary>
        static readonly string FaultCodes = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Fault Codes");

        // One layout, for firmware from 1.000; the device runs 1.105.
        static FaultCodeDeviceInfo Info() => new FaultCodeDeviceInfo
        {
            type = 33,
            name = "Thruster",
            FwVersionItem = new List<FwVersionStruct>
            {
                new FwVersionStruct { fw_version = 1000, FaultCodeBank0 = new List<FaultCodeStructBank0>
                    { new FaultCodeStructBank0 { var_type = "uint16", var_name = "code", designation = "FaultCode" } } },
            },
        };

        /// <summary>
        /// Builds a reader directly, with empty code, instance and condition texts, an empty device
        /// list and a device on firmware 1105. Showing it starts a read without any button being
        /// clicked, as the silent device test relies on.
        /// </summary>
        static FaultCodeReader Open() => new FaultCodeReader(Info(),
            new List<FaultCodeInfo>(), new List<FaultInstanceInfo>(), new List<FaultConditionInfo>(),
            new WelsaVik.Device(33, Serial, 2000, 1000, 1105), new DorlavioUserProfileInfo(), new List<WelsaVik.Device>(), null);

        /// <summary>
        /// Each row of the named list view as the texts of all its subitems, the first column
        /// included.
        /// </summary>
        static string[][] Rows(Form form, string listView) =>
            ((ListView)form.Controls.Find(listView, true).Single()).Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();

        /// <summary>
        /// Returns an empty array when the folder does not exist, so comparing before and after
        /// works on a clean machine too.
        /// </summary>
        static string[] SavedZips() => Directory.Exists(FaultCodes) ? Directory.GetFiles(FaultCodes, "*.zip") : new string[0];

        // Answers 130825 requests for Serial from the frames the register peer passes on: an ACK
        // with the entry's fields, or a NACK after the last entry of a bank.
        static void AnswerFaults(CanPeer peer, RegisterPeer registers, Dictionary<(int bank, int entry), byte[]> entries, CancellationToken stop)
        {
            // Runs until the token is cancelled. The 100 ms take timeout means the thread notices
            // the cancellation within about that long after the test ends.
            new Thread(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    // Only the first frame of a 130825 fast packet is read (frame counter bits 0).
                    // The whole request fits in that frame's six payload bytes after the counter
                    // and length bytes.
                    if (!registers.Other.TryTake(out Frame f, 100) || (f.Id & 0x1FFFF00) != PGN130825 || (f.Data[0] & 0x1F) != 0)
                        continue;
                    byte[] p = f.Data.Skip(2).ToArray();
                    // Checks the 21-bit serial: bytes 0 and 1, then the low five bits of byte 2.
                    if ((p[0] | p[1] << 8 | (p[2] & 0x1F) << 16) != Serial)
                        continue;
                    // The bank is the high nibble of byte 3 and the entry is a little-endian
                    // 16-bit index. For example, bytes 0x10, 0x00, 0x00 ask for bank 1, entry 0.
                    int bank = p[3] >> 4, entry = p[4] | p[5] << 8;
                    bool found = entries.TryGetValue((bank, entry), out byte[] fields);
                    // Echoes the serial and entry, with status 1 and the fields when the entry
                    // exists, or status 3 and no fields. The status 3 reply is what ends reading a
                    // bank after its last entry.
                    byte[] header = { p[0], p[1], p[2], (byte)((found ? 1 : 3) | bank << 4), p[4], p[5] };
                    // Sent from source 0x23 on the same PGN.
                    peer.SendFastPacket(0x09FF0923, header.Concat(found ? fields : new byte[0]).ToArray());
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The reader as the user opens it: the main window with the sample image file and the
        /// sample service key, the sample thruster (type 16) selected, the Read Faults button; the
        /// layouts, texts and counters are the sample image file's.
        /// </summary>
        [Fact]
        public void ReadsBothBanksAndCountersAndSavesThemForUpload()
        {
            // The zips present before the test, so the new report can be told apart from older
            // ones.
            string[] before = SavedZips();
            MainFormTests.WithMainForm((main, bus) =>
            {
                using (var peer = new CanPeer())
                using (var registers = new RegisterPeer(peer, Serial))
                using (var stop = new CancellationTokenSource())
                {
                    // Counter 300 answers 17, and 301 is refused, which shows as "Not available".
                    registers.Registers[300] = 17;
                    registers.Nack.Add(301);
                    AnswerFaults(peer, registers, new Dictionary<(int, int), byte[]>
                    {
                        // Bank 0 answers only entry 0 and bank 1 only entry 0, so the request for
                        // entry 1 of each bank gets status 3 and the read moves on. In bank 1, the
                        // bytes 0xFB 0xFF are -5 as a little-endian int16.
                        [(0, 0)] = new byte[] { 1, 0, 1, 1, 0x10, 0x0E, 0, 0 },   // code 1, instance 1, condition 1, 3600 hours
                        [(1, 0)] = new byte[] { 2, 0, 0xFB, 0xFF },                // code 2, -5
                    }, stop.Token);
                    // The thruster runs firmware 1.100: the layout from 1.000 applies, not the one from 2.000.
                    MainFormTests.SelectOn(peer, main, 16, Serial);
                    MainFormTests.Click(main, "readFaultToolStripButton");
                    var form = Ui.Find<FaultCodeReader>();
                    try
                    {
                        // The counters are read after both banks, so two counter rows mean the
                        // whole read is done.
                        Assert.True(Ui.Pump(() => Rows(form, "counterListView").Length == 2));
                        Assert.Equal(new[] { new[] { "0", "Motor overheat (1)", "Bow thruster (1)", "Active (1)", "3600" } }, Rows(form, "bank0ListView"));
                        Assert.Equal(new[] { new[] { "0", "Low supply voltage (2)", "-5" } }, Rows(form, "bank1ListView"));
                        Assert.Equal(new[] { new[] { "300", "Power-ups", "17", "count" }, new[] { "301", "Overheat trips", "Not available", "count" } },
                                     Rows(form, "counterListView"));
                    }
                    finally
                    {
                        // Closing the form ends the read, and cancelling stops the answer thread,
                        // even when an assert has failed.
                        form.Close();
                        stop.Cancel();
                    }
                }
            }, userKey: "SAMPLE-SERVICE-KEY");

            // Exactly one new zip must exist once the main window has closed.
            string zip = Assert.Single(SavedZips().Except(before));
            try
            {
                // SN74565 is Serial in decimal.
                Assert.Matches(@"^Sample Thruster Controller_SN74565_.*_faultcodes\.zip$", Path.GetFileName(zip));
                // The report can only be opened with the zip password the code uses.
                using (var file = new ZipFile(zip) { Password = "ZIP_PASSWORD_PLACEHOLDER" })
                {
                    ZipEntry report = file.Cast<ZipEntry>().Single(e => e.Name.EndsWith(".txt"));
                    string text = new StreamReader(file.GetInputStream(report)).ReadToEnd();
                    Assert.Contains("Entry 0: code: Motor overheat (1), instance: Bow thruster (1), condition: Active (1), hours: 3600", text);
                    Assert.Contains("Entry 0: code: Low supply voltage (2), temperature: -5", text);
                    Assert.Contains("300, Power-ups: 17 count", text);
                    // The zip also carries the list of connected devices.
                    Assert.NotNull(file.GetEntry("S-link devices.json"));
                }
            }
            finally
            {
                // Removes the report, so later runs and SavedZips comparisons start from the same
                // state.
                File.Delete(zip);
            }
        }

        [Fact]
        public void SilentDeviceEndsTheReadWithAMessage()
        {
            string[] before = SavedZips();
            var texts = new List<string>();
            // A CAN peer with no register peer or fault answerer, so no request to the device is
            // ever answered.
            using (new CanPeer())
            {
                // The reader talks through Upgrade's connection, which has to be open before the
                // form is shown.
                Assert.Equal(CANResult.OK, Upgrade.Connect());
                try
                {
                    Ui.Run(() =>
                    {
                        // Answers every message box with OK and records its text, so the failed
                        // read cannot block the test.
                        using (Ui.AnswerMessageBoxes(DialogResult.OK, texts))
                        {
                            Open().Show();
                            // The read starts as the form is shown and ends in a message once the
                            // device has failed to answer.
                            Assert.True(Ui.Pump(() => texts.Count > 0));
                        }
                    });
                }
                finally
                {
                    // Always disconnects, so later tests can connect again.
                    Upgrade.Disconnect();
                }
            }
            Assert.Contains("did not answer", Assert.Single(texts));
            // A failed read saves no report.
            Assert.Empty(SavedZips().Except(before));
        }
    }
}
