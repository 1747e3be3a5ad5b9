/*
 * Checks the support code behind the logger and upgrade windows, using real files, Windows Forms
 * objects and an SFTP server started by a shell script. Log rows are driven through LogToFile in
 * the order the logger thread uses. Fast packet frames are fed to CanHandleFastPacket one at a
 * time, and bus values and their tree come from an image file loaded with Upgrade.SetSifFile. The
 * upload tests start the server first, share ServerRoot, and each deletes what it wrote there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BusLogger;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    // The support code the windows rest on: the log file writer, fast packet reassembly, the bus
    // value model, the SFTP upload and the upgrade records.
    public class SupportTests
    {
        /// <summary>
        /// This is the parent of the per-user Windows Forms data path, where the Logs, Log and
        /// Upgrade Logs folders are looked for.
        /// </summary>
        static string DataFolder => Directory.GetParent(Application.LocalUserAppDataPath).ToString();

        /// <summary>Where the stand-in upload server (stubs/sftp) keeps what it receives.</summary>
        internal static string ServerRoot => Environment.GetEnvironmentVariable("DORLAVIO_SFTP") ?? "/srv/dorlavio-sftp";

        /// <summary>Starts the stand-in upload server unless it runs already.</summary>
        internal static void StartServer()
        {
            // Walks up from the test binaries to the first folder that holds the script, and fails
            // if no parent has it.
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs/sftp/start-sftp-server.sh")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(dir.FullName, "stubs/sftp/start-sftp-server.sh") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process script = Process.Start(start))
            {
                // Standard error is read to the end before waiting, so a script that writes a lot
                // cannot block on a full pipe. On a nonzero exit this output becomes the failure
                // message.
                string error = script.StandardError.ReadToEnd();
                script.WaitForExit();
                Assert.True(script.ExitCode == 0, error);
            }
        }

        internal static int ClosedPort()
        {
            // Port 0 makes the system pick a free loopback port. Stopping the listener leaves
            // nothing listening there, so a later connection there is normally refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A bus value filter as LoggerForm.setupBusDataToLog makes it for the tank's PGN 127505.</summary>
        static BusDeviceLoggingFilter TankValue(string name, string type, float resolution, float offset) => new BusDeviceLoggingFilter
        {
            serialNumber = 0x010203, pgnID = 127505 << 8, sourceAddress = 0x30, dataType = type, resolution = resolution,
            offset = offset, dataName = name, deviceName = "Tank", unit = "%"
        };

        [Fact]
        public void LoggedPacketsBecomeTheRowsOfTheZippedLog() => Ui.Run(() =>
        {
            string logs = Path.Combine(DataFolder, "Logs");
            LoggerFormTests.ClearLogs();
            var info = new LoggerDeviceInfo { DeviceType = 33, DeviceName = "Drive", ChannelInfo = new ChannelInfo[0] };
            // The serial 0x010203 is 66051, which shows up in the CSV column names. Level is a
            // uint16 scaled by 0.5 with offset -10, Temp is an int16 scaled by 0.1, and only
            // source 0x30 matches.
            var filters = new List<BusDeviceLoggingFilter> { TankValue("Level", "uint16", 0.5f, -10), TankValue("Temp", "int16", 0.1f, 0) };
            // The window's channel rows (none here) and the row lengths it sets are its own part;
            // this log has the tank's two bus values.
            int[,] rows = new int[4, 21];
            for (int i = 0; i < rows.GetLength(0); i++)
                for (int j = 0; j < rows.GetLength(1); j++)
                    rows[i, j] = -1;
            var log = new LogToFile(info, new LoggerForm(), Library.Sif.Pump);

            // As LoggerForm's start and logger thread call it: the log data of PGN 130821 (its
            // first time made 0) stamps the rows, bus values fill the row the next stamp closes.
            log.init_and_set_header(rows, filters, true);
            log.start("Aurora", "Trial", "false");
            // The first stamp, 0, closes no row, so no row for time 0 appears.
            log.populate_log(CanHandleFastPacket.PGN130821, new uint[] { 0 }, false, filters, 0x23);
            // 200 × 0.5 − 10 = 90 goes to Level.
            log.populate_log(127505 << 8, new uint[] { 200 }, true, filters, 0x30, "Level");
            log.populate_log(CanHandleFastPacket.PGN130821, new uint[] { 1000 }, false, filters, 0x23);
            // 0xFFFE read as int16 is −2, and −2 × 0.1 = −0.2 goes to Temp.
            log.populate_log(127505 << 8, new uint[] { 0xFFFE }, true, filters, 0x30, "Temp");
            // Source 0x31 matches neither filter, so Level stays 90 in the row closed at 2000.
            log.populate_log(127505 << 8, new uint[] { 100 }, true, filters, 0x31, "Level");
            log.populate_log(CanHandleFastPacket.PGN130821, new uint[] { 2000 }, false, filters, 0x23);
            Assert.True(log.stop());

            string zip = Assert.Single(Directory.GetFiles(logs, "*.zip"));
            // The name joins the device name, the serial and the two start names with apostrophes.
            Assert.StartsWith("Drive'SN" + Library.Sif.Serial + "'Aurora'Trial'", Path.GetFileName(zip));
            using (var file = new ZipFile(zip) { Password = "ZIP_PASSWORD_PLACEHOLDER" })
            {
                ZipEntry csv = Assert.Single(file.Cast<ZipEntry>().Where(e => e.IsFile));
                Assert.StartsWith("Drive_Aurora_Trial_", csv.Name);
                // Temp has no value yet when the first row closes, so that row shows 0.
                Assert.Equal("Time,Tank.66051.Level,Tank.66051.Temp\n1000,90,0\n2000,90,-0.2\n",
                             new StreamReader(file.GetInputStream(csv)).ReadToEnd().Replace("\r", ""));
            }
            File.Delete(zip);
            // The Log working folder is expected to be gone once stop has written the zip.
            Assert.False(Directory.Exists(Path.Combine(DataFolder, "Log")));
        });

        [Fact]
        public void FastPacketIsReassembledAndOneWithABrokenSequenceDropped()
        {
            // As the logger window gets log data of PGN 130821 from source address 0x23.
            var handler = new CanHandleFastPacket();
            // 0x1FF0500 is PGN 130821 shifted left by 8, the same PGN that the ID 0x09FF0523 from
            // source 0x23 carries.
            handler.SetPGNsToReceive(new List<uint> { 0x1FF0500 });
            CanHandleFastPacket.FastPacketData Take(byte[] frame) =>
                handler.handleReceivedMsg(new TCLightMsg { ID = 0x09FF0523, MsgType = MsgTypes.MSGTYPE_EXTENDED, Len = 8, Data = frame });
            byte[] payload = Enumerable.Range(1, 27).Select(i => (byte)i).ToArray();

            // 27 bytes need four frames: 6 bytes in the first, then 7, 7 and 7. Only the last
            // frame completes the packet.
            List<byte[]> frames = CanPeer.FastPacketFrames(payload, 1);
            Assert.Equal(new[] { false, false, false }, frames.Take(3).Select(f => Take(f).packet_ok));
            CanHandleFastPacket.FastPacketData packet = Take(frames[3]);
            Assert.True(packet.packet_ok);
            Assert.Equal(payload, packet.data);
            Assert.Equal(0x23u, packet.source_address);
            // Three bytes fit in a first frame, so that frame completes the packet at once.
            packet = Take(CanPeer.FastPacketFrames(new byte[] { 9, 8, 7 }, 2)[0]);
            Assert.True(packet.packet_ok);
            Assert.Equal(new byte[] { 9, 8, 7 }, packet.data);

            // Frame 1 of another message (sequence 4) in place of its own: the packet is dropped.
            frames = CanPeer.FastPacketFrames(payload, 3);
            Take(frames[0]);
            Take(CanPeer.FastPacketFrames(payload, 4)[1]);
            // Once the sequence breaks, frames 2 and 3 of sequence 3 complete nothing.
            Assert.Equal(new[] { false, false }, frames.Skip(2).Select(f => Take(f).packet_ok));

            // After the list is cleared, a frame of an ID that is not received gets no packet, not
            // the one a tracked ID completed.
            handler.ClearFastpacketList();
            Assert.True(Take(CanPeer.FastPacketFrames(new byte[] { 9, 8, 7 }, 5)[0]).packet_ok);
            Assert.False(handler.handleReceivedMsg(new TCLightMsg { ID = 0x09F80123, MsgType = MsgTypes.MSGTYPE_EXTENDED, Len = 8, Data = new byte[8] }).packet_ok);
        }

        const string BusData = "{\"SLinkDevices\":["
            + "{\"DeviceType\":41,\"DeviceName\":\"Tank\",\"PGNMessages\":[{\"PGNID\":127505,\"NotNMEA2000\":false,\"FastPacket\":false,"
            + "\"UseIndexFilter\":true,\"IndexFilterID\":1,\"PGNData\":["
            + "{\"DataName\":\"Level\",\"DataType\":\"uint16\",\"Unit\":\"%\",\"StartBit\":8,\"BitFieldSize\":16,\"Resolution\":0.5,\"offset\":-10},"
            + "{\"DataName\":\"Capacity\",\"DataType\":\"uint32\",\"Unit\":\"L\",\"StartBit\":24,\"BitFieldSize\":32,\"Resolution\":1,\"offset\":0}]}]},"
            + "{\"DeviceType\":50,\"DeviceName\":\"Engine\",\"PGNMessages\":[{\"PGNID\":16775424,\"NotNMEA2000\":true,\"FastPacket\":true,"
            + "\"UseIndexFilter\":false,\"IndexFilterID\":0,\"PGNData\":["
            + "{\"DataName\":\"Speed\",\"DataType\":\"uint16\",\"Unit\":\"rpm\",\"StartBit\":0,\"BitFieldSize\":16,\"Resolution\":0.25,\"offset\":0}]}]}]}";

        // The drive's logger names the tank's Level as a default bus value.
        const string LoggerContent = "<DorlavioLogger><Devices><DeviceInfo><DeviceType>33</DeviceType><DeviceName>Drive</DeviceName>"
            + "<Channels/><DefaultSetups/><BusData><BusDataDefault><DeviceId>41</DeviceId><BusDefaultValues><BusValueName>Level</BusValueName>"
            + "</BusDefaultValues></BusDataDefault></BusData></DeviceInfo></Devices></DorlavioLogger>";

        [Fact]
        public void BusValuesOfTheDevicesComeFromTheImageFileWithTheDefaultsChecked() => Ui.Run(() =>
        {
            Upgrade.SetSifFile(Library.Sif.Image(Library.Sif.Firmware("fw.srec", "srec"), ("loggerContent.xml", LoggerContent), ("busData.json", BusData)));
            LoggerDeviceInfo info = Upgrade.GetLoggerInfo().get_logger_device_info(33, 1.1f);
            // As LoggerForm lists the devices on the bus: the drive has no bus values.
            var list = new BusValuesList(new List<BusDevices>
            {
                new BusDevices { type = 50, SerialNumber = 2, instance = "-" },
                new BusDevices { type = 33, SerialNumber = 1 },
                new BusDevices { type = 41, SerialNumber = 3, instance = "Port" }
            });

            // The drive (type 33) has no entry in busData.json and is left out. The other two
            // devices keep the order they were given in.
            Assert.Equal(new uint[] { 2, 3 }, list.getBusDevices().Select(d => d.SerialNumber));
            Assert.Equal(new[] { "Engine", "Tank" }, list.getSlinkData().SLinkDevices.Select(d => d.DeviceName));
            PGNMessage tank = list.getSlinkData().SLinkDevices[1].PGNMessages.Single();
            // PGNID keeps the value 127505 from the JSON, unlike the filters, which shift it left
            // by 8.
            Assert.Equal((127505u, true, 1u), (tank.PGNID, tank.UseIndexFilter, tank.IndexFilterID));
            PGNValue level = tank.PGNData[0];
            Assert.Equal(("uint16", 8u, 16u, 0.5f, -10f), (level.DataType, level.StartBit, level.BitFieldSize, level.Resolution, level.offset));
            Assert.True(list.getSlinkData().SLinkDevices[0].PGNMessages.Single().NotNMEA2000);

            TreeView tree = list.setupTreeView(info);
            // Device, message and value nodes in the order of the lists, which LoggerForm indexes.
            Assert.Equal(new[] { "Engine: Speed", "Tank: Level Capacity" }, tree.Nodes.Cast<TreeNode>().Select(d =>
                d.Text.Split(' ')[0] + ": " + string.Join(" ", d.Nodes[0].Nodes.Cast<TreeNode>().Select(v => v.Text.Split(' ')[0]))));
            // Only Level is checked, because it is the default that loggerContent.xml names under
            // the drive for device type 41.
            Assert.Equal(new[] { "Level" }, tree.Nodes.Cast<TreeNode>().SelectMany(d => d.Nodes[0].Nodes.Cast<TreeNode>())
                .Where(v => v.Checked).Select(v => v.Text.Split(' ')[0]));
        });

        [Fact]
        public void UploadPutsTheFileOnTheServerAndFailsWhenTheServerIsDown()
        {
            StartServer();
            string local = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(local, "Drive'SN1'log.zip"), "log bytes");
            // A unique user folder keeps runs apart, and the finally block deletes it from the
            // server.
            string user = "Tester" + Guid.NewGuid().ToString("N");
            string onServer = Path.Combine(ServerRoot, "filer/Users", user);
            try
            {
                // As MainForm's upload does, with the program's "//" paths.
                Assert.True(ZipHandler.UploadZipUsingSFTP(local + "//", "Drive'SN1'log.zip", "//filer//Users//" + user + "//log data//"));
                Assert.Equal("log bytes", File.ReadAllText(Path.Combine(onServer, "log data", "Drive'SN1'log.zip")));

                // SftpPort is static and shared, so the finally restores it for other tests. With
                // nothing listening, the upload is expected to return false rather than throw.
                int port = ZipHandler.SftpPort;
                ZipHandler.SftpPort = ClosedPort();
                try
                {
                    Assert.False(ZipHandler.UploadZipUsingSFTP(local + "//", "Drive'SN1'log.zip", "//filer//Users//" + user + "//log data//"));
                }
                finally
                {
                    ZipHandler.SftpPort = port;
                }
            }
            finally
            {
                if (Directory.Exists(onServer))
                    Directory.Delete(onServer, true);
            }
        }

        [Fact]
        public void SavedUpgradeRecordIsPushedToTheServerAndRemovedHere()
        {
            StartServer();
            // A unique serial picks out this run's record among any others on the server.
            string serial = Guid.NewGuid().ToString("N");
            var record = new UpgradeLogger { Username = "Tester", SlinkSn = serial, DeviceType = 33, VersionFrom = 1100, VersionTo = 1200 };

            record.SaveAsJson();
            UpgradeLogger.PushToServer();

            // The push is expected to empty the local records folder after uploading.
            Assert.Empty(Directory.GetFiles(Path.Combine(DataFolder, "Upgrade Logs"), "*.json"));
            string uploaded = Assert.Single(Directory.GetFiles(Path.Combine(ServerRoot, "filer/Upgrade Logs"), "Upgrade_" + serial + "_*.json"));
            JObject json = JObject.Parse(File.ReadAllText(uploaded));
            // The record is deleted before the field checks, so a failing check leaves nothing
            // behind on the server.
            File.Delete(uploaded);
            Assert.Equal("Tester", (string)json["Username"]);
            Assert.Equal(33, (int)json["DeviceType"]);
            Assert.Equal(1200, (int)json["VersionTo"]);
        }
    }
}
