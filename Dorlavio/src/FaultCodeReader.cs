using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// Reads the fault code banks 0 and 1 of one device (PGN 130825) and its counter registers
    /// (PGN 130819), shows them and saves them as a zip in the data folder's "Fault Codes" folder,
    /// which the upload sends.
    ///
    /// A 130825 reply is read like a 130819 reply: serial number (21 bits, bytes 0-2), message
    /// type in the low nibble of byte 3 (1 = ACK) with the bank in its high nibble, the entry
    /// number in bytes 4-5, then the entry's fields from byte 6 on, little-endian, in the order
    /// and types of the bank's FaultCodeStruct list. Any other reply type for the asked entry (a
    /// NACK) ends the bank.
    /// </summary>
    public partial class FaultCodeReader : Form
    {
        private const int REPLY_TIMEOUT = 50;       // ms, as ParameterReader's reply timer
        private const int MAX_MESSAGE_LOST = 5;     // requests sent before the device counts as silent

        private readonly FaultCodeDeviceInfo faultCodeDeviceInfo;
        private readonly List<FaultCodeInfo> faultCodeInfo;
        private readonly List<FaultInstanceInfo> faultInstanceInfo;
        private readonly List<FaultConditionInfo> faultConditionInfo;
        private readonly Device device;
        private readonly DorlavioUserProfileInfo userProfileInfo;
        private readonly List<Device> devices;
        private readonly string deviceName;
        private readonly uint serialNumber;

        private readonly ModuleQueue moduleQueue;
        private readonly CanHandleFastPacket fastPacketHandler;
        private Thread readThread;
        private volatile bool stopRead;

        private class FaultField
        {
            public string VarType;
            public string VarName;
            public string Designation;
        }

        private class ReadResult
        {
            public List<string[]> Bank0 = new List<string[]>();
            public List<string[]> Bank1 = new List<string[]>();
            public List<string[]> Counters = new List<string[]>();
            public StringBuilder Report = new StringBuilder();
            public DateTime StartTime;
            public string Error;
        }

        public FaultCodeReader(FaultCodeDeviceInfo faultCodeDeviceInfo, List<FaultCodeInfo> faultCodeInfo, List<FaultInstanceInfo> faultInstanceInfo, List<FaultConditionInfo> faultConditionInfo, Device device, DorlavioUserProfileInfo userProfileInfo, List<Device> devices, LoggerDeviceInfo loggerDeviceInfo)
        {
            InitializeComponent();

            this.faultCodeDeviceInfo = faultCodeDeviceInfo;
            this.faultCodeInfo = faultCodeInfo;
            this.faultInstanceInfo = faultInstanceInfo;
            this.faultConditionInfo = faultConditionInfo;
            this.device = device;
            this.userProfileInfo = userProfileInfo;
            this.devices = devices;
            this.serialNumber = device.SerialNumber.ToUInt32();
            // The logger's device name is the one the logs are named with; a device type without
            // a logger entry uses the fault code content's name.
            this.deviceName = loggerDeviceInfo != null ? loggerDeviceInfo.DeviceName : faultCodeDeviceInfo.name;

            Text = "Fault Code Reader - " + deviceName + " SN" + device.SerialNumber;

            moduleQueue = new ModuleQueue(new ConcurrentQueue<TCLightMsg>(), new List<uint>(), ModuleQueue.SingleQueueType_E.MODULE_SIN_QUEUE);
            moduleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130819);
            moduleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130825);
            fastPacketHandler = new CanHandleFastPacket();
        }

        private void FaultCodeReader_Shown(object sender, EventArgs e)
        {
            StartRead();
        }

        private void readToolStripButton_Click(object sender, EventArgs e)
        {
            StartRead();
        }

        private void FaultCodeReader_FormClosing(object sender, FormClosingEventArgs e)
        {
            stopRead = true;
        }

        private void StartRead()
        {
            if (readThread != null && readThread.IsAlive)
            {
                return;
            }

            FwVersionStruct layout = FindLayout();
            if (layout == null)
            {
                MessageBox.Show(this, "No fault code layout for firmware version " + device.FirmwareVersion, "Fault Code Reader");
                return;
            }

            List<FaultField> bank0 = new List<FaultField>();
            List<FaultField> bank1 = new List<FaultField>();
            if (layout.FaultCodeBank0 != null)
            {
                foreach (FaultCodeStructBank0 item in layout.FaultCodeBank0)
                {
                    bank0.Add(new FaultField { VarType = item.var_type, VarName = item.var_name, Designation = item.designation });
                }
            }
            if (layout.FaultCodeBank1 != null)
            {
                foreach (FaultCodeStructBank1 item in layout.FaultCodeBank1)
                {
                    bank1.Add(new FaultField { VarType = item.var_type, VarName = item.var_name, Designation = item.designation });
                }
            }
            SetColumns(bank0ListView, bank0);
            SetColumns(bank1ListView, bank1);
            bank0ListView.Items.Clear();
            bank1ListView.Items.Clear();
            counterListView.Items.Clear();

            readToolStripButton.Enabled = false;
            statusLabel.Text = "Reading fault codes...";
            stopRead = false;
            readThread = new Thread(() => ReadDevice(bank0, bank1));
            readThread.IsBackground = true;
            readThread.Name = "Fault Code Read Thread";
            readThread.Start();
        }

        /// <summary>
        /// The layout with the highest fwVersion not above the device's firmware version, taken as
        /// Major*1000+Minor as the device sends it; null when there is none.
        /// </summary>
        private FwVersionStruct FindLayout()
        {
            FwVersionStruct layout = null;
            int version = device.FirmwareVersion.getAsUInt16();
            if (faultCodeDeviceInfo.FwVersionItem != null)
            {
                foreach (FwVersionStruct item in faultCodeDeviceInfo.FwVersionItem)
                {
                    if (item.fw_version <= version && (layout == null || item.fw_version > layout.fw_version))
                    {
                        layout = item;
                    }
                }
            }
            return layout;
        }

        private static void SetColumns(ListView listView, List<FaultField> fields)
        {
            listView.Columns.Clear();
            listView.Columns.Add("Entry", 60);
            foreach (FaultField field in fields)
            {
                listView.Columns.Add(field.VarName, 150);
            }
        }

        /// <summary>
        /// Runs on its own thread: reads both banks and the counters, then hands the result to
        /// the window's thread.
        /// </summary>
        private void ReadDevice(List<FaultField> bank0, List<FaultField> bank1)
        {
            ReadResult result = new ReadResult();
            result.StartTime = DateTime.Now;
            WriteHeader(result.Report, result.StartTime);

            fastPacketHandler.SetPGNsToReceive(moduleQueue.PGNFilterFastPacket);
            moduleQueue.ClearFastPacketQueue();
            MessageSorter.AddModuleQueue(moduleQueue);
            try
            {
                result.Report.AppendLine("[FAULT CODES BANK 0]");
                if (!ReadBank(0, bank0, result.Bank0, result.Report))
                {
                    result.Error = "The device did not answer the fault code request";
                }
                else
                {
                    result.Report.AppendLine("");
                    result.Report.AppendLine("[FAULT CODES BANK 1]");
                    if (!ReadBank(1, bank1, result.Bank1, result.Report))
                    {
                        result.Error = "The device did not answer the fault code request";
                    }
                    else
                    {
                        result.Report.AppendLine("");
                        result.Report.AppendLine("[COUNTERS]");
                        ReadCounters(result.Counters, result.Report);
                    }
                }
            }
            catch (Exception ex)
            {
                result.Error = "Fault code read failed: " + ex.Message;
            }
            finally
            {
                MessageSorter.RemoveModuleQueue(moduleQueue);
            }

            if (stopRead)
            {
                return;
            }
            try
            {
                BeginInvoke(new Action(() => ShowResult(result)));
            }
            catch (InvalidOperationException)
            {
                // The window was closed meanwhile.
            }
        }

        /// <summary>
        /// Asks for entries 0, 1, 2... of the bank until the device NACKs one. False when the
        /// device does not answer.
        /// </summary>
        private bool ReadBank(byte bank, List<FaultField> fields, List<string[]> rows, StringBuilder report)
        {
            if (fields.Count == 0)
            {
                return true;
            }

            for (ushort entry = 0; ; entry++)
            {
                byte[] reply = Request(CanHandleFastPacket.PGN130825,
                    () => fastPacketHandler.SendFastPacketMessagePGN130825(serialNumber, entry, bank),
                    data => (data[3] & 0x0F) != 0 && (data[3] >> 4) == bank && (data[4] + (data[5] << 8)) == entry);
                if (reply == null)
                {
                    return false;
                }
                if ((reply[3] & 0x0F) != CanHandleFastPacket.MESSAGE_TYPE_ACK)
                {
                    return true;
                }

                string[] row = new string[fields.Count + 1];
                row[0] = entry.ToString();
                StringBuilder line = new StringBuilder("Entry " + entry + ":");
                int offset = 6;
                for (int i = 0; i < fields.Count; i++)
                {
                    long number;
                    string value = DecodeValue(reply, offset, fields[i].VarType, out number);
                    offset += FieldSize(fields[i].VarType);
                    string text = FaultText(fields[i].Designation, number);
                    row[i + 1] = text == null ? value : text + " (" + value + ")";
                    line.Append(" " + fields[i].VarName + ": " + row[i + 1] + (i < fields.Count - 1 ? "," : ""));
                }
                rows.Add(row);
                report.AppendLine(line.ToString());
            }
        }

        /// <summary>
        /// Reads each counter register with a 130819 request; a NACK or no answer shows "Not
        /// available", as ParameterReader logs it.
        /// </summary>
        private void ReadCounters(List<string[]> rows, StringBuilder report)
        {
            if (faultCodeDeviceInfo.CounterRegister == null)
            {
                return;
            }

            foreach (CounterRegister counter in faultCodeDeviceInfo.CounterRegister)
            {
                ushort register = (ushort)counter.register_number;
                byte[] reply = Request(CanHandleFastPacket.PGN130819,
                    () => fastPacketHandler.SendFastPacketMessagePGN130819(serialNumber, CanHandleFastPacket.MESSAGE_TYPE_REQUEST_REGISTER, register, 0),
                    data => (data[3] & 0x0F) != 0 && (data[4] + (data[5] << 8)) == register);
                if (stopRead)
                {
                    return;
                }

                string value = "Not available";
                if (reply != null && (reply[3] & 0x0F) == CanHandleFastPacket.MESSAGE_TYPE_ACK)
                {
                    long number;
                    value = DecodeValue(reply, 6, counter.var_type, out number);
                }
                rows.Add(new string[] { counter.register_number.ToString(), counter.register_name, value, counter.designation });
                report.AppendLine(counter.register_number + ", " + counter.register_name + ": " + value + " " + counter.designation);
            }
        }

        /// <summary>
        /// Sends the request and waits for the device's fast-packet reply with this PGN that is
        /// addressed from this device's serial number and that isReply accepts; the request is sent
        /// again when no reply comes in time. Null when the device does not answer.
        /// </summary>
        private byte[] Request(uint pgn, Action send, Func<byte[], bool> isReply)
        {
            for (int tries = 0; tries < MAX_MESSAGE_LOST && !stopRead; tries++)
            {
                send();
                DateTime end = DateTime.Now.AddMilliseconds(REPLY_TIMEOUT);
                while (DateTime.Now < end && !stopRead)
                {
                    TCLightMsg msg;
                    if (!moduleQueue.FastpacketDataQueue.TryDequeue(out msg))
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    CanHandleFastPacket.FastPacketData packet = fastPacketHandler.handleReceivedMsg(msg);
                    if (packet.packet_ok && (packet.ID & 0x1FFFF00) == pgn)
                    {
                        // The serial number is 21 bits: bytes 0 and 1 and the low 5 bits of byte 2.
                        uint serial = (uint)(packet.data[0] + (packet.data[1] << 8) + ((packet.data[2] & 0x1F) << 16));
                        if (serial == (serialNumber & 0x1FFFFF) && isReply(packet.data))
                        {
                            return packet.data;
                        }
                    }
                }
            }
            return null;
        }

        private static int FieldSize(string varType)
        {
            switch (varType?.ToLowerInvariant())
            {
                case "uint8":
                case "int8":
                    return 1;
                case "uint16":
                case "int16":
                    return 2;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// The little-endian value of the var_type at offset, as text, and as a whole number for
        /// the text lookups. Type names are matched without case (the files use "float" and
        /// "Float"); an unknown type is read as an unsigned 32-bit value, as ParameterReader does.
        /// </summary>
        private static string DecodeValue(byte[] data, int offset, string varType, out long number)
        {
            uint raw = 0;
            for (int i = 0; i < FieldSize(varType); i++)
            {
                raw |= (uint)data[offset + i] << (8 * i);
            }

            switch (varType?.ToLowerInvariant())
            {
                case "int8":
                    number = (sbyte)raw;
                    break;
                case "int16":
                    number = (short)raw;
                    break;
                case "int32":
                    number = (int)raw;
                    break;
                case "float":
                    float floatValue = BitConverter.ToSingle(BitConverter.GetBytes(raw), 0);
                    number = (long)floatValue;
                    return Convert.ToString(floatValue);
                default:
                    number = raw;
                    break;
            }
            return Convert.ToString(number);
        }

        /// <summary>
        /// The text that names a field's number: fields designated "FaultCode", "FaultInstance" or
        /// "FaultCondition" (the lists of faultCodeContent.xml) are looked up there; null for
        /// other fields and for numbers without a text.
        /// </summary>
        private string FaultText(string designation, long number)
        {
            switch (designation)
            {
                case "FaultCode":
                    return faultCodeInfo?.Find(info => info.number == number)?.text;
                case "FaultInstance":
                    return faultInstanceInfo?.Find(info => info.number == number)?.text;
                case "FaultCondition":
                    return faultConditionInfo?.Find(info => info.number == number)?.text;
                default:
                    return null;
            }
        }

        private void WriteHeader(StringBuilder report, DateTime startTime)
        {
            string productNameString = string.Join("", device.ProductNameString);
            string serialNumberString = string.Join("", device.SerialNumberString);
            if (string.IsNullOrWhiteSpace(serialNumberString))
            {
                serialNumberString = "-";
            }

            report.AppendLine(String.Format("S-Link Programmer Version {0}", typeof(FaultCodeReader).Assembly.GetName().Version));
            report.AppendLine("");
            report.AppendLine("[INFO]");
            report.AppendLine("Date / Time: " + startTime.ToString());
            report.AppendLine("Company: " + userProfileInfo.GetCompany());
            report.AppendLine("User: " + userProfileInfo.GetUser());
            report.AppendLine("");
            report.AppendLine("[DEVICE]");
            report.AppendLine("Type: " + deviceName);
            report.AppendLine("Device Name: " + productNameString);
            report.AppendLine(String.Format("S-Link SNR: {0}", device.SerialNumber));
            report.AppendLine("Product SNR: " + serialNumberString);
            report.AppendLine(String.Format("FW: {0}", device.FirmwareVersion));
            report.AppendLine(String.Format("HW: {0}", device.HardwareRevision));
            report.AppendLine(String.Format("BL: {0}", device.BootloaderVersion));
            report.AppendLine("");
        }

        private void ShowResult(ReadResult result)
        {
            if (IsDisposed)
            {
                return;
            }

            AddRows(bank0ListView, result.Bank0);
            AddRows(bank1ListView, result.Bank1);
            AddRows(counterListView, result.Counters);
            readToolStripButton.Enabled = true;

            if (result.Error != null)
            {
                statusLabel.Text = result.Error;
                MessageBox.Show(this, result.Error, "Fault Code Reader");
                return;
            }

            try
            {
                statusLabel.Text = "Saved " + Save(result);
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Fault codes not saved";
                MessageBox.Show(this, "Could not save the fault codes: " + ex.Message, "Fault Code Reader");
            }
        }

        private static void AddRows(ListView listView, List<string[]> rows)
        {
            foreach (string[] row in rows)
            {
                listView.Items.Add(new ListViewItem(row));
            }
        }

        /// <summary>
        /// Writes the report and the bus's S-Link devices into a temporary "Fault Code" folder
        /// and zips it into "Fault Codes" the way LogToFile zips "Log" into "Logs". Returns the
        /// zip's name.
        /// </summary>
        private string Save(ReadResult result)
        {
            string dataPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString();
            string tempPath = dataPath + "\\Fault Code\\";
            string storePath = dataPath + "\\Fault Codes\\";
            string timeString = result.StartTime.Day + "." + LoggerForm.MontNumToString(result.StartTime.Month) + "." + result.StartTime.Year
                + " " + result.StartTime.ToString("HH.mm.ss");
            string fileName = String.Format("{0}_SN{1}_{2}_faultcodes", deviceName, device.SerialNumber, timeString);

            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }
            Directory.CreateDirectory(tempPath);
            Directory.CreateDirectory(storePath);

            File.WriteAllText(tempPath + fileName + ".txt", result.Report.ToString());
            if (devices != null)
            {
                new StoreSlinkDevices().Store(devices, null, tempPath);
            }

            ZipHandler.CreateZip(storePath + fileName + ".zip", "ZIP_PASSWORD_PLACEHOLDER", tempPath);
            Directory.Delete(tempPath, true);
            return fileName + ".zip";
        }
    }
}
