/*
 * Builds a plain-text trace of register messages in memory and writes it to a file. SetupTrace
 * must run first: it starts a new buffer with an [Info] header, a [Logger Unit] section taken from
 * the given device, and the heading of a [PGN130819 Trace Data] section. Until then, populate and
 * saveRegisterTrace return without doing anything. populate adds one line per message, and
 * saveRegisterTrace names the file after the device and the trace start time, then writes the
 * buffer out. A static Mutex, shared by all instances, guards each access to the buffer.
 */
using WelsaVik;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace Dorlavio
{
    class PGN130819RegisterReadWrite
    {
        StringBuilder stringBuild;
        StreamWriter file;
        /// <summary>
        /// Static, so all instances share one lock. Each method that takes it releases it before
        /// returning.
        /// </summary>
        static Mutex mutexLock = new Mutex();
        string path, logPath, logFileName;
        private LoggerDeviceInfo loggerDeviceInfo;
        private UInt32 serialNumber;

        Device _device;
        private DateTime _traceStartTime;
        private string _filePath;

        public PGN130819RegisterReadWrite(LoggerDeviceInfo logger_device_info, UInt32 serial_number)
        {
            loggerDeviceInfo = logger_device_info;
            serialNumber = serial_number;
        }

        public void SetupTrace(string boatName, string purpose, string localTime, Device device, DorlavioUserProfileInfo _userProfileInfo, string filePath)
        {
            //get access to lock
            mutexLock.WaitOne();

            _device = device;
            // Kept for the file name, so a saved trace is named by when the trace began, not by
            // when it was saved.
            _traceStartTime = DateTime.Now;
            _filePath = filePath;
            

            // A fresh builder replaces any earlier one, so calling SetupTrace again drops lines
            // that were not yet saved.
            stringBuild = new StringBuilder();
            stringBuild.AppendLine("[Info]");
            stringBuild.AppendLine("Date / Time: " + localTime);
            stringBuild.AppendLine("Company: " + _userProfileInfo.GetCompany());
            stringBuild.AppendLine("User: " + _userProfileInfo.GetUser());
            stringBuild.AppendLine("Purpose: " + purpose);
            stringBuild.AppendLine("Boat Name: " + boatName);
            stringBuild.AppendLine("");

            stringBuild.AppendLine("[Logger Unit]");
            stringBuild.AppendLine("Type: " + loggerDeviceInfo.DeviceName);
            stringBuild.AppendLine(string.Format("SNR: {0}", _device.SerialNumber));
            stringBuild.AppendLine(string.Format("FW: {0}", _device.FirmwareVersion));
            stringBuild.AppendLine(string.Format("HW: {0}", _device.HardwareRevision));
            stringBuild.AppendLine(string.Format("BL: {0}", _device.BootloaderVersion));
            stringBuild.AppendLine("");

            stringBuild.AppendLine("[PGN130819 Trace Data]");

            mutexLock.ReleaseMutex();
        }

        public void populate(UInt32 time, UInt32 serialNumber, UInt32 messageType, UInt32 registerNumber, UInt32 registerValue)
        {
            // Without a prior SetupTrace there is no buffer, and the message is silently dropped.
            if (stringBuild == null)
                return;

            string messageTypeString = "";
            switch (messageType)
            {
                case CanHandleFastPacket.MESSAGE_TYPE_REQUEST_REGISTER:
                    messageTypeString = "Request";
                    break;
                case CanHandleFastPacket.MESSAGE_TYPE_ACK:
                    messageTypeString = "ACK";
                    break;
                case CanHandleFastPacket.MESSAGE_TYPE_SET_REGISTER:
                    messageTypeString = "Set Regster";
                    break;
                case CanHandleFastPacket.MESSAGE_TYPE_NACK_REGISTER:
                    messageTypeString = "NACK register not supported";
                    break;
                case CanHandleFastPacket.MESSAGE_TYPE_NACK_OUT_OF_RANGE:
                    messageTypeString = "NACK value out of range";
                    break;
                default:
                    // Codes without a label are written as their decimal number.
                    messageTypeString = messageType.ToString();
                    break;
            }
            //get access to lock
            mutexLock.WaitOne();
            // The serialNumber here is the method parameter for this message, which hides the
            // field of the same name.
            stringBuild.AppendLine(string.Format("Time: {0}, Serial Number: {1}, Message Type: {2}, Register: {3}, Register value(U32): {4}",
                time, serialNumber, messageTypeString, registerNumber, registerValue));

            //release the lock
            mutexLock.ReleaseMutex();
        }

        public void saveRegisterTrace()
        {
            //if no trace, then abort
            if (stringBuild == null)
                return;

            // The parts are joined with no separator, so _filePath must start and end with one. If
            // the parent is null, the ?. yields null and the path becomes just _filePath.
            path = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + _filePath;

            // The day has no padding, the month text comes from LoggerForm.MontNumToString, and
            // the time uses dots instead of colons, so the name stays valid on Windows.
            logFileName = string.Format("{0}_SN{1}_{2}.{3}.{4} {5}_register trace.txt",
                        loggerDeviceInfo.DeviceName,
                        _device.SerialNumber,
                        _traceStartTime.Day, LoggerForm.MontNumToString(_traceStartTime.Month), _traceStartTime.Year, _traceStartTime.ToString("HH.mm.ss"));
            logPath = path + logFileName;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // The buffer is read under the lock that populate appends under.
            mutexLock.WaitOne();
            // The buffer is copied while locked, so the disk write below runs without holding the
            // mutex.
            string trace = stringBuild.ToString();
            mutexLock.ReleaseMutex();

            // This constructor overwrites any existing file at logPath, and using disposes the
            // writer even if Write throws.
            using (StreamWriter file = new StreamWriter(logPath))
                file.Write(trace);
        }
    }
}
