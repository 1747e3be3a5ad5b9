using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// The "CAN Capture" window: while capturing it lists every frame on the bus and writes it to
    /// a trace file; Stop zips the trace into the data folder's "Trace" folder, which the upload
    /// sends.
    /// </summary>
    public partial class BusLogger : Form
    {
        private DorlavioUserProfileInfo userProfileInfo;
        private ModuleQueue moduleQueue;
        private Thread captureThread;
        private volatile bool capturing;
        private Stopwatch captureTime;
        private StreamWriter traceFile;
        private string tempPath;
        private string tracePath;
        private string timeString;

        public BusLogger(DorlavioUserProfileInfo userProfileInfo)
        {
            this.userProfileInfo = userProfileInfo;
            InitializeComponent();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            StartCapture();
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            StopCapture();
        }

        private void BusLogger_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (capturing)
                StopCapture();
        }

        private void StartCapture()
        {
            DateTime currentTime = DateTime.Now;
            timeString = currentTime.Day.ToString() + "." + LoggerForm.MontNumToString(currentTime.Month) + "." + currentTime.Year.ToString()
                + " " + currentTime.ToString("HH.mm.ss");

            // The trace is written to a temp folder, which is zipped into "Trace" and deleted on stop.
            string dataPath = Directory.GetParent(Application.LocalUserAppDataPath).ToString();
            tempPath = dataPath + "\\Trace temp\\";
            tracePath = dataPath + "\\Trace\\";
            Directory.CreateDirectory(tempPath);
            Directory.CreateDirectory(tracePath);

            traceFile = new StreamWriter(tempPath + userProfileInfo.GetUser() + "_" + timeString + "_trace.csv");
            traceFile.WriteLine("Time (s),ID,Type,Length,Data");

            traceListView.Items.Clear();
            startButton.Enabled = false;
            stopButton.Enabled = true;

            // A null single-packet filter: the queue takes every frame on the bus.
            moduleQueue = new ModuleQueue(new ConcurrentQueue<TCLightMsg>(), null, ModuleQueue.SingleQueueType_E.MODULE_SIN_QUEUE);
            captureTime = Stopwatch.StartNew();
            capturing = true;
            MessageSorter.AddModuleQueue(moduleQueue);

            captureThread = new Thread(Capture);
            captureThread.IsBackground = true;
            captureThread.Name = "CAN Capture Thread";
            captureThread.Start();
        }

        private void StopCapture()
        {
            MessageSorter.RemoveModuleQueue(moduleQueue);
            capturing = false;
            captureThread.Join();
            traceFile.Close();

            ZipHandler.CreateZip(tracePath + userProfileInfo.GetUser() + "'" + timeString + "'trace.zip", "ZIP_PASSWORD_PLACEHOLDER", tempPath);
            Directory.Delete(tempPath, true);

            startButton.Enabled = true;
            stopButton.Enabled = false;
        }

        /// <summary>
        /// Runs on the capture thread: writes each queued frame to the trace file and hands the
        /// rows to the list on the UI thread. After capturing ends it empties the queue once more.
        /// </summary>
        private void Capture()
        {
            while (true)
            {
                bool last = !capturing;
                var rows = new List<ListViewItem>();
                TCLightMsg msg;

                while (moduleQueue.SinglePacketQueue.TryDequeue(out msg))
                {
                    string[] fields = Fields(msg);
                    traceFile.WriteLine(string.Join(",", fields));
                    rows.Add(new ListViewItem(fields));
                }

                if (rows.Count > 0)
                    BeginInvoke((MethodInvoker)delegate { traceListView.Items.AddRange(rows.ToArray()); });

                if (last)
                    return;

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Time since the capture started, ID, type, length and data bytes of a frame.
        /// </summary>
        private string[] Fields(TCLightMsg msg)
        {
            bool extended = (msg.MsgType & MsgTypes.MSGTYPE_EXTENDED) != 0;
            bool rtr = (msg.MsgType & MsgTypes.MSGTYPE_RTR) != 0;
            int length = Math.Min((int)msg.Len, msg.Data.Length);

            return new[]
            {
                captureTime.Elapsed.TotalSeconds.ToString("F3", CultureInfo.InvariantCulture),
                msg.ID.ToString(extended ? "X8" : "X3"),
                (extended ? "EXT" : "STD") + (rtr ? " RTR" : ""),
                msg.Len.ToString(),
                rtr ? "" : BitConverter.ToString(msg.Data, 0, length).Replace("-", " ")
            };
        }
    }
}
