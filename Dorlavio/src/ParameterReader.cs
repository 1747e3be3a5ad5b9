/*
 * Reads a list of device registers one at a time over CAN fast packets and writes their values
 * into a text report and, when a stored configuration drives the read, into a JSON configuration.
 * The constructors register a queue filtered to one PGN with MessageSorter. The second
 * SetupParameterReader overload starts the report and must run before any reply arrives, because
 * both reply paths append to its builder and fill the logged configuration. LoggerGetParameters
 * then sends one request per register and blocks. A ReadCan thread matches replies, and a timer
 * resends a register or gives up on it. StoreParameters writes the files at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WelsaVik;
using System.Timers;


namespace Dorlavio
{
    class ParameterReader
    {
        /// <summary>
        /// Static, so constructing another reader replaces the queue that every instance reads
        /// from.
        /// </summary>
        private static ModuleQueue ModuleQueue;
        /// <summary>
        /// Static holder for the message ReadCan takes from the queue.
        /// </summary>
        private static TCLightMsg msg;
        private static Thread _readCanThread;
        /// <summary>
        /// Each timeout adds one to nrOffMessagesLost, and a register is resent only while the
        /// count is below this. The count is cleared only when a run starts, so it totals timeouts
        /// across all registers of one run. After five lost replies, every later timeout skips its
        /// register without a resend.
        /// </summary>
        private const int MAX_MESSAGE_LOST = 5;  // #define MAX_MESSAGE_LOST 5
        /// <summary>
        /// Sends the register requests and assembles received fast-packet frames into whole
        /// messages.
        /// </summary>
        private CanHandleFastPacket fast_packet_handler;

        private string path;
        private string logPath;
        private string logFileName;

        // Set and read by the reading loop, ReadCan and the timer, each on its own thread.
        private volatile bool readNextParameter;
        private volatile bool readParameters;
        /// <summary>
        /// UTC time the current request went out; the timer compares it against its interval.
        /// </summary>
        private DateTime requestSent;

        /// <summary>
        /// Index of the next register to send; the request in flight is always at parameterIndex -
        /// 1.
        /// </summary>
        private int parameterIndex;
        private int nrOffMessagesLost;
        /// <summary>
        /// Register number of the outstanding request; a reply must carry this number to be
        /// accepted.
        /// </summary>
        private ushort currentParameterNumber;
        private int parameterListLength;
        /// <summary>
        /// Static, and replaced on each LoggerGetParameters call.
        /// </summary>
        private static System.Timers.Timer canReceiveTimer;
        private LoggerParameterProgressBar progressBar;
        private StreamWriter file;

        /// <summary>
        /// The constructor sets one of these two list sources and leaves the other null; every
        /// later branch picks its path by which one is set.
        /// </summary>
        private LoggerDeviceInfo logger_device_info;
        private DorlavioDeviceConfig storedDeviceConfig;
        /// <summary>
        /// Built from replies only when storedDeviceConfig is set, then saved as JSON.
        /// </summary>
        private DorlavioDeviceConfig loggedDeviceConfig;

        /// <summary>
        /// Target device; a reply's 21-bit serial field must equal it.
        /// </summary>
        private uint serial_number;
        /// <summary>
        /// Guards parameterIndex, readNextParameter, requestSent and the timer across the reading
        /// loop, the ReadCan thread and timer ticks.
        /// </summary>
        private Mutex mutexLock;
        /// <summary>
        /// Report text: the header from the second setup, then one line per register.
        /// </summary>
        private StringBuilder stringBuild;

        private Device _device;
        private string _filePath;
        private DateTime _pReadStartTime;

        public ParameterReader(LoggerDeviceInfo loggerDeviceInfo, UInt32 serial_number)
        {
            this.logger_device_info = loggerDeviceInfo;

            SetupParameterReader(serial_number);
        }

        public ParameterReader(DorlavioDeviceConfig deviceConfig, UInt32 serial_number)
        {
            this.storedDeviceConfig = deviceConfig;

            SetupParameterReader(serial_number);
        }

        /// <summary>
        /// Creates a single queue, adds the request PGN to its fast-packet filter, hands that same
        /// filter list to the handler, and registers the queue with MessageSorter so matching
        /// frames land in it. Only StopParameterReader removes it again.
        /// </summary>
        public void SetupParameterReader(UInt32 serial_number)
        {
            this.serial_number = serial_number;
            this.mutexLock = new Mutex();
            //Create Module Queue Class 
            ModuleQueue = new ModuleQueue(new ConcurrentQueue<TCLightMsg>(), new List<uint>(), ModuleQueue.SingleQueueType_E.MODULE_SIN_QUEUE);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130819);  //0x1FF0300 = 33489664;


            fast_packet_handler = new CanHandleFastPacket();
            fast_packet_handler.SetPGNsToReceive(ModuleQueue.PGNFilterFastPacket);

            MessageSorter.AddModuleQueue(ModuleQueue);
        }

        /// <summary>
        /// Blocks the caller until every register is answered or given up on. The timer is created
        /// disarmed, and the reader thread starts before the first request so that replies are
        /// consumed.
        /// </summary>
        public void LoggerGetParameters()
        {
            canReceiveTimer = new System.Timers.Timer();
            canReceiveTimer.Interval = 50;
            canReceiveTimer.Elapsed += OnTimedEvent;

            // Start Read Can 
            _readCanThread = new Thread(ReadCan);
            _readCanThread.IsBackground = true;
            _readCanThread.Name = "Read Can Thread";
            _readCanThread.Start();

            // If neither source is set, the length keeps its earlier value, 0 on a fresh reader,
            // and the loop ends on its first pass.
            if (logger_device_info != null)
            {
                parameterListLength = logger_device_info.ParameterInfo.Length;
            }
            else if (storedDeviceConfig != null)
            {
                parameterListLength = storedDeviceConfig.registers.Count;
            }

            // Steps once per request sent, resends included, so retries advance the bar too.
            progressBar = new LoggerParameterProgressBar();
            progressBar.SetLength(parameterListLength);
            progressBar.SetStep(1);
            progressBar.Show();

            readNextParameter = true;
            readParameters = true;
            nrOffMessagesLost = 0;
            parameterIndex = 0;
            // This loop waits on the calling thread, sleeping 1 ms a pass, until every register
            // has been sent and either answered or given up on. The ReadCan thread and the timer
            // hand control back by setting readNextParameter to true.
            while (readParameters)
            {
                Thread.Sleep(1);

                if (readNextParameter == true)
                {
                    if (parameterIndex < parameterListLength)
                    {
                        if (logger_device_info != null)
                        {
                            // The cast keeps the low 16 bits; a register number of 70000 would be
                            // requested as 4464.
                            this.currentParameterNumber = (UInt16)logger_device_info.ParameterInfo[parameterIndex].ParameterRegisterNumber;
                        }
                        else if (storedDeviceConfig != null)
                        {
                            this.currentParameterNumber = (UInt16)storedDeviceConfig.registers[parameterIndex].registerNumber.Value;
                        }
                        // Requests one register from the device with the given serial number; the
                        // reply arrives as an ACK on the queue.
                        fast_packet_handler.SendFastPacketMessagePGN130819(serial_number, CanHandleFastPacket.MESSAGE_TYPE_REQUEST_REGISTER, currentParameterNumber, 0);
                        // The index is advanced right after sending, so the reply handler and the
                        // timer both refer to the register in flight as parameterIndex - 1. The
                        // lock keeps them from acting on a request half armed.
                        mutexLock.WaitOne();
                        parameterIndex++;
                        readNextParameter = false;
                        canReceiveTimer.Enabled = true;
                        requestSent = DateTime.UtcNow;
                        mutexLock.ReleaseMutex();
                        progressBar.PerformStep();
                        // The bar is repainted here, as this thread's messages wait for the loop.
                        progressBar.Refresh();
                    }
                    else
                    {
                        // Reached only when a request was released and none remain, so the last
                        // register has been answered or written as not available.
                        readParameters = false;
                    }
                }
            }
            // The queue stays registered with MessageSorter here; StopParameterReader is the
            // method that removes it.
            _readCanThread.Abort();
            progressBar.Close();
        }

        

        /// <summary>
        /// Consumes messages only while a request is outstanding; otherwise they stay queued until
        /// a timeout clears them.
        /// </summary>
        private void ReadCan()
        {
            while (true)
            {
                if (!readNextParameter)
                {
                    if (ModuleQueue.FastpacketDataQueue.TryDequeue(out msg))
                    {
                        if (msg != null)
                        {
                            // Only packets that the handler marks packet_ok are parsed below.
                            CanHandleFastPacket.FastPacketData fast_packet_msg = fast_packet_handler.handleReceivedMsg(msg);
                            if (fast_packet_msg.packet_ok == true)
                            {
                                try
                                {
                                    // Bytes 0 and 1 and the low 5 bits of byte 2 form a 21-bit
                                    // serial, so 0x34, 0x12, 0xE5 gives 0x051234. The command is
                                    // the low nibble of byte 3. Bytes 4 and 5 give the register
                                    // number, so 0xA7, 0x0F gives 4007.
                                    int serial_number = fast_packet_msg.data[0] + (fast_packet_msg.data[1] << 8) + ((fast_packet_msg.data[2] & 0x1F) << 16);
                                    int command = fast_packet_msg.data[3] & 0x0F;
                                    int fast_packet_number = fast_packet_msg.data[4] + (fast_packet_msg.data[5] << 8);
                                    // Under the lock, so a timeout handled meanwhile, or the next
                                    // request, is seen and the reply is not logged twice or under
                                    // another register.
                                    mutexLock.WaitOne();
                                    // Accepts only an ACK from this device for the register in
                                    // flight, and only while that request is still open.
                                    if (!readNextParameter && command == CanHandleFastPacket.MESSAGE_TYPE_ACK && serial_number == this.serial_number && fast_packet_number == this.currentParameterNumber)
                                    {
                                        // Disarmed first, so a tick that fires during decoding
                                        // finds readNextParameter set afterwards and returns
                                        // without resending.
                                        canReceiveTimer.Enabled = false;
                                        try
                                        {
                                            if (storedDeviceConfig != null)
                                            {
                                                // If both sources were set, the stored config would
                                                // win here, whereas the reading loop checks
                                                // logger_device_info first.
                                                HandleParameterData(fast_packet_msg, storedDeviceConfig.registers[parameterIndex - 1]);
                                            }
                                            else if (logger_device_info != null)
                                            {
                                                HandleParameterData(fast_packet_msg, logger_device_info.ParameterInfo[parameterIndex - 1]);
                                            }
                                        }
                                        catch
                                        {
                                            // A decode failure still ends the request below, so no
                                            // line is written for that register and the next one
                                            // is sent.
                                            Console.WriteLine("Parameter read faild");
                                        }
                                        readNextParameter = true;
                                    }
                                    mutexLock.ReleaseMutex();
                                }
                                catch (Exception ex)
                                {
                                    // Reached if the payload is too short for the fields above.
                                    // That message is dropped, and the request stays open for the
                                    // timer.
                                    Console.WriteLine("parameter index out of range. Exception: {0}", ex);
                                }
                            }   // END fast_packet_msg.packet_ok == true
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects LoggerGetParameters to have run, since it creates the thread, timer and progress
        /// bar used here. Clearing readParameters ends the reading loop on its next pass.
        /// </summary>
        public void StopParameterReader()
        {
            _readCanThread.Abort();
            MessageSorter.RemoveModuleQueue(ModuleQueue);
            canReceiveTimer.Enabled = false;
            readParameters = false;
            progressBar.Close();
        }

        /// <summary>
        /// Records the device, the output path and the start time used in the file name, creates
        /// the logged configuration when a stored one drives the read, and writes the report
        /// header.
        /// </summary>
        public void SetupParameterReader(string boatName, string purpose, string localTime, Device device, DorlavioUserProfileInfo _userProfileInfo, string filePath)
        {
            this.mutexLock.WaitOne();

            this._device = device;
            this._filePath = filePath;

            this._pReadStartTime = DateTime.Now;

            // Joins the name pieces with no separator.
            string productNameString = string.Join("", _device.ProductNameString);
            string serialNumberString = string.Join("", _device.SerialNumberString);
            // A blank serial is shown as "-" in both the report and the JSON.
            if (string.IsNullOrEmpty(serialNumberString) || string.IsNullOrWhiteSpace(serialNumberString))
            {
                serialNumberString = "-";
            }

            if (storedDeviceConfig != null)
            {
                this.loggedDeviceConfig = new DorlavioDeviceConfig();
                // The entry assembly's version is stored as the program version.
                loggedDeviceConfig.metaInfo.sLinkProgrammerVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                loggedDeviceConfig.metaInfo.dateTime = localTime;
                loggedDeviceConfig.metaInfo.company = _userProfileInfo.GetCompany();
                loggedDeviceConfig.metaInfo.user = _userProfileInfo.GetUser();
                loggedDeviceConfig.metaInfo.purpose = purpose;
                loggedDeviceConfig.metaInfo.boatName = boatName;
                loggedDeviceConfig.header.deviceType = storedDeviceConfig.header.deviceType;
                loggedDeviceConfig.header.deviceCoding = (int)_device.DeviceOptions;
                loggedDeviceConfig.deviceData.deviceName = productNameString;
                loggedDeviceConfig.deviceData.slinkSerialNumber = _device.SerialNumber.ToString();
                loggedDeviceConfig.deviceData.productSerialNumber = serialNumberString;
                loggedDeviceConfig.deviceData.hwVersion = _device.HardwareRevision.ToString();
                loggedDeviceConfig.deviceData.fwVersion = _device.FirmwareVersion.ToString();
                loggedDeviceConfig.deviceData.blVersion = _device.BootloaderVersion.ToString();
            }

            // Setup LogFile
            stringBuild = new StringBuilder();
            stringBuild.AppendLine(String.Format("S-Link Programmer Version {0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Version));
            stringBuild.AppendLine("");
            stringBuild.AppendLine("[INFO]");
            stringBuild.AppendLine("Date / Time: " + localTime);
            stringBuild.AppendLine("Company: " + _userProfileInfo.GetCompany());
            stringBuild.AppendLine("User: " + _userProfileInfo.GetUser());
            stringBuild.AppendLine("Purpose: " + purpose);
            stringBuild.AppendLine("Boat Name: " + boatName);
            stringBuild.AppendLine("");
            stringBuild.AppendLine("[DEVICE]");
            // The logger source uses its own device name, and the stored-config path uses the
            // device's type.
            if (logger_device_info != null)
            {
                stringBuild.AppendLine("Type: " + logger_device_info.DeviceName);
            }
            else
            {
                stringBuild.AppendLine(String.Format("Type: {0}", _device.DeviceType));
            }
            stringBuild.AppendLine("Device Name: " + productNameString);
            stringBuild.AppendLine(String.Format("S-Link SNR: {0}", _device.SerialNumber));
            stringBuild.AppendLine("Product SNR: " + serialNumberString);
            stringBuild.AppendLine(String.Format("FW: {0}", _device.FirmwareVersion));
            stringBuild.AppendLine(String.Format("HW: {0}", _device.HardwareRevision));
            stringBuild.AppendLine(String.Format("BL: {0}", _device.BootloaderVersion));
            stringBuild.AppendLine("");
            stringBuild.AppendLine("[DEVICE PARAMETERS]");
            mutexLock.ReleaseMutex();
        }

        /// <summary>
        /// Call after LoggerGetParameters returns, because it writes whatever the builder holds at
        /// that moment.
        /// </summary>
        public void StoreParameters()
        {
            //////////////////////////////////////// Create Log ////////////////////////////////////////

            string productNameString;
            if (logger_device_info != null) {
                productNameString = this.logger_device_info.DeviceName;
            }
            else {
                productNameString = string.Join("", _device.ProductNameString);
            }
            // If GetParent returns null, the null-conditional yields null, string concatenation
            // treats it as empty, and _filePath is used alone. _filePath needs a trailing
            // separator, because the file name is appended directly.
            this.path = System.IO.Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + _filePath;
            // The name is product, serial and day, then month text from
            // LoggerForm.MontNumToString, year and time as HH.mm.ss. Reads in different seconds
            // therefore get separate files.
            this.logFileName = string.Format("{0}_SN{1}_{2}.", productNameString, _device.SerialNumber, _pReadStartTime.Day)
                                    + string.Format("{0}.{1} {2}_parameters.txt", LoggerForm.MontNumToString(_pReadStartTime.Month), _pReadStartTime.Year, _pReadStartTime.ToString("HH.mm.ss"));

            this.logPath = this.path + this.logFileName;

            if (!System.IO.Directory.Exists(this.path))
            {
                System.IO.Directory.CreateDirectory(this.path);
            }
            // Creates the file or overwrites one with the same name.
            using (StreamWriter file = new StreamWriter(this.logPath))
            {
                file.Write(stringBuild.ToString());
            }

            if (storedDeviceConfig != null)
            {
                // Store Log as JSON 
                string configPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Configuration\\";
                // The name carries no time, so each read of the same product and serial number
                // targets the same JSON path.
                string configFileName = String.Format("Config_{0}_SN{1}.json", productNameString, _device.SerialNumber);

                ConfigJsonManager.SaveJsonToFile(loggedDeviceConfig, configPath + configFileName);
            }
        }

        /// <summary>
        /// Bytes 6 to 9 form a little-endian 32-bit value, so 00 00 80 3F gives 0x3F800000. The sum
        /// is an int that goes negative when byte 9 is 0x80 or more, and in the default unchecked
        /// context the uint cast keeps the same 32 bits.
        /// </summary>
        private void HandleParameterData(CanHandleFastPacket.FastPacketData fast_packet_msg, Register register)
        {
            uint register_value = (uint)(fast_packet_msg.data[6] + (fast_packet_msg.data[7] << 8) + (fast_packet_msg.data[8] << 16) + (fast_packet_msg.data[9] << 24));
            string paramterRegisterValue;
            Register loggedRegister = new Register();
            // These type names are lower case. Any other name, including a differently cased one,
            // falls to the unsigned default.
            switch (register.dataType)
            {
                case "uint32":
                    paramterRegisterValue = Convert.ToString(register_value);
                    loggedRegister.value = register_value;
                    break;
                case "int32":
                    // Round-tripping through GetBytes reinterprets the bits, so 0xFFFFFFFF becomes
                    // -1.
                    int signedRegisterValue = BitConverter.ToInt32(BitConverter.GetBytes(register_value), 0);
                    loggedRegister.value = signedRegisterValue;
                    paramterRegisterValue = Convert.ToString(signedRegisterValue);
                    break;
                case "binary":
                    paramterRegisterValue = Convert.ToString(register_value);
                    loggedRegister.value = register_value;
                    break;
                case "float":
                    if (register.registerNumber == 4007)
                    {
                        Console.WriteLine("Got into this case");
                    }
                    // Same reinterpretation, so 0x3F800000 becomes 1.0.
                    float floatRegisterValue = BitConverter.ToSingle(BitConverter.GetBytes(register_value), 0);
                    loggedRegister.value = floatRegisterValue;
                    paramterRegisterValue = Convert.ToString(floatRegisterValue);
                    break;
                default:
                    paramterRegisterValue = Convert.ToString(register_value);
                    loggedRegister.value = register_value;
                    break;
            }

            loggedRegister.registerName = register.registerName;
            loggedRegister.registerNumber = register.registerNumber;
            loggedRegister.dataType = register.dataType;
            loggedRegister.unit = register.unit;

            // Requires the second setup overload to have run with a stored config; otherwise
            // loggedDeviceConfig is null.
            this.loggedDeviceConfig.registers.Add(loggedRegister);

            stringBuild.AppendLine(register.registerNumber + ", " + register.registerName + ": " + paramterRegisterValue + " " + register.unit);
        }

        /// <summary>
        /// Writes the report line only; this source has no JSON copy. Its type names are
        /// capitalised, so "uInt32" and "Int32" match here but "uint32" falls to the unsigned
        /// default.
        /// </summary>
        private void HandleParameterData(CanHandleFastPacket.FastPacketData fast_packet_msg, ParameterInfo parameterInfo)
        {
            UInt32 register_value = (UInt32)(fast_packet_msg.data[6] + (fast_packet_msg.data[7] << 8) + (fast_packet_msg.data[8] << 16) + (fast_packet_msg.data[9] << 24));
            string paramterRegisterValue;
            switch (parameterInfo.RegisterDataType)
            {
                case "uInt32":
                    paramterRegisterValue = Convert.ToString(register_value);
                    break;
                case "Int32":
                    paramterRegisterValue = Convert.ToString(BitConverter.ToInt32(BitConverter.GetBytes(register_value), 0));
                    break;
                case "Binary":
                    paramterRegisterValue = Convert.ToString(register_value);
                    break;
                case "Float":
                    paramterRegisterValue = Convert.ToString(BitConverter.ToSingle(BitConverter.GetBytes(register_value), 0));
                    break;
                default:
                    paramterRegisterValue = Convert.ToString(register_value);
                    break;
            }

            stringBuild.AppendLine(parameterInfo.ParameterRegisterNumber.ToString() + ", " + parameterInfo.ParameterName + ": " + paramterRegisterValue + " " + parameterInfo.RegisterUnit);
        }

        /// <summary>
        /// This runs on a timer thread when no matching reply arrives within 50 ms. The queue is
        /// cleared first, so late replies to the old request are not taken as answers to the
        /// resend. A tick that was already queued when a reply disarmed the timer, or when the
        /// next request armed it again, finds its request answered or under 50 ms old and is
        /// dropped.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            mutexLock.WaitOne();
            if (readNextParameter || DateTime.UtcNow - requestSent < TimeSpan.FromMilliseconds(canReceiveTimer.Interval))
            {
                mutexLock.ReleaseMutex();
                return;
            }
            ModuleQueue.ClearFastPacketQueue();
            canReceiveTimer.Enabled = false;
            // Counts every timeout of the run, not just those of this register.
            nrOffMessagesLost++;
            if (nrOffMessagesLost < MAX_MESSAGE_LOST)
            {
                readNextParameter = true;
                // Resends the same register: after register 2 was sent the index is 3, and
                // stepping back to 2 makes the loop send entry 2 again and return to 3.
                parameterIndex--;
            }
            else
            {
                // Gives up on this register. The index stays where it is, so the loop moves on to
                // the next entry, and the logged JSON gets no entry for it.
                if (storedDeviceConfig != null)
                {
                    stringBuild.AppendLine(storedDeviceConfig.registers[parameterIndex - 1].registerNumber + ", " + storedDeviceConfig.registers[parameterIndex - 1].registerName + ": Not available " + storedDeviceConfig.registers[parameterIndex - 1].unit);
                }
                else if (logger_device_info != null)
                {
                    stringBuild.AppendLine(logger_device_info.ParameterInfo[parameterIndex - 1].ParameterRegisterNumber + ", " + logger_device_info.ParameterInfo[parameterIndex - 1].ParameterName + ": Not available " + logger_device_info.ParameterInfo[parameterIndex - 1].RegisterUnit);

                }
                // Set after the line is written: after the last register the main loop ends and
                // writes the text out as soon as it sees this.
                readNextParameter = true;
            }
            mutexLock.ReleaseMutex();
        }
        /// <summary>
        /// Returns null until StoreParameters has built the name.
        /// </summary>
        public string getLogName()
        {
            return logFileName;
        }
    }
}
