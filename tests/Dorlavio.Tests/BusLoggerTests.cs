using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Dorlavio.Tests
{
    // The "CAN Capture" window as MainForm opens it from its menu, with frames sent by a peer on the virtual bus.
    public class BusLoggerTests
    {
        static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        static ListView List(Form form) => (ListView)form.Controls.Find("traceListView", true)[0];

        /// <summary>
        /// Runs a capture session in the window the main window's CAN Capture menu item opens, for
        /// the sample service key's user, on a bus the main window is plugged into; returns the
        /// name of the one new zip in the data folder's "Trace" folder and the lines of the trace in it.
        /// </summary>
        static (string name, string[] lines) Capture(Action<CanPeer, BusLogger> session)
        {
            string traceDir = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Trace");
            string[] before = Directory.Exists(traceDir) ? Directory.GetFiles(traceDir, "*.zip") : new string[0];
            MainFormTests.WithMainForm((main, bus) =>
            {
                using (var peer = new CanPeer())
                {
                    MainFormTests.PlugInto(peer, main);
                    MainFormTests.Click(main, "busLoggerToolStripMenuItem");
                    session(peer, Ui.Find<BusLogger>());
                }
            }, userKey: "SAMPLE-SERVICE-KEY");

            string zip = Assert.Single(Directory.GetFiles(traceDir, "*.zip").Except(before));
            using (var file = new ZipFile(zip) { Password = "ZIP_PASSWORD_PLACEHOLDER" })
            {
                ZipEntry entry = Assert.Single(file.Cast<ZipEntry>());
                using (var reader = new StreamReader(file.GetInputStream(entry)))
                {
                    string[] lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    File.Delete(zip);
                    return (Path.GetFileName(zip), lines);
                }
            }
        }

        // The ID, type, length and data fields of the trace lines after the header.
        static string[] Frames(string[] lines) => lines.Skip(1).Select(l => string.Join(",", l.Split(',').Skip(1))).ToArray();

        [Fact]
        public void StopSavesTheFramesInOrderZippedInTrace()
        {
            var (name, lines) = Capture((peer, form) =>
            {
                Click(form, "startButton");
                peer.Send(0x18EAFFF0, true, 0x00, 0xFF, 0x01);
                peer.Send(0x123, false, 1, 2, 3, 4, 5, 6, 7, 8);
                peer.Send(0x09F80123, true);
                Assert.True(Ui.Pump(() => List(form).Items.Count == 3));
                Assert.Equal("18EAFFF0", List(form).Items[0].SubItems[1].Text);
                Click(form, "stopButton");
            });

            Assert.Matches(@"^Sample Technician'\d+\.[a-z]{3}\.\d{4} \d\d\.\d\d\.\d\d'trace\.zip$", name);
            Assert.Equal(new[] { "18EAFFF0,EXT,3,00 FF 01", "123,STD,8,01 02 03 04 05 06 07 08", "09F80123,EXT,0," }, Frames(lines));
        }

        [Fact]
        public void ClosingWhileCapturingSavesTheTrace()
        {
            var (_, lines) = Capture((peer, form) =>
            {
                Click(form, "startButton");
                peer.Send(0x0CF00400, true, 0x11, 0x22);
                Assert.True(Ui.Pump(() => List(form).Items.Count == 1));
                form.Close();
            });

            Assert.Equal(new[] { "0CF00400,EXT,2,11 22" }, Frames(lines));
        }
    }
}
