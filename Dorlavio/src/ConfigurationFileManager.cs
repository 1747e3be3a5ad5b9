/*
 * Edits a device's register configuration and moves it between the grid, the device and JSON
 * files. ShowConfiguration keeps the registers list and the grid rows in the same order, so row i
 * belongs to registers[i]; reading, writing and saving all rely on this. Read and write run on a
 * worker task between StartExchange and EndExchange, and Exchange sends one request or set per
 * register and polls the module queue for the matching reply. Values the device reports or
 * acknowledges go into deviceValues, and writing uses them to skip registers that already hold the
 * configured value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Configure Device: shows the registers of a device configuration (the image file's one for
    /// the device, or one loaded from the Configuration folder), reads their values from the
    /// device and writes the configured values to it with PGN 130819, and saves and loads
    /// configurations as JSON. The Value column is the configuration; Device value is what the
    /// device last reported.
    /// </summary>
    public partial class ConfigurationFileManager : Form
    {
        /// <summary>
        /// Added to the module queue's fast-packet filter and passed to the packet handler, so that
        /// the queue collects the device's replies on this PGN.
        /// </summary>
        private const uint PGN130819_FILTER = 0x1FF0300;
        /// <summary>
        /// Each Exchange waits this long for a reply, so a register that never answers costs up to
        /// 3 × 250 = 750 ms when reading; writes try only once.
        /// </summary>
        private const int REPLY_TIMEOUT_MS = 250;
        private const int READ_TRIES = 3;

        private readonly Device device;
        private readonly DorlavioUserProfileInfo userProfileInfo;
        private readonly uint serialNumber;
        /// <summary>
        /// Sends the requests, and in Exchange reassembles received fast-packet messages into whole
        /// payloads.
        /// </summary>
        private readonly CanHandleFastPacket fastPacketHandler = new CanHandleFastPacket();
        /// <summary>
        /// Holds received fast-packet messages only while it is added to MessageSorter, between
        /// StartExchange and EndExchange.
        /// </summary>
        private readonly ModuleQueue moduleQueue;
        private readonly List<Register> registers = new List<Register>();
        // Raw 32-bit values the device reported or acknowledged, by register number.
        private readonly Dictionary<int, uint> deviceValues = new Dictionary<int, uint>();
        private readonly string configPath;

        public ConfigurationFileManager(DorlavioDeviceConfig deviceConfig, Device device, DorlavioUserProfileInfo userProfileInfo)
        {
            InitializeComponent();
            this.device = device;
            this.userProfileInfo = userProfileInfo;
            // Kept as uint both for sending and for matching the serial number in replies.
            this.serialNumber = device.SerialNumber.ToUInt32();
            // Application.LocalUserAppDataPath ends in a folder for the program version; taking
            // its parent makes the Configuration folder shared by all versions.
            this.configPath = Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Configuration");

            moduleQueue = new ModuleQueue(new ConcurrentQueue<TCLightMsg>(), new List<uint>(), ModuleQueue.SingleQueueType_E.MODULE_SIN_QUEUE);
            moduleQueue.PGNFilterFastPacket.Add(PGN130819_FILTER);

            deviceLabel.Text = String.Format("Device: {0}  type {1}  S-Link SNR {2}  coding {3}",
                string.Join("", device.ProductNameString), device.DeviceType, device.SerialNumber, device.DeviceOptions);

            ListConfigurationFiles();
            // The suggested name for Save; the time uses dots because colons are not allowed in
            // file names.
            fileComboBox.Text = String.Format("Config_{0}_SN{1}_{2}.json", string.Join("", device.ProductNameString), device.SerialNumber, DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"));

            if (deviceConfig != null)
            {
                ShowConfiguration(deviceConfig, "Configuration from the image file");
            }
            else
            {
                // A null configuration gives an empty grid, and SetBusy then leaves only Load
                // enabled.
                ShowConfiguration(null, "The image file holds no configuration for this device. Load a saved configuration.");
            }
        }

        private void ListConfigurationFiles()
        {
            // Lists bare file names; SelectedFilePath joins a name back to configPath.
            fileComboBox.Items.Clear();
            if (Directory.Exists(configPath))
            {
                foreach (string file in Directory.GetFiles(configPath, "*.json"))
                {
                    fileComboBox.Items.Add(Path.GetFileName(file));
                }
            }
        }

        private void ShowConfiguration(DorlavioDeviceConfig config, string source)
        {
            // deviceValues is kept, so a newly loaded configuration shows the values read earlier
            // for the same register numbers.
            registers.Clear();
            registerGridView.Rows.Clear();
            if (config != null)
            {
                foreach (Register register in config.registers)
                {
                    registers.Add(register);
                    // Device value and Status start empty, and a register without a value shows an
                    // empty Value cell.
                    int row = registerGridView.Rows.Add(register.registerNumber, register.registerName, register.dataType, register.unit,
                                                        "", register.value == null ? "" : Convert.ToString(register.value), "");
                    if (register.registerNumber.HasValue && deviceValues.ContainsKey(register.registerNumber.Value))
                    {
                        registerGridView.Rows[row].Cells[deviceValueColumn.Index].Value = FormatValue(register.dataType, deviceValues[register.registerNumber.Value]);
                    }
                }
            }
            sourceLabel.Text = source;
            // Sets the buttons for the new register count.
            SetBusy(false);
        }

        private void SetBusy(bool busy)
        {
            // Read, Write and Save need at least one register; Load only needs no exchange to be
            // running.
            readButton.Enabled = !busy && registers.Count > 0;
            writeButton.Enabled = !busy && registers.Count > 0;
            loadButton.Enabled = !busy;
            saveButton.Enabled = !busy && registers.Count > 0;
        }

        /// <summary>
        /// The value as ParameterReader shows it: the 32 bits read as the register's type.
        /// </summary>
        private static string FormatValue(string dataType, uint raw)
        {
            // Reinterprets the same 32 bits: raw 0xFFFFFFFF gives -1 as int32 and 4294967295 for
            // other types, and raw 0x3F800000 gives 1 as float.
            switch (dataType)
            {
                case "int32":
                    return Convert.ToString(BitConverter.ToInt32(BitConverter.GetBytes(raw), 0));
                case "float":
                    return Convert.ToString(BitConverter.ToSingle(BitConverter.GetBytes(raw), 0));
                default:
                    return Convert.ToString(raw);
            }
        }

        /// <summary>
        /// The typed value (uint, int or float, as Register.value holds it) of the text, or null
        /// when the text is no value of the register's type.
        /// </summary>
        private static object ParseValue(string dataType, string text)
        {
            // Parses with the current culture, so the decimal separator follows the user's locale;
            // types other than int32 and float parse as uint, which refuses "-1".
            switch (dataType)
            {
                case "int32":
                    int intValue;
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out intValue) ? (object)intValue : null;
                case "float":
                    float floatValue;
                    return float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out floatValue) ? (object)floatValue : null;
                default:
                    uint uintValue;
                    return uint.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out uintValue) ? (object)uintValue : null;
            }
        }

        /// <summary>
        /// Turns a parsed value back into the 32 bits that are sent and compared with deviceValues:
        /// 1.0f gives 0x3F800000, -5 gives 0xFFFFFFFB, and a uint stays as it is.
        /// </summary>
        private static uint RawValue(object value)
        {
            if (value is float)
            {
                return BitConverter.ToUInt32(BitConverter.GetBytes((float)value), 0);
            }
            if (value is int)
            {
                return unchecked((uint)(int)value);
            }
            return (uint)value;
        }

        /// <summary>
        /// Sends one PGN 130819 request or set for a register and waits for the device's reply
        /// about that register: the reply's payload, or null when none came in time.
        /// </summary>
        private byte[] Exchange(ushort messageType, ushort registerNumber, string dataType, uint value)
        {
            // Drops messages left from earlier exchanges, so a late reply about another register
            // is not taken for this one.
            moduleQueue.ClearFastPacketQueue();
            // A float set goes through the float sender, so the raw bits are turned back into the
            // float they stand for; every other case sends the raw value.
            if (messageType == CanHandleFastPacket.MESSAGE_TYPE_SET_REGISTER && dataType == "float")
            {
                fastPacketHandler.SendFastPacketMessageFloatPGN130819(serialNumber, messageType, registerNumber, BitConverter.ToSingle(BitConverter.GetBytes(value), 0));
            }
            else
            {
                fastPacketHandler.SendFastPacketMessagePGN130819(serialNumber, messageType, registerNumber, value);
            }

            // Polls with 1 ms sleeps until a matching reply arrives or 250 ms pass; null then
            // means no reply, and the caller decides whether to retry.
            DateTime end = DateTime.Now.AddMilliseconds(REPLY_TIMEOUT_MS);
            while (DateTime.Now < end)
            {
                TCLightMsg msg;
                if (!moduleQueue.FastpacketDataQueue.TryDequeue(out msg))
                {
                    Thread.Sleep(1);
                    continue;
                }
                CanHandleFastPacket.FastPacketData packet = fastPacketHandler.handleReceivedMsg(msg);
                // Skips incomplete packets and packets too short to hold the serial number,
                // command and register.
                if (!packet.packet_ok || packet.data.Length < 6)
                {
                    continue;
                }
                // The reply layout ParameterReader reads: 21-bit serial number, command in the
                // low nibble of byte 3, register number in bytes 4 and 5, value in bytes 6 to 9.
                uint replySerial = (uint)(packet.data[0] + (packet.data[1] << 8) + ((packet.data[2] & 0x1F) << 16));
                int command = packet.data[3] & 0x0F;
                int replyRegister = packet.data[4] + (packet.data[5] << 8);
                // Only the low 21 bits of the own serial number are compared: reply bytes 0x34,
                // 0x12, 0xE5 give 0x34 + 0x1200 + (0x05 << 16) = 0x051234. Requests and sets are
                // skipped, so only an answer about this register, such as an acknowledge or a
                // rejection, ends the wait.
                if (replySerial == (serialNumber & 0x1FFFFF) && replyRegister == registerNumber
                    && command != CanHandleFastPacket.MESSAGE_TYPE_REQUEST_REGISTER && command != CanHandleFastPacket.MESSAGE_TYPE_SET_REGISTER)
                {
                    return packet.data;
                }
            }
            return null;
        }

        /// <summary>
        /// Must run before any Exchange: the filter tells the handler which PGNs to reassemble, and
        /// adding the queue to MessageSorter lets received messages reach it.
        /// </summary>
        private void StartExchange()
        {
            SetBusy(true);
            fastPacketHandler.SetPGNsToReceive(moduleQueue.PGNFilterFastPacket);
            MessageSorter.AddModuleQueue(moduleQueue);
        }

        private void EndExchange()
        {
            // Called from finally, so the queue stops collecting messages even when the exchange
            // loop throws.
            MessageSorter.RemoveModuleQueue(moduleQueue);
        }

        private void SetRowText(int row, int column, string text)
        {
            // The worker task updates the grid through BeginInvoke, since the controls belong to
            // the UI thread.
            BeginInvoke(new Action(() => registerGridView.Rows[row].Cells[column].Value = text));
        }

        private void readButton_Click(object sender, EventArgs e)
        {
            // Copied so the task works on the registers that were shown when Read was pressed.
            List<Register> toRead = new List<Register>(registers);
            StartExchange();
            statusLabel.Text = "Reading...";
            Task.Run(() =>
            {
                int read = 0;
                try
                {
                    for (int i = 0; i < toRead.Count; i++)
                    {
                        Register register = toRead[i];
                        if (!register.registerNumber.HasValue)
                        {
                            continue;
                        }
                        byte[] reply = null;
                        // Sends up to three requests, each one waiting for its own reply.
                        for (int tries = 0; tries < READ_TRIES && reply == null; tries++)
                        {
                            reply = Exchange(CanHandleFastPacket.MESSAGE_TYPE_REQUEST_REGISTER, (ushort)register.registerNumber.Value, register.dataType, 0);
                        }
                        // Only an acknowledge of at least 10 bytes carries a value, stored
                        // little-endian in bytes 6 to 9; for example 0x10, 0x27, 0x00, 0x00 gives
                        // 10000.
                        if (reply != null && (reply[3] & 0x0F) == CanHandleFastPacket.MESSAGE_TYPE_ACK && reply.Length >= 10)
                        {
                            uint raw = (uint)(reply[6] + (reply[7] << 8) + (reply[8] << 16) + (reply[9] << 24));
                            deviceValues[register.registerNumber.Value] = raw;
                            SetRowText(i, deviceValueColumn.Index, FormatValue(register.dataType, raw));
                            SetRowText(i, statusColumn.Index, "");
                            read++;
                        }
                        else
                        {
                            // A failed read forgets the old device value, so a later Write sends
                            // this register again.
                            deviceValues.Remove(register.registerNumber.Value);
                            SetRowText(i, deviceValueColumn.Index, "Not available");
                            SetRowText(i, statusColumn.Index, reply == null ? "No reply" : ReplyText(reply));
                        }
                    }
                }
                finally
                {
                    EndExchange();
                }
                // Status and buttons are updated back on the UI thread once every register has
                // been tried.
                BeginInvoke(new Action(() =>
                {
                    statusLabel.Text = String.Format("Read {0} of {1} registers", read, toRead.Count);
                    SetBusy(false);
                }));
            });
        }

        private static string ReplyText(byte[] reply)
        {
            // Names the command in the low nibble of byte 3, used for rejected or unexpected
            // replies.
            switch (reply[3] & 0x0F)
            {
                case CanHandleFastPacket.MESSAGE_TYPE_ACK:
                    return "OK";
                case CanHandleFastPacket.MESSAGE_TYPE_NACK_REGISTER:
                    return "Register not supported";
                case CanHandleFastPacket.MESSAGE_TYPE_NACK_OUT_OF_RANGE:
                    return "Value out of range";
                default:
                    return "Unexpected reply";
            }
        }

        /// <summary>
        /// Writes every register whose configured value differs from the value the device last
        /// reported (all of them when it has not been read), and checks each by its reply.
        /// </summary>
        private void writeButton_Click(object sender, EventArgs e)
        {
            WelsaVik.ExceptionHandler.LogAction("Write Device Configuration");
            // Commits a cell that is still being edited, so its text is what gets written.
            registerGridView.EndEdit();
            var toWrite = new List<Tuple<int, Register, uint>>();
            var failed = new List<string>();
            for (int i = 0; i < registers.Count; i++)
            {
                Register register = registers[i];
                string text = Convert.ToString(registerGridView.Rows[i].Cells[valueColumn.Index].Value).Trim();
                // Registers without a number or with an empty value are left out and count neither
                // as written nor as failed.
                if (!register.registerNumber.HasValue || text == "")
                {
                    continue;
                }
                object value = ParseValue(register.dataType, text);
                if (value == null)
                {
                    registerGridView.Rows[i].Cells[statusColumn.Index].Value = "Invalid value";
                    failed.Add(register.registerNumber + ", " + register.registerName + ": invalid value");
                    continue;
                }
                uint raw = RawValue(value);
                uint deviceRaw;
                // For example, a value of 12 for a register the device reported as 12 is skipped,
                // while a register that was never read, or was read as 11, is written.
                if (!deviceValues.TryGetValue(register.registerNumber.Value, out deviceRaw) || deviceRaw != raw)
                {
                    toWrite.Add(Tuple.Create(i, register, raw));
                }
            }

            // The list is built from the grid on the UI thread before the task starts, so the task
            // never reads the controls.
            StartExchange();
            statusLabel.Text = "Writing...";
            Task.Run(() =>
            {
                int written = 0;
                try
                {
                    foreach (Tuple<int, Register, uint> item in toWrite)
                    {
                        Register register = item.Item2;
                        // A set is tried once, and its acknowledge is taken to mean the device now
                        // holds the value.
                        byte[] reply = Exchange(CanHandleFastPacket.MESSAGE_TYPE_SET_REGISTER, (ushort)register.registerNumber.Value, register.dataType, item.Item3);
                        if (reply != null && (reply[3] & 0x0F) == CanHandleFastPacket.MESSAGE_TYPE_ACK)
                        {
                            // Recording the written value makes the next Write skip this register.
                            deviceValues[register.registerNumber.Value] = item.Item3;
                            SetRowText(item.Item1, deviceValueColumn.Index, FormatValue(register.dataType, item.Item3));
                            SetRowText(item.Item1, statusColumn.Index, "Written");
                            written++;
                        }
                        else
                        {
                            string reason = reply == null ? "No reply" : ReplyText(reply);
                            SetRowText(item.Item1, statusColumn.Index, "Failed: " + reason);
                            failed.Add(register.registerNumber + ", " + register.registerName + ": " + reason);
                        }
                    }
                }
                finally
                {
                    EndExchange();
                }
                BeginInvoke(new Action(() =>
                {
                    statusLabel.Text = String.Format("Wrote {0} of {1} registers", written, toWrite.Count);
                    SetBusy(false);
                    // failed also holds invalid values found before the task started; with nothing
                    // to write and nothing invalid, the message reads "0 registers written."
                    if (failed.Count == 0)
                    {
                        MessageBox.Show(this, String.Format("{0} registers written.", written), "Configure Device", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(this, String.Format("{0} registers written, {1} failed:\r\n", written, failed.Count) + string.Join("\r\n", failed),
                                        "Configure Device", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }));
            });
        }

        private string SelectedFilePath()
        {
            string fileName = fileComboBox.Text.Trim();
            // Appends .json when it is missing, ignoring case: "cfg" becomes cfg.json and "A.JSON"
            // stays as it is; the file always lies in configPath.
            if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".json";
            }
            return Path.Combine(configPath, fileName);
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            string path = SelectedFilePath();
            DorlavioDeviceConfig config;
            try
            {
                // Any failure, such as a missing file or invalid JSON, is reported and leaves the
                // current configuration in the grid.
                config = JsonConvert.DeserializeObject<DorlavioDeviceConfig>(File.ReadAllText(path), new ConfigJsonManager());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not load " + Path.GetFileName(path) + ":\r\n" + ex.Message, "Configure Device", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            ShowConfiguration(config, "Configuration from " + Path.GetFileName(path));
            statusLabel.Text = "";
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Commits a cell that is still being edited before its text is read.
            registerGridView.EndEdit();
            DorlavioDeviceConfig config = new DorlavioDeviceConfig();
            config.metaInfo.sLinkProgrammerVersion = Application.ProductVersion;
            config.metaInfo.dateTime = DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss");
            config.metaInfo.company = userProfileInfo.GetCompany();
            config.metaInfo.user = userProfileInfo.GetUser();
            config.header.deviceType = device.DeviceType;
            config.header.deviceCoding = device.DeviceOptions;
            string serialNumberString = string.Join("", device.SerialNumberString);
            config.deviceData.deviceName = string.Join("", device.ProductNameString);
            config.deviceData.slinkSerialNumber = device.SerialNumber.ToString();
            // A blank product serial number is saved as "-".
            config.deviceData.productSerialNumber = string.IsNullOrWhiteSpace(serialNumberString) ? "-" : serialNumberString;
            config.deviceData.hwVersion = device.HardwareRevision.ToString();
            config.deviceData.fwVersion = device.FirmwareVersion.ToString();
            config.deviceData.blVersion = device.BootloaderVersion.ToString();

            for (int i = 0; i < registers.Count; i++)
            {
                string text = Convert.ToString(registerGridView.Rows[i].Cells[valueColumn.Index].Value).Trim();
                // An empty cell saves a null value, and the first value that does not parse aborts
                // the whole save before any file is written.
                object value = text == "" ? null : ParseValue(registers[i].dataType, text);
                if (text != "" && value == null)
                {
                    MessageBox.Show(this, String.Format("Register {0}, {1}: \"{2}\" is not a value of type {3}.", registers[i].registerNumber, registers[i].registerName, text, registers[i].dataType),
                                    "Configure Device", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                // Saves a copy of each register with the typed value taken from the grid, not the
                // value it was loaded with.
                config.registers.Add(new Register
                {
                    registerNumber = registers[i].registerNumber,
                    registerName = registers[i].registerName,
                    dataType = registers[i].dataType,
                    unit = registers[i].unit,
                    value = value
                });
            }

            string path = SelectedFilePath();
            try
            {
                ConfigJsonManager.SaveJsonToFile(config, path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not save " + Path.GetFileName(path) + ":\r\n" + ex.Message, "Configure Device", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Refreshes the list so the new file can be picked for Load, and shows its name with
            // the .json ending.
            ListConfigurationFiles();
            fileComboBox.Text = Path.GetFileName(path);
            statusLabel.Text = "Saved " + Path.GetFileName(path);
        }
    }
}
