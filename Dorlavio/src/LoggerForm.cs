/*
 * Runs the window for a bus-connected data logger: the user picks logger channels and decoded bus
 * values, starts and stops a recording, reads parameters, uploads files and extracts the newest
 * archive. The constructor runs the logger loop Go for a short time to collect instance replies
 * that label the devices, then builds the value tree. readButton_Click toggles recording. On start
 * it groups checked channels into up to four rate rows, turns checked tree nodes into filters,
 * attaches ModuleQueue to MessageSorter and starts Go on a background thread, which drains the
 * queues, decodes fields and feeds LogToFile. Stopping clears the shared loggingStarted flag and
 * waits for Go before saving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using BusLogger;
using ICSharpCode.SharpZipLib.Zip;
using WelsaVik;
using Application = System.Windows.Forms.Application;
using Timer = System.Timers.Timer;

namespace Dorlavio
{
    public class LoggerForm : Form
    {
        /// <summary>
        /// Windows API call that tells the system which power states the calling thread needs. With
        /// ES_CONTINUOUS in the flags, the request stays in force for that thread until the thread
        /// changes it again or ends; nothing in this class changes it again.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        public static extern uint SetThreadExecutionState([In] uint esFlags);

        /// <summary>
        /// Flag values for SetThreadExecutionState. They are combined with bitwise OR, and the
        /// constructor uses ES_CONTINUOUS, ES_SYSTEM_REQUIRED and ES_DISPLAY_REQUIRED.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_USER_PRESENT = 0x00000004;

        /// <summary>
        /// Holds one box and one unit label per logger channel, indexed by channel number.
        /// init_logger_view fills at most indexes 0 to 80, so later slots stay null, and every loop
        /// over check_box tests for null before using a slot.
        /// </summary>
        private readonly CheckBox[] check_box = new CheckBox[128];
        private readonly Label[] checkBox_label = new Label[128];
        /// <summary>
        /// Channel descriptions copied from the device info for each channel that got a box.
        /// </summary>
        private readonly ChannelInfo[] channel_info = new ChannelInfo[128];
        /// <summary>
        /// Channel grouping sent to the device. Each of the four rows is one rate group: column 0
        /// holds the rate and columns 1 to 20 hold channel numbers, with -1 marking an empty row or
        /// slot. The row index is also the group number sent in PGN130820 and the key that
        /// SetPGNLength uses.
        /// </summary>
        private readonly int[,] data_log_2darray = new int[4, 21];
        public CheckBox graphBox = new CheckBox();
        /// <summary>
        /// Sends a heartbeat on every tick; HartbeatEvent sets the interval after the first tick.
        /// </summary>
        private readonly Timer hartbeatTimer = new Timer();
        private MainForm main_form;
        private LoggerDeviceInfo logger_device_info;
        /// <summary>
        /// Device configuration passed to the constructor. When it is set, parameter reading builds
        /// its reader from it instead of from the device's ParameterInfo.
        /// </summary>
        private readonly DorlavioDeviceConfig storedDeviceConfig;
        private Device device;
        private DorlavioUserProfileInfo userProfileInfo;
        private ParameterReader loggerParameterRead;
        private Thread loggerThread;
        private string boatName;
        private string purpose;
        /// <summary>
        /// Device serial as a number. It is sent in every PGN130820 configuration message and given
        /// to the parameter reader and the register trace.
        /// </summary>
        private uint serial_number;
        /// <summary>
        /// Keeps Go's loop running. The window thread writes it and the logger thread reads it.
        /// Each stop path (the constructor probe, Stop and the stop branch of readButton_Click)
        /// ends the loop by clearing it.
        /// </summary>
        private bool loggingStarted;
        /// <summary>
        /// While this is true, Go records every PGN130816 reply in busDevicesInstance. Only the
        /// constructor sets it, for its short probe run.
        /// </summary>
        private bool getInstance;
        /// <summary>
        /// Set by the watchdog before it stops a recording, so the stop path shows a
        /// connection-lost message instead of sending stop messages to the device. It is cleared
        /// once the message is shown.
        /// </summary>
        private bool timeout;
        /// <summary>
        /// Highest filled column of rate rows 0 to 3. SetPGNLength sets these values and
        /// GetPGNLength returns them.
        /// </summary>
        private int PGN130821_length;
        private int PGN130822_length;
        private int PGN130823_length;
        private int PGN130824_length;
        /// <summary>
        /// Sends the request, heartbeat and configuration messages, and reassembles fast packets
        /// for Go.
        /// </summary>
        private CanHandleFastPacket fast_packet_handler;
        private TCLightMsg singlePacketMsg;
        private TCLightMsg fastPacketMsg;
        private LogToFile log_to_file;
        /// <summary>
        /// Watchdog that fires after 4 s without logger data. The field is static, so all windows
        /// of this class share it, and each constructor replaces the timer stored in it.
        /// </summary>
        private static Timer canReceiveTimer;
        /// <summary>
        /// Devices given to the constructor. When a recording starts, they are written to the log
        /// folder together with the instance list.
        /// </summary>
        private readonly List<Device> sLinkDevices;
        /// <summary>
        /// Device list behind the value tree. For users with device control access it also holds a
        /// placeholder entry.
        /// </summary>
        private List<BusDevices> busDevices;
        private BusValuesList busLogger;
        /// <summary>
        /// Holds one entry per checked value node. Go matches incoming messages against it and
        /// SetPGNFilters takes its PGNs. It is cleared after each recording and after a failed
        /// setup.
        /// </summary>
        private List<BusDeviceLoggingFilter> busDeviceFilter;
        /// <summary>
        /// Serial and instance pairs taken from the PGN130816 replies that Go handles during the
        /// constructor probe.
        /// </summary>
        private List<BusDevicesInstance> busDevicesInstance;

        /// <summary>
        /// Register access trace for PGN130819. It is created for each recording and saved when the
        /// recording stops; Go skips tracing while it is null.
        /// </summary>
        private PGN130819RegisterReadWrite registerWriteReadTracing;

        /// <summary>
        /// Last logger time taken from a data PGN. Go uses it as the timestamp of register trace
        /// entries.
        /// </summary>
        private uint time = 0;

        /// <summary>
        /// True while Go's loop runs. The stop path polls it after joining the thread.
        /// </summary>
        private bool logIsRunning = false;

        /// <summary>
        /// Created in Go and started only by the stop path, so the elapsed time printed at loop
        /// exit runs from the stop request to the end of the loop.
        /// </summary>
        private Stopwatch debugStopWatch;

        /// <summary>
        /// Holds the queues that Go drains and the PGN lists that SetPGNFilters fills;
        /// MessageSorter feeds it only while it is attached.
        /// </summary>
        private ModuleQueue ModuleQueue;

        private IContainer components = null;
        private ComboBox defaultSetupBox;
        private Label timeLabel;
        private Label defaultLabel;
        private ToolStrip toolStrip1;
        private ToolStripButton loggingToolStripButton;
        private ToolStripButton parameterToolStripButton;
        private ToolStripPanel BottomToolStripPanel;
        private ToolStripPanel TopToolStripPanel;
        private ToolStripPanel RightToolStripPanel;
        private ToolStripPanel LeftToolStripPanel;
        private ToolStripContentPanel ContentPanel;
        private ToolStripButton uploadToolStripButton;
        private ToolStripButton saveToolStripButton;
        private ToolStripButton showGraphtoolStripButton;
        private TreeView busListView;
        private Label busDataLable;
        private PictureBox pictureBox1;
        private Label storeSuccessLabel;
        private Label logTimeNumber;
        private Panel durationPanel;
        private Panel panel2;

        public LoggerForm()
        {
        }

        /// <summary>
        /// Builds the window, keeps the display and system awake, probes the bus for device
        /// instances and builds the value tree from _sLinkDevices. A non-null config replaces the
        /// device's parameter definitions when parameters are read.
        /// </summary>
        public LoggerForm(MainForm main_form, LoggerDeviceInfo _logger_device_info, Device _device,
                          DorlavioUserProfileInfo _userProfileInfo, List<Device> _sLinkDevices,
                          DorlavioDeviceConfig config = null)
        {
            // Creates the designer controls first. init_logger_view places boxes relative to
            // panel2, and LoggerForm_FormClosing gets subscribed here, ahead of LoggerForm_Closing
            // below.
            InitializeComponent();

            //DisableEnvironmentalPower sleepLock
            SetThreadExecutionState(ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED | ES_CONTINUOUS);

            // This closing handler runs after LoggerForm_FormClosing, which InitializeComponent
            // subscribed earlier.
            FormClosing += LoggerForm_Closing;

            // Store main_form and device_info structure
            this.main_form = main_form;
            userProfileInfo = _userProfileInfo;
            device = _device;
            // The serial is converted once and reused for every configuration message and reader.
            serial_number = _device.SerialNumber.ToUInt32();
            logger_device_info = _logger_device_info;

            // Save As stays hidden until a recording has stopped for a user with graph access.
            saveToolStripButton.Visible = false;

            boatName = "";
            purpose = "";
            storedDeviceConfig = config;

            // The duration panel is shown only while a recording runs.
            setLogTimerVisible(false);

            // Setup fast packet handler
            fast_packet_handler = new CanHandleFastPacket();

            // Created before the probe run, because Go resets its logger time as its first work on
            // the log.
            log_to_file = new LogToFile(logger_device_info, this, device);
            // One queue container is kept for the lifetime of the form; it is attached to and
            // detached from MessageSorter for each run.
            ModuleQueue = new ModuleQueue(new ConcurrentQueue<TCLightMsg>(), new ConcurrentQueue<TCLightMsg>(),
                                          new List<uint>(), new List<uint>());

            // Builds the channel boxes and selects the default preset, which checks that preset's
            // channels through defaultSetupBox_SelectedIndexChanged.
            init_logger_view();

            canReceiveTimer = new Timer();

            // Go turns this timer on at each loop pass and off whenever logger data arrives, so
            // the 4000 ms countdown restarts with each data packet.
            canReceiveTimer.Interval = 4000;
            canReceiveTimer.Elapsed += OnTimedEvent;
            // The timeout stops the log and closes the window, so it runs on the window thread.
            canReceiveTimer.SynchronizingObject = this;

            // The first tick comes after 1 ms, so the first heartbeat goes out almost at once;
            // HartbeatEvent then raises the interval to 2000 ms.
            hartbeatTimer.Elapsed += HartbeatEvent;
            hartbeatTimer.Interval = 1;
            hartbeatTimer.Enabled = true;

            loggingStarted = false;
            busDeviceFilter = new List<BusDeviceLoggingFilter>();
            busDevicesInstance = new List<BusDevicesInstance>();

            sLinkDevices = new List<Device>();

            // Go runs for about 100 ms with getInstance set, so instance replies it handles in
            // that window are added to busDevicesInstance. The device loop below reads that list
            // to label each device's position, once Go has ended. Clearing both flags afterwards
            // ends the loop in Go, which detaches the queue again.
            SetPGNFilters();
            MessageSorter.AddModuleQueue(ModuleQueue);
            loggingStarted = true;
            getInstance = true;
            loggerThread = new Thread(Go);
            loggerThread.IsBackground = true;
            loggerThread.Name = "Logger Thread";
            loggerThread.Start();
            // The 100 ms pause is the whole probe window. Replies that Go handles after
            // getInstance is cleared are not recorded.
            Thread.Sleep(100);
            loggingStarted = false;
            getInstance = false;
            // Join has no timeout here, so construction blocks until the loop has ended and has
            // detached the queue.
            loggerThread.Join();
            // Go enabled the watchdog during the probe; turning it off keeps it from closing the
            // window before any recording starts.
            canReceiveTimer.Enabled = false;

            busDevices = new List<BusDevices>();
            // Adds one BusDevices entry per given device, in the order given, and also copies each
            // device into sLinkDevices.
            for (var c = 0; c < _sLinkDevices.Count; c++)
            {
                var device = _sLinkDevices[c];

                sLinkDevices.Add(device);
                var busDevice = new BusDevices
                {
                    type = device.DeviceType,
                    SerialNumber = device.SerialNumber.ToUInt32(),
                    fwVersion = device.FirmwareVersion.ToString(),
                    hwVersion = device.HardwareRevision.ToString()
                };
                // Every instance record with this serial is applied in turn, so when a device
                // replied more than once, the last reply decides the label. Instance values come
                // from the low four bits of the reply, so values 7 to 15 also give "-". Example: a
                // device that reports instance 3 is labeled Bow Starboard.
                foreach (var devicesInstance in busDevicesInstance)
                    if (devicesInstance.SerialNumber == device.SerialNumber.ToUInt32())
                    {
                        if (devicesInstance.instance == 0) busDevice.instance = "-";
                        else if (devicesInstance.instance == 1) busDevice.instance = "Bow Port";
                        else if (devicesInstance.instance == 2) busDevice.instance = "Stern Port";
                        else if (devicesInstance.instance == 3) busDevice.instance = "Bow Starboard";
                        else if (devicesInstance.instance == 4) busDevice.instance = "Stern Starboard";
                        else if (devicesInstance.instance == 5) busDevice.instance = "Port";
                        else if (devicesInstance.instance == 6) busDevice.instance = "Starboard";
                        else busDevice.instance = "-";
                    }

                busDevices.Add(busDevice);
            }

            // Users with device control access get an extra placeholder device with type 255,
            // serial 0 and blank version and instance text.
            if (userProfileInfo.IsDeviceControlAccess())
            {
                var busDevice = new BusDevices
                {
                    type = 255,
                    SerialNumber = 0,
                    fwVersion = " ",
                    hwVersion = " ",
                    instance = " "
                };
                busDevices.Add(busDevice);
            }


            busLogger = new BusValuesList(busDevices);
            // If building the tree throws, the tree and its label are hidden. No bus value can
            // then be checked, and a recording logs only logger channels.
            try
            {
                var busTree = busLogger.setupTreeView(_logger_device_info);
                setupTreeView(busTree, busListView);
            }
            catch (Exception ex)
            {
                // If something failed here, hide the tree view data logging part of the GUI
                busListView.Hide();
                busDataLable.Hide();
                Console.WriteLine("Setup treeview failed: " + ex);
            }

            // A left click then spreads a node's checked state to the nodes below it.
            busListView.MouseUp += busListViewMouseUp;
        }

        /// <summary>
        /// Logger loop that runs on its own background thread. It first sends the ISO request and
        /// resets the log time. While loggingStarted is true, each pass drains all single-packet
        /// messages and then all fast-packet messages. Single packets, and fast packets of other
        /// PGNs, are decoded through busDeviceFilter. PGN130821 to 130824 carry logger channel
        /// words, PGN130819 feeds the register trace, and PGN130816 updates filter addresses and
        /// instances. On exit it detaches ModuleQueue and clears logIsRunning.
        /// </summary>
        private void Go()
        {
            time = 0;

            //Request all logger device to start sending PGNs
            fast_packet_handler.SendISORequest();

            debugStopWatch = new Stopwatch();

            log_to_file.reset_logger_time();

            CanHandleFastPacket.FastPacketData fastpacket_data;
            uint[]                             data;
            // SpinOnce between passes spins for a short time at first and yields the processor as
            // its count grows, so an idle loop does not hold a core.
            var                                spin = new SpinWait();
            logIsRunning = true;

            // firstPGN and startTime track the first logger time seen in this run; see the data
            // branch below.
            var firstPGN = true;

            uint startTime = 0;
            {
                while (loggingStarted)
                {
                    // Each pass turns the watchdog back on after a data branch has turned it off.
                    // Re-enabling restarts the full 4 s, so the watchdog fires only after 4 s with
                    // no logger data.
                    if (!canReceiveTimer.Enabled) canReceiveTimer.Enabled = true;

                    while (ModuleQueue.SinglePacketQueue.TryDequeue(out singlePacketMsg))
                    {
                        if (singlePacketMsg != null)
                        {
                            // The source address is the low byte of the 29-bit CAN ID. Masking
                            // with 0x1FFFF00 keeps bits 8 to 24 and drops both the source byte and
                            // the priority bits. Example: ID 0x09F20123 gives source 0x23 and
                            // pgnID 0x1F20100.
                            singlePacketMsg.sourceAddress = singlePacketMsg.ID & 0xFF;
                            var pgnID = singlePacketMsg.ID & 0x1FFFF00;
                            Console.WriteLine(" ID_type: {0:X}", pgnID);
                            // Every filter is tested, so one message can produce several logged
                            // values.
                            foreach (var filter in busDeviceFilter)
                            {
                                // For a non-NMEA filter, this one masked ID is replaced by the
                                // full 25-bit ID including the source byte. pgnID keeps the
                                // replaced value for the remaining filters of this message.
                                if (filter.notNMEA200 && pgnID == 0x1F80200) pgnID = singlePacketMsg.ID & 0x1FFFFFF;

                                if (filter.pgnID == pgnID)
                                {
                                    // The sender must match the filter's address, except for
                                    // non-NMEA filters and the two listed filter IDs, which accept
                                    // any sender. Index filters also require byte 0 to equal
                                    // indexFilterID.
                                    if (filter.sourceAddress == singlePacketMsg.sourceAddress || filter.notNMEA200 ||
                                        filter.pgnID == 0xFFF800 ||
                                        filter.pgnID == 0xFFF700)
                                        if ((filter.useIndexFilter && filter.indexFilterID == singlePacketMsg.Data[0]) ||
                                            !filter.useIndexFilter)
                                        {
                                            // Extracts one little-endian bit field. Example:
                                            // startBit 12 and bitLength 10 give firstByte 1,
                                            // bitShift 4 and numberOfByte 2 (one, plus one because
                                            // 4 + 10 > 8). Bytes 1 and 2 are joined, shifted right
                                            // by 4 and masked to 0x3FF.
                                            var firstByte    = filter.startBit / 8;
                                            // Starts from the whole bytes in the field, which is 0
                                            // for fields under 8 bits. Example: startBit 3 and
                                            // bitLength 4 give firstByte 0 and bitShift 3; the
                                            // loop below raises the count to 1, and the byte is
                                            // shifted right by 3 and masked to 0xF.
                                            var numberOfByte = filter.bitLength / 8;


                                            var bitLength = filter.bitLength;

                                            var bitShift = (int) filter.startBit % 8;
                                            // Bytes are added until they hold the shift and the
                                            // field, so a field that starts mid-byte takes the byte
                                            // its high bits run into.
                                            while (bitShift + bitLength > 8 * numberOfByte)
                                                numberOfByte += 1;

                                            data    = new uint[1];
                                            data[0] = singlePacketMsg.Data[firstByte];

                                            //Check the following bytes for data;
                                            for (var j = 1; j < numberOfByte; j++) data[0] += (uint) singlePacketMsg.Data[firstByte + j] << (8 * j);

                                            //remove bitshift
                                            data[0] >>= bitShift;
                                            //Remove the rest of bits containing other information.
                                            data[0] &= maskGenerator(bitLength);

                                            // Passes the filter's stored source address rather
                                            // than the message's, plus true to mark a bus value
                                            // rather than logger channel words.
                                            log_to_file.populate_log(pgnID, data, true, busDeviceFilter, filter.sourceAddress,
                                                                     filter.dataName);
                                            if (filter.pgnID == 0x1CFFF800)
                                                Console.WriteLine("Name: " + filter.dataName + " Value:  " + filter.unit);
                                        }
                                }
                            }
                        }
                    }

                    // Fast-packet frames are reassembled by fast_packet_handler. Only completed
                    // packets are processed, and only while loggingStarted is still set.
                    while (ModuleQueue.FastpacketDataQueue.TryDequeue(out fastPacketMsg))
                        if (fastPacketMsg != null)
                        {
                            fastpacket_data = fast_packet_handler.handleReceivedMsg(fastPacketMsg);

                            if (fastpacket_data.packet_ok)
                                if (loggingStarted)
                                {
                                    var pgnID = fastpacket_data.ID & 0x1FFFF00;

                                    //Check if received PGN is defined for logging
                                    if (pgnID == CanHandleFastPacket.PGN130821 ||
                                        pgnID == CanHandleFastPacket.PGN130822 ||
                                        pgnID == CanHandleFastPacket.PGN130823 ||
                                        pgnID == CanHandleFastPacket.PGN130824)
                                    {
                                        // Reads the payload as little-endian 32-bit words, and
                                        // drops bytes past the last multiple of 4. Word 0 is the
                                        // logger time in milliseconds. Example: bytes 10 27 00 00
                                        // give 10000.
                                        data = new uint[fastpacket_data.data.Length / 4];
                                        for (var j = 0; j < data.Length; j++)
                                            data[j] = fastpacket_data.data[j * 4] +
                                                      ((uint) fastpacket_data.data[j * 4 + 1] << 8) +
                                                      ((uint) fastpacket_data.data[j * 4 + 2] << 16) +
                                                      ((uint) fastpacket_data.data[j * 4 + 3] << 24);

                                        // The first logger time of the run is kept. Any later
                                        // packet carrying that same time gets word 0 set to 0, so
                                        // packets from the first sample are stamped 0; other times
                                        // pass through unchanged.
                                        if (firstPGN)
                                        {
                                            startTime = data[0];
                                            firstPGN  = false;
                                        }

                                        if (data[0] == startTime) data[0] = 0;


                                        try
                                        {
                                            log_to_file.populate_log(pgnID, data, false, busDeviceFilter,
                                                                     fastpacket_data.source_address);
                                            //Get time from logger device
                                            this.time = data[0];
                                        }
                                        catch
                                        {
                                            Console.WriteLine("Populate log exception " + pgnID + " " + data + " " +
                                                              busDeviceFilter + " " + fastpacket_data.source_address);
                                        }

                                        // Logger data arrived, so the watchdog stops here and the
                                        // next loop pass starts its 4 s again.
                                        canReceiveTimer.Enabled = false;
                                        // The time reaches the window thread through UpdateTimer
                                        // without blocking this loop.
                                        UpdateTimer(data[0]);
                                    }
                                    else if (pgnID == CanHandleFastPacket.PGN130819 && fastpacket_data.data.Length > 6)
                                    {
                                        try
                                        {
                                            // regnr joins bytes 0 and 1 with the low 5 bits of
                                            // byte 2 into a 21-bit number. The operation is the
                                            // low nibble of byte 3, the access number is bytes 4
                                            // and 5, and the data is bytes 6 to 9, all
                                            // little-endian. With a payload under 10 bytes, a read
                                            // throws, and the outer catch logs the length and
                                            // drops the packet.
                                            var regnr = (uint) (fastpacket_data.data[0] + (fastpacket_data.data[1] << 8)
                                                                                        + ((fastpacket_data.data[2] & 0x1F) <<
                                                                                           16));
                                            var Operation     = (uint) (fastpacket_data.data[3] & 0x0F);
                                            var RegAccessNr   = (uint) (fastpacket_data.data[4] + (fastpacket_data.data[5] << 8));
                                            var RegAccessdata = (uint) (fastpacket_data.data[6] + (fastpacket_data.data[7] << 8)
                                                                                                + (fastpacket_data.data[8] << 16) +
                                                                        (fastpacket_data.data[9] << 24));
                                            try
                                            {
                                                // Stamps each entry with the last logger time, so a
                                                // register access is logged against the newest data
                                                // sample.
                                                if (registerWriteReadTracing != null)
                                                {
                                                    registerWriteReadTracing.populate(time, regnr, Operation, RegAccessNr,
                                                                                      RegAccessdata);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("EX 5: " + ex.Message + "RegNr: " +
                                                                  RegAccessNr.ToString());
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("Exception 151:" + ex.Message + "Length:" +
                                                              fastpacket_data.data.Length);
                                        }
                                    }
                                    else if (pgnID == CanHandleFastPacket.PGN130816)
                                    {
                                        // Get instance from device
                                        try
                                        {
                                            // The serial joins bytes 9 and 10 with the low 5 bits
                                            // of byte 11, and the instance is the low nibble of
                                            // byte 3. setupBusDataToLog sets no address, so each
                                            // filter with this serial takes its address and
                                            // instance from these replies, and it follows the
                                            // device if the device's address changes.
                                            var serial      = (uint) (fastpacket_data.data[9] + (fastpacket_data.data[10] << 8) + ((fastpacket_data.data[11] & 0x1F) << 16));
                                            var source      = fastpacket_data.source_address;
                                            var instance = (uint) (fastpacket_data.data[3] & 0x0F);
                                            foreach (var filter in busDeviceFilter)
                                                if (filter.serialNumber == serial)
                                                {
                                                    filter.sourceAddress = source;
                                                    filter.instance = instance;
                                                }

                                            // Only the constructor probe keeps these records;
                                            // during a recording, replies update the filters
                                            // alone.
                                            if (getInstance)
                                            {
                                                var deviceInstance = new BusDevicesInstance();
                                                deviceInstance.SerialNumber = serial;
                                                deviceInstance.instance = instance;
                                                busDevicesInstance.Add(deviceInstance);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("************************* Exception " + ex +
                                                              " **********************");
                                        }
                                    }
                                    else
                                    {
                                        // Other fast-packet PGNs come from fast-packet filters. A
                                        // match needs both the PGN and the packet's sender to
                                        // equal the filter's values, with none of the sender
                                        // exceptions that single packets have. The value is logged
                                        // with the packet's source address.
                                        foreach (var filter in busDeviceFilter)
                                            if (filter.pgnID == pgnID && filter.sourceAddress == fastpacket_data.source_address)
                                                if ((filter.useIndexFilter &&
                                                     filter.indexFilterID == fastpacket_data.data[0]) ||
                                                    !filter.useIndexFilter)
                                                {
                                                    var firstByte    = filter.startBit / 8;
                                                    var numberOfByte = filter.bitLength / 8;


                                                    var bitLength = filter.bitLength;

                                                    var bitShift = (int) filter.startBit % 8;
                                                    // Widens the byte count in the same way as the
                                                    // single-packet path, so a field that starts
                                                    // mid-byte also takes the byte its high bits run
                                                    // into.
                                                    while (bitShift + bitLength > 8 * numberOfByte)
                                                        numberOfByte += 1;

                                                    try
                                                    {
                                                        data    = new uint[1];
                                                        data[0] = fastpacket_data.data[firstByte];

                                                        //Check the following bytes for data;
                                                        for (var j = 1; j < numberOfByte; j++) data[0] += (uint) fastpacket_data.data[firstByte + j] << (8 * j);

                                                        //remove bitshift
                                                        data[0] >>= bitShift;
                                                        //Remove the rest of bits containing other information.
                                                        data[0] &= maskGenerator(bitLength);

                                                        log_to_file.populate_log(pgnID, data, true, busDeviceFilter,
                                                                                 fastpacket_data.source_address,
                                                                                 filter.dataName);
                                                        Console.WriteLine("Name: " + filter.dataName + " Value: " +
                                                                          data[0] + " " + filter.unit);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Console.WriteLine("************************* Exception " + ex +
                                                                          " **********************");
                                                    }
                                                }
                                    }
                                }
                        }

                    // Runs once per pass, after both queues are empty.
                    spin.SpinOnce();
                }

                // The queue is detached on the logger thread after the loop ends, so once a Join
                // completes, MessageSorter no longer feeds it.
                MessageSorter.RemoveModuleQueue(ModuleQueue);

                logIsRunning = false;

                debugStopWatch.Stop();
                // In the constructor's probe run the stopwatch is never started, so this prints 0.
                Console.WriteLine("Time elapsed: {0} ms", debugStopWatch.ElapsedMilliseconds);

                Thread.Sleep(50);
            }
        }

        private delegate void UpdateTimerCallback(uint time);

        /// <summary>
        /// Shows the logger time in whole seconds. When called from the logger thread, it queues
        /// itself on the window thread with BeginInvoke and does not wait. time / 1000 is an
        /// integer division before the float cast, so 2500 ms shows as "2s". Exceptions are caught
        /// and written to the console.
        /// </summary>
        private void UpdateTimer(uint time)
        {
            try
            {
                if (logTimeNumber.InvokeRequired)
                {
                    logTimeNumber.BeginInvoke(new UpdateTimerCallback(UpdateTimer), time);
                }
                else
                {
                    var sec = (float) (time / 1000);
                    logTimeNumber.Text = sec.ToString() + "s";
                }
            }
            catch
            {
                Console.WriteLine("Update timer exeption");
            }
        }

        /// <summary>
        /// No SynchronizingObject is set on this timer, so this runs on a thread-pool thread. The
        /// first tick sends PGN126993 with interval 1. After that the interval is 2000, so every
        /// later heartbeat carries 2000 and comes 2 s apart.
        /// </summary>
        private void HartbeatEvent(object source, ElapsedEventArgs e)
        {
            fast_packet_handler.SendMessagePGN126993((ushort) hartbeatTimer.Interval);
            hartbeatTimer.Interval = 2000;
        }

        /// <summary>
        /// Fires on the window thread after 4 s without logging data. If logging is running,
        /// timeout makes the stop path show the connection-lost message and skip the device stop
        /// messages.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (loggingStarted)
            {
                timeout = true;
                readButton_Click(null, null);
            }

            // Close raises FormClosing. By then the stop path has cleared loggingStarted, so
            // neither closing handler starts a second stop.
            Close();
        }

        /// <summary>
        /// Clears the run flag, waits up to 1 s for Go to end, and turns off the watchdog.
        /// LoggerForm_FormClosing calls it after any recording has already been stopped and saved.
        /// </summary>
        public void Stop()
        {
            try
            {
                loggingStarted = false;
                loggerThread.Join(1000);
            }
            catch
            {
            }

            canReceiveTimer.Enabled = false;
        }

        /// <summary>
        /// Stops and saves a running recording through the shared toggle before closing.
        /// </summary>
        private void exitButton_Click(object sender, EventArgs e)
        {
            if (loggingStarted) readButton_Click(null, null);
            Close();
        }

        /// <summary>
        /// Applies a preset. It finds the preset with the selected name, unchecks all channel boxes
        /// and checks the channels listed in the preset's Value array, skipping numbers that have
        /// no box. It also runs when init_logger_view sets the first selection.
        /// </summary>
        private void defaultSetupBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selected_string = (string) defaultSetupBox.SelectedItem;
            // The combo items are these same names, added in order, so the loop finds a match;
            // when names repeat, the first one wins.
            int i;

            // Find local index
            for (i = 0; i < logger_device_info.DefaultSetupInfo.Length; i++)
                if (string.Compare(selected_string, logger_device_info.DefaultSetupInfo[i].DefaultName) == 0)
                    break;

            // All channel boxes are cleared before the preset's channels are checked. Channels
            // past the 81st have no box.
            for (var j = 0; j < logger_device_info.ChannelInfo.Length; j++) if (check_box[j] != null) check_box[j].Checked = false;

            for (var j = 0; j < logger_device_info.DefaultSetupInfo[i].Value.Length; j++)
                if (check_box[logger_device_info.DefaultSetupInfo[i].Value[j]] != null)
                    check_box[logger_device_info.DefaultSetupInfo[i].Value[j]].Checked = true;
        }

        /// <summary>
        /// Stop in LoggerForm_FormClosing has already cleared loggingStarted, so this check finds
        /// it false when the form closes.
        /// </summary>
        private void LoggerForm_Closing(object sender, CancelEventArgs e)
        {
            if (loggingStarted) readButton_Click(null, null);

            GC.Collect();
        }

        /// <summary>
        /// Toggles recording on loggingStarted. Start: asks for boat name and purpose, reads
        /// parameters, builds the rate rows and bus filters, attaches the queue, starts Go and
        /// sends one PGN130820 per row. Stop: ends Go, saves the register trace and parameters,
        /// finishes the log file, restores the controls and, unless the watchdog stopped the
        /// recording, sends rate 0 for each used row. Watchdog, exit and closing paths call it with
        /// null arguments.
        /// </summary>
        public void readButton_Click(object sender, EventArgs e)
        {
            if (!loggingStarted)
            {
                // Clears the message from the previous store.
                setStoreSuccessLabel("", false, Color.DarkOliveGreen);
                var metaDataForm = new StartLoggerForm();
                // The dialog is modal; nothing starts unless it reports isStarted.
                metaDataForm.ShowDialog();

                if (metaDataForm.isStarted)
                {
                    var frequency_available = false;

                    // Drops fast packets left in the queue from an earlier run.
                    ModuleQueue.ClearFastPacketQueue();

                    boatName = metaDataForm.BoatName;
                    purpose  = metaDataForm.Purpose;

                    // A stored config takes priority over the device's parameter definitions. With
                    // neither one, loggerParameterRead keeps whatever it held before.
                    if (storedDeviceConfig != null)
                    {
                        loggerParameterRead = new ParameterReader(storedDeviceConfig, serial_number);
                        loggerParameterRead.SetupParameterReader(boatName, purpose,
                                                                 DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"), device,
                                                                 userProfileInfo, "\\Log\\");
                    }
                    else if (logger_device_info.ParameterInfo != null)
                    {
                        loggerParameterRead = new ParameterReader(logger_device_info, serial_number);
                        loggerParameterRead.SetupParameterReader(boatName, purpose,
                                                                 DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"), device,
                                                                 userProfileInfo, "\\Log\\");
                    }

                    // A new trace is made for each recording, named from the same metadata and
                    // time as the parameter file.
                    if (logger_device_info != null)
                    {
                        registerWriteReadTracing = new PGN130819RegisterReadWrite(logger_device_info, serial_number);
                        registerWriteReadTracing.SetupTrace(boatName, purpose, DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"), device,
                                                            userProfileInfo, "\\Log\\");
                    }

                    // Locks the setup controls for the run; the stop branch unlocks them.
                    saveToolStripButton.Visible = false;
                    loggingToolStripButton.Image = Properties.Resources.Stop_Sign_64;
                    loggingToolStripButton.Text = "  Stop\r\nLogging";
                    defaultSetupBox.Enabled = false;
                    uploadToolStripButton.Enabled = false;
                    parameterToolStripButton.Enabled = false;

                    for (var i = 0; i < logger_device_info.ChannelInfo.Length; i++) if (check_box[i] != null) check_box[i].Enabled = false;

                    graphBox.Enabled = false;

                    int       frequency = 0;
                    uint      PGN130821_bitEnable = 0, PGN130822_bitEnable = 0, PGN130823_bitEnable = 0;

                    ExceptionHandler.LogAction("Start Logging");

                    //Read parameters before logging starts.
                    try
                    {
                        // Parameters are read before logging only when the device info has
                        // ParameterInfo, even if a stored config built the reader. A failure shows
                        // a message, and logging still goes on.
                        if (logger_device_info.ParameterInfo != null)
                        {
                            loggerParameterRead.LoggerGetParameters();
                            loggerParameterRead.StopParameterReader();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Parameter read failed, \r\n Exception: " + ex);
                    }

                    // Initialising the data_log_2darray
                    for (var i = 0; i < data_log_2darray.GetLength(0); i++)
                    {
                        // The inner loop also writes column 0, so every cell ends at -1.
                        data_log_2darray[i, 0] = -1; // Set the frequency value to -1 to inidcate that this rownumber is empty
                        for (var j = 0; j < data_log_2darray.GetLength(1); j++) data_log_2darray[i, j] = -1;
                    }

                    // rows = # of frequencies ->
                    // colloumn -> [0] frequency [1] #channel [2] #channel ...
                    for (var i = 0; i < check_box.Length; i++)
                        if (check_box[i] != null)
                            if (check_box[i].Checked)
                            {
                                // Places each checked channel, in box order, into a row with its
                                // rate. Example: 21 channels all at rate 10 fill row 0, columns 1
                                // to 20, and the 21st starts row 1. Channels with a fifth distinct
                                // rate find no empty row and no row with their rate, so they get
                                // the bus load message.
                                var added_channel = false;
                                var isLastRow     = new bool[4];
                                frequency_available = true;
                                // Rows are keyed by this ChRate value; channels with different
                                // rates never share a row.
                                frequency           = logger_device_info.ChannelInfo[i].ChRate;

                                for (var x = 0; x < data_log_2darray.GetLength(0); x++)
                                {
                                    // An empty row met before any row with this rate starts a new
                                    // group, with this channel in column 1.
                                    if (data_log_2darray[x, 0] == -1)
                                    {
                                        data_log_2darray[x, 0] = frequency;
                                        data_log_2darray[x, 1] = i;
                                        added_channel = true;
                                        break;
                                    }

                                    // A row with this rate that is not yet marked full takes the
                                    // channel in its first free column from 2 to 20, so each row
                                    // holds at most 20 channels.
                                    if (data_log_2darray[x, 0] == frequency && !isLastRow[x])
                                    {
                                        for (var y = 2; y < data_log_2darray.GetLength(1); y++)
                                            if (data_log_2darray[x, y] == -1)
                                            {
                                                data_log_2darray[x, y] = i; // add channel number
                                                added_channel = true;
                                                break;
                                            }

                                        if (added_channel) break;

                                        // The row is full. It is marked, and all rows are searched
                                        // again for another row with this rate that has room, or
                                        // for the first empty row; the outer loop then stops
                                        // whichever way that ends. isLastRow is new for each
                                        // channel, so full rows are tested again for the next
                                        // channel.
                                        isLastRow[x] = true;

                                        for (var z = 0; z < data_log_2darray.GetLength(0); z++)
                                            if (data_log_2darray[z, 0] == frequency && !isLastRow[z])
                                            {
                                                for (var b = 2; b < data_log_2darray.GetLength(1); b++)
                                                    if (data_log_2darray[z, b] == -1)
                                                    {
                                                        data_log_2darray[z, b] = i; // add channel number
                                                        added_channel = true;
                                                        break;
                                                    }

                                                if (added_channel) break;
                                            }
                                            else if (data_log_2darray[z, 0] == -1)
                                            {
                                                data_log_2darray[z, 0] = frequency;
                                                data_log_2darray[z, 1] = i;
                                                added_channel = true;
                                                break;
                                            }

                                        break;
                                    }
                                }

                                // The channel is left out of the recording and the user is told;
                                // the other channels still go ahead.
                                if (!added_channel)
                                    MessageBox.Show("CAN bus load is to large " + logger_device_info.ChannelInfo[i].ChName +
                                                    " not logged.");
                            }

                    // frequency_available is set only by a checked channel box, so bus values
                    // alone do not start a recording.
                    if (frequency_available)
                    {
                        var storeSlink = new StoreSlinkDevices();

                        // The folder is the parent of the local application data path plus \Log\.
                        var logPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Log\\";
                        storeSlink.Store(sLinkDevices, busDevicesInstance, logPath);

                        var dataSetupSuccess = false;
                        try
                        {
                            // setupBusDataToLog must run before init_and_set_header and
                            // SetPGNFilters, because both read busDeviceFilter.
                            setupBusDataToLog();
                            log_to_file.init_and_set_header(data_log_2darray, busDeviceFilter, frequency_available);
                            dataSetupSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("setup bus data exception: " + ex);
                        }

                        if (dataSetupSuccess)
                        {
                            setLogTimerVisible(true);

                            log_to_file.reset_logger_time();

                            // Filters and queue attachment come before the thread starts and
                            // before the device is configured, so data sent right after PGN130820
                            // already has a queue to land in.
                            SetPGNFilters();

                            MessageSorter.AddModuleQueue(ModuleQueue);

                            Thread.Sleep(10);


                            // Must be true before Go starts, or its loop exits at once.
                            loggingStarted = true;
                            log_to_file.start(metaDataForm.BoatName, metaDataForm.Purpose,
                                              DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"));
                            loggerThread = new Thread(Go);
                            loggerThread.IsBackground = true;
                            loggerThread.Name = "Logger Thread";
                            loggerThread.Start();

                            //Set the message frequency

                            for (var x = 0; x < data_log_2darray.GetLength(0); x++) //Loops the different rows
                            {
                                // For each used row, collects the bit numbers of its channels into
                                // masks and sends one PGN130820 with the row's rate and index. The
                                // first row still at -1 ends the loop, since rows fill from the
                                // top.
                                if (data_log_2darray[x, 0] == -1) //Checks if it is a row in the data_log_2darray
                                    break;
                                frequency = data_log_2darray[x, 0]; //Sets the frequency based on the value in the array
                                var len     = data_log_2darray.GetLength(1);
                                var is64Bit = false;

                                for (var z = 1; z < len; z++)
                                {
                                    if (data_log_2darray[x, z] != -1)
                                    {
                                        // C# uses only the low 5 bits of a shift count for uint,
                                        // so bit number 40 sets bit 8 of the 130822 mask, and 70
                                        // sets bit 6 of the 130823 mask.
                                        if (logger_device_info.ChannelInfo[data_log_2darray[x, z]].ChDataBitNr <
                                            32)
                                            PGN130821_bitEnable |= (uint) 1 <<
                                                                   logger_device_info.ChannelInfo[data_log_2darray[x, z]]
                                                                                     .ChDataBitNr;
                                        else if (logger_device_info.ChannelInfo[data_log_2darray[x, z]].ChDataBitNr < 64)
                                            PGN130822_bitEnable |= (uint) 1 <<
                                                                   logger_device_info.ChannelInfo[data_log_2darray[x, z]]
                                                                                     .ChDataBitNr;
                                        else
                                        {
                                            // A channel with bit number 64 or more switches the
                                            // row to the long message, which also carries the
                                            // third mask.
                                            is64Bit             =  true;
                                            PGN130823_bitEnable |= (uint) 1 <<
                                                                   logger_device_info.ChannelInfo[data_log_2darray[x, z]]
                                                                                     .ChDataBitNr;
                                        }

                                        // Columns fill from 1 up with no gaps, so the last call
                                        // for a row stores its channel count. Example: channels in
                                        // columns 1 to 5 of row 0 leave PGN130821_length at 5.
                                        SetPGNLength(x, z);
                                    }
                                }


                                if (!is64Bit)
                                    fast_packet_handler.SendFastPacketMessagePGN130820_Short(serial_number,
                                                                                             (ushort) frequency,
                                                                                             (byte) x,
                                                                                             PGN130821_bitEnable,
                                                                                             PGN130822_bitEnable);
                                else
                                    fast_packet_handler.SendFastPacketMessagePGN130820_Long(serial_number,
                                                                                            (ushort) frequency,
                                                                                            (byte) x, PGN130821_bitEnable,
                                                                                            PGN130822_bitEnable,
                                                                                            PGN130823_bitEnable);
                                // The masks are cleared so each message carries only its own row's
                                // channels.
                                PGN130821_bitEnable = 0;
                                PGN130822_bitEnable = 0;
                                PGN130823_bitEnable = 0;
                            }

                            // The graph button appears only for users with graph access.
                            if (userProfileInfo.IsLoggerGraphAccess())
                            {
                                showGraphtoolStripButton.Visible = true;
                                showGraphtoolStripButton.Enabled = true;
                            }
                        }
                        else
                        {
                            // loggingStarted is still false here, so calling readButton_Click
                            // again opens the start dialog for another try, with the bus values
                            // picked anew.
                            MessageBox.Show("Setup failed, Pleas try to restart logging....");
                            // Clears the filters that the failed attempt added, so the retry does
                            // not duplicate them.
                            busDeviceFilter.Clear();
                            readButton_Click(null, null);
                        }
                    }
                    else
                    {
                        // No channel box was checked, so the controls go back to their idle state
                        // and the boxes are unchecked.
                        MessageBox.Show("No values to log.", "Logging warning", MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);

                        loggingToolStripButton.Image = Properties.Resources.System_Task_64;
                        loggingToolStripButton.Text = "  Start\r\nLogging";
                        defaultSetupBox.Enabled = true;
                        uploadToolStripButton.Enabled = true;
                        parameterToolStripButton.Enabled = true;

                        for (var i = 0; i < logger_device_info.ChannelInfo.Length; i++)
                        {
                            if (check_box[i] == null) continue;
                            check_box[i].Enabled = true;
                            check_box[i].Checked = false;
                        }

                        graphBox.Enabled = true;
                        graphBox.Checked = false;
                    }
                }
            }
            else
            {
                // Stop branch.
                ExceptionHandler.LogAction("Stop Logging");
                debugStopWatch.Start();
                loggingStarted = false;
                // Waits up to 2 s for Go, then polls logIsRunning up to 20000 times with sleeps of
                // at least 1 ms each.
                loggerThread.Join(2000);

                //Wait for logging to stop
                var timeout_count = 20000;

                while (logIsRunning)
                    if (--timeout_count > 0)
                        Thread.Sleep(1);
                    else
                        break;

                // false is passed here; showGraphtoolStripButton_Click passes true after opening a
                // new view.
                log_to_file.populateGraph(false);

                // The register trace is saved before the parameters, so if the trace or the reader
                // is null, the exception skips whatever follows it and a console warning is
                // written.
                try
                {
                    registerWriteReadTracing.saveRegisterTrace();
                    loggerParameterRead.StoreParameters();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Warning: logger thread not started or parameter reader not present" + ex.Message +
                                      ex.InnerException + ex.StackTrace);
                }


                // Go may already have re-enabled the watchdog on its last pass, so it is turned
                // off after the thread has stopped.
                canReceiveTimer.Enabled = false;
                // Control updates go through Invoke, which runs them at once on the window thread.
                Invoke((MethodInvoker) delegate
                {
                    if (log_to_file.stop()) setStoreSuccessLabel("Log stored successfully.", true, Color.DarkGreen);
                });
                loggingToolStripButton.Image = Properties.Resources.System_Task_64;
                loggingToolStripButton.Text = "  Start\r\nLogging";
                Invoke((MethodInvoker) delegate { defaultSetupBox.Enabled = true; });
                Invoke((MethodInvoker) delegate { uploadToolStripButton.Enabled = true; });
                Invoke((MethodInvoker) delegate { parameterToolStripButton.Enabled = true; });
                Invoke((MethodInvoker) delegate { showGraphtoolStripButton.Enabled = false; });
                Invoke((MethodInvoker) delegate { showGraphtoolStripButton.Visible = false; });

                // A for-loop variable is shared by all closures. Invoke waits for each delegate,
                // so each one runs with the current i.
                for (var i = 0; i < logger_device_info.ChannelInfo.Length; i++)
                    if (check_box[i] != null)
                        Invoke((MethodInvoker) delegate { check_box[i].Enabled = true; });


                Invoke((MethodInvoker) delegate { graphBox.Enabled = true; });
                // After a watchdog timeout, no stop messages are sent to the device.
                if (timeout)
                {
                    MessageBox.Show("Device connection lost", "Logging timeout error", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    timeout = false;
                }
                else
                {
                    // Every row that was configured is sent rate 0 with empty masks.
                    for (var i = 0; i < data_log_2darray.GetLength(0); i++)
                        if (data_log_2darray[i, 0] != -1)
                            fast_packet_handler.SendFastPacketMessagePGN130820_Short(serial_number, 0, (byte) i, 0, 0);
                }

                // Save As is offered only to users with graph access.
                if (userProfileInfo.IsLoggerGraphAccess())
                    saveToolStripButton.Visible = true;
                else
                    saveToolStripButton.Visible = false;

                // The next start builds its filters anew from the tree.
                busDeviceFilter.Clear();
            }
        }

        /// <summary>
        /// Stores a row's channel count by row index 0 to 3; other ids are ignored.
        /// </summary>
        private void SetPGNLength(int id, int length)
        {
            switch (id)
            {
                case 0:
                    PGN130821_length = length;
                    break;
                case 1:
                    PGN130822_length = length;
                    break;
                case 2:
                    PGN130823_length = length;
                    break;
                case 3:
                    PGN130824_length = length;
                    break;
            }
        }

        /// <summary>
        /// Subscribed in InitializeComponent; it has no body.
        /// </summary>
        private void toolStripContainer1_TopToolStripPanel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Subscribed in InitializeComponent; it has no body.
        /// </summary>
        private void toolStripContainer1_ContentPanel_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles recording through the shared method, then forces a garbage collection.
        /// </summary>
        private void loggingToolStripButton_Click(object sender, EventArgs e)
        {
            readButton_Click(null, null);
            GC.Collect();
        }

        /// <summary>
        /// Reads device parameters without recording, into the \Read log\ folder, using the same
        /// reader choice as a recording start. The three toolbar buttons stay disabled until the
        /// read returns.
        /// </summary>
        private void parameterToolStripButton_Click(object sender, EventArgs e)
        {
            var metaDataForm = new StartLoggerForm();
            metaDataForm.ShowDialog();

            if (metaDataForm.isStarted)
            {
                loggingToolStripButton.Enabled   = false;
                uploadToolStripButton.Enabled    = false;
                parameterToolStripButton.Enabled = false;

                // Drops fast packets left over from an earlier run before the read.
                ModuleQueue.ClearFastPacketQueue();

                if (logger_device_info.ParameterInfo != null || storedDeviceConfig != null)
                {
                    if (storedDeviceConfig != null)
                        loggerParameterRead = new ParameterReader(storedDeviceConfig, serial_number);
                    else if (logger_device_info.ParameterInfo != null)
                        loggerParameterRead = new ParameterReader(logger_device_info, serial_number);

                    loggerParameterRead.SetupParameterReader(metaDataForm.BoatName, metaDataForm.Purpose,
                                                             DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss"), device,
                                                             userProfileInfo, "\\Read log\\");

                    loggerParameterRead.LoggerGetParameters();
                    MessageBox.Show("Parameter read done");
                    loggerParameterRead.StopParameterReader();
                }
                else
                {
                    MessageBox.Show("No parameters to read for this device");
                }

                loggingToolStripButton.Enabled   = true;
                uploadToolStripButton.Enabled    = true;
                parameterToolStripButton.Enabled = true;
            }
        }

        /// <summary>
        /// Puts the six logger and device PGNs into the fast-packet list every time it is called.
        /// Each filter's PGN goes into the single-packet or the fast-packet list, chosen by its
        /// fastPacket flag, and is added only if the list does not already hold it. In the
        /// constructor the filter list is empty, so only the six fixed PGNs are set.
        /// </summary>
        private void SetPGNFilters()
        {
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130816);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130819);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130821);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130822);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130823);
            ModuleQueue.PGNFilterFastPacket.Add(CanHandleFastPacket.PGN130824);

            foreach (var filter in busDeviceFilter)
                if (!filter.fastPacket)
                {
                    Console.WriteLine("PGN ID: {0:X}", filter.pgnID);
                    if (!ModuleQueue.PGNFilterSinglePacket.Contains(filter.pgnID))
                        ModuleQueue.PGNFilterSinglePacket.Add(filter.pgnID);
                }
                else if (!ModuleQueue.PGNFilterFastPacket.Contains(filter.pgnID))
                {
                    ModuleQueue.PGNFilterFastPacket.Add(filter.pgnID);
                }

            // Passes the fast-packet list to the handler, which reassembles packets for Go.
            fast_packet_handler.SetPGNsToReceive(ModuleQueue.PGNFilterFastPacket);
        }

        /// <summary>
        /// Uploads zip files from Logs and text files from Read log and Fault Codes, all under the
        /// parent of the local application data path, to per-user folders over SFTP. A file is
        /// deleted locally only after its own upload succeeds.
        /// </summary>
        private void uploadToolStripButton_Click(object sender, EventArgs e)
        {
            var dataUploaded  = false;
            var failCount        = 0;

            // Each of the three subfolders may be missing; a missing one counts as empty.
            var currentDir = Directory.GetParent(Application.LocalUserAppDataPath).ToString();
            var fileCount  = 0;
            string[]      logFiles, readLogFiles, faultCodeFiles;

            if (Directory.Exists(currentDir + "//Logs//"))
            {
                logFiles = Directory.GetFiles(currentDir + "//Logs//", "*.zip", SearchOption.TopDirectoryOnly);
                fileCount  += logFiles.Length;
            }
            else
            {
                logFiles = new string[0];
            }

            if (Directory.Exists(currentDir + "//Read log//"))
            {
                readLogFiles = Directory.GetFiles(currentDir + "//Read log//", "*.txt", SearchOption.TopDirectoryOnly);
                fileCount  += readLogFiles.Length;
            }
            else
            {
                readLogFiles = new string[0];
            }

            if (Directory.Exists(currentDir + "//Fault Codes//"))
            {
                faultCodeFiles = Directory.GetFiles(currentDir + "//Fault Codes//", "*.txt", SearchOption.TopDirectoryOnly);
                fileCount  += faultCodeFiles.Length;
            }
            else
            {
                faultCodeFiles = new string[0];
            }

            if (fileCount > 0)
            {
                // The progress window is sized to the total file count, and DoEvents lets it paint
                // before the uploads block the window thread.
                var upload = new WaitUpload(fileCount);

                upload.Show();
                Application.DoEvents();

                try
                {
                    ExceptionHandler.LogAction("Upload Log");

                    // Each name is cut down to the part below the folder and passed with the
                    // folder to the upload. A failed upload throws and ends this try block: the
                    // remaining logs and all Read log files are skipped, and failCount goes up by
                    // one.
                    for (var i = 0; i < logFiles.Length; i++)
                    {
                        logFiles[i] = logFiles[i].Remove(0, (currentDir + "//Logs").Length + 1);
                        dataUploaded = true;

                        if (ZipHandler.UploadZipUsingSFTP(currentDir + "//Logs//", logFiles[i],
                                                          "//filer//Users//" + userProfileInfo.GetUser() +
                                                          "//log data//") == false)
                            throw new ArgumentException();

                        upload.update_bar();
                        File.Delete(currentDir + "//Logs////" + logFiles[i]);
                    }

                    // Read log files go to the same server folder as the logs.
                    if (Directory.Exists(currentDir + "//Read log//"))
                    {
                        for (var i = 0; i < readLogFiles.Length; i++)
                        {
                            readLogFiles[i] = readLogFiles[i].Remove(0, (currentDir + "//Read log//").Length);
                            dataUploaded = true;

                            if (ZipHandler.UploadZipUsingSFTP(currentDir + "//Read log//", readLogFiles[i],
                                                              "//filer//Users//" + userProfileInfo.GetUser() +
                                                              "//log data//") == false)
                                throw new ArgumentException();

                            upload.update_bar();
                            File.Delete(currentDir + "//Read log//" + readLogFiles[i]);
                        }
                    }
                }
                catch
                {
                    failCount++;
                    Console.WriteLine("fail to upload logger .zip");
                }


                // Fault codes are in their own try, so they are still tried after a log upload
                // fails; they go to the faultcode data folder.
                try
                {
                    for (var i = 0; i < faultCodeFiles.Length; i++)
                    {
                        faultCodeFiles[i] = faultCodeFiles[i].Remove(0, (currentDir + "//Fault Codes//").Length);
                        dataUploaded = true;

                        if (ZipHandler.UploadZipUsingSFTP(currentDir + "//Fault Codes//", faultCodeFiles[i],
                                                          "//filer//Users//" + userProfileInfo.GetUser() +
                                                          "//faultcode data//") == false)
                            throw new ArgumentException();

                        upload.update_bar();
                        File.Delete(currentDir + "//Fault Codes//" + faultCodeFiles[i]);
                    }
                }
                catch
                {
                    failCount++;
                    Console.WriteLine("fail to upload fault code data");
                }

                upload.Dispose();
            }

            if (failCount > 0)
            {
                MessageBox.Show("Failed to upload check internet connection");
            }

            // dataUploaded is set before each upload attempt, so this message appears only when no
            // files were found.
            if (dataUploaded == false) MessageBox.Show("No files to upload");
        }

        /// <summary>
        /// Offers the newest zip in Logs for export. Apostrophes in its name become underscores in
        /// the suggested name. On OK, FastZip extracts the archive with its set password into the
        /// chosen file name, which serves as the target directory; extraction errors are shown to
        /// the user. Any result other than OK or Cancel shows an invalid location message.
        /// </summary>
        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            var logPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Logs\\";
            var logDirectory = new DirectoryInfo(logPath);
            //Get the last updated file
            Directory.GetFiles(logPath, "*.zip", SearchOption.TopDirectoryOnly);
            // Takes the zip with the latest write time. The folder must hold at least one zip,
            // because First throws on an empty sequence.
            var lastLogFile = logDirectory.GetFiles("*.zip", SearchOption.TopDirectoryOnly)
                                   .OrderByDescending(f => f.LastWriteTime)
                                   .First();

            var tempName = lastLogFile.Name;
            // Replaces every apostrophe in the suggested name with an underscore.
            var rgx = new Regex("[']");
            tempName = rgx.Replace(tempName, "_");

            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = null;
            saveFileDialog.FileName = tempName;
            saveFileDialog.RestoreDirectory = true;

            var result = saveFileDialog.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                try
                {
                    ExceptionHandler.LogAction("Store Log");
                    var targetDir = saveFileDialog.FileName;
                    string zipPassword = "ZIP_PASSWORD_PLACEHOLDER";

                    var zipToExtract = logPath + "//" + lastLogFile.Name;

                    var fastZip = new FastZip();
                    fastZip.Password = zipPassword;

                    var fileFilter = null as string;

                    fastZip.ExtractZip(zipToExtract, targetDir, fileFilter);
                }
                catch (Exception exception)
                {
                    MessageBox.Show("could not read file fom disk. Original error: " + exception.Message +
                                    exception.InnerException);
                }
            }
            else if (result != DialogResult.Cancel)
            {
                MessageBox.Show("Invalid location");
            }
        }

        /// <summary>
        /// Opens a new graph view and fills it from the log.
        /// </summary>
        private void showGraphtoolStripButton_Click(object sender, EventArgs e)
        {
            log_to_file.startNewGraphView();
            log_to_file.populateGraph(true);
        }

        /// <summary>
        /// Returns the channel count that the last recording start stored for rows 0 to 3, and 0
        /// for any other id.
        /// </summary>
        public int GetPGNLength(int id)
        {
            switch (id)
            {
                case 0:
                    return PGN130821_length;
                case 1:
                    return PGN130822_length;
                case 2:
                    return PGN130823_length;
                case 3:
                    return PGN130824_length;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True during a recording and during the constructor's probe run.
        /// </summary>
        public bool GetLoggerStarted()
        {
            return loggingStarted;
        }

        /// <summary>
        /// Adds a box and a unit label for each channel, below panel2, in columns of 20. The graph
        /// box follows for users with graph access, and the preset list is filled with the default
        /// preset selected.
        /// </summary>
        private void init_logger_view()
        {
            var normalRow = 0;
            var adjustForY = 0;
            var rowHeight = 10;

            for (var i = 0; i < logger_device_info.ChannelInfo.Length; i++)
            {
                // Caps the view at 81 channel boxes, indexes 0 to 80.
                if (i > 80) break;

                channel_info[i] = logger_device_info.ChannelInfo[i];

                check_box[i] = new CheckBox();
                check_box[i].Name = channel_info[i].ChName;
                check_box[i].Text = channel_info[i].ChName;
                check_box[i].TabIndex = i;
                check_box[i].AutoSize = true;
                check_box[i].AutoCheck = true;


                // Example: with panel2 at left 31, top 63 and height 61, the first box sits at x
                // 31 and y 144 (63 + 61 + 10 + 10), and its unit label sits 170 px to the right.
                check_box[i].Bounds = new Rectangle(panel2.Left + adjustForY, panel2.Top + panel2.Height + 10 + rowHeight + normalRow,
                                                    40, 22);

                checkBox_label[i] = new Label();
                checkBox_label[i].Name = channel_info[i].ChUnit;
                checkBox_label[i].Text = channel_info[i].ChUnit;
                checkBox_label[i].AutoSize = true;
                checkBox_label[i].Bounds = new Rectangle(panel2.Left + 170 + adjustForY,
                                                         panel2.Top + panel2.Height + 10 + rowHeight + normalRow, 40, 22);

                Controls.Add(check_box[i]);
                Controls.Add(checkBox_label[i]);

                // After each 20th box (indexes 19, 39, 59 and 79), the next column starts 220 px
                // to the right, back at the top. So 81 boxes make five columns, and the last holds
                // only index 80.
                if ((i + 1) % 20 == 0)
                {
                    if (i != 0)
                    {
                        adjustForY += 220;
                        normalRow = 0;
                    }
                    else
                    {
                        normalRow += check_box[i].Size.Height;
                    }
                }
                else
                {
                    normalRow += check_box[i].Size.Height;
                }
            }

            // The graph box goes where the next channel box would have gone.
            if (userProfileInfo.IsLoggerGraphAccess())
            {
                graphBox.Name = "Graph Check Box";
                graphBox.Text = "Show graph";
                graphBox.AutoSize = true;
                graphBox.AutoCheck = true;

                graphBox.Bounds = new Rectangle(panel2.Left + adjustForY,
                                                panel2.Top + panel2.Height + 10 + rowHeight + normalRow, 40, 22);

                Controls.Add(graphBox);
            }

            showGraphtoolStripButton.Visible = false;
            showGraphtoolStripButton.Enabled = false;

            //Rutiner for defaultsetups
            var index_of_default_setup = 0;

            // Picks the last entry named exactly "default", or the first entry if none has that
            // name. Setting SelectedIndex runs the preset handler, which checks that preset's
            // channels.
            for (var i = 0; i < logger_device_info.DefaultSetupInfo.Length; i++)
            {
                defaultSetupBox.Items.Add(logger_device_info.DefaultSetupInfo[i].DefaultName);

                if (logger_device_info.DefaultSetupInfo[i].DefaultName.Equals("default")) index_of_default_setup = i;
            }

            defaultSetupBox.SelectedIndex = index_of_default_setup;
        }

        /// <summary>
        /// Maps 1 to 12 to three-letter lower-case English month names; any other number gives an
        /// empty string.
        /// </summary>
        public static string MontNumToString(int dateNum)
        {
            var month = "";

            switch (dateNum)
            {
                case 1:
                    month = "jan";
                    break;
                case 2:
                    month = "feb";
                    break;
                case 3:
                    month = "mar";
                    break;
                case 4:
                    month = "apr";
                    break;
                case 5:
                    month = "may";
                    break;
                case 6:
                    month = "jun";
                    break;
                case 7:
                    month = "jul";
                    break;
                case 8:
                    month = "aug";
                    break;
                case 9:
                    month = "sep";
                    break;
                case 10:
                    month = "oct";
                    break;
                case 11:
                    month = "nov";
                    break;
                case 12:
                    month = "dec";
                    break;
            }

            return month;
        }

        /// <summary>
        /// Copies the tree built by busLogger into the form's view. Top nodes are copied by text
        /// only; lower nodes keep their checked state, and nodes that lead to checked values are
        /// expanded. Node order is kept, and setupBusDataToLog relies on that, since it maps node
        /// indexes back to busLogger's data.
        /// </summary>
        private void setupTreeView(TreeView sourceTree, TreeView targetTree)
        {
            foreach (TreeNode tn in sourceTree.Nodes)
            {
                var node = new TreeNode(tn.Text);

                // A device node is expanded when any value node two levels below it is checked.
                if (CopyChilds(node, tn)) node.Expand();

                targetTree.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Registered in InitializeComponent, so it runs before LoggerForm_Closing, which the
        /// constructor subscribes later. It stops and saves a running log, as LoggerForm_Closing
        /// would, before Stop clears the running flag; then it detaches the queues, stops the
        /// heartbeat and closes the graph before stopping the logger thread.
        /// </summary>
        private void LoggerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (loggingStarted) readButton_Click(null, null);

            MessageSorter.RemoveModuleQueue(ModuleQueue);

            if (hartbeatTimer != null)
                hartbeatTimer.Enabled = false;

            if (log_to_file != null)
                log_to_file.CloseGraph();

            Stop();
            Thread.Sleep(10);
        }


        /// <summary>
        /// Copies one level of children with their checked state, and hands the level below to
        /// CopyChildLastLevel. Returns true when any grandchild of willCopied is checked; the child
        /// leading to it is then expanded.
        /// </summary>
        private bool CopyChilds(TreeNode parent, TreeNode willCopied)
        {
            var hasCheckedChild = false;
            foreach (TreeNode tn in willCopied.Nodes)
            {
                var treenode = new TreeNode(tn.Text);
                treenode.Checked = tn.Checked;
                if (CopyChildLastLevel(treenode, tn))
                {
                    hasCheckedChild = true;
                    treenode.Expand();
                }

                parent.Nodes.Add(treenode);
            }

            return hasCheckedChild;
        }

        /// <summary>
        /// Copies one level of children, expands the checked ones and recurses through CopyChilds
        /// for deeper levels, ignoring that call's result. Returns true when any direct child is
        /// checked. The two methods alternate levels to any depth.
        /// </summary>
        private bool CopyChildLastLevel(TreeNode parent, TreeNode willCopied)
        {
            var hasCheckedChild = false;
            foreach (TreeNode tn in willCopied.Nodes)
            {
                var treenode = new TreeNode(tn.Text);
                treenode.Checked = tn.Checked;
                if (treenode.Checked)
                {
                    treenode.Expand();
                    hasCheckedChild = true;
                }

                CopyChilds(treenode, tn);

                parent.Nodes.Add(treenode);
            }

            return hasCheckedChild;
        }

        /// <summary>
        ///     Mask generator, for a filter.
        /// </summary>
        /// <param name="length">length is in bits.</param>
        /// <returns>Returns the a uint32 containing 1 than the asked length.</returns>
        private uint maskGenerator(uint length)
        {
            uint mask = 0;
            // Sets the low length bits. Example: length 10 gives 0x3FF, 0 gives 0 and 32 gives
            // 0xFFFFFFFF.
            for (var l = 0; l < length; l++) mask += (uint) 1 << l;
            return mask;
        }


        /// <summary>
        /// Walks the device, message and value levels of the view; each checked value node becomes
        /// one filter, filled from busLogger's data at the same three indexes. It appends to
        /// busDeviceFilter without clearing it and sets no source address; Go's PGN130816 branch
        /// assigns addresses.
        /// </summary>
        private void setupBusDataToLog()
        {
            foreach (TreeNode mainNode in busListView.Nodes)
                foreach (TreeNode subNode in mainNode.Nodes)
                    foreach (TreeNode dataNode in subNode.Nodes)
                        if (dataNode.Checked)
                        {
                            var list = busLogger.getBusDevices();

                            var filter = new BusDeviceLoggingFilter();

                            // The top node's index selects both the bus device and its data entry,
                            // so the tree and the lists must share one order.
                            filter.serialNumber = list[mainNode.Index].SerialNumber;
                            // Non-NMEA IDs are kept as they are and compared against the full
                            // 25-bit ID in Go. Other PGNs are shifted left by 8 to match Go's
                            // masked ID. Example: PGNID 0x1F201 becomes 0x1F20100, the value Go
                            // derives from ID 0x09F20123.
                            if (busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                         .PGNMessages[subNode.Index].NotNMEA2000)
                            {
                                filter.pgnID       = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                              .PGNMessages[subNode.Index].PGNID;
                                filter.notNMEA200 = true;
                            }
                            else
                            {
                                filter.pgnID       = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                              .PGNMessages[subNode.Index].PGNID << 8;
                                filter.notNMEA200 = false;
                            }

                            filter.resolution = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                         .PGNMessages[subNode.Index].PGNData[dataNode.Index].Resolution;
                            filter.startBit = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                       .PGNMessages[subNode.Index].PGNData[dataNode.Index].StartBit;
                            filter.bitLength = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                        .PGNMessages[subNode.Index].PGNData[dataNode.Index].BitFieldSize;
                            filter.dataType = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                       .PGNMessages[subNode.Index].PGNData[dataNode.Index].DataType;
                            filter.unit = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                   .PGNMessages[subNode.Index].PGNData[dataNode.Index].Unit;
                            filter.dataName = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                       .PGNMessages[subNode.Index].PGNData[dataNode.Index].DataName;

                            // This flag picks the filter list in SetPGNFilters and the decoding
                            // path in Go.
                            filter.fastPacket = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                         .PGNMessages[subNode.Index].FastPacket;
                            filter.deviceName = busLogger.getSlinkData().SLinkDevices[mainNode.Index].DeviceName;

                            filter.useIndexFilter = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                             .PGNMessages[subNode.Index].UseIndexFilter;
                            filter.indexFilterID = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                            .PGNMessages[subNode.Index].IndexFilterID;

                            filter.offset = busLogger.getSlinkData().SLinkDevices[mainNode.Index]
                                                     .PGNMessages[subNode.Index].PGNData[dataNode.Index].offset;
                            busDeviceFilter.Add(filter);
                        }
        }

        /// <summary>
        /// A left click selects the node under the pointer. A top node copies its checked state to
        /// its children and grandchildren, and any lower node copies it to its children. A click
        /// where there is no node leaves selectedNode null, and the empty catch swallows the
        /// resulting exception.
        /// </summary>
        private void busListViewMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                try
                {
                    busListView.SelectedNode = busListView.GetNodeAt(e.X, e.Y);
                    var selectedNode = busListView.SelectedNode;

                    if (selectedNode.Parent == null)
                    {
                        foreach (TreeNode message in selectedNode.Nodes)
                        {
                            message.Checked = selectedNode.Checked;
                            foreach (TreeNode data in message.Nodes) data.Checked = selectedNode.Checked;
                        }

                        Console.WriteLine("Device index:  " + selectedNode.Index);
                    }
                    else if (selectedNode.Parent != null)
                    {
                        foreach (TreeNode data in selectedNode.Nodes) data.Checked = selectedNode.Checked;

                        Console.WriteLine("CAN ID index: " + selectedNode.Index + ", Device index:  " +
                                          selectedNode.Parent.Index);
                    }
                    else if (selectedNode.Parent.Parent != null)
                    {
                        Console.WriteLine("message index: " + selectedNode.Index + ", CAN ID index: " +
                                          selectedNode.Parent.Index + ", Device index:  " +
                                          selectedNode.Parent.Parent.Index);
                    }
                }
                catch (Exception ex)
                {
                }
        }

        /// <summary>
        /// When called off the window thread, it queues itself there with BeginInvoke and does not
        /// wait.
        /// </summary>
        private void setStoreSuccessLabel(string s, bool visible, Color color)
        {
            if (storeSuccessLabel.InvokeRequired)
                storeSuccessLabel.BeginInvoke(new Action<string, bool, Color>(setStoreSuccessLabel), s, visible, color);
            else
            {
                storeSuccessLabel.Text = s;
                storeSuccessLabel.Visible = visible;
                storeSuccessLabel.ForeColor = color;
            }
        }

        /// <summary>
        /// Tolerates a null panel, since it can be called while the form is being set up.
        /// </summary>
        private void setLogTimerVisible(bool visible)
        {
            if (durationPanel != null)
                durationPanel.Visible = visible;
        }

        /// <summary>
        /// Frees the designer components. The channel boxes added at run time sit in Controls and
        /// are disposed with the form by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It subscribes LoggerForm_FormClosing, the preset handler and the
        /// toolbar handlers, and it starts the parameter button hidden. init_logger_view places the
        /// channel boxes from panel2's position and size set here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(LoggerForm));
            this.defaultSetupBox = new ComboBox();
            this.timeLabel = new Label();
            this.defaultLabel = new Label();
            this.BottomToolStripPanel = new ToolStripPanel();
            this.TopToolStripPanel = new ToolStripPanel();
            this.RightToolStripPanel = new ToolStripPanel();
            this.LeftToolStripPanel = new ToolStripPanel();
            this.ContentPanel = new ToolStripContentPanel();
            this.toolStrip1 = new ToolStrip();
            this.loggingToolStripButton = new ToolStripButton();
            this.parameterToolStripButton = new ToolStripButton();
            this.uploadToolStripButton = new ToolStripButton();
            this.saveToolStripButton = new ToolStripButton();
            this.showGraphtoolStripButton = new ToolStripButton();
            this.busListView = new TreeView();
            this.busDataLable = new Label();
            this.pictureBox1 = new PictureBox();
            this.storeSuccessLabel = new Label();
            this.logTimeNumber = new Label();
            this.durationPanel = new Panel();
            this.panel2 = new Panel();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            this.durationPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // defaultSetupBox
            // 
            this.defaultSetupBox.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.defaultSetupBox.FormattingEnabled = true;
            this.defaultSetupBox.Location = new Point(6, 31);
            this.defaultSetupBox.Name = "defaultSetupBox";
            this.defaultSetupBox.Size = new Size(181, 25);
            this.defaultSetupBox.TabIndex = 1;
            this.defaultSetupBox.SelectedIndexChanged += new EventHandler(this.defaultSetupBox_SelectedIndexChanged);
            // 
            // timeLabel
            // 
            this.timeLabel.AutoSize = true;
            this.timeLabel.Font = new Font("Microsoft Sans Serif", 10.2F);
            this.timeLabel.ForeColor = SystemColors.Desktop;
            this.timeLabel.Location = new Point(0, 0);
            this.timeLabel.Margin = new Padding(0);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new Size(88, 17);
            this.timeLabel.TabIndex = 3;
            this.timeLabel.Text = "Log duration";
            // 
            // defaultLabel
            // 
            this.defaultLabel.AutoSize = true;
            this.defaultLabel.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.defaultLabel.ForeColor = SystemColors.Desktop;
            this.defaultLabel.Location = new Point(3, 0);
            this.defaultLabel.Name = "defaultLabel";
            this.defaultLabel.Size = new Size(100, 17);
            this.defaultLabel.TabIndex = 4;
            this.defaultLabel.Text = "Choose preset";
            // 
            // BottomToolStripPanel
            // 
            this.BottomToolStripPanel.Location = new Point(0, 0);
            this.BottomToolStripPanel.Name = "BottomToolStripPanel";
            this.BottomToolStripPanel.Orientation = Orientation.Horizontal;
            this.BottomToolStripPanel.RowMargin = new Padding(3, 0, 0, 0);
            this.BottomToolStripPanel.Size = new Size(0, 0);
            // 
            // TopToolStripPanel
            // 
            this.TopToolStripPanel.Location = new Point(0, 0);
            this.TopToolStripPanel.Name = "TopToolStripPanel";
            this.TopToolStripPanel.Orientation = Orientation.Horizontal;
            this.TopToolStripPanel.RowMargin = new Padding(3, 0, 0, 0);
            this.TopToolStripPanel.Size = new Size(0, 0);
            this.TopToolStripPanel.Click += new EventHandler(this.toolStripContainer1_TopToolStripPanel_Click);
            // 
            // RightToolStripPanel
            // 
            this.RightToolStripPanel.Location = new Point(0, 0);
            this.RightToolStripPanel.Name = "RightToolStripPanel";
            this.RightToolStripPanel.Orientation = Orientation.Horizontal;
            this.RightToolStripPanel.RowMargin = new Padding(3, 0, 0, 0);
            this.RightToolStripPanel.Size = new Size(0, 0);
            // 
            // LeftToolStripPanel
            // 
            this.LeftToolStripPanel.Location = new Point(0, 0);
            this.LeftToolStripPanel.Name = "LeftToolStripPanel";
            this.LeftToolStripPanel.Orientation = Orientation.Horizontal;
            this.LeftToolStripPanel.RowMargin = new Padding(3, 0, 0, 0);
            this.LeftToolStripPanel.Size = new Size(0, 0);
            // 
            // ContentPanel
            // 
            this.ContentPanel.BackColor = Color.Gainsboro;
            this.ContentPanel.Size = new Size(150, 150);
            this.ContentPanel.Load += new EventHandler(this.toolStripContainer1_ContentPanel_Load);
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = SystemColors.Control;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new Size(40, 40);
            this.toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                this.loggingToolStripButton,
                this.parameterToolStripButton,
                this.uploadToolStripButton,
                this.saveToolStripButton,
                this.showGraphtoolStripButton
            });
            this.toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(1334, 47);
            this.toolStrip1.TabIndex = 8;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // loggingToolStripButton
            // 
            this.loggingToolStripButton.Image = (Image) resources.GetObject("loggingToolStripButton.Image");
            this.loggingToolStripButton.ImageTransparentColor = Color.Magenta;
            this.loggingToolStripButton.Name = "loggingToolStripButton";
            this.loggingToolStripButton.Size = new Size(95, 44);
            this.loggingToolStripButton.Text = "Start\nLogging";
            this.loggingToolStripButton.Click += new EventHandler(this.loggingToolStripButton_Click);
            // 
            // parameterToolStripButton
            // 
            this.parameterToolStripButton.Image = (Image) resources.GetObject("parameterToolStripButton.Image");
            this.parameterToolStripButton.ImageTransparentColor = Color.Magenta;
            this.parameterToolStripButton.Name = "parameterToolStripButton";
            this.parameterToolStripButton.Size = new Size(110, 44);
            this.parameterToolStripButton.Text = "Read\nParameters";
            this.parameterToolStripButton.Visible = false;
            this.parameterToolStripButton.Click += new EventHandler(this.parameterToolStripButton_Click);
            // 
            // uploadToolStripButton
            // 
            this.uploadToolStripButton.Image = (Image) resources.GetObject("uploadToolStripButton.Image");
            this.uploadToolStripButton.ImageTransparentColor = Color.Magenta;
            this.uploadToolStripButton.Name = "uploadToolStripButton";
            this.uploadToolStripButton.Size = new Size(89, 44);
            this.uploadToolStripButton.Text = "Upload\nLogs";
            this.uploadToolStripButton.Click += new EventHandler(this.uploadToolStripButton_Click);
            // 
            // saveToolStripButton
            // 
            this.saveToolStripButton.Image = (Image) resources.GetObject("saveToolStripButton.Image");
            this.saveToolStripButton.ImageTransparentColor = Color.Magenta;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Size = new Size(91, 44);
            this.saveToolStripButton.Text = "Save As";
            this.saveToolStripButton.Click += new EventHandler(this.saveToolStripButton_Click);
            // 
            // showGraphtoolStripButton
            // 
            this.showGraphtoolStripButton.Image = (Image) resources.GetObject("showGraphtoolStripButton.Image");
            this.showGraphtoolStripButton.ImageTransparentColor = Color.Magenta;
            this.showGraphtoolStripButton.Name = "showGraphtoolStripButton";
            this.showGraphtoolStripButton.Size = new Size(115, 44);
            this.showGraphtoolStripButton.Text = "Show Graph";
            this.showGraphtoolStripButton.Click += new EventHandler(this.showGraphtoolStripButton_Click);
            // 
            // busListView
            // 
            this.busListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.busListView.CheckBoxes = true;
            this.busListView.Location = new Point(919, 82);
            this.busListView.Name = "busListView";
            this.busListView.Size = new Size(403, 415);
            this.busListView.TabIndex = 9;
            // 
            // busDataLable
            // 
            this.busDataLable.AutoSize = true;
            this.busDataLable.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.busDataLable.ForeColor = SystemColors.Desktop;
            this.busDataLable.Location = new Point(916, 63);
            this.busDataLable.Name = "busDataLable";
            this.busDataLable.Size = new Size(97, 17);
            this.busDataLable.TabIndex = 3;
            this.busDataLable.Text = "Available data";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox1.Cursor = Cursors.Hand;
            this.pictureBox1.Image = (Image) resources.GetObject("pictureBox1.Image");
            this.pictureBox1.InitialImage = (Image) resources.GetObject("pictureBox1.InitialImage");
            this.pictureBox1.Location = new Point(1219, 500);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(103, 64);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 19;
            this.pictureBox1.TabStop = false;
            // 
            // storeSuccessLabel
            // 
            this.storeSuccessLabel.AutoSize = true;
            this.storeSuccessLabel.BackColor = Color.Transparent;
            this.storeSuccessLabel.ForeColor = Color.DarkGreen;
            this.storeSuccessLabel.Location = new Point(28, 542);
            this.storeSuccessLabel.Name = "storeSuccessLabel";
            this.storeSuccessLabel.Size = new Size(0, 13);
            this.storeSuccessLabel.TabIndex = 20;
            // 
            // logTimeNumber
            // 
            this.logTimeNumber.AutoSize = true;
            this.logTimeNumber.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.logTimeNumber.Location = new Point(-1, 31);
            this.logTimeNumber.Name = "logTimeNumber";
            this.logTimeNumber.Size = new Size(38, 20);
            this.logTimeNumber.TabIndex = 21;
            this.logTimeNumber.Text = "N/A";
            // 
            // durationPanel
            // 
            this.durationPanel.BorderStyle = BorderStyle.FixedSingle;
            this.durationPanel.Controls.Add(this.logTimeNumber);
            this.durationPanel.Controls.Add(this.timeLabel);
            this.durationPanel.Location = new Point(225, 63);
            this.durationPanel.Margin = new Padding(0);
            this.durationPanel.Name = "durationPanel";
            this.durationPanel.Size = new Size(195, 61);
            this.durationPanel.TabIndex = 22;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.defaultLabel);
            this.panel2.Controls.Add(this.defaultSetupBox);
            this.panel2.ForeColor = SystemColors.ControlText;
            this.panel2.Location = new Point(31, 63);
            this.panel2.Margin = new Padding(0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(195, 61);
            this.panel2.TabIndex = 23;
            // 
            // LoggerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(1334, 564);
            this.Controls.Add(this.storeSuccessLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.busListView);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.busDataLable);
            this.Controls.Add(this.durationPanel);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon) resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(950, 520);
            this.Name = "LoggerForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "S-Link Logger";
            this.FormClosing += new FormClosingEventHandler(this.LoggerForm_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize) this.pictureBox1).EndInit();
            this.durationPanel.ResumeLayout(false);
            this.durationPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
