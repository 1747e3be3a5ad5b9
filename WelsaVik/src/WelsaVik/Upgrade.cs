/*
 * Connects to a CAN adapter, keeps a table of devices found on the bus, and upgrades a device's
 * firmware, bootloader or data packages. Connect opens the hardware and starts timers that
 * broadcast search, main-switch and system-time frames. It also starts a background thread that
 * passes each message queued by AddToQueue to ProcessDeviceData, which adds or refreshes entries
 * in localStorage. Each entry has a timeout timer that removes it and raises DeviceChanged when
 * the device stops answering. An upgrade pauses searching and the status thread, runs a state
 * machine that reads frames straight from the adapter and may change the baud rate, then clears
 * the table and resumes. Images and metadata come from the package loaded by SetSifFile, so that
 * call comes before any upgrade.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using SifManagement;

namespace WelsaVik
{
    /// <summary>
    /// All members are static, so every caller in the process shares one connection, one device
    /// table and one upgrade worker.
    /// </summary>
    public class Upgrade
    {
        /// <summary>
        /// Signature for listeners added through AddStatusEventHandler; the status thread calls
        /// them with a CANResult.
        /// </summary>
        public delegate void StatusEventHandler(CANResult status);

        /// <summary>
        /// Starts with an empty delegate, so raising the event needs no null check. It is raised on
        /// whichever thread runs the message loop, a device timeout or one of the clear methods, so
        /// subscribers may need to marshal to their own thread.
        /// </summary>
        public static event DeviceChangedDelegate DeviceChanged = delegate { };
        public delegate void DeviceChangedDelegate(WhatHappened action, Device device);
        /// <summary>
        /// Raised from the worker's completion handler with the outcome; the empty initial delegate
        /// lets it be raised with no subscribers.
        /// </summary>
        public static event EventHandler<UpgradeCompleteEventArgs> UpgradeComplete = delegate { };
        /// <summary>
        /// One worker serves all asynchronous upgrades. Connect attaches its DoWork and completion
        /// handlers and Disconnect detaches them, so the two calls must alternate or the handlers
        /// run twice.
        /// </summary>
        private static BackgroundWorker upgradeWorker = new BackgroundWorker();
        /// <summary>
        /// Null until SetSifFile runs; every Sif accessor and image lookup dereferences it.
        /// </summary>
        public static SifManagement.SifFile sifFile;
        /// <summary>
        /// States of the upgrade state machine, in protocol order: waitNodeReady, waitComOpen,
        /// waitProgStartAck, waitDataAck, then waitComClosed. After that comes waitDataPackage,
        /// which loops back to waitComOpen for each package the device requests.
        /// </summary>
        private enum UpgradeStateInternal
        {
            waitNodeReady, waitComOpen, waitProgStartAck, waitDataAck, waitComClosed , waitDataPackage 
        }

        /// <summary>
        /// The mask keeps bits 8 to 24 of an extended identifier, dropping the low byte, so each
        /// name message type is matched by its base value whatever that byte holds. For example,
        /// 0x00FFE1AB masked gives 0x00FFE100, the product name base.
        /// </summary>
        private const uint SLINK_ID_BASE_NAME_MESSAGE_MASK = 0x01FFFF00;
        private const uint SLINK_ID_BASE_NAME_MESSAGE_INFO_ID = 0x00FFE000;
        private const uint SLINK_ID_BASE_NAME_MESSAGE_PRODUCT_NAME_ID = 0x00FFE100;
        private const uint SLINK_ID_BASE_NAME_MESSAGE_SERIAL_NUMBER_ID = 0x00FFE200;
        private const uint SLINK_ID_BASE_NAME_MESSAGE_INSTANCE_ID = 0x00FFE300;

        /// <summary>
        /// Connect starts these three timers and Disconnect stops them; a synchronous upgrade stops
        /// and restarts them. Each elapsed handler returns early while periodic transmits are
        /// disabled. The search period is changed later through SetTime.
        /// </summary>
        private static PeriodicTimer sendMainSwitchOn = new PeriodicTimer(sendMainSwitchOn_Elapsed, 1000);
        private static PeriodicTimer sendsystemTime = new PeriodicTimer(sendsystemTimePGN_Elapsed, 1000);
        private static PeriodicTimer transmitSearchTimer = new PeriodicTimer(transmitSearchTimer_Elapsed, 2000);



        /// <summary>
        /// Keyed by a 24-bit device value. For standard messages it is taken from Data[3..5], and
        /// for name messages from Data[0..2], so replies land on the entry their request came from.
        /// Each value pairs the Device with its removal timer.
        /// </summary>
        private static ConcurrentDictionary<ulong, DeviceStuff> localStorage = new ConcurrentDictionary<ulong, DeviceStuff>();

        private static MetaInfo metaInfo = new MetaInfo();
        private static DorlavioLoggerInfo loggerInfo = new DorlavioLoggerInfo();
        private static DorlavioFaultCodeInfo faultCodeInfo = new DorlavioFaultCodeInfo();
        private static DorlavioUserProfileInfo userProfileInfo = new DorlavioUserProfileInfo();
        private static DorlavioNoSlinkInfo nonSlinkInfo = new DorlavioNoSlinkInfo();
        /// <summary>
        /// Null until SetSifFile loads a package.
        /// </summary>
        private static List<DorlavioDeviceConfig> configList;
        /// <summary>
        /// Empty until SetSifFile copies the bus data JSON out of the package.
        /// </summary>
        private static string busDataJsonString = "";
        /// <summary>
        /// Null until the first Connect; AddToQueue silently drops messages while it is null, and
        /// each Connect replaces it with a fresh, empty queue.
        /// </summary>
        private static ConcurrentQueue<TCLightMsg> upgradeMessages;
        private static StatusThread statusThread = new StatusThread(200);
        /// <summary>
        /// Last percentage reported by updateProgress, kept across calls so only changes reach
        /// ReportProgress.
        /// </summary>
        private static int percentLast = 0;
        /// <summary>
        /// Passed to each new DeviceStuff as the silence allowed before the device's removal
        /// handler runs.
        /// </summary>
        private static int deviceTimeout = 3000;
        private static bool isConnected = false;
        private static ImageChoice lastImageChoice = ImageChoice.FIRMWARE;
        private static UpgradeResult lastUpgradeResult = UpgradeResult.NONE;
        /// <summary>
        /// Written by the worker thread during an asynchronous upgrade and read by GetUpgradeStatus
        /// from any thread.
        /// </summary>
        private static UpgradeStatus upgradeStatus;
        /// <summary>
        /// Created on the first Connect and reused by later connections. Its loop reads the
        /// upgradeMessages field on every pass, so it follows the queue that each Connect replaces.
        /// </summary>
        private static Thread ReadProcessMessagesThread;
        /// <summary>
        /// When true, all three periodic elapsed handlers skip their transmits, while the timers
        /// themselves keep running.
        /// </summary>
        private static bool _DisablePeriodicTransmits = false;

        /// <summary>
        /// Each call adds another subscriber to the status thread's change event.
        /// </summary>
        public static void AddStatusEventHandler(StatusEventHandler seh)
        {
            statusThread.OnStatusChanged += new StatusThread.StatusChanged(seh);
        }

        /// <summary>
        /// Does nothing when not connected. Otherwise it detaches the worker handlers and stops the
        /// status thread, the timers and MessageSorter before closing the adapter. isConnected is
        /// cleared before the close, so a failed close still leaves the class disconnected, but the
        /// device list is then not cleared and no REMOVED events are raised.
        /// </summary>
        public static void Disconnect()
        {
            if (!isConnected)
            {
                return;
            }
            upgradeWorker.DoWork -= new DoWorkEventHandler(upgradeWorker_DoWork);
            upgradeWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(upgradeWorker_RunWorkerCompleted);

            statusThread.Stop();
            transmitSearchTimer.Stop();
            sendMainSwitchOn.Stop();
            sendsystemTime.Stop();
            MessageSorter.Stop();
            isConnected = false;
            if (CANLight.Close(SLink.currentHw) != CANResult.OK)
            {
                return;
            }

            clearDevices();

            
           
        }

        /// <summary>
        /// Stops every entry's timer and raises REMOVED for it, but leaves the entries in
        /// localStorage; the next Connect empties the table.
        /// </summary>
        private static void clearDevices()
        {
            foreach (DeviceStuff item in localStorage.Values)
            {
                item.Timeout.Stop();
                DeviceChanged(WhatHappened.REMOVED, item.Data);
            }
        }

        /// <summary>
        /// Runs forever on the background thread. On each pass it sets the search interval, drains
        /// every queued message into ProcessDeviceData, then calls SpinOnce, which spins briefly at
        /// first and yields the thread after repeated calls.
        /// </summary>
        private static void ProcessMessages()
        {
            TCLightMsg msg = null;
            SpinWait spin = new SpinWait();

            while (true)
            {
                // Searches every 100 while no device is known and every 2000 once one is, so the
                // first device is found quickly without flooding the bus later.
                if (GetConnectedDevices().Count == 0)
                {
                    transmitSearchTimer.SetTime(100);
                }
                else
                {
                    transmitSearchTimer.SetTime(2000);
                }
                while (upgradeMessages.TryDequeue(out msg) == true)
                {
                    // A backlog over 1000 messages is only logged; every message is still
                    // processed.
                    if (upgradeMessages.Count() >1000)
                    {
                        Console.WriteLine("Issue with Queue handling" + upgradeMessages.Count().ToString());

                    }
                    if (msg != null)
                        ProcessDeviceData(msg);
                }

                spin.SpinOnce();
            }
        }

        /// <summary>
        /// Producer side of the queue that ProcessMessages drains; the queue is concurrent, so any
        /// thread may call this.
        /// </summary>
        public static void AddToQueue(TCLightMsg msg)
        {
            if (upgradeMessages != null)
                upgradeMessages.Enqueue(msg);
        }

        /// <summary>
        /// Unlike clearDevices, this also empties the table after raising REMOVED for each entry.
        /// </summary>
        public static void clearAllDevices()
        {
            // Each entry goes with its timer, so it is not listed after this nor removed again.
            foreach (DeviceStuff item in localStorage.Values)
            {
                item.Timeout.Stop();
                DeviceChanged(WhatHappened.REMOVED, item.Data);
            }
            localStorage.Clear();
        }


        /// <summary>
        /// Opens the adapter first and returns its error without starting anything else if that
        /// fails. Otherwise it starts the status thread, MessageSorter and the three timers, wires
        /// the worker and resets the table and queue. It then sends one search at once, so devices
        /// answer before the first timer tick.
        /// </summary>
        public static CANResult Connect()
        {
            CANResult status = connect();
            if (status != CANResult.OK)
            {
                return status;
            }
            
            statusThread.Start();
            
            MessageSorter.Start();

            upgradeStatus = UpgradeStatus.NONE;
            sendMainSwitchOn.Start();
            sendsystemTime.Start();
            transmitSearchTimer.Start();

            upgradeWorker.DoWork += new DoWorkEventHandler(upgradeWorker_DoWork);
            upgradeWorker.WorkerSupportsCancellation = true;
            upgradeWorker.WorkerReportsProgress = true;
            upgradeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(upgradeWorker_RunWorkerCompleted);
            
            isConnected = true;
            // Entries from a previous session are dropped here without REMOVED events.
            localStorage.Clear();
            Thread.Sleep(200);
            // A new queue discards any messages left over from an earlier connection.
            upgradeMessages = new ConcurrentQueue<TCLightMsg>();

            // The processing thread is started only once; later connections reuse it.
            if (ReadProcessMessagesThread == null)
            {
                ReadProcessMessagesThread = new Thread(ProcessMessages);
                ReadProcessMessagesThread.IsBackground = true;
                ReadProcessMessagesThread.Name = "Read Upgrade Messages Thread";
                ReadProcessMessagesThread.Start();


            }

            SLink.TransmitMessage(SLink.SearchMessage());
           
            return CANResult.OK;
        }

        private static void transmitSearchTimer_Elapsed()
        {
            if (_DisablePeriodicTransmits)
                return;
            SLink.TransmitMessage(SLink.SearchMessage());
        }

        /// <summary>
        /// Tries USB2CAN and then PCAN at SLink.defaultBaudRate and records the adapter that opened
        /// in SLink.currentHw. If both fail, it returns the PCAN result. changeBaudRate also calls
        /// this to reopen the adapter at a new rate.
        /// </summary>
        private static CANResult connect()
        {
            CANResult res = CANLight.Init(HardwareType.USB2CAN, SLink.defaultBaudRate, FramesType.INIT_TYPE_EX);
            if (res == CANResult.OK) { SLink.currentHw = HardwareType.USB2CAN; return res; }

            res = CANLight.Init(HardwareType.PCAN, SLink.defaultBaudRate, FramesType.INIT_TYPE_EX);
            if (res == CANResult.OK) { SLink.currentHw = HardwareType.PCAN; return res; }

            return res;
        }

        /// <summary>
        /// Loads the package at path and caches its metadata, logger, fault-code, bus-data,
        /// non-S-Link and device-config sections in the static fields that the getters below
        /// return.
        /// </summary>
        public static void SetSifFile(string path)
        {
            sifFile = new SifManagement.SifFile(path);
            metaInfo = sifFile.getMetaInfo();
            loggerInfo = sifFile.GetLoggerInfo();
            faultCodeInfo = sifFile.GetFaultCodeInfo();
            busDataJsonString = sifFile.GetBusDataJsonString();
            nonSlinkInfo = sifFile.GetNonSlinkInfo();
            configList = sifFile.GetDeviceConfigList();
        }

        public static string GetSifContentVersion()
        {
            return sifFile.contentName;
        }

        /// <summary>
        /// True only when the package carries all three of available version, required version and
        /// download link.
        /// </summary>
        public static bool SifContainsVersionInfo()
        {
            return (sifFile.AvailableVersion != null
                && sifFile.RequiredVersion != null
                && sifFile.DownloadLink != null);
        }

        public static Version SifRequiredVersion()
        {
            return sifFile.RequiredVersion;
        }

        public static Version SifAvailableVersion()
        {
            return sifFile.AvailableVersion;
        }

        public static string SifDownloadLink()
        {
            return sifFile.DownloadLink;
        }

        /// <summary>
        /// Extracts the package's documentation to path; like the other Sif accessors it needs
        /// SetSifFile to have run first.
        /// </summary>
        public static void SifUnzipChangelog(string path)
        {
            sifFile.unzipDocumentation(path);
        }

        // Blocking
        internal static bool UpgradeDevice(Device device, ImageData image, List<ImageData> dataPackagesImageFw,  ushort baudRate)
        {
            transmitSearchTimer.Stop();
            sendMainSwitchOn.Stop();
            sendsystemTime.Stop();

            // A null device is reported as NONE and a null image as INVALID_IMAGE; both return
            // before the timers are restarted.
            if (device == null)
            {
                lastUpgradeResult = UpgradeResult.NONE;
                return false;
            }
            if (image == null)
            {
                lastUpgradeResult = UpgradeResult.INVALID_IMAGE;
                return false;
            }

            var upgrader = new SyncUpgrader(device, image, dataPackagesImageFw,baudRate);
            upgrader.GoAndWait();
            lastUpgradeResult = upgrader.Result;

            sendMainSwitchOn.Start();
            sendsystemTime.Start();
            transmitSearchTimer.Start();
          
            return upgrader.Success;
        }

        // Blocking
        public static bool UpgradeDevice(Device device, ImageChoice choice,  ushort baudRate)
        {
            try
            {
                var img = GetImageData(device, choice);
                List<ImageData> dataPackagesImageFw = GetDataPackageImageData(device);
                return UpgradeDevice(device, img, dataPackagesImageFw, baudRate);
            }
            catch (FileNotFoundException)
            {
                lastUpgradeResult = UpgradeResult.MISSING_FILE;
                return false;
            }
            catch (Exception)
            {
                lastUpgradeResult = UpgradeResult.MISSING_FILE;
                return false;
            }
        }
        // Blocking
        public static bool ForceUpgradeDevice(Device device, ImageChoice choice, byte deviceTypeToForce, ushort baudRate)
        {
            Device FakeDevice = new Device(deviceTypeToForce, device.SerialNumber.ToUInt32(), device.HardwareRevision.ToUInt16(), device.BootloaderVersion.ToUInt16(), device.FirmwareVersion.ToUInt16());

            try
            {

                var img = GetImageData(FakeDevice, choice);
                List<ImageData> dataPackagesImageFw = GetDataPackageImageData(device);
                return UpgradeDevice(device, img, dataPackagesImageFw,baudRate);
            }
            catch (FileNotFoundException)
            {
                lastUpgradeResult = UpgradeResult.MISSING_FILE;
                return false;
            }
            catch (Exception)
            {
                lastUpgradeResult = UpgradeResult.MISSING_FILE;
                return false;
            }
        }

        /// <summary>
        /// Dequeues and discards every queued message; it does nothing before the first Connect.
        /// </summary>
        public static void clearMessages()
        {
            if (upgradeMessages == null)
            {
                return;
            }
            TCLightMsg msg;
            do
            {
            
            }
            while (upgradeMessages.TryDequeue(out msg));

        }

        // Blocking
        public static bool UpgradeDeviceAndBootloader(Device device, ushort baudRate)
        {
            if (device == null)
            {
                return false;
            }
            if (UpgradeDevice(device, ImageChoice.BOOTLOADER, baudRate)) // blocking call
            {
                // Wait for the device to reset and be detected again
                if (!WaitForDevice(device))
                {
                    lastUpgradeResult = UpgradeResult.WAIT_TIMEOUT;
                    return false;
                }
                return UpgradeDevice(device, ImageChoice.FIRMWARE, baudRate); // blocking call
            }
            return false;
        }

        /// <summary>
        /// Polls the device list every 200 ms until the deadline, about 150 polls for the default
        /// 30 s, then checks once more after it. Contains relies on Device's equality to match the
        /// reappeared entry.
        /// </summary>
        private static bool WaitForDevice(Device device, double timeoutSeconds = 30.0)
        {
            DateTime timeout = DateTime.Now.AddSeconds(timeoutSeconds);
            while ( DateTime.Now < timeout )
            {
                if (GetConnectedDevices().Contains(device))
                { 
                    return true;
                }
                System.Threading.Thread.Sleep(200);
            }
            return GetConnectedDevices().Contains(device);
        }

        // Returns a value while waiting for async operation
        public static UpgradeResult GetLastUpgradeStatus()
        {
            return lastUpgradeResult;
        }

        public static ImageChoice GetLastImageChoice()
        {
            return lastImageChoice;
        }

        // Non blocking. Return value is last status of operation
        public static void UpgradeBootloaderAsync(Device device, ushort baudRate)
        {
            var img = GetImageData(device, ImageChoice.BOOTLOADER);
           
            UpgradeDeviceInternal(device, img,null,baudRate);
        }

        // Non blocking. Return value is last status of operation
        public static void UpgradeFirmwareAsync(Device device, ushort baudRate)
        {
            var img = GetImageData(device, ImageChoice.FIRMWARE);
            var imgFw = GetDataPackageImageData(device);
            UpgradeDeviceInternal(device, img, imgFw, baudRate);
        }

        /// <summary>
        /// Bundles the arguments into an UpgradeDescription, which DoWork reads back from
        /// e.Argument.
        /// </summary>
        internal static void UpgradeDeviceInternal(Device device, ImageData image,List<ImageData> dataPackagesFw, ushort baudRate)
        {
            UpgradeDescription des = new UpgradeDescription(device, image, dataPackagesFw, baudRate);
            upgradeWorker.RunWorkerAsync(des);
        }

        /// <summary>
        /// Throws when the metadata lists no firmware or bootloader for the device, and returns
        /// null for any other choice. Only the firmware lookup passes the package's CRC flag to
        /// getImageFile.
        /// </summary>
        private static ImageData GetImageData(Device device, ImageChoice choice)
        {
            ImageData fileImage = null;
            switch (choice)
            {
                case ImageChoice.FIRMWARE:
                    var firmware = metaInfo.AvailableFirmware(device);
                    if (firmware == null)
                    {
                        throw new Exception("Firmware info missing.");
                    }
                    fileImage = sifFile.getImageFile(firmware.FileName, firmware.FileType, firmware.FileHasCRC);
                    break;
                case ImageChoice.BOOTLOADER:
                    var bl = metaInfo.AvailableBootloader(device);
                    if (bl == null)
                    {
                        throw new Exception("Bootloader info missing.");
                    }
                    fileImage = sifFile.getImageFile(bl.FileName, bl.FileType);
                    break;
                default:
                    break;
            }
            return fileImage;
        }

        /// <summary>
        /// Returns an empty list when the metadata has no data package entry for the device. Each
        /// image is tagged with its package id, which the state machine matches against the id byte
        /// a device sends when it requests a package.
        /// </summary>
        private static List<ImageData> GetDataPackageImageData(Device device)
        {
            List<ImageData> images = new List<ImageData>();

            var fw = metaInfo.AvailableDataPackage(device);

            if (fw != null)
            {
                foreach (SifManagement.DataPackage dp in fw.DataPackagesList.dataPackages)
                {
                    ImageData image = null;
                    ImageType imageType = ImageType.SREC;
                    // File types other than srec, ihex and bin fall back to SREC.
                    switch (dp.FileType)
                    {
                        case FirmwareFileType.srec:
                            imageType = ImageType.SREC;
                            break;
                        case FirmwareFileType.ihex:
                            imageType = ImageType.IHEX;
                            break;
                        case FirmwareFileType.bin:
                            imageType = ImageType.BIN;
                            break;
                        default:
                            imageType = ImageType.SREC;
                            break;

                    }

                    image = sifFile.getImageFile(dp.FileName, imageType);
                    image.imageId = dp.id;
                    images.Add(image);

                }


            }

            return images;
        }

        // Returns a value while waiting for async operation
        public static UpgradeStatus GetUpgradeStatus()
        {
            return upgradeStatus;
        }

        public static void AddProgressChangedEventHandler(ProgressChangedEventHandler pceh)
        {
            upgradeWorker.ProgressChanged += pceh;
        }
        public static void RemoveProgressChangedEventHandler(ProgressChangedEventHandler pceh)
        {
            upgradeWorker.ProgressChanged -= pceh;
        }

        /// <summary>
        /// Only sets the worker's cancellation flag; the state machine checks it once per loop
        /// iteration and then returns CANCELLED.
        /// </summary>
        public static void CancelAsyncUpgrade()
        {
            upgradeWorker.CancelAsync();
        }

        /// <summary>
        /// Copies the current Device references into a new list, so callers can iterate while the
        /// table changes.
        /// </summary>
        public static List<Device> GetConnectedDevices()
        {
            List<Device> devices = new List<Device>();
            foreach (DeviceStuff item in localStorage.Values)
            {
                devices.Add(item.Data);
            }
            return devices;
        }

        /// <summary>
        /// Polls every 50 ms for up to 1000 ms, at most 20 polls, and returns the first non-empty
        /// snapshot. If nothing appears, it returns an empty list.
        /// </summary>
        public static List<Device> AwaitConnectedDevices()
        {
            List<Device> devices = new List<Device>();

            int timeOut = 1000;
            int timeWait = 50;
            int timeSpend = 0;
            
            while ((devices.Count == 0) && (timeSpend < timeOut))
            {
                foreach (DeviceStuff item in localStorage.Values)
                {
                    devices.Add(item.Data);
                }
                if (devices.Count == 0)
                {
                    Thread.Sleep(timeWait);
                    timeSpend += timeWait;
                }

            }
            
            return devices;
        }

        public static Device[] GetConnectedDevicesArray()
        {
            List<Device> devices = GetConnectedDevices();
            return devices.ToArray();
        }

        /// <summary>
        /// The closure captures id. TryRemove succeeds only for the first caller, so a device is
        /// reported REMOVED at most once, even if a clear method runs at the same time.
        /// </summary>
        private static TimeoutTimer.TimeoutEventHandler NewRemoveDeviceDelegate(ulong id)
        {
            return delegate()
            {
                DeviceStuff temp;
                if (localStorage.TryRemove(id, out temp) == true)
                {
                    DeviceChanged(WhatHappened.REMOVED, temp.Data);
                }
            };
        }

        /// <summary>
        /// Accepts standard frames whose decoded function is search, node-ready or boot-firmware,
        /// and extended frames whose masked base is one of the four name messages.
        /// </summary>
        public static bool IsUpgradeMessage(TCLightMsg msg)
        {
            if (msg.MsgType == MsgTypes.MSGTYPE_STANDARD)
            {
                uint id = msgID(msg);
                if (id == SLink.ID_SEARCH_NETWORK || id == SLink.ID_NODE_READY || id == SLink.ID_BOOT_FW)
                {
                    return true;
                }
            }
            else if (msg.MsgType == MsgTypes.MSGTYPE_EXTENDED)
            {
                uint extId = msg.ID & SLINK_ID_BASE_NAME_MESSAGE_MASK;
                switch (extId)
                {
                    case SLINK_ID_BASE_NAME_MESSAGE_INFO_ID:
                    case SLINK_ID_BASE_NAME_MESSAGE_PRODUCT_NAME_ID:
                    case SLINK_ID_BASE_NAME_MESSAGE_SERIAL_NUMBER_ID:
                    case SLINK_ID_BASE_NAME_MESSAGE_INSTANCE_ID:
                        return true;
                    default:
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Standard frames of length 8 create a Device carrying the 48-bit id from Data[0..5] and
        /// either a firmware or a bootloader version. The table key is then replaced by the 24-bit
        /// value in Data[3..5]. Extended name messages only update an entry that already exists and
        /// never add one.
        /// </summary>
        public static void ProcessDeviceData(TCLightMsg msg)
        {
            ulong Id = getDeviceId(msg);
            Device newDevice;

            if (msg.MsgType == MsgTypes.MSGTYPE_STANDARD)
            {
                switch (msgID(msg))
                {
                    case SLink.ID_SEARCH_NETWORK:
                    case SLink.ID_NODE_READY:
                        if (msg.Len != 8) return; // discard messages with unexpected length
                        newDevice = new Device(Id, 0, firmwareVersion(msg));
                        break;
                    case SLink.ID_BOOT_FW:
                        if (msg.Len != 8) return; // discard messages with unexpected length
                        newDevice = new Device(Id, bootloaderVersion(msg), 0);
                        break;
                    default:
                        return;
                }
                // For example, Data[3..5] of 0x12, 0x34 and 0x56 give the key 0x123456.
                Id = (ulong)msg.Data[3] << 16 | (ulong)msg.Data[4] << 8 | (ulong)msg.Data[5];
            }
            else
            {
                ulong nameId;
                DeviceStuff named;
                switch (msg.ID & SLINK_ID_BASE_NAME_MESSAGE_MASK)
                {
                    case SLINK_ID_BASE_NAME_MESSAGE_INFO_ID:
                        nameId = nameMessageDeviceId(msg);
                        if (localStorage.TryGetValue(nameId, out named) == true)
                            named.Data.updateDeviceInfoString(new Device(0, 0, 0, msg.Data), msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_PRODUCT_NAME_ID:
                        nameId = nameMessageDeviceId(msg);
                        if (localStorage.TryGetValue(nameId, out named) == true)
                            named.Data.updateProductNameString(new Device(0, 0, 0, msg.Data), msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_SERIAL_NUMBER_ID:
                        nameId = nameMessageDeviceId(msg);
                        if (localStorage.TryGetValue(nameId, out named) == true)
                            named.Data.updateSerialNumberString(new Device(0, 0, 0, msg.Data), msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_INSTANCE_ID:
                        nameId = nameMessageDeviceId(msg);
                        if (localStorage.TryGetValue(nameId, out named) == true)
                        {
                            // Byte 3 carries the instance and byte 4 the device options.
                            named.Data.updateInstance(msg.Data[3]);
                            named.Data.updateDeviceOptions(msg.Data[4]);
                        }
                        break;
                    default:
                        break;
                }
                return;
            }

            // The lock keeps the check, update and add sequence from interleaving if this method
            // runs on more than one thread. The ConcurrentDictionary only protects single
            // operations, and the timeout removal handler does not take the lock, so the entry is
            // looked up once and used from there.
            lock (localStorage)
            {
                DeviceStuff stored;
                if (localStorage.TryGetValue(Id, out stored) == true)
                {
                    // Stopping and restarting the timer around the merge restarts the timeout
                    // window on every announcement. CHANGED is raised only when Update set the
                    // updated flag, and the flag is then cleared so the next unchanged
                    // announcement stays silent.
                    stored.Timeout.Stop();
                    stored.Data.Update(newDevice);
                    stored.Timeout.Start();
                    if (stored.Data.updated == true)
                    {
                        DeviceChanged(WhatHappened.CHANGED, stored.Data);
                        stored.Data.updated = false;
                    }
                }
                else
                {
                    // First time this device has announced its presense, so ask it for more identification info
                    DeviceStuff d = new DeviceStuff(newDevice, deviceTimeout);
                    d.Timeout.SetEventHandler(NewRemoveDeviceDelegate(Id));
                    d.Timeout.Start();
                    localStorage.TryAdd(Id, d);
                    // Reads the entry back through the indexer, so an entry already present under
                    // this key is the one reported.
                    DeviceChanged(WhatHappened.ADDED, localStorage[Id].Data);
                    // The device's replies to these three requests come back as extended name
                    // messages and are merged into the entry above.
                    SLink.TransmitMessage(SLink.RequestDeviceStringMessage(msg.Data));
                    SLink.TransmitMessage(SLink.RequestProductNameMessage(msg.Data));
                    SLink.TransmitMessage(SLink.RequestSerialNumberMessage(msg.Data));
                   
                }
            }
               
            
        }

        /// <summary>
        /// Big-endian 24-bit value from Data[0..2], matching the key ProcessDeviceData builds from
        /// Data[3..5].
        /// </summary>
        private static ulong nameMessageDeviceId(TCLightMsg msg)
        {
            return (ulong)msg.Data[0] << 16 | (ulong)msg.Data[1] << 8 | (ulong)msg.Data[2];
        }

        /// <summary>
        /// An extended frame goes to ProcessExtendedMessage and then still runs through the
        /// standard path below. There CreateDeviceFromMessage returns null unless msgID matches
        /// search, node-ready or boot-firmware. A zero id is ignored, and unlike ProcessDeviceData,
        /// every refresh raises CHANGED.
        /// </summary>
        public static void ProcessDeviceData1(TCLightMsg msg)
        {
            if (msg.MsgType == MsgTypes.MSGTYPE_EXTENDED)
            {
                ProcessExtendedMessage(msg);
            }

            ulong Id = getDeviceId(msg);
            if (Id == 0) return;
            Device newDevice = CreateDeviceFromMessage(msg);
            if (newDevice == null) return;
            DeviceStuff item;
            if (localStorage.TryGetValue(Id, out item) == true)
            {
                item.Timeout.Stop();
                item.Data.Update(newDevice);
                item.Timeout.Start();
                DeviceChanged(WhatHappened.CHANGED, item.Data);
            }
            else
            {
                // First time this device has announced its presense, so ask it for more identification info
                item = new DeviceStuff(newDevice, deviceTimeout);
                item.Timeout.SetEventHandler(NewRemoveDeviceDelegate(Id));
                item.Timeout.Start();
                localStorage.TryAdd(Id, item);
                DeviceChanged(WhatHappened.ADDED, item.Data);
                SLink.TransmitMessage(SLink.RequestDeviceStringMessage(msg.Data));
                SLink.TransmitMessage(SLink.RequestProductNameMessage(msg.Data));
                SLink.TransmitMessage(SLink.RequestSerialNumberMessage(msg.Data));
            }
        }


        /// <summary>
        /// Updates the entry keyed by Data[0..2] in place, passing the stored Device as its own
        /// source. The instance message sets the instance only.
        /// </summary>
        private static void ProcessExtendedMessage(TCLightMsg msg)
        {
            ulong Id = (ulong)msg.Data[0] << 16 | (ulong)msg.Data[1] << 8 | (ulong)msg.Data[2];
            DeviceStuff item;
            if (localStorage.TryGetValue(Id, out item))
            {
                Device dev = item.Data;
                switch (msg.ID & SLINK_ID_BASE_NAME_MESSAGE_MASK)
                {
                    case SLINK_ID_BASE_NAME_MESSAGE_INFO_ID:
                        dev.updateDeviceInfoString(dev, msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_PRODUCT_NAME_ID:
                        dev.updateProductNameString(dev, msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_SERIAL_NUMBER_ID:
                        dev.updateSerialNumberString(dev, msg.Data);
                        break;
                    case SLINK_ID_BASE_NAME_MESSAGE_INSTANCE_ID:
                        dev.updateInstance(msg.Data[3]);
                        break;
                    default:
                        break;
                }
            
            }
        }

        /// <summary>
        /// Builds a Device from the payload, lets the caller adjust it, then merges it into the
        /// stored entry; a device not in the table is ignored.
        /// </summary>
        private static void UpdateDeviceString(TCLightMsg msg, Action<Device> updateAction)
        {
            ulong deviceId = (ulong)msg.Data[0] << 16 | (ulong)msg.Data[1] << 8 | (ulong)msg.Data[2];
            DeviceStuff item;
            if (localStorage.TryGetValue(deviceId, out item))
            {
                Device msgDevice = new Device(0, 0, 0, msg.Data);
                updateAction(msgDevice);
                item.Data.Update(msgDevice);
            }
        }

        /// <summary>
        /// Returns null for a zero id, a frame whose length is not 8 or a function other than
        /// search, node-ready or boot-firmware. Otherwise it returns a Device holding the firmware
        /// or bootloader version.
        /// </summary>
        private static Device CreateDeviceFromMessage(TCLightMsg msg)
        {
            ulong Id = getDeviceId(msg);
            if (Id == 0) return null;
            switch (msgID(msg))
            {
                case SLink.ID_SEARCH_NETWORK:
                case SLink.ID_NODE_READY:

                    if (msg.Len != 8) return null; // discard messages with unexpected length
                    return new Device(Id, 0, firmwareVersion(msg));

                case SLink.ID_BOOT_FW:

                    if (msg.Len != 8) return null; // discard messages with unexpected length
                    return new Device(Id, bootloaderVersion(msg), 0);
                default:

                    return null;
            }   
        }
        /// <summary>
        /// Each tick sends both the main-switch-on frame and the channel control frame.
        /// </summary>
        private static void sendMainSwitchOn_Elapsed()
        {
            if (_DisablePeriodicTransmits)
                return;
            SLink.TransmitMessage(SLink.MainSwitchOnMessage());
            SLink.TransmitMessage(SLink.PCUChannelControl());
        }

        private static void sendsystemTimePGN_Elapsed()
        {
            if (_DisablePeriodicTransmits)
                return;
            SLink.TransmitMessage(SLink.SystemTimeMessage());
        }

        private static void upgradeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result throws when the worker threw, so that ends as a failed upgrade, with what the
            // worker paused resumed as its own end does.
            if (e.Error != null)
            {
                localStorage.Clear();
                statusThread.Resume();
                ResumeSearch();
            }
            // A completion without error passes on the UpgradeCompleteEventArgs that DoWork
            // stored; the as cast yields null if Result holds anything else.
            UpgradeComplete(null, e.Error != null ? new UpgradeCompleteEventArgs(false) : e.Result as UpgradeCompleteEventArgs); // notify GUI 
        }
        /// <summary>
        /// Pauses searching, device timeouts and the status thread, since the state machine reads
        /// frames itself with CANLight.BlockingRead. It then runs at most two attempts. Setup
        /// errors fail at once, transfer errors get one retry after an abort frame and a 3 s pause,
        /// and any other result, including CANCELLED, fails.
        /// </summary>
        private static void upgradeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            PauseSearch();
            statusThread.Pause();

            BackgroundWorker worker = sender as BackgroundWorker;
            UpgradeDescription des = e.Argument as UpgradeDescription;
            int RetryCount = 0;
            upgradeStatus = UpgradeStatus.IN_PROGRESS;
            UpgradeResult result;
            while (true)
            {
                result = upgradeDeviceAsync(des.device, des.baudRate, des.imageData, des.dataPackagesImageFw, worker, e);
                // An attempt that did not succeed leaves the bus at 250 kbit/s, for a retry and
                // for what follows, as the attempt's own timeout and abort returns do.
                if (result != UpgradeResult.SUCCESS && SLink.defaultBaudRate != Baudrates.BAUD_250K)
                {
                    changeBaudRate(250);
                }

                if (result == UpgradeResult.SUCCESS)
                {
                    upgradeStatus = UpgradeStatus.UPGRADE_OK;
                    e.Result = new UpgradeCompleteEventArgs(true);
                    // After a successful fast transfer the bus is returned to 250 so normal
                    // traffic and later searches use the default rate.
                    if (des.baudRate != 250)
                    {
                        changeBaudRate(250);

                    }
                    break;
                }
                else if (result == UpgradeResult.NONE || result == UpgradeResult.MISSING_FILE || result == UpgradeResult.INVALID_IMAGE)
                {
                    upgradeStatus = UpgradeStatus.UPGRADE_FAILED;
                    e.Result = new UpgradeCompleteEventArgs(false, result);
                    break;
                }
                else if (result == UpgradeResult.MESSAGES_LOST ||
                    result == UpgradeResult.DEVICE_NACK ||
                    result == UpgradeResult.DEVICE_ERROR ||
                    result == UpgradeResult.INCOMPLETE_TRANSFER ||
                    result == UpgradeResult.COUNT_MISMATCH ||
                    result == UpgradeResult.UPGRADE_TIMEOUT ||
                    result == UpgradeResult.WAIT_TIMEOUT
                    )
                {
                    // Sent on every transfer error, including the second one, so the device
                    // abandons the partial upgrade.
                    SLink.TransmitMessage(SLink.ErrorMessage(des.device.DeviceId())); // tell device to abort and restart

                    if (RetryCount >= 1)
                    {
                        upgradeStatus = UpgradeStatus.UPGRADE_FAILED;
                        e.Result = new UpgradeCompleteEventArgs(false, result);
                        break;
                    }
                    else
                    {
                        upgradeStatus = UpgradeStatus.UPGRADE_RETRYING;
                        // Gives the device 3 s to reboot before the retry starts again from
                        // waitNodeReady.
                        Thread.Sleep(3000); // let device reboot and restart
                        
                        RetryCount++;
                    }
                }
                else
                {
                    upgradeStatus = UpgradeStatus.UPGRADE_FAILED;
                    e.Result = new UpgradeCompleteEventArgs(false, result);
                    break;
                }

            }
            // The upgraded device restarts and is rediscovered, so the table is emptied without
            // REMOVED events. ResumeSearch then walks the emptied table, so the paused timers of
            // the dropped entries are not resumed.
            localStorage.Clear();
            statusThread.Resume();
            ResumeSearch();
        }
        /// <summary>
        /// Sent as the userState of ReportProgress, so listeners can tell which phase the
        /// percentage belongs to.
        /// </summary>
        public enum UpgradeState
        {
            NodeSelect, ProgramStart, SendingData, TransferEnd
        }
        /// <summary>
        /// Drives one device through the bootloader protocol by reading frames straight from the
        /// adapter. Each state waits for one reply, transmits the next command and moves on,
        /// restarting stateTimestamp. Only standard frames are examined. The transfer ends with
        /// SUCCESS, an error result, UPGRADE_TIMEOUT when a state waits too long, or CANCELLED.
        /// </summary>
        private static UpgradeResult upgradeDeviceAsync(Device device, ushort baudRate, ImageData img, List<ImageData> dataPackagesImageFw, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (img == null)
            {
                return UpgradeResult.MISSING_FILE;
            }
            ulong devId = device.DeviceId();
            // Asks the device to enter upgrade mode; the reply expected is a node-ready frame
            // carrying devId.
            SLink.TransmitMessage(SLink.UpgradeMessage(devId)); // upgrade message
            TCLightMsg inMsg;
             UpgradeStateInternal state = UpgradeStateInternal.waitNodeReady;
            ushort devFw = device.FirmwareVersion.ToUInt16();
            // A device the package lists no firmware for, as for a bootloader alone, selects with
            // the version for none.
            ushort availableUpgradeFw = (metaInfo.AvailableFirmware(device)?.Version ?? SifVersion.Unavailable).ToUInt16();

            // NumMsgInDataBlock is the block size in messages. NumDataBlockLimit stays 0 for
            // stop-and-wait transfer and becomes the device's block count when the program-start
            // reply asks for pipelining.
            ushort NumMsgInDataBlock = 256;
            ushort NumDataBlockLimit = 0;
            uint totalMsgSent = 0;
            // Stays at 250 until the device reports a higher supported rate, so a device that
            // never reports keeps the bus at 250.
            ushort baudRateLimit = 250;
            DateTime stateTimestamp = DateTime.Now;
            while (!worker.CancellationPending)
            {
                // The state timeout is 15 s while waiting for the program-start reply or for
                // communication to close, and 4 s in every other state, counted from the last
                // state change or data send.
                uint timeout = (state == UpgradeStateInternal.waitComClosed || state == UpgradeStateInternal.waitProgStartAck) ? (uint)15 : 4;
                if ((DateTime.Now - stateTimestamp) > TimeSpan.FromSeconds(timeout))
                {

                    if (baudRate != 250)
                    {
                        changeBaudRate(250);
                    }
                    return UpgradeResult.UPGRADE_TIMEOUT; // no response within the state timeout
                }

                // Waits up to 20 ms for a frame; any result other than OK is treated as no frame
                // received.
                if (CANLight.BlockingRead(SLink.currentHw, out inMsg, 20) != CANResult.OK)
                {
                    // At a non-default rate, the select-node frame is sent again after every empty
                    // read while waiting for communication to open.
                    if (state == UpgradeStateInternal.waitComOpen)
                    {
                        if (baudRate != 250)
                        {
                            SLink.TransmitMessage(SLink.SelectNodeMessage(devId, availableUpgradeFw));
                            System.Console.WriteLine("Retransmit Select node");
                        }

                    }
                    continue; // no message received for 20mS, but keep waiting
                }

                if (inMsg.MsgType == MsgTypes.MSGTYPE_STANDARD)
                {
                    uint id = msgID(inMsg);
                    // Compares the whole identifier and is checked only when a faster rate was
                    // requested. The sender is matched by its 24-bit serial in Data[0..2]. Codes 0
                    // to 3 in Data[3] map to 250, 500, 1000 and 2000, and any other code keeps the
                    // previous limit.
                    if (inMsg.ID == SLink.ID_SUPPORTED_BAUD_RATE && (baudRate != 250))
                    {
                        uint rxDevice = ((uint)inMsg.Data[0] << 16 | (uint)inMsg.Data[1] << 8 | (uint)inMsg.Data[2]);
                        if ((device.SerialNumber.ToUInt32()) == rxDevice)
                        {
                            if (inMsg.Data[3] == 0)
                            {
                                baudRateLimit = 250;
                            }
                            else if (inMsg.Data[3] == 1)
                            {
                                baudRateLimit = 500;
                            }
                            else if (inMsg.Data[3] == 2)
                            {
                                baudRateLimit = 1000;
                            }
                            else if (inMsg.Data[3] == 3)
                            {
                                baudRateLimit = 2000;
                            }

                        }
                    }

                    // An error frame from this device ends the upgrade with DEVICE_ERROR after
                    // restoring 250. Error frames from other devices are skipped without reaching
                    // the state switch.
                    if (id == SLink.ID_ERROR && inMsg.Len == 8)
                    {
                        // Abort message
                        if (getDeviceId(inMsg) == devId)
                        {
                            if (baudRate != 250)
                            {
                                changeBaudRate(250);
                            }
                            return UpgradeResult.DEVICE_ERROR; // device aborted upgrade
                        }
                        continue;
                    }
                    switch (state)
                    {
                        case UpgradeStateInternal.waitNodeReady:
                            // Switches to the lower of the requested rate and the device's limit.
                            // For example, a request of 1000 with a reported code of 1 gives a
                            // limit of 500, so the bus moves to 500. With no report, the limit of
                            // 250 reopens the adapter at 250.
                            if (id == SLink.ID_NODE_READY && inMsg.Len == 8 && getDeviceId(inMsg) == devId)
                            {
                                if (baudRate != 250)
                                {
                                    if (baudRateLimit < baudRate)
                                    {
                                        changeBaudRate(baudRateLimit);
                                    }
                                    else
                                    {
                                        changeBaudRate(baudRate);
                                    }
                                }
                                totalMsgSent = 0;
                                state = UpgradeStateInternal.waitComOpen;
                                updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.NodeSelect);
                                SLink.TransmitMessage(SLink.SelectNodeMessage(devId, availableUpgradeFw)); // Select node
                                stateTimestamp = DateTime.Now;
                            }
                            break;
                        case UpgradeStateInternal.waitComOpen:
                            // The select-node reply is 7 bytes long, with the status in Data[0]
                            // and the device id read from offset 1.
                            if (id == SLink.ID_SELECT_NODE && inMsg.Len == 7 && getDeviceId(inMsg, 1) == devId && inMsg.Data[0] == SLink.COMMUNICATION_OPENED)
                            {
                                SLink.TransmitMessage(SLink.ProgramStartMessage(img)); // Prog start + image type & size
                                state = UpgradeStateInternal.waitProgStartAck;
                                totalMsgSent = 0;
                                updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.ProgramStart);
                                stateTimestamp = DateTime.Now;
                            }
                            // Logs every frame received in this state, matching or not.
                            Console.WriteLine("Device id  start " + getDeviceId(inMsg, 1).ToString() + " Device id " + devId.ToString());
                            break;
                        case UpgradeStateInternal.waitProgStartAck:
                            // ACK and NACK are tested before the general nonzero test, so those
                            // two codes are never taken as a block count. ACK starts stop-and-wait
                            // transfer with one data message, NACK aborts, and any other nonzero
                            // value N sends up to N times 256 messages at once.
                            if (id == SLink.ID_PROG_START && inMsg.Len == 1)
                            {
                                if (inMsg.Data[0] == SLink.PROG_START_ACK)
                                {
                                    // normal transfer ahed
                                    inMsg.ID = SLink.ID_PROG_DATA; // Send data frame
                                    totalMsgSent = 0;
                                    updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.SendingData);
                                    // TransmitDataMsg starts at index totalMsgSent, and its return
                                    // value is added as the count sent, which advances the
                                    // position.
                                    uint msgSent = SLink.TransmitDataMsg(img.data, totalMsgSent);
                                    totalMsgSent += msgSent;
                                    state = UpgradeStateInternal.waitDataAck;
                                    stateTimestamp = DateTime.Now;
                                }
                                else if (inMsg.Data[0] == SLink.PROG_START_NACK)
                                {
                                    // abort
                                    return UpgradeResult.DEVICE_NACK; // device aborted upgrade
                                }
                                else if (inMsg.Data[0] > 0)
                                {
                                    NumDataBlockLimit = inMsg.Data[0];
                                    //normal transfer ahead with pipe
                                    inMsg.ID = SLink.ID_PROG_DATA; // Send data frame
                                    totalMsgSent = 0;
                                    updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.SendingData);
                                    // Stops early once every message of the image has been sent,
                                    // so a short image needs no full batch.
                                    for (ushort i = 0; i < (NumDataBlockLimit * NumMsgInDataBlock); i++)
                                    {
                                        uint msgSent = SLink.TransmitDataMsg(img.data, totalMsgSent);
                                        totalMsgSent += msgSent;
                                        updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.SendingData);
                                        if (img.data.Count == totalMsgSent)
                                            break;
                                    }
                                    state = UpgradeStateInternal.waitDataAck;
                                    stateTimestamp = DateTime.Now;
                                }


                            }
                            break;
                        case UpgradeStateInternal.waitDataAck:
                            if (id == SLink.ID_PROG_DATA && inMsg.Len == 1)
                            {
                                // The device asked for more data after everything was already
                                // sent, so the counts disagree.
                                if (inMsg.Data[0] == SLink.NEW_DATA_EXPECTED)
                                {
                                    // Send more data
                                    if (img.data.Count == totalMsgSent)
                                        return UpgradeResult.COUNT_MISMATCH;
                                    if (NumDataBlockLimit > 0)
                                    {
                                        
                                        // Each frame is followed by a busy-wait measured in
                                        // microseconds: ElapsedTicks divided by ticks per
                                        // microsecond. The wait is 600 µs at 250 and 1 µs at
                                        // faster rates; for example, 256 frames at 250 take at
                                        // least about 154 ms.
                                        for (ushort i = 0; i < (NumDataBlockLimit * NumMsgInDataBlock); i++)
                                        {
                                            var st = Stopwatch.StartNew();
                                            uint msgSent = SLink.TransmitDataMsg(img.data, totalMsgSent);
                                            ushort delay = 600;
                                            if(baudRate!=250)
                                            {
                                                delay = 1;
                                            }
                                            while ((st.ElapsedTicks / (Convert.ToDouble(Stopwatch.Frequency) / 1000000)) <= delay) ;
                                            st.Stop();
                                            totalMsgSent += msgSent;
                                            updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.SendingData);
                                            // Restarting the state clock on every frame keeps a
                                            // long batch from tripping the 4 s timeout.
                                            stateTimestamp = DateTime.Now;
                                            if (img.data.Count == totalMsgSent)
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        uint msgSent = SLink.TransmitDataMsg(img.data, totalMsgSent);
                                        totalMsgSent += msgSent;
                                        updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.SendingData);
                                        stateTimestamp = DateTime.Now;
                                    }
                                }
                                else if (inMsg.Data[0] == SLink.END_OF_TRANSFER)
                                {

                                    // End of transfer counts only when every message was sent. The
                                    // select-node frame is then sent again to close communication,
                                    // and the next state waits for the closed status.
                                    if ((img.data.Count == totalMsgSent))
                                    {
                                        SLink.TransmitMessage(SLink.SelectNodeMessage(devId, availableUpgradeFw)); // Deselect node
                                        state = UpgradeStateInternal.waitComClosed;
                                    }
                                    else
                                    {
                                        return UpgradeResult.INCOMPLETE_TRANSFER; // message count does not match image size
                                    }
                                    updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.TransferEnd);
                                    stateTimestamp = DateTime.Now;
                                }
                            }
                            break;
                        case UpgradeStateInternal.waitComClosed:
                            if (id == SLink.ID_SELECT_NODE && inMsg.Len == 7 && getDeviceId(inMsg,1) == devId &&  inMsg.Data[0] == SLink.COMMUNICATION_CLOSED)
                            {
                                // With no data packages to send, the firmware transfer alone is
                                // the whole upgrade and succeeds once communication closes.
                                if (dataPackagesImageFw == null)
                                {
                                    Console.WriteLine("sno" + device.SerialNumber.getSerialNumber().ToString());
                                    return UpgradeResult.SUCCESS;
                                }
                                if (dataPackagesImageFw.Count == 0)
                                {
                                    Console.WriteLine("sno" + device.SerialNumber.getSerialNumber().ToString());
                                    return UpgradeResult.SUCCESS;
                                }
                                state = UpgradeStateInternal.waitDataPackage;
                                stateTimestamp = DateTime.Now;
                            }
                            break;
                        case UpgradeStateInternal.waitDataPackage:
                            // A data-package frame carries the serial in Data[0..2], the package
                            // id in Data[3] and a flag in Data[4]. A flag of 1 requests that
                            // package, and 0 says all packages are done. Frames for other serials
                            // are ignored.
                            if (id == SLink.ID_DATA_PACKAGE )
                            {
                                uint rxDevice = ((uint)inMsg.Data[0] << 16 | (uint)inMsg.Data[1] << 8 | (uint)inMsg.Data[2]);
                                if ((inMsg.Data[4] == 1) && (rxDevice == device.SerialNumber.getSerialNumber()))
                                {
                                    try
                                    {
                                        
                                        foreach(ImageData im in dataPackagesImageFw)
                                        {
                                            if (im.imageId == inMsg.Data[3])
                                            {
                                                img = im;
                                                break;
                                            }

                                        }
                                    }
                                    catch
                                    {
                                        return UpgradeResult.COUNT_MISMATCH;
                                    }
                                    // Selects the node again and reuses the same transfer states
                                    // for the package; the message count is reset when the
                                    // program-start reply arrives.
                                    state = UpgradeStateInternal.waitComOpen;
                                  
                                    updateProgressDataPackage(worker,inMsg.Data[3]);
                                    updateProgress(worker, img.data.Count, (int)totalMsgSent, UpgradeState.NodeSelect);
                                    SLink.TransmitMessage(SLink.SelectNodeMessage(devId, availableUpgradeFw)); // Select node
                                    stateTimestamp = DateTime.Now;
                                }
                                else if ((inMsg.Data[4] == 0) && (rxDevice == device.SerialNumber.getSerialNumber()))
                                {
                                    // Reports the packages-done marker and waits 500 ms before
                                    // reporting success.
                                    updateProgressDataPackageDone(worker);
                                    Thread.Sleep(500);
                                    return UpgradeResult.SUCCESS;
                                }
                            } break;

                    } // switch (state)
                }
            }
            // Reached only when cancellation is pending; DoWork then restores 250 because the
            // result is not SUCCESS.
            return UpgradeResult.CANCELLED; // user interrupted upgrade
        }
        private bool IsUpgradeMessage(uint ID)
        {
            return false;
        }

        /// <summary>
        /// Broadcasts the new rate, waits 10 ms so the frame leaves before the adapter closes, then
        /// reopens the adapter through connect at the new rate. A value other than 250, 500, 1000
        /// or 2000 leaves defaultBaudRate unchanged, so the adapter reopens at its old rate.
        /// </summary>
        private static void changeBaudRate(ushort baudRate)
        {
            SLink.TransmitMessage(SLink.ChangeBaudrateMessage(baudRate));

            Thread.Sleep(10);

            CANLight.Close(SLink.currentHw);

            if (baudRate == 250)
            {
                SLink.defaultBaudRate = Baudrates.BAUD_250K;
            }
            else if (baudRate == 500)
            {
                SLink.defaultBaudRate = Baudrates.BAUD_500K;
            }
            else if (baudRate == 1000)
            {
                SLink.defaultBaudRate = Baudrates.BAUD_1M;
            }
            else if (baudRate == 2000)
            {
                SLink.defaultBaudRate = Baudrates.BAUD_2M;
            }
            connect();
        }

        /// <summary>
        /// Integer percentage, reported only when it differs from the last one. For example, 37 of
        /// 2000 messages gives 3700 / 2000 = 1 percent.
        /// </summary>
        private static void updateProgress(BackgroundWorker bw, int total, int current, UpgradeState state)
        {
            int percent = (current * 100) / total;
            if (percent != percentLast)
            {
                percentLast = percent;
                bw.ReportProgress(percent, state);
            }
        }
        /// <summary>
        /// Reports the requested package id as the userState, with 0 as the percentage.
        /// </summary>
        private static void updateProgressDataPackage(BackgroundWorker bw, int packageNumber)
        {
            bw.ReportProgress(0, packageNumber);
        }

        /// <summary>
        /// Signals the end of all packages with a string userState instead of an UpgradeState.
        /// </summary>
        private static void updateProgressDataPackageDone(BackgroundWorker bw)
        {
            bw.ReportProgress(0, "PAKAGES_DONE");
        }



        /// <summary>
        /// Identifiers of 0x7f0 and above, which includes extended ones, are returned whole. Lower
        /// ones give bits 7 to 10 as a 4-bit function code; for example, 0x1A3 shifted right by 7
        /// is 3.
        /// </summary>
        private static uint msgID(TCLightMsg msg)
        {
            if (msg.ID >= 0x7f0)
            { // We need generic function and not only for firmware upgrade messages
                return msg.ID;
            }
            else
            {
                return (msg.ID >> 7) & 0xF;
            }
        }

        /// <summary>
        /// Copies 6 bytes from offset and reverses them, so on a little-endian host they read as a
        /// big-endian 48-bit value. For example, bytes 01 02 03 04 05 06 give 0x010203040506.
        /// </summary>
        private static ulong getDeviceId(TCLightMsg msg, int offset)
        {
            byte[] small = new byte[8];
            Array.Copy(msg.Data, offset, small, 0, 6);
            Array.Reverse(small, 0, 6);
            return BitConverter.ToUInt64(small, 0);
        }
        private static ulong getDeviceId(TCLightMsg msg)
        {
            return getDeviceId(msg, 0);
        }
        /// <summary>
        /// Data[6..7] read big-endian; bytes 0x01 and 0x2C give 300.
        /// </summary>
        private static ushort firmwareVersion(TCLightMsg msg)
        {
            // This does not work for bootloader firmware versions since bootloader does not report serial number
            byte[] small = new byte[2];
            Array.Copy(msg.Data, 6, small, 0, 2);
            Array.Reverse(small, 0, 2);
            return BitConverter.ToUInt16(small, 0);
        }
        /// <summary>
        /// Reads the same two bytes as firmwareVersion; the frame type decides which meaning
        /// applies.
        /// </summary>
        private static ushort bootloaderVersion(TCLightMsg msg)
        {
            // This is bootloader version
            byte[] small = new byte[2];
            Array.Copy(msg.Data, 6, small, 0, 2);
            Array.Reverse(small, 0, 2);
            return BitConverter.ToUInt16(small, 0);
        }
        public static string GetCurrentHW()
        {
            return SLink.currentHw.ToString();
        }

        /// <summary>
        /// Stops searching, freezes every device's timer so no entry expires, and pauses
        /// MessageSorter, then waits 100 ms before returning.
        /// </summary>
        public static void PauseSearch()
        {
            transmitSearchTimer.Stop();
            foreach (DeviceStuff item in localStorage.Values)
            {
                item.Timeout.Pause();
            }
            MessageSorter.Pause();
            Thread.Sleep(100);
            return;
        }

        /// <summary>
        /// Undoes PauseSearch in reverse order: resumes the device timers and MessageSorter, then
        /// starts the search timer again.
        /// </summary>
        public static void ResumeSearch()
        {
            foreach (DeviceStuff item in localStorage.Values)
            {
                item.Timeout.Resume();
            }
            MessageSorter.Resume();
            transmitSearchTimer.Start();
            return;
        }

        public static MetaInfo GetDeviceInfo()
        {
            return metaInfo;
        }

        public static DorlavioLoggerInfo GetLoggerInfo()
        {
            return loggerInfo;
        }

        public static List<DorlavioDeviceConfig> GetConfigList()
        {
            return configList;
        }

        public static string GetBusDataJsonString()
        {
            return busDataJsonString;
        }

        public static DorlavioFaultCodeInfo GetFaultCodeInfo()
        {
            return faultCodeInfo;
        }

        public static DorlavioUserProfileInfo GetUserProfileInfo()
        {
            return userProfileInfo;
        }

        public static DorlavioNoSlinkInfo GetNonSlinkInfo()
        {
            return nonSlinkInfo;
        }

        /// <summary>
        /// Affects all three periodic senders at once; the timers keep ticking, but their handlers
        /// send nothing.
        /// </summary>
        public static void DisablePeriodicTransmits(bool onOff)
        {
            _DisablePeriodicTransmits = onOff;

        }

        /// <summary>
        /// False when no metadata is loaded; otherwise the metadata's own consistency check
        /// decides.
        /// </summary>
        public static bool DeviceInfoValid()
        {
            MetaInfo deviceInfo = GetDeviceInfo();
            if (deviceInfo == null)
                return false;
            else
                return deviceInfo.isConsistent();
        }

        /// <summary>
        /// Sends the frame as it is on the current adapter.
        /// </summary>
        public static void TransmitCanMsg(TCLightMsg msg)
        {
            SLink.TransmitMessage(msg);
        }


    }
}
