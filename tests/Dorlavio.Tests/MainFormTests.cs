/*
 * Hosts the shared harness and the window's basic tests. WithMainForm resets the program's state
 * before each start: it reruns the update-server script, removes the stored profile and image
 * file, and writes the registry keys. It then builds MainForm on the UI thread with message boxes
 * answered automatically, and waits for the start-up downloads before running the test body.
 * Teardown stops the form's upload timer and unhooks its handlers from the static
 * Upgrade.DeviceChanged event. It also disconnects the library, so later tests on the same process
 * start from a quiet bus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dorlavio.Tests.Library;
using Microsoft.Win32;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    /// <summary>
    /// The main window as Program.Main starts it, with the stand-in update server
    /// (stubs/server) and the CAN stand-in, its jobs started from its own buttons and menus.
    /// </summary>
    public partial class MainFormTests
    {
        /// <summary>
        /// Five folders above the test binaries' base directory; every stubs/ path in these tests
        /// resolves against this root.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Application.LocalUserAppDataPath ends in a version folder, so its parent is the
        /// per-product folder where the program keeps its data.
        /// </summary>
        static string Data => Directory.GetParent(Application.LocalUserAppDataPath).ToString();
        /// <summary>
        /// Handed to the server script as DORLAVIO_WWW; tests copy the served image file from here
        /// and rewrite imageVersion.xml in it.
        /// </summary>
        const string Www = "/tmp/dorlavio-www";
        /// <summary>
        /// The one serial shared by every announce and FakeDevice, so frames and transfers refer to
        /// the same device.
        /// </summary>
        static readonly uint Serial = 0x012345;

        public static void StartUpdateServer()
        {
            var start = new ProcessStartInfo("bash", Path.Combine(Repo, "stubs/server/start-update-server.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["DORLAVIO_WWW"] = Www;
            // Waits for the script itself to exit before the window is built.
            using (Process process = Process.Start(start))
                process.WaitForExit();
        }

        /// <summary>
        /// Starts the program with no user profile of its own, with the stand-in server's image
        /// file as an earlier download left it (withImage) or none, the served image version seen
        /// already, and the given user key; runs body once the start-up downloads are done.
        /// </summary>
        internal static void WithMainForm(Action<MainForm, BusPeer> body, bool withImage = true, List<string> messages = null, string userKey = "", DialogResult boxAnswer = DialogResult.OK)
        {
            messages = messages ?? new List<string>();
            StartUpdateServer();
            // Removing the stored user profile makes every start fetch it again; the start-up test
            // checks that it reappears.
            File.Delete(Path.Combine(Data, "u.def"));
            File.Delete(Path.Combine(Data, "Dorlavio.sif"));
            if (withImage)
                File.Copy(Path.Combine(Www, "Dorlavio.sif"), Path.Combine(Data, "Dorlavio.sif"));
            // Version 2 is recorded as already seen; after a newer image is downloaded this value
            // becomes 3.
            Registry.CurrentUser.CreateSubKey("Dorlavio keys").SetValue("version", "2");
            Registry.CurrentUser.CreateSubKey("Dorlavio keys").SetValue("key", userKey);
            // Kept outside the UI callback so the teardown can still reach the form if the body
            // throws.
            MainForm opened = null;
            using (BusPeer peer = BusPeer.Open())
            {
                try
                {
                    Ui.Run(() =>
                    {
                        // Every message box is answered with boxAnswer and its text added to
                        // messages, for the whole life of the window.
                        using (Ui.AnswerMessageBoxes(boxAnswer, messages))
                        {
                            var form = new MainForm();
                            opened = form;
                            // The start-up downloads are finished once the download worker is idle
                            // and the download button is enabled again; the timeout is 20000.
                            Assert.True(Ui.Pump(() => Ui.Field<BackgroundWorker>(form, "download_worker").IsBusy == false
                                && Ui.Field<ToolStripButton>(form, "downloadToolStripButton").Enabled, 20000));
                            // On failure, the collected message texts are shown to explain why the
                            // image status differs.
                            Assert.True((withImage ? "Image File Loaded." : "No Image File Loaded") == ImageStatus(form), string.Join("|", messages));
                            body(form, peer);
                        }
                    });
                }
                finally
                {
                    // The closed window hears no more of the library's device events, and its
                    // upload timer no longer pushes records beside later tests.
                    if (opened != null)
                        Ui.Field<System.Threading.Timer>(opened, "_uploadTimer").Dispose();
                    // Reads the private static field behind the DeviceChanged event to get every
                    // subscribed handler.
                    var handlers = (Delegate)typeof(Upgrade).GetField("DeviceChanged", System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Static).GetValue(null);
                    // Only this window's handlers are removed, so handlers belonging to other
                    // subscribers stay attached.
                    foreach (Upgrade.DeviceChangedDelegate handler in handlers.GetInvocationList())
                        if (opened != null && handler.Target == opened)
                            Upgrade.DeviceChanged -= handler;
                    Upgrade.Disconnect();
                }
            }
        }

        static string ImageStatus(MainForm form)
        {
            return Ui.Field<ToolStripStatusLabel>(form, "imageStatusLabel").Text;
        }

        internal static void Click(MainForm form, string item)
        {
            Ui.Field<ToolStripItem>(form, item).PerformClick();
        }

        /// <summary>
        /// A device of the given type announces its firmware (frame 3) and bootloader (frame 6).
        /// </summary>
        static void Announce(BusPeer peer, byte type, ushort firmware, ushort bootloader = 1001)
        {
            // The frame number is shifted into the identifier from bit 7 up, so 3 << 7 is 384 and
            // 6 << 7 is 768.
            peer.Send(CanFrame.Announce(3 << 7, type, 1, Serial, firmware));
            peer.Send(CanFrame.Announce(6 << 7, type, 1, Serial, bootloader));
        }

        static DevicesView Devices(MainForm form)
        {
            return Ui.Field<DevicesView>(form, "listDevices");
        }

        [Fact]
        public void StartLoadsTheImageFileAndFetchesTheUserProfile()
        {
            WithMainForm((form, peer) =>
            {
                Assert.Equal("Sample Thruster Controller", Upgrade.GetDeviceInfo().DeviceName(new Device(16, Serial, 1, 1001, 1002)));
                // The profile file deleted at start-up must have been downloaded again.
                Assert.True(File.Exists(Path.Combine(Data, "u.def")));
                Assert.Equal("Sample Technician : Sample Boatyard.", Ui.Field<Label>(form, "userLabel").Text);
            }, userKey: "SAMPLE-SERVICE-KEY");
        }

        [Fact]
        public void CheckForUpdatesDownloadsANewerImageFile()
        {
            var messages = new List<string>();
            WithMainForm((form, peer) =>
            {
                bool asked = false;
                // A version file that cannot be read offers no update.
                File.WriteAllText(Path.Combine(Www, "imageVersion.xml"), "<DorlavioImageVersion Version=");
                using (Ui.Answer<UpgradeImageWindow>(w => { asked = true; w.Close(); }))
                    Click(form, "downloadToolStripButton");
                Assert.False(asked);
                Assert.Contains(": No new updates available", messages);

                // A readable version of 3 is newer than the 2 written to the registry at start, so
                // this time the update is offered.
                File.WriteAllText(Path.Combine(Www, "imageVersion.xml"), "<DorlavioImageVersion Version=\"3\" />");
                // Setting updateOk before closing accepts the update in the prompt.
                using (Ui.Answer<UpgradeImageWindow>(w => { asked = true; w.updateOk = true; w.Close(); }))
                {
                    Click(form, "downloadToolStripButton");
                    // The failure text shows whether the prompt was seen, the current status and
                    // the collected messages.
                    Assert.True(Ui.Pump(() => asked && ImageStatus(form) == "Image File Loaded.", 20000), asked + " " + ImageStatus(form) + " " + string.Join("|", messages));
                }
                Assert.True(File.Exists(Path.Combine(Data, "Dorlavio.sif")));
                // The registry records the downloaded version, so the same update is not offered
                // again.
                Assert.Equal("3", Registry.CurrentUser.CreateSubKey("Dorlavio keys").GetValue("version"));
            }, messages: messages);
        }

        /// <summary>
        /// An image file of the test pump that needs (required) and offers (available) these
        /// program versions, with the stand-in server's setup.zip as the newer program.
        /// </summary>
        static string ImageFile(string required, string available)
        {
            // The archive holds a content list naming one firmware file, that firmware as 32 bytes
            // at 0x08004000, and the version file that carries both program versions and the setup
            // link.
            return Sif.Build(("content5.xml", Sif.Content(Sif.Firmware("fw.srec", "srec"))), ("fw.srec", Sif.Srec(0x08004000, Sif.Bytes(32, 1))),
                ("S-LinkProgrammerVersion.xml", $"<SlinkProgrammerVersion><RequiredVersion>{required}</RequiredVersion><AvailableVersion>{available}</AvailableVersion>"
                    + "<DownloadLink>http://localhost:8090/setup.zip</DownloadLink></SlinkProgrammerVersion>"));
        }

        [Fact]
        public void OpenSifFileLoadsTheChosenFile()
        {
            string sif = ImageFile("1.0", "1.0");
            WithMainForm((form, peer) =>
            {
                using (Ui.AnswerFileDialog(sif))
                {
                    Click(form, "openToolStripButton");
                    // The loaded file's content is in use once Sif.Pump resolves to the name Pump.
                    Assert.True(Ui.Pump(() => Upgrade.GetDeviceInfo().DeviceName(Sif.Pump) == "Pump"));
                }
            });
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            WithMainForm((form, peer) =>
            {
                var status = Ui.Field<ToolStripStatusLabel>(form, "connectionStatusLabel");
                // The window connects on its own at start, so the first click disconnects.
                Assert.StartsWith("Connected to PCAN", status.Text);
                Click(form, "connectToolStripButton");
                Assert.Equal("Disconnected", status.Text);
                Click(form, "connectToolStripButton");
                Assert.StartsWith("Connected to PCAN", status.Text);
                // Reconnecting sends a network search, and the peer must see it.
                peer.WaitFor(f => f.Is(SLink.ID_SEARCH_NETWORK));
            });
        }

        [Fact]
        public void AnnouncedDeviceIsListedWithItsAvailableFirmware()
        {
            WithMainForm((form, peer) =>
            {
                Announce(peer, 16, 1002);
                // Column 7 holds the available firmware version. On failure, the text of every
                // cell is listed to show what did arrive.
                Assert.True(Ui.Pump(() => Devices(form).Items.Count == 1 && Devices(form).Items[0].SubItems[7].Text == "1.003"),
                    string.Join("|", Devices(form).Items.Cast<ListViewItem>().SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>()).Select(s => s.Text)));
                Assert.Equal("Sample Thruster Controller", Devices(form).Items[0].SubItems[3].Text);
            });
        }

        [Fact]
        public void EnterUserKeyShowsTheUserOfASampleKey()
        {
            WithMainForm((form, peer) =>
            {
                using (Ui.Answer<EnterUserKeyForm>(f =>
                {
                    Ui.Field<TextBox>(f, "keyTextBox").Text = "SAMPLE-SERVICE-KEY";
                    Ui.Field<Button>(f, "okButton").PerformClick();
                }))
                {
                    Click(form, "enterUserKeyToolStripMenuItem");
                }
                Assert.Equal("Sample Technician : Sample Boatyard.", Ui.Field<Label>(form, "userLabel").Text);

                // Without a profile, as after a start with no connection and none stored, the key
                // finds no user.
                typeof(MainForm).GetField("_userProfileInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, null);
                // With the profile cleared through reflection, the same key must now hide the user
                // label instead of naming a user.
                using (Ui.Answer<EnterUserKeyForm>(f =>
                {
                    Ui.Field<TextBox>(f, "keyTextBox").Text = "SAMPLE-SERVICE-KEY";
                    Ui.Field<Button>(f, "okButton").PerformClick();
                }))
                {
                    Click(form, "enterUserKeyToolStripMenuItem");
                }
                Assert.False(Ui.Field<Label>(form, "userLabel").Visible);
            });
        }

        [Fact]
        public void AboutShowsTheProgramsNameAndVersion()
        {
            WithMainForm((form, peer) =>
            {
                string shown = null;
                using (Ui.Answer<AboutBox1>(box =>
                {
                    // Joins the product-name and version labels, so the assertion checks both in
                    // one string.
                    shown = Ui.Field<Label>(box, "productNameLabel").Text + " " + Ui.Field<Label>(box, "versionLabel").Text;
                    box.Close();
                }))
                    Click(form, "aboutToolStripMenuItem");
                Assert.Equal("Dorlavio Version 1.0.0.0", shown);
            });
        }

        [Fact]
        public void SpecialPurposeFirmwareIsPutInPlaceAndResetRestoresIt()
        {
            WithMainForm((form, peer) =>
            {
                Announce(peer, 16, 1002);
                Assert.True(Ui.Pump(() => Devices(form).Items.Count == 1));
                Devices(form).Items[0].Selected = true;
                // Taken before the picker opens, so the same device is looked up both before and
                // after the reset.
                Device device = Devices(form).GetSelectedDevice();
                Click(form, "firmwarePickerToolStripMenuItem");
                var picker = Ui.Find<FirmwarePickerForm>();
                // Index 0 is the first special-purpose firmware listed; choosing it replaces 1.003
                // with 1.009 for this device.
                Ui.Field<ListBox>(picker, "firmwareListBox").SelectedIndex = 0;
                Ui.Field<Button>(picker, "selectButton").PerformClick();
                Assert.Equal("1.009", Upgrade.GetDeviceInfo().AvailableFirmware(device).Version.ToString());
                Assert.True(Ui.Field<Panel>(form, "CustomFirmwareWarningPanel").Visible);
                // This button resets the choice and must bring back the image's own firmware and
                // hide the warning.
                Ui.Field<Button>(form, "button1").PerformClick();
                Assert.Equal("1.003", Upgrade.GetDeviceInfo().AvailableFirmware(device).Version.ToString());
                Assert.False(Ui.Field<Panel>(form, "CustomFirmwareWarningPanel").Visible);
            });
        }
    }
}
