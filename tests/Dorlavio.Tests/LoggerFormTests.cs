using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Renci.SshNet;
using WelsaVik;
using Xunit;

namespace Dorlavio.Tests
{
    // The S-Link Logger window as MainForm.startLoggerForm opens it: a device with a logger in the
    // image file's loggerContent.xml, a user with logger access, and the device played on the CAN
    // stand-in (register answers by RegisterPeer, log data as fast packets).
    public class LoggerFormTests
    {
        const byte Type = 33;
        /// <summary>
        /// 0x0A0B0C, which the zip and configuration file names show in decimal.
        /// </summary>
        const uint Serial = 0x0A0B0C;
        const byte TankType = 41;
        /// <summary>
        /// 0x010203 is 66051 in decimal, as it appears in the tank's tree node and CSV column
        /// names.
        /// </summary>
        const uint TankSerial = 0x010203;
        const string Placeholder = "ZIP_PASSWORD_PLACEHOLDER";

        // Channels: Speed and Trim at rate 100 (PGN 130821), Temp at rate 10 (130822), Volt unused.
        const string LoggerContent = "<DorlavioLogger><Devices><DeviceInfo><DeviceType>33</DeviceType><DeviceName>Drive</DeviceName><Channels>"
            + "<ChannelInfo><ChName>Speed</ChName><ChRate>100</ChRate><ChUnit>rpm</ChUnit><ChDataType>uInt32</ChDataType><ChDataBitNr>0</ChDataBitNr></ChannelInfo>"
            + "<ChannelInfo><ChName>Trim</ChName><ChRate>100</ChRate><ChUnit>deg</ChUnit><ChDataType>Int32</ChDataType><ChDataBitNr>3</ChDataBitNr></ChannelInfo>"
            + "<ChannelInfo><ChName>Temp</ChName><ChRate>10</ChRate><ChUnit>C</ChUnit><ChDataType>Float</ChDataType><ChDataBitNr>33</ChDataBitNr></ChannelInfo>"
            + "<ChannelInfo><ChName>Volt</ChName><ChRate>100</ChRate><ChUnit>V</ChUnit><ChDataType>uInt32</ChDataType><ChDataBitNr>5</ChDataBitNr></ChannelInfo>"
            + "</Channels><DefaultSetups>"
            + "<DefaultSetupInfo><DefaultName>default</DefaultName><DefaultValues><Value>3</Value></DefaultValues></DefaultSetupInfo>"
            + "<DefaultSetupInfo><DefaultName>engine</DefaultName><DefaultValues><Value>0</Value><Value>1</Value><Value>2</Value></DefaultValues></DefaultSetupInfo>"
            + "</DefaultSetups><Parameters>"
            + "<ParameterInfo><ParameterName>Ratio</ParameterName><ParameterRegisterNumber>10</ParameterRegisterNumber><RegisterDataType>Float</RegisterDataType><RegisterUnit>x</RegisterUnit></ParameterInfo>"
            + "<ParameterInfo><ParameterName>Hours</ParameterName><ParameterRegisterNumber>11</ParameterRegisterNumber><RegisterDataType>uInt32</RegisterDataType><RegisterUnit>h</RegisterUnit></ParameterInfo>"
            + "<ParameterInfo><ParameterName>Gear</ParameterName><ParameterRegisterNumber>12</ParameterRegisterNumber><RegisterDataType>uInt32</RegisterDataType><RegisterUnit>-</RegisterUnit></ParameterInfo>"
            + "</Parameters><BusData><BusDataDefault><DeviceId>41</DeviceId><BusDefaultValues><BusValueName>Level</BusValueName></BusDefaultValues></BusDataDefault></BusData>"
            + "</DeviceInfo></Devices></DorlavioLogger>";

        // A tank (type 41) sends its level, capacity and status in PGN 127505.
        const string BusData = "{\"SLinkDevices\":[{\"DeviceType\":41,\"DeviceName\":\"Tank\",\"PGNMessages\":[{\"PGNID\":127505,\"NotNMEA2000\":false,"
            + "\"FastPacket\":false,\"UseIndexFilter\":false,\"IndexFilterID\":0,\"PGNData\":["
            + "{\"DataName\":\"Level\",\"DataType\":\"uint16\",\"Unit\":\"%\",\"StartBit\":8,\"BitFieldSize\":16,\"Resolution\":0.5,\"offset\":-10},"
            + "{\"DataName\":\"Capacity\",\"DataType\":\"uint32\",\"Unit\":\"L\",\"StartBit\":24,\"BitFieldSize\":32,\"Resolution\":1,\"offset\":0},"
            + "{\"DataName\":\"Status\",\"DataType\":\"uint8\",\"Unit\":\"-\",\"StartBit\":4,\"BitFieldSize\":8,\"Resolution\":1,\"offset\":0}]}]}]}";

        /// <summary>
        /// One user, key k-1, with logger and logger graph access but no fault code or device
        /// control rights.
        /// </summary>
        const string UserProfile = "<DorlavioUserProfiles><UsersInTheList>1</UsersInTheList><Users><UserInfo><Key>k-1</Key><User>Tester</User>"
            + "<Company>Yard</Company><LoggerAccess>1</LoggerAccess><LogerGraphAccess>1</LogerGraphAccess><FaultCodeAccess>0</FaultCodeAccess>"
            + "<FaultCodeResetAccess>0</FaultCodeResetAccess><DeviceControlAccess>0</DeviceControlAccess></UserInfo></Users></DorlavioUserProfiles>";

        /// <summary>
        /// Parent of the local app data path; Log, Logs, Configuration and Read log folders are all
        /// under it.
        /// </summary>
        static string DataFolder => Directory.GetParent(Application.LocalUserAppDataPath).ToString();

        /// <summary>The logger window open for the drive on the stand-in bus, with its peers.</summary>
        sealed class Bench
        {
            public CanPeer Peer;
            public RegisterPeer Device;
            public LoggerForm Form;
            public readonly List<string> Messages = new List<string>();

            /// <summary>
            /// Reads a private instance field of the open LoggerForm. It throws a
            /// NullReferenceException if no field has that name.
            /// </summary>
            public T Field<T>(string name) => (T)typeof(LoggerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

            public void Click(string button) => Field<ToolStripButton>(button).PerformClick();

            /// <summary>Start Logging, answering the start dialog.</summary>
            public void Start()
            {
                // The start dialog is filled in and closed with isStarted set. The boat name and
                // purpose end up in the zip name and the configuration file.
                using (Ui.Answer<StartLoggerForm>(f => { f.BoatName = "Aurora"; f.Purpose = "Trial"; f.isStarted = true; f.Close(); }))
                    Click("loggingToolStripButton");
            }

            /// <summary>Log data on PGN 130821 + row: the device time, then one 32-bit word per channel.</summary>
            public void Send(int row, uint time, params uint[] words)
            {
                // The payload is the device time in ms, then one little-endian word per set bit of
                // that row's setup, in bit order. For example, Send(0, 2000, 7, (uint)-5) gives
                // the row-0 values 7 and -5 at time 2000.
                Peer.SendFastPacket(0x09FF0523u + ((uint)row << 8), new[] { time }.Concat(words).SelectMany(BitConverter.GetBytes).ToArray());
            }

            /// <summary>Waits until the logger has taken the log data of this device time.</summary>
            public void Seen(uint time) => Assert.True(Ui.Pump(() => Field<Label>("logTimeNumber").Text == time / 1000 + "s"), "log data not taken");
        }

        /// <summary>
        /// The same float-to-word bit copy used for float channels and float registers.
        /// </summary>
        static uint Bits(float value) => BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

        static DorlavioUserProfileInfo User()
        {
            // As MainForm.openUserSif reads userProfileContent.xml, then the key as SetupUser takes it.
            var content = (DorlavioXmlUserProfileData)new XmlSerializer(typeof(DorlavioXmlUserProfileData)).Deserialize(new StringReader(UserProfile));
            var user = new DorlavioUserProfileInfo();
            // Loads the profile list before SetupUser picks the user by key.
            user.Populate(content);
            user.SetupUser("k-1");
            return user;
        }

        internal static void Announce(CanPeer peer, byte type, uint serial)
        {
            // Carries the device type, then the serial, high byte first. The wait ends only once
            // Upgrade lists a device with that serial, so callers can look it up right away.
            peer.Send(0x185, false, type, 0x07, 0xD1, (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial, 0x04, 0x4C);
            Assert.True(Ui.Pump(() => Upgrade.GetConnectedDevices().Any(d => d.SerialNumber.ToUInt32() == serial)), "device not found");
        }

        /// <summary>
        /// Removes the log folders, so a test sees only its own zip (one of an earlier test,
        /// named for the same second, would be overwritten).
        /// </summary>
        internal static void ClearLogs()
        {
            // Deletes both the Log and Logs folders, the latter holding the finished zips.
            foreach (string folder in new[] { "/Log", "/Logs" })
                if (Directory.Exists(DataFolder + folder))
                    Directory.Delete(DataFolder + folder, true);
        }

        /// <summary>
        /// Returns an empty array when there is no Logs folder yet.
        /// </summary>
        static string[] Zips() => Directory.Exists(DataFolder + "/Logs") ? Directory.GetFiles(DataFolder + "/Logs", "*.zip") : new string[0];

        static Dictionary<string, string> ReadZip(string path)
        {
            // Every file entry's full text, keyed by its name inside the zip. Folder entries are
            // skipped.
            using (var zip = new ZipFile(path) { Password = Placeholder })
                return zip.Cast<ZipEntry>().Where(e => e.IsFile).ToDictionary(e => e.Name, e => new StreamReader(zip.GetInputStream(e)).ReadToEnd());
        }

        /// <summary>The payloads of the fast packets of this PGN among the frames, count of them.</summary>
        static List<byte[]> FastPackets(BlockingCollection<Frame> frames, uint pgn, int count, int timeoutMs = 5000)
        {
            // Reassembles fast packets of one PGN, with frames of other PGNs skipped. A first
            // frame (counter bits 0) gives the length and six payload bytes, and each later frame
            // adds seven more.
            var packets = new List<byte[]>();
            List<byte> packet = null;
            int length = 0;
            // A single deadline for the whole call, so the timeout limits the total wait and not
            // each frame.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            // Stops at count packets or at the deadline, whichever comes first. Callers compare
            // the returned list, so fewer or extra packets fail the assert.
            while (packets.Count < count && frames.TryTake(out Frame frame, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if ((frame.Id & 0x1FFFF00) != pgn)
                    continue;
                if ((frame.Data[0] & 0x1F) == 0)
                {
                    length = frame.Data[1];
                    packet = frame.Data.Skip(2).ToList();
                }
                else if (packet != null)
                    packet.AddRange(frame.Data.Skip(1));
                // Padding beyond the length in the last frame is cut off. For example, a 14-byte
                // setup arrives as 6 + 7 + 1 used bytes.
                if (packet != null && packet.Count >= length)
                {
                    packets.Add(packet.Take(length).ToArray());
                    // A later frame that arrives without a first frame is ignored until the next
                    // first frame.
                    packet = null;
                }
            }
            return packets;
        }

        /// <summary>A 130820 setup payload: serial, row, rate and the channel bit masks.</summary>
        static byte[] Setup(int row, ushort rate, uint lsb, uint msb) =>
            BitConverter.GetBytes(Serial | 0xE00000).Take(3).Concat(new[] { (byte)(0xF0 | row), (byte)rate, (byte)(rate >> 8) })
                .Concat(BitConverter.GetBytes(lsb)).Concat(BitConverter.GetBytes(msb)).ToArray();

        /// <summary>
        /// Loads the image file, connects, announces the drive (and the tank, which answers the
        /// request for instances as bow port, source 0x31), and opens the logger window as
        /// MainForm.startLoggerForm does; closes it and disconnects afterwards.
        /// </summary>
        static void OnBench(Action<Bench> body, bool tank = false, string deviceConfig = null, string loggerContent = LoggerContent)
        {
            // Each entry becomes a file in the generated image file, loaded with SetSifFile before
            // connecting.
            var entries = new List<(string, object)> { ("loggerContent.xml", loggerContent), ("busData.json", BusData) };
            if (deviceConfig != null)
                entries.Add(("DeviceConfigs.zip", TestFiles.Zip(("drive.json", deviceConfig))));
            Upgrade.SetSifFile(Library.Sif.Image(Library.Sif.Firmware("fw.srec", "srec"), entries.ToArray()));
            ClearLogs();
            Ui.Run(() =>
            {
                var bench = new Bench();
                using (bench.Peer = new CanPeer())
                using (Ui.AnswerMessageBoxes(DialogResult.OK, bench.Messages))
                {
                    Assert.Equal(CANResult.OK, Upgrade.Connect());
                    try
                    {
                        Announce(bench.Peer, Type, Serial);
                        if (tank)
                            Announce(bench.Peer, TankType, TankSerial);
                        WelsaVik.Device device = Upgrade.GetConnectedDevices().First(d => d.SerialNumber.ToUInt32() == Serial);
                        using (bench.Device = new RegisterPeer(bench.Peer, Serial))
                        {
                            if (tank)
                                bench.Device.Instances[0x31] = new byte[] { 0, 0, 0, 1, 0, 0, 0, 0, 0, 0x03, 0x02, 0x01 };
                            // Firmware is parsed with the invariant culture, as
                            // get_logger_device_info expects a float version.
                            float firmware = float.Parse(device.FirmwareVersion.ToString(), CultureInfo.InvariantCulture.NumberFormat);
                            LoggerDeviceInfo info = Upgrade.GetLoggerInfo().get_logger_device_info(device.DeviceType, firmware, device.DeviceOptions);
                            // The arguments match how MainForm.startLoggerForm builds the window,
                            // the stored device configuration included, when one is present.
                            bench.Form = new LoggerForm(null, info, device, User(), Upgrade.GetConnectedDevices(),
                                                        ConfigManager.FindDeviceConfig(Upgrade.GetConfigList(), device));
                            bench.Form.Show();
                            try { body(bench); }
                            finally
                            {
                                // Some tests close the window themselves, or it closes on a
                                // timeout, so Close runs only while the form is still there.
                                if (!bench.Form.IsDisposed)
                                    bench.Form.Close();
                            }
                        }
                    }
                    finally { Upgrade.Disconnect(); }
                }
            });
        }

        /// <summary>
        /// The logger as the user starts it: the main window with the sample image file and the
        /// sample service key, the sample thruster (type 16) selected, its Logger button; the
        /// channels, default setup and parameters are the sample image file's.
        /// </summary>
        [Fact]
        public void StartThenStopStoresTheLogOfThePresetChannels()
        {
            // Created outside the main window's lambda so that its message list can be passed as
            // messages.
            var bench = new Bench();
            ClearLogs();
            MainFormTests.WithMainForm((main, bus) =>
            {
                using (bench.Peer = new CanPeer())
                {
                    MainFormTests.SelectOn(bench.Peer, main, 16, Serial);
                    using (bench.Device = new RegisterPeer(bench.Peer, Serial))
                    {
                        bench.Device.Registers[4001] = 80;
                        bench.Device.Nack.Add(4002);
                        MainFormTests.Click(main, "loggerToolStripButton");
                        bench.Form = Ui.Find<LoggerForm>();
                        // The open window keeps the computer from sleeping.
                        Assert.Equal(MainForm.ES_CONTINUOUS | MainForm.ES_SYSTEM_REQUIRED,
                                     MainForm.SetThreadExecutionState(MainForm.ES_CONTINUOUS | MainForm.ES_SYSTEM_REQUIRED));
                        try
                        {
                            bench.Start();
                            // Motor speed and Thrust (bits 0 and 1) at rate 100 on row 0, Motor temperature (bit 32) at rate 10 on row 1.
                            Assert.Equal(new[] { Setup(0, 100, 0x03, 0), Setup(1, 10, 0, 0x01) }, FastPackets(bench.Device.Other, 0x1FF0400, 2));
                            // Row 1's float arrives before any row 0 data, and this first packet
                            // yields no CSV line. Its 2.5 only shows up in the next line.
                            bench.Send(1, 1000, Bits(2.5f));
                            bench.Send(0, 2000, 7, unchecked((uint)-5));
                            // A row-1 update adds a line that carries the row-0 values forward:
                            // 3000,7,-5,-0.25.
                            bench.Send(1, 3000, Bits(-0.25f));
                            // Another tool sets register 20 of a device (serial 0x000123) to 99.
                            bench.Peer.SendFastPacket(0x09FF0340, new byte[] { 0x23, 0x01, 0x00, 0x02, 20, 0, 99, 0, 0, 0 });
                            bench.Send(0, 4000, 8, 6);
                            // Waits for the last packet, so that Stop cannot cut off the 4000
                            // line.
                            bench.Seen(4000);
                            bench.Click("loggingToolStripButton");

                            // Stopping sends one stop setup for each row that was started.
                            Assert.Equal(new[] { Setup(0, 0, 0, 0), Setup(1, 0, 0, 0) }, FastPackets(bench.Device.Other, 0x1FF0400, 2));
                        }
                        finally { bench.Form.Close(); }
                    }
                }
            }, messages: bench.Messages, userKey: "SAMPLE-SERVICE-KEY");

            string zip = Assert.Single(Zips());
            Assert.StartsWith("Sample Thruster Controller'SN" + Serial + "'Aurora'Trial'", Path.GetFileName(zip));
            Dictionary<string, string> files = ReadZip(zip);
            // Lines at 2000, 3000 and 4000, each holding the latest value of every column.
            Assert.Equal("Time,Motor speed,Thrust,Motor temperature\n2000,7,-5,2.5\n3000,7,-5,-0.25\n4000,8,6,-0.25\n",
                         files.Single(f => f.Key.EndsWith("_log.csv")).Value.Replace("\r", ""));
            string parameters = files.Single(f => f.Key.EndsWith("_parameters.txt")).Value;
            Assert.Contains("4001, Max thrust: 80 %", parameters);
            Assert.Contains("4002, Trim offset: Not available deg", parameters);
            // Serial 291 is the 0x000123 in that packet. Time 3000 is the last device time taken
            // before the set arrived.
            Assert.Contains("Time: 3000, Serial Number: 291, Message Type: Set Regster, Register: 20, Register value(U32): 99",
                            files.Single(f => f.Key.EndsWith("_register trace.txt")).Value);
            // The working Log folder is gone once the zip is written.
            Assert.False(Directory.Exists(DataFolder + "/Log"));
            Assert.Empty(bench.Messages);
        }

        [Fact]
        public void BusValuesPickedInTheTreeAreLogged() => OnBench(bench =>
        {
            // The tank, named with the instance it answered the window's start-up request with. Its
            // Level is checked by the logger's BusData default; Capacity and Status are picked here.
            TreeNode device = bench.Field<TreeView>("busListView").Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Tank SN66051 Bow Port", device.Text);
            TreeNode message = device.Nodes[0];
            // Only Level, checked by the BusData default, starts out checked.
            Assert.Equal(new[] { true, false, false }, message.Nodes.Cast<TreeNode>().Select(n => n.Checked));
            message.Nodes[1].Checked = true;
            message.Nodes[2].Checked = true;

            // The tank answers the logger's request for PGN 130816 with its serial number and source.
            bench.Start();
            bench.Send(0, 1000, 11);
            bench.Seen(0);
            // Level is bytes 1–2, so 200 * 0.5 - 10 = 90, and capacity is bytes 3–6, 0x05DC =
            // 1500. Status is (0 >> 4) | (0xC8 & 0x0F) << 4 = 128.
            bench.Peer.Send(0x09F21131, true, 0, 200, 0, 0xDC, 0x05, 0, 0, 0xFF); // level 200 * 0.5 - 10, capacity 1500
            bench.Send(0, 2000, 12);
            bench.Seen(2000);
            // 210 * 0.5 - 10 = 95, 0x0578 = 1400, and the low nibble of 0xD2 gives a Status of 2
            // << 4 = 32.
            bench.Peer.Send(0x09F21131, true, 0, 210, 0, 0x78, 0x05, 0, 0, 0xFF);
            bench.Send(0, 3000, 13);
            bench.Seen(3000);
            bench.Click("loggingToolStripButton");

            Dictionary<string, string> files = ReadZip(Assert.Single(Zips()));
            // Status is bits 4 to 11: the high nibble of byte 0 and the low nibble of byte 1.
            Assert.Equal("Time,Volt,Tank.66051.Level,Tank.66051.Capacity,Tank.66051.Status\n2000,12,90,1500,128\n3000,13,95,1400,32\n",
                         files.Single(f => f.Key.EndsWith("_log.csv")).Value.Replace("\r", ""));
            Assert.Empty(bench.Messages);
        }, tank: true);

        [Fact]
        public void LogEndsAfterFourSecondsWithoutData() => OnBench(bench =>
        {
            System.Threading.Thread stoppedOn = null;
            // Records the thread that changes the button text when logging stops on the timeout.
            bench.Field<ToolStripButton>("loggingToolStripButton").TextChanged += (s, e) => stoppedOn = System.Threading.Thread.CurrentThread;
            bench.Start();
            // The default setup has one row, so one setup packet is sent.
            Assert.Single(FastPackets(bench.Device.Other, 0x1FF0400, 1));
            bench.Send(0, 1000, 1);
            bench.Send(0, 2000, 2);
            bench.Seen(2000);
            DateTime last = DateTime.Now;

            // The timeout is checked a few seconds after the last data, so the message may take up
            // to 8 s to appear.
            Assert.True(Ui.Pump(() => bench.Messages.Count > 0, 8000), "no timeout message");
            // About 4 s after the last data, with room for timer and pump delays.
            Assert.InRange((DateTime.Now - last).TotalMilliseconds, 3500, 6000);
            Assert.Equal("Logging timeout error: Device connection lost", Assert.Single(bench.Messages));
            Assert.True(Ui.Pump(() => bench.Form.IsDisposed), "window not closed");
            Assert.Same(System.Threading.Thread.CurrentThread, stoppedOn); // the window thread
            // The data taken before the timeout is still saved.
            Assert.Contains("2000,2", ReadZip(Assert.Single(Zips())).Single(f => f.Key.EndsWith("_log.csv")).Value);
            // No stop frames: the device is taken as gone.
            Assert.Empty(FastPackets(bench.Device.Other, 0x1FF0400, 1, 1000));
        });

        [Fact]
        public void ClosingTheWindowWhileLoggingStopsTheDeviceAndSavesTheLog() => OnBench(bench =>
        {
            bench.Start();
            Assert.Single(FastPackets(bench.Device.Other, 0x1FF0400, 1));
            bench.Send(0, 1000, 5);
            bench.Send(0, 2000, 6);
            bench.Send(0, 3000, 7);
            bench.Seen(3000);

            // Form.Close runs the same path as the title bar button.
            bench.Form.Close(); // the title bar's close button

            // Closing while logging sends the stop setup for row 0.
            Assert.Equal(new[] { Setup(0, 0, 0, 0) }, FastPackets(bench.Device.Other, 0x1FF0400, 1));
            Assert.Equal("Time,Volt\n2000,6\n3000,7\n", ReadZip(Assert.Single(Zips())).Single(f => f.Key.EndsWith("_log.csv")).Value.Replace("\r", ""));
        });

        [Fact]
        public void AFullLogBufferStopsTheLoggerAndSavesTheLog() => OnBench(bench =>
        {
            bench.Start();
            bench.Send(0, 1000, 5);
            bench.Send(0, 2000, 6);
            bench.Seen(2000);
            // As after 500000 rows of log data.
            object log = bench.Field<object>("log_to_file");
            // Sets the private line counter to 500000 through reflection, so that the next line
            // reaches the buffer limit without sending that many packets.
            log.GetType().GetField("linenumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(log, 500000);

            bench.Send(0, 3000, 7);

            // The stop and save can take a while, hence the 20 s wait.
            Assert.True(Ui.Pump(() => bench.Messages.Count > 0, 20000), "logger not stopped");
            // The text starts with ": ", and the test expects it that way.
            Assert.Equal(": The log buffer is full, log is saved and logger is stopped", Assert.Single(bench.Messages));
            Assert.False(bench.Form.GetLoggerStarted());
            // Only the start is checked, since the line that hit the limit may or may not have
            // been written.
            Assert.StartsWith("Time,Volt\n2000,6\n", ReadZip(Assert.Single(Zips())).Single(f => f.Key.EndsWith("_log.csv")).Value.Replace("\r", ""));
        });

        [Fact]
        public void ChannelsBeyondTheBoxesAndBeyondOneRowOfARate() => OnBench(bench =>
        {
            // 22 channels at one rate fill row 0 and take two places of row 1.
            bench.Start();
            // Row 0 takes the first 20 channels, mask 0xFFFFF, and row 1 takes bits 20 and 21,
            // mask 0x300000. Three packets are awaited, so exactly two arriving also shows no
            // third row is set up.
            Assert.Equal(new[] { Setup(0, 100, 0xFFFFF, 0), Setup(1, 100, 0x300000, 0) }, FastPackets(bench.Device.Other, 0x1FF0400, 3, 2000));
            bench.Click("loggingToolStripButton");
            Assert.Equal(new[] { Setup(0, 0, 0, 0), Setup(1, 0, 0, 0) }, FastPackets(bench.Device.Other, 0x1FF0400, 2));
            Assert.Empty(bench.Messages);
        }, loggerContent: "<DorlavioLogger><Devices><DeviceInfo><DeviceType>33</DeviceType><DeviceName>Drive</DeviceName><Channels>"
            // One channel more than the window has boxes for.
            + string.Concat(Enumerable.Range(0, 82).Select(i => $"<ChannelInfo><ChName>C{i}</ChName><ChRate>100</ChRate><ChUnit>u</ChUnit>"
                + $"<ChDataType>uInt32</ChDataType><ChDataBitNr>{i}</ChDataBitNr></ChannelInfo>"))
            + "</Channels><DefaultSetups><DefaultSetupInfo><DefaultName>default</DefaultName><DefaultValues>"
            + string.Concat(Enumerable.Range(0, 22).Select(i => $"<Value>{i}</Value>")) + "</DefaultValues></DefaultSetupInfo></DefaultSetups>"
            + "</DeviceInfo></Devices></DorlavioLogger>");

        [Fact]
        public void ShowGraphOpensTheGraphOfTheLoggedChannels() => OnBench(bench =>
        {
            // The engine setup holds channels 0, 1 and 2: Speed, Trim and Temp.
            bench.Field<ComboBox>("defaultSetupBox").SelectedItem = "engine";
            // graphBox is public, so no reflection is needed to check it.
            bench.Form.graphBox.Checked = true;

            bench.Start();
            LoggerGraph graph = Ui.Find<LoggerGraph>();
            Assert.NotNull(graph);
            Func<string, object> field = name => typeof(LoggerGraph).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            // Paused before the first line is plotted (at 3000), then going on.
            ((ToolStripButton)field("pauseToolStripButton")).PerformClick();
            for (uint time = 1000; time <= 5000; time += 1000)
            {
                bench.Send(0, time, time, time);
                // The first packet shows 0s, as in Bench.Seen.
                bench.Seen(time == 1000 ? 0 : time);
                if (time == 3000)
                    ((ToolStripButton)field("pauseToolStripButton")).PerformClick();
            }

            // One curve per logged channel, in channel order.
            Assert.Equal(new[] { "Speed", "Trim", "Temp" }, ((ZedGraph.ZedGraphControl)field("zedGraphControl1")).GraphPane.CurveList.Select(c => c.Label.Text));
            Assert.Equal(3, ((ListView)field("valueListView")).Items.Count);
            Assert.Equal(3, ((Panel)field("checkBoxPanel")).Controls.Count);
            bench.Click("loggingToolStripButton");
            // Stopping the logger also closes its graph window.
            Assert.True(graph.IsDisposed);
        });

        [Fact]
        public void StoredDeviceConfigGivesTheRegistersReadAndTheConfigurationFile() => OnBench(bench =>
        {
            // Register 10 is a float register, so its word is the bit pattern of 1.5.
            bench.Device.Registers[10] = Bits(1.5f);
            bench.Device.Registers[11] = 1234;
            // The file the logger writes for this serial, written with its decimal value. Deleting
            // it first makes sure the assert reads a file written by this run.
            string configuration = DataFolder + "/Configuration/Config__SN" + Serial + ".json";
            File.Delete(configuration);

            bench.Start();
            bench.Click("loggingToolStripButton");

            JObject config = JObject.Parse(File.ReadAllText(configuration));
            Assert.Equal("Aurora", (string)config["metaInfo"]["boatName"]);
            // The registers come from the stored device configuration, with values read from the
            // device. Float 1.5 is parsed back from its bits.
            Assert.Equal(new[] { "10 Ratio 1.5", "11 Hours 1234" },
                         config["registers"].Select(r => r["registerNumber"] + " " + r["registerName"] + " " + r["value"]));
            Assert.Empty(bench.Messages);
        }, deviceConfig: "{\"header\":{\"deviceType\":33,\"deviceCoding\":255},\"registers\":["
                         + "{\"registerNumber\":10,\"registerName\":\"Ratio\",\"dataType\":\"float\",\"unit\":\"x\",\"value\":0},"
                         + "{\"registerNumber\":11,\"registerName\":\"Hours\",\"dataType\":\"uint32\",\"unit\":\"h\",\"value\":0}]}");

        [Fact]
        public void SaveAsExtractsTheLastLogIntoTheChosenFolder() => OnBench(bench =>
        {
            bench.Start();
            bench.Send(0, 1000, 5);
            bench.Send(0, 2000, 6);
            bench.Seen(2000);
            bench.Click("loggingToolStripButton");
            string target = Path.Combine(TestFiles.NewFolder(), "trial log");

            using (Ui.Answer<Form>(form =>
            {
                // Types the folder into the file name box and clicks Save.
                object dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // Reaches the save dialog object through the dialog form's private owner field,
                // then its private file name box and Save button.
                Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                ((ComboBox)field("fileNameComboBox")).Text = target;
                ((Button)field("openSaveButton")).PerformClick();
            }, "DialogForm"))
                bench.Click("saveToolStripButton");

            // Only the data logged before Stop is in the extracted CSV.
            Assert.Equal("Time,Volt\n2000,6\n", File.ReadAllText(Assert.Single(Directory.GetFiles(target, "*_log.csv"))).Replace("\r", ""));
            Assert.Empty(bench.Messages);
        });

        [Fact]
        public void UploadPutsTheLogsOnTheServer() => OnBench(bench =>
        {
            // A local SFTP server that ZipHandler's host, port and credentials point at.
            SupportTests.StartServer();
            bench.Start();
            bench.Click("loggingToolStripButton");
            string zip = Assert.Single(Zips());

            bench.Click("uploadToolStripButton");

            // An uploaded zip is removed from Logs.
            Assert.DoesNotContain(zip, Zips());
            using (var server = new SftpClient(ZipHandler.SftpHost, ZipHandler.SftpPort, ZipHandler.SftpUser, ZipHandler.SftpPassword))
            {
                server.Connect();
                // The remote folder is named after the profile's user.
                string uploaded = "/filer/Users/Tester/log data/" + Path.GetFileName(zip);
                Assert.True(server.Exists(uploaded));
                // Deleting the remote file keeps later runs from finding it.
                server.DeleteFile(uploaded);
            }
            Assert.Empty(bench.Messages);

            // With no Logs folder, the read parameter files go up; with the server down, the
            // window says so.
            string readLog = DataFolder + "/Read log/parameters-" + Guid.NewGuid().ToString("N") + ".txt";
            Directory.CreateDirectory(Path.GetDirectoryName(readLog));
            File.WriteAllText(readLog, "read");
            // Removing Logs makes the next upload send the files in Read log instead.
            Directory.Delete(DataFolder + "/Logs", true);
            bench.Click("uploadToolStripButton");
            // A parameter file that was uploaded is deleted locally.
            Assert.False(File.Exists(readLog));
            File.WriteAllText(readLog, "read");
            int port = ZipHandler.SftpPort;
            // Points ZipHandler at a port with nothing listening, so the upload fails. The finally
            // block restores the port for other tests.
            ZipHandler.SftpPort = SupportTests.ClosedPort();
            try { bench.Click("uploadToolStripButton"); }
            finally
            {
                ZipHandler.SftpPort = port;
                File.Delete(readLog);
            }
            // Only the failed upload gives a message; the two earlier uploads gave none.
            Assert.Equal(": Failed to upload check internet connection", Assert.Single(bench.Messages));
        });

        [Fact]
        public void StopWhileDataStreamsWithTheGraphOpen() => OnBench(bench =>
        {
            bench.Form.graphBox.Checked = true;
            bench.Start();
            uint t = 1000;
            // 80 packets 200 ms apart in device time, 2 ms apart in real time, to fill the graph.
            for (; t < 1000 + 200 * 80; t += 200)
            {
                bench.Send(0, t, t);
                System.Threading.Thread.Sleep(2);
            }
            bench.Seen(t - 200);
            bool streaming = true;
            // Keeps sending from another thread while Stop runs on the window thread.
            var thread = new System.Threading.Thread(() => { while (streaming) { bench.Send(0, t, t); t += 200; System.Threading.Thread.Sleep(2); } });
            thread.Start();
            System.Threading.Thread.Sleep(300);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            bench.Click("loggingToolStripButton");
            streaming = false;
            thread.Join();
            // Stop must finish within 10 s even while packets keep arriving.
            Assert.True(clock.ElapsedMilliseconds < 10000, "Stop took " + clock.ElapsedMilliseconds + " ms");
        });
    }
}
