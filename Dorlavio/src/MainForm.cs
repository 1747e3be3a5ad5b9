/*
 * Runs the main window of a CAN-bus device programmer. It connects through the Upgrade library,
 * lists the reported devices in DevicesView, loads a .sif image, and enables each menu and toolbar
 * item from the selected device, the image content and the user profile. At startup the
 * constructor connects and opens the stored image, then a BackgroundWorker downloads the profile
 * and checks the image version; its completion handler applies the profile, may start an image
 * download and loads DeviceControl.dll. openImageFile sets the shared info fields that
 * listDevices_SelectedIndexChanged reads, and the lists of open tool forms, keyed by serial
 * number, keep one tool per device. Library and download events can arrive on other threads and
 * are passed to the UI thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Reflection;
using WelsaVik;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using Microsoft.Win32;

using System.Net.NetworkInformation;

namespace Dorlavio
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Wraps devicePanel. Its selection drives listDevices_SelectedIndexChanged, the one place
        /// where most device-dependent buttons and menu items are enabled or hidden.
        /// </summary>
        private DevicesView listDevices;

        /// <summary>
        /// Waiting window shown after a bootloader upgrade is accepted. Upgrade_DeviceChangedNew
        /// stops it when the device reports again and its queued entry matches.
        /// </summary>
        private WaitBootloaderForm blForm;
        /// <summary>
        /// Entries of serial number and bootloader version, added by upgradeBootloader after
        /// UpgradeForm returns OK. When a device report matches an entry, the entry is removed and
        /// the firmware upgrade starts with the bootloader check skipped.
        /// </summary>
        private List<QueuedUpgradeInfo> bootloaderUpdateList;

        /// <summary>
        /// Created after connect() and before openDefaultImageFile, because that method calls
        /// SaveImageVersion on it when no image file exists.
        /// </summary>
        private CheckImageVersion imageVersion;
        /// <summary>
        /// Set when the user opens an image through a file dialog. downloadToolStripButton_Click
        /// then reopens the stored default image and clears the flag.
        /// </summary>
        private bool customImageLoaded;

        /// <summary>
        /// Nothing in this class sets this to true. While it is false, the S-Link Logger menu item
        /// is hidden when no device is selected and when an image download starts.
        /// </summary>
        bool bool_slink_logger_view = false;

        /// <summary>
        /// True only after Upgrade.Connect returned OK, and cleared by disconnect(). The connect
        /// button uses it to choose between connecting and disconnecting. While it is false, the
        /// selection handler removes the selected device and turns off every device tool.
        /// </summary>
        bool bool_slink_connected = false;
        /// <summary>
        /// The connect button shows image_connect while disconnected and image_disconnect while
        /// connected, together with the matching text.
        /// </summary>
        Image image_connect = Properties.Resources.Connected_64;
        Image image_disconnect = Properties.Resources.Disconnected_64;

        /// <summary>
        /// One WebClient is kept for the image download so that IsBusy can refuse a second download
        /// while one runs. Its progress and completion events are passed to the UI thread before
        /// they touch any controls.
        /// </summary>
        private WebClient fileDownloadClient;
        /// <summary>
        /// Rebuilt by LogUpgrade before each firmware upgrade. Its record is written with
        /// SaveAsJson only when that upgrade succeeds.
        /// </summary>
        UpgradeLogger upgradeLogger;

        /// <summary>
        /// Parent folder of the per-user local application data path. The image file, the temporary
        /// download, the setup archive and the extracted installer all go here. Other methods build
        /// the same folder again for the profile file, the documentation, the stored data and the
        /// DLLs.
        /// </summary>
        readonly string imageFileDir = Directory.GetParent(Application.LocalUserAppDataPath).ToString();

        /// <summary>
        /// These five fields are set together from the loaded image in openImageFile and stay null
        /// until an image loads. The selection handler does nothing device-specific until both
        /// _deviceInfo and _userProfileInfo exist.
        /// </summary>
        private MetaInfo _deviceInfo;
        private DorlavioLoggerInfo _loggerInfo;
        private DorlavioFaultCodeInfo _faultCodeInfo;
        /// <summary>
        /// Replaced by openUserSif each time the profile file is read. It stays null if that file
        /// can't be opened, and enterUserKeyToolStripMenuItem_Click creates an empty one if it is
        /// still null.
        /// </summary>
        private DorlavioUserProfileInfo _userProfileInfo;

        private DorlavioNoSlinkInfo _nonSlinkInfo;
        private List< DorlavioDeviceConfig> _configList;

        /// <summary>
        /// Each of these forms is kept single: a new one is created only when the field is null or
        /// the form is disposed.
        /// </summary>
        private LoggerForm loggerForm;
        private BusLogger busLogger;
        private DeviceOptionForm deviceOptionForm;
        private FirmwarePickerForm firmwarePickerForm;

        /// <summary>
        /// Pairs each fault code reader with the serial number of its device, so the selection
        /// handler can disable the fault button while a reader for that device is open. Entries are
        /// pruned when their form is found closed, and the list is cleared by CloseAllForms.
        /// </summary>
        private List< Tuple<FaultCodeReader, SerialNumber>> faultCodeReaderList;

        /// <summary>
        /// Runs the profile download and the image version check at startup, so the window stays
        /// responsive while they make network calls.
        /// </summary>
        private BackgroundWorker download_worker;


        #region ------ upload -----

        /// <summary>
        /// Key read from the profile file by SetupUserProfileView. A null key leaves the
        /// user-related controls as they were.
        /// </summary>
        private string userKey;
        /// <summary>
        /// Thread-pool timer. It is created idle and started by the constructor to tick immediately
        /// and then every _uploadInterval; each tick may push the stored upgrade logs.
        /// </summary>
        private System.Threading.Timer _uploadTimer;
        /// <summary>
        /// Guards _isUploading between the timer callback and the continuation that clears it, so
        /// only one push runs at a time even when ticks overlap.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly TimeSpan _uploadInterval = TimeSpan.FromSeconds(10);
        private bool _isUploading = false;

        #endregion

        #region ------ device control assembly -------
        //Load DeviceControl.dll
        private Assembly deviceControlAssembly;
        /// <summary>
        /// Set only when DeviceControl.dll loads and its type is found. While it is null,
        /// tryShowDeviceControlButton does nothing and the device control items stay hidden.
        /// </summary>
        private Type deviceControlType;
        /// <summary>
        /// Instance of the DLL type, used only to ask whether a device type has device control.
        /// </summary>
        private object deviceControlObject;

        /// <summary>
        /// Each entry is { form instance, form Type, SerialNumber }. The selection handler,
        /// openDeviceControl, closeOtherForms and CloseAllForms depend on these positions, and they
        /// call the form's isDisposed and Close methods through reflection because the type is
        /// known only at run time.
        /// </summary>
        private List<object[]> DeviceControlFormList;

        #endregion






        /// <summary>
        /// The order of steps matters: controls must exist before DevicesView wraps devicePanel,
        /// the device info and selection handlers must be ready before connect() reports devices,
        /// and imageVersion must exist before openDefaultImageFile.
        /// </summary>
        public MainForm()
        {

            //check for blocking processes
            Process currentProcess = Process.GetCurrentProcess();
            Console.WriteLine("this " + currentProcess.ProcessName);
            // The result includes this process, so a length above one means another process with
            // the same name is running. For example, two matches show the message and end this one
            // with exit code 0 before any window is built.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            if (processes.Length > 1)
            {
                MessageBox.Show("Application is already running.");
                Environment.Exit(0);
            }


            // Removing the trace listeners and sending console output to TextWriter.Null makes
            // every Console.WriteLine diagnostic in this class silent.
            Trace.Listeners.Clear();
            Console.SetOut(TextWriter.Null);
            InitializeComponent();

            // Needs devicePanel from InitializeComponent. The MenuBar background colour is set on
            // the list itself, separate from the dark window colour.
            listDevices = new DevicesView(devicePanel);
            listDevices.SelectedIndexChanged += new EventHandler(listDevices_SelectedIndexChanged);
            listDevices.BackColor = System.Drawing.SystemColors.MenuBar;

            //Initialize Upgrade Library
            Upgrade.DeviceChanged += new Upgrade.DeviceChangedDelegate(Upgrade_DeviceChangedNew);
            // Device and status events may be raised on library threads, which is why both
            // handlers check InvokeRequired.
            Upgrade.AddStatusEventHandler(new Upgrade.StatusEventHandler(statusEventHandler));

            // Disconnects on suspend and connects again on resume.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            // Must exist before the selection handler or the form-closing helpers first run, since
            // all of them walk this list.
            DeviceControlFormList = new List<object[]>();

            //Disable controls until library has been connected
            disconnectToolStripMenuItem.Enabled = false;
            connectToolStripButton.Enabled = true;

            // Device tools start disabled or hidden. listDevices_SelectedIndexChanged and
            // SetupUserProfileView turn them on once a device, an image and a profile are present.
            upgradeToolStripButton.Enabled = false;
            loggerToolStripButton.Enabled = false;
            loggerToolStripButton.Visible = false;
            configureDeviceToolStripMenuItem.Enabled = false;

            uploadToolStripButton.Visible = false;
            uploadToolStripButton.Enabled = true;
            readFaultToolStripButton.Visible = false;
            readFaultToolStripButton.Enabled = false;

            deviceControlToolStripMenuItem.Visible = false;
            deviceControlToolStripMenuItem.Enabled = false;

            deviceControlButton.Enabled = false;
            deviceControlButton.Visible = false;

            firmwarePickerToolStripMenuItem.Visible = false;

            sLinkLoggerToolStripMenuItem.Enabled = false;
            sLinkLoggerToolStripMenuItem.Visible = false;

            upgradeBootloaderToolStripMenuItem.Enabled = false;

            faultToolStripMenuItem.Enabled = false;
            faultToolStripMenuItem.Visible = false;

            busLoggerToolStripMenuItem.Enabled = false;
            busLoggerToolStripMenuItem.Visible = false;

            userLabel.Visible = false;

            // Open, download and Upgrade All stay disabled until the startup worker finishes or
            // devices appear, so no image is loaded while the profile and version check are still
            // running.
            openToolStripButton.Enabled = false;
            downloadToolStripButton.Enabled = false;
            upgradeAllToolStripButton.Enabled = false;

            // FormClosing disconnects from the bus, and the FormClosed handler wired in the
            // designer closes the other windows and exits.
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            // The window is shown before connect() and openImageFile run, and both of them can
            // show dialogs owned by this form.
            this.Show();

            //Create Video Update Lists
            bootloaderUpdateList = new List<QueuedUpgradeInfo>();
            faultCodeReaderList = new List<Tuple<FaultCodeReader, SerialNumber>>();

            fileDownloadClient = new WebClient();
            // With Proxy set to null, the image download goes direct, with no proxy lookup.
            fileDownloadClient.Proxy = null;
            fileDownloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(fileDownloadClient_DownloadProgressChanged);
            fileDownloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(fileDownloadClient_DownloadFileCompleted);

            // Connects before the image opens. Devices reported now get their details once
            // openImageFile hands the device info to listDevices.
            connect();
            imageVersion = new CheckImageVersion(this);
            openDefaultImageFile();
            

            //setup upload timer
            _uploadTimer = new System.Threading.Timer(UploadTimer_Callback, null, Timeout.Infinite, Timeout.Infinite);
            // First tick at once, then one every 10 seconds. Each callback runs on a thread-pool
            // thread, not the UI thread.
            _uploadTimer.Change(TimeSpan.Zero, _uploadInterval);


            download_worker = new BackgroundWorker();
            download_worker.DoWork += download_worker_DoWork;
            download_worker.RunWorkerCompleted += download_worker_RunWorkerCompleted;
            // The completed handler runs back on the UI thread, because the worker is started from
            // it.
            download_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. It refreshes the profile file and reads it, then stores as a
        /// bool whether CheckVersion(true) reported that a download is due; the completed handler
        /// casts e.Result to bool.
        /// </summary>
        private void download_worker_DoWork(object sender, DoWorkEventArgs e)
        {

            downloadAndSetupProfileInfo();
            if (imageVersion.CheckVersion(true))
            {
                e.Result = true;
            }
            else
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Steps run in order: build the profile view, start the image download if one is due,
        /// refresh the device tools for any device already selected, enable open and download, load
        /// the device control DLL, and set up exception logging with the user's name.
        /// </summary>
        private void download_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        { 

            SetupUserProfileView();
            if((bool)e.Result)
            { 
                startImageDownload();
            }

            if (listDevices.DeviceIsSelected())
            {
                // The handler ignores its arguments, so calling it with nulls just recomputes the
                // controls for the current selection.
                listDevices_SelectedIndexChanged(null, null);
            }


            openToolStripButton.Enabled = true;
            downloadToolStripButton.Enabled = true;

            loadDeviceControlAssembly();

            if (_userProfileInfo != null)
            {
                // The user name is passed only when a profile was read. The exception log and
                // handler are set up either way.
                WelsaVik.ExceptionHandler.SetUser(_userProfileInfo.GetUser());
            }

            WelsaVik.ExceptionHandler.SetupExceptionLog();

            // Unhandled exceptions reach ExceptionHandler only from this point on, not during
            // startup.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WelsaVik.ExceptionHandler.HandleUnhandledExceptions);

        }


        /// <summary>
        /// Loads DeviceControl.dll at most once, on a thread-pool thread. Later calls only repeat
        /// the button check. If the file or its type is missing, the error is written to the
        /// silenced console and deviceControlType stays null, so the device control items stay
        /// hidden.
        /// </summary>
        private void loadDeviceControlAssembly()
        {
            Task.Run(() =>
            {
                try
                {
                    if (deviceControlAssembly == null)
                    {
                        // The DLL is expected beside the image file, in the parent of the local
                        // application data path.
                        deviceControlAssembly = Assembly.LoadFile(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\DeviceControl.dll");
                        deviceControlType = deviceControlAssembly.GetType("DeviceControl.deviceControlDevices");
                        deviceControlObject = Activator.CreateInstance(deviceControlType);
                    }
                    // Called from the pool thread. tryShowDeviceControlButton passes its control
                    // changes to the UI thread through toolStrip1.Invoke.
                    tryShowDeviceControlButton();
                }
                catch (Exception deviceControlException)
                {
                    Console.WriteLine("device control init failed: " + deviceControlException.Message);
                }
            });
        }


        /// <summary>
        /// Opens the file for reading, which fails if it does not exist, makes a buffer the size of
        /// the file and fills it with one Read call before closing the stream.
        /// </summary>
        static byte[] loadFile(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();

            return data;
        }

        /// <summary>
        /// Other power modes, such as a status change, leave the connection as it is.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    connect();
                    break;

                case PowerModes.Suspend:
                    disconnect();
                    break;
            }
        }

        delegate void statusEventHandlerDelegate(CANResult status);

        /// <summary>
        /// When called from a library thread, the call is sent back to the UI thread with Invoke.
        /// On the UI thread the method does nothing, so marshalling is its only effect.
        /// ObjectDisposedException from Invoke while the window is closing is ignored.
        /// </summary>
        void statusEventHandler(CANResult status)
        {
            //this.InvokeRequired required compares the thread ID of the
            //calling thread to the thread ID of the creating thread.
            //If these threads are different,it returns true.
            if (this.InvokeRequired)//GUI遇上多线程，必须要有invoke或者begininvoke
            {
                //create a new instance of the method
                //which must be invoked in GUI thread
                try
                {
                    this.Invoke(new statusEventHandlerDelegate(statusEventHandler), new object[] { status });
                }
                catch (System.ObjectDisposedException)
                {
                    //ignore exception sometimes occurring when closing program while trace reading
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Recomputes every device-dependent control for the current selection. Each availability
        /// lookup runs in its own try, so a missing info object or profile entry leaves only that
        /// flag false. A disconnected bus forces all flags false and drops the selected device.
        /// Open tool forms for the same serial number then disable their buttons, and the else
        /// branch hides everything when no image, no profile or no selection exists.
        /// </summary>
        private void listDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_deviceInfo != null && listDevices.DeviceIsSelected() && _userProfileInfo != null)
            {
                // Null means the loaded image holds no firmware or no bootloader for this device,
                // and the upgrade button and bootloader menu item follow these two flags.
                Boolean isFirmwareAvailable = (_deviceInfo.AvailableFirmware(listDevices.GetSelectedDevice()) != null);
                Boolean isBootloaderAvailable = (_deviceInfo.AvailableBootloader(listDevices.GetSelectedDevice()) != null);

                Boolean loggerAvailable = false;
                Boolean faultCodeAvailable = false;
                Boolean isDeviceAccessAvailable = false;
                Boolean customFirmwareAccessAvailable = false;

                try
                {
                    // Needs both a logger definition in the image for this device type and logger
                    // access in the profile.
                    loggerAvailable = (_loggerInfo.is_there_logger_for_type(listDevices.GetSelectedDevice().DeviceType) && _userProfileInfo.IsLoggerAccess());
                }
                catch
                {
                    Console.WriteLine("logger info not availabel");
                }

                try
                {
                    // Needs fault code data in the image for the type and fault code access in the
                    // profile.
                    faultCodeAvailable = _faultCodeInfo.isThereFaultCodeForThistype(listDevices.GetSelectedDevice().DeviceType) && _userProfileInfo.IsFaultCodeAccess();
                }
                catch
                {
                    Console.WriteLine("fault code info not availabel");
                }

                try
                {
                    // Compares the profile's device control level with USER_COMMISSIONING_LEVEL
                    // (100). For example, level 100 shows Device Coding and level 99 hides it.
                    isDeviceAccessAvailable = _userProfileInfo.getDeviceControlAccess() >= USER_COMMISSIONING_LEVEL;
                }
                catch
                {
                    Console.WriteLine("device access not available");
                }

                // Sets the device control items from the DLL's answer. The loop over
                // DeviceControlFormList below can then disable the button again while a form for
                // this device is open.
                tryShowDeviceControlButton();

                // Whenever a device is selected with an image and a profile loaded, the special
                // firmware picker is shown.
                customFirmwareAccessAvailable = true;

                if (!bool_slink_connected)
                {
                    // A device selected while disconnected is taken out of the list, and every
                    // tool below is turned off.
                    listDevices.RemoveDeviceNew(listDevices.GetSelectedDevice());
                    isFirmwareAvailable = false;
                    isBootloaderAvailable = false;
                    loggerAvailable = false;
                    faultCodeAvailable = false;
                    isDeviceAccessAvailable = false;
                }

                loggerToolStripButton.Visible = loggerAvailable;
                // After the visibility is set, loggerAvailable is narrowed to mean "can open now":
                // an open logger form leaves the button visible but disabled. The same narrowed
                // flag hides the S-Link Logger menu item below.
                if (loggerAvailable) loggerAvailable = loggerForm == null || loggerForm.IsDisposed;

                upgradeToolStripButton.Enabled = isFirmwareAvailable;
                loggerToolStripButton.Enabled = loggerAvailable;
                readFaultToolStripButton.Visible = faultCodeAvailable;

                firmwarePickerToolStripMenuItem.Visible = customFirmwareAccessAvailable;

                // Only entries whose serial number matches the selected device matter. Each Remove
                // is followed by break, so the loop stops before the changed list is enumerated
                // again.
                foreach (object[] deviceControlForm in DeviceControlFormList)
                {
                    if(((SerialNumber)deviceControlForm[2]).ToUInt32() == listDevices.GetSelectedDevice().SerialNumber.ToUInt32())
                    {
                        // isDisposed is found and called through reflection because the form type
                        // comes from the loaded DLL.
                        if ((bool) ((Type)deviceControlForm[1]).GetMethod("isDisposed").Invoke(deviceControlForm[0], null))
                        {
                            DeviceControlFormList.Remove(deviceControlForm);
                            deviceControlButton.Enabled = true;
                            break;
                        }
                        else
                        {
                            deviceControlButton.Enabled = false;
                        }
                    }
                }
                

            
                // A reader still open for this device turns the fault tools off. A closed reader's
                // entry is dropped and the flag is set true. The break after either case also
                // keeps the loop from going on over a changed list.
                foreach (var fcTuple in faultCodeReaderList)
                {
                    if (fcTuple.Item2.ToUInt32() == listDevices.GetSelectedDevice().SerialNumber.ToUInt32())
                    {
                        if ( IsFormOpen(fcTuple.Item1))
                        {
                            faultCodeAvailable = false;
                            break;
                        }
                        else
                        {
                            faultCodeReaderList.Remove(fcTuple);
                            faultCodeAvailable = true;
                            break;
                        }
                    }
                }

                // The enabled state uses the flag after the reader check, while the button's
                // visibility above used the value from before it.
                readFaultToolStripButton.Enabled = faultCodeAvailable;


                sLinkLoggerToolStripMenuItem.Enabled = loggerAvailable;
                sLinkLoggerToolStripMenuItem.Visible = loggerAvailable;

                upgradeBootloaderToolStripMenuItem.Enabled = isBootloaderAvailable;

                faultToolStripMenuItem.Enabled = faultCodeAvailable;
                faultToolStripMenuItem.Visible = faultCodeAvailable;

                deviceOptionToolStripMenuItem.Enabled = isDeviceAccessAvailable;
                deviceOptionToolStripMenuItem.Visible = isDeviceAccessAvailable;

                // Configure Device is enabled in every case that reaches this branch, including
                // when no configuration matches the device.
                configureDeviceToolStripMenuItem.Enabled = true;

            }
            else
            {
                // Reached when there is no image, no profile or no selection: every device tool is
                // disabled and hidden.
                upgradeToolStripButton.Enabled = false;

                loggerToolStripButton.Visible = false;
                loggerToolStripButton.Enabled = false;

                if (!bool_slink_logger_view)
                {
                    sLinkLoggerToolStripMenuItem.Enabled = false;
                    sLinkLoggerToolStripMenuItem.Visible = false;
                }

                upgradeBootloaderToolStripMenuItem.Enabled = false;

                faultToolStripMenuItem.Enabled = false;
                faultToolStripMenuItem.Visible = false;

                readFaultToolStripButton.Enabled = false;
                readFaultToolStripButton.Visible = false;

                deviceControlToolStripMenuItem.Enabled = false;
                deviceControlToolStripMenuItem.Visible = false;

                deviceControlButton.Enabled = false;
                deviceControlButton.Visible = false;

                deviceOptionToolStripMenuItem.Enabled = false;
                deviceOptionToolStripMenuItem.Visible = false;

                firmwarePickerToolStripMenuItem.Visible = false;

                configureDeviceToolStripMenuItem.Enabled = false;
            }
        }


        /// <summary>
        /// Reacts to library device events. Added and changed devices go into the list and are
        /// checked against the queued bootloader upgrades; removed devices leave the list.
        /// Afterwards Upgrade All is enabled exactly when the list has any device, passed to the UI
        /// thread when needed.
        /// </summary>
        void Upgrade_DeviceChangedNew(WhatHappened action, Device device)
        {

            switch (action)
            {
                case WhatHappened.ADDED:
                case WhatHappened.CHANGED:
                    Device deviceToUpgrade = null;
                    QueuedUpgradeInfo bootloaderUpdate = null;

                    listDevices.AddDeviceNew(device);
                    // The loop has no break, so when several entries match, the last one is used.
                    foreach (QueuedUpgradeInfo qUpgrade in bootloaderUpdateList)
                    {
                        if (qUpgrade.Matches(device))
                        {
                            bootloaderUpdate = qUpgrade;
                            deviceToUpgrade = device;
                        }
                    }
                    // A match means the device came back after a bootloader upgrade: the waiting
                    // window is stopped, the entry removed, and the firmware upgrade runs with no
                    // dialog and no bootloader check. tryToUpgradeFirmware passes itself to the UI
                    // thread if needed.
                    if (deviceToUpgrade != null)
                    {
                        if (blForm != null)
                            blForm.Stop();
                        bootloaderUpdateList.Remove(bootloaderUpdate);
                        tryToUpgradeFirmware(deviceToUpgrade, false, true);
                    }
                    break;
                case WhatHappened.REMOVED:
                    listDevices.RemoveDeviceNew(device);
                    break;
            }


            // Runs for every event type, so removing the last device disables Upgrade All.
            if (listDevices.getDevices().Count() == 0)
            {
                if (toolStrip1.InvokeRequired)
                {
                    this.Invoke(new SetUpgradeAllButtonEnabledDelegate(SetUpgradeAllToolStripButtonEnabled), new object[] { false });
                }
                else
                {

                    upgradeAllToolStripButton.Enabled = false;
                }
            }
            else
            {
                if (toolStrip1.InvokeRequired)
                {
                    this.Invoke(new SetUpgradeAllButtonEnabledDelegate(SetUpgradeAllToolStripButtonEnabled), new object[] { true });
                }
                else
                {

                    upgradeAllToolStripButton.Enabled = true;
                }
            }
        }


        #region Form Events

        /// <summary>
        /// Disconnects before the window closes, so the library releases the bus.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            disconnect();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reconnects by disconnecting first, which resets the UI and clears the library's device
        /// list.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            disconnect();
            connect();
        }

        /// <summary>
        /// Clears the device selection before the dialog opens. After OK, customImageLoaded marks
        /// that a chosen file, not the downloaded default, is loaded.
        /// </summary>
        private void btnOpenFolder_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Open Dorlavio Image File";
            dialog.Filter = "Dorlavio Image File|*.sif";

            listDevices.SelectedItems.Clear();

            if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                this.openImageFile(dialog.FileName);
                this.customImageLoaded = true;
            }
        }

        /// <summary>
        /// When online, downloads the manual first and overwrites the local copy; a failed download
        /// is only logged, and any copy already on disk is used. The PDF opens with the shell's
        /// default program, and a warning is shown only when no file exists at all.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {

            string manualPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\documentation\\manual.pdf";

            if (NetworkInfo.CheckForInternetConnection())
            {
                using (WebClient webclient = new WebClient())
                {
                    webclient.Proxy = null;
                    Uri uri = new Uri(Properties.Resources.ManualFileUrl);
                    Console.WriteLine("url: " + uri + " save addr: " + Directory.GetParent(Application.LocalUserAppDataPath)?.ToString());
                    try
                    {
                        webclient.DownloadFile(uri, manualPath);
                    }
                    catch (Exception exc_man)
                    {
                        Console.WriteLine("Download manual failed: ", exc_man.ToString());
                    }
                }
            }

            if (File.Exists(manualPath))
            {
                System.Diagnostics.Process.Start(manualPath);
            }
            else
            {
                MessageBox.Show(this, "No manual was found. Please make sure that the computer is connectet to internet.", "Manual not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 aboutBox = new AboutBox1();
            aboutBox.ShowDialog(this);
        }

        /// <summary>
        /// Same connect and disconnect toggle as the toolbar button, without the action logging.
        /// The button is disabled for the duration of the call.
        /// </summary>
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            connectToolStripButton.Enabled = false;

            if (!bool_slink_connected)
                connect();
            else
                disconnect();

            connectToolStripButton.Enabled = true;
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            disconnect();
        }

        /// <summary>
        /// Disconnects the library and waits 100 ms, then resets the menu items, the flag, the
        /// library's device list, the selection and the status texts.
        /// </summary>
        private void disconnect()
        {


            Upgrade.Disconnect();
            Thread.Sleep(100);
            
            
            connectToolStripMenuItem.Enabled = true;
            disconnectToolStripMenuItem.Enabled = false;
            bool_slink_connected = false;
            Upgrade.clearAllDevices();
            listDevices.SelectedItems.Clear();
            connectionStatusLabel.Text = "Disconnected";

            connectToolStripButton.Text = "Connect";
            connectToolStripButton.Image = image_connect;
        }

        /// <summary>
        /// On OK, switches the menu items and button to the connected state and shows the hardware
        /// name in the status bar. Any other result shows the result code in a message and leaves
        /// everything in the disconnected state.
        /// </summary>
        private void connect()
        {
            CANResult connectResult = Upgrade.Connect();
            if (connectResult == CANResult.OK)
            {
                connectToolStripMenuItem.Enabled = false;
                disconnectToolStripMenuItem.Enabled = true;
                bool_slink_connected = true;
                connectToolStripButton.Text = "Disconnect";
                connectToolStripButton.Image = image_disconnect;
                connectionStatusLabel.Text = "Connected to " + Upgrade.GetCurrentHW() + ". ";
            }
            else
            {
                MessageBox.Show(this, "Could not connect to CAN-USB dongle. \r\nMake sure the dongle is connected to the PC and correctly installed. " +
                    "\r\nAlso make sure that no other programs using the dongle are open.\r\n\r\n" +
                    "Click \"Connect\" under the \"Tools\" menu to connect again.\r\n\r\nError: " + connectResult.ToString(),
                "Connection failed",
                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                connectToolStripMenuItem.Enabled = true;
                disconnectToolStripMenuItem.Enabled = false;
                bool_slink_connected = false;
                connectionStatusLabel.Text = "Disconnected";

                connectToolStripButton.Text = "Connect";
                connectToolStripButton.Image = image_connect;
            }
        }

        #endregion

        #region Open File

        /// <summary>
        /// Looks only in the top level of the parent folder for the file named by the ImageFileName
        /// resource and opens the first match. With no match it saves image version "0" through
        /// imageVersion.
        /// </summary>
        private void openDefaultImageFile()
        {
            string[] imageFilePaths;

            imageFilePaths = Directory.GetFiles(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), Properties.Resources.ImageFileName, SearchOption.TopDirectoryOnly);

            if (imageFilePaths.Length >= 1)
            {
                openImageFile(imageFilePaths[0]);
            }
            else
            {
                imageVersion.SaveImageVersion("0");
            }
        }

        /// <summary>
        /// Loads an image into the library and checks the program's own version against it. Missing
        /// version info only warns. A required version newer than this program offers the installer
        /// and then aborts the load. A newer available version offers the installer but still
        /// loads. A successful load replaces all five info fields, updates the device list and
        /// unpacks the changelog.
        /// </summary>
        private void openImageFile(String fileName)
        {
            System.Globalization.CultureInfo changeCul = new System.Globalization.CultureInfo("en-US"); 
            // Sets en-US as the culture of the calling thread; it stays set after this method
            // returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = changeCul;
            DialogResult dialogResult = DialogResult.None;
            try
            {
                Upgrade.SetSifFile(fileName);
                Version currentVersion = new Version(Application.ProductVersion);

                if (!Upgrade.SifContainsVersionInfo())
                {
                    dialogResult = MessageBox.Show(this, "Image file does not contain version information.",
                            "Image file warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (currentVersion < Upgrade.SifRequiredVersion())
                {
                    dialogResult = MessageBox.Show(this, "Image file can not be loaded because it is not compatible with current S-LINK Programmer." + "\r\n" +
                            "Current version: " + currentVersion.ToString() + "\r\n" +
                            "Available version: " + Upgrade.SifAvailableVersion().ToString() + "\r\n\r\n" +
                            "Download new S-Link Programmer (Internet connection required)?",
                            "Image file warning",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (dialogResult == DialogResult.Yes)
                    {

                        try
                        {

                            using (WebClient webclient = new WebClient())
                            {
                                Console.WriteLine(imageFileDir);
                                // Downloads the setup archive into imageFileDir, extracts it to a
                                // setup subfolder, deletes the archive, starts SLI.msi and ends
                                // this process with exit code 1. Any failure on the way is shown
                                // and the method continues.
                                webclient.DownloadFile(Upgrade.SifDownloadLink(), imageFileDir + "\\setup.zip");
                            }


                            FastZip fz = new FastZip();

                            fz.ExtractZip(imageFileDir + "\\setup.zip", imageFileDir + "\\setup", null);

                            File.Delete(imageFileDir + "\\setup.zip");

                            System.Diagnostics.Process.Start(imageFileDir + "\\setup\\SLI.msi");

                            Environment.Exit(1);

                        }
                        catch (Exception exc_upgr)
                        {
                            MessageBox.Show("Upgrade error: " + exc_upgr);
                        }
                    }

                    // Thrown whether the user answered No or the download failed. The catch below
                    // shows no second message, because dialogResult is no longer None.
                    throw new System.IO.IOException("Wrong S-Link Programmer version");
                }
                else if (currentVersion < Upgrade.SifAvailableVersion())
                {
                    dialogResult = MessageBox.Show(this, "An updated version of S-LINK Programmer is available." + "\r\n\r\n" +
                            "Download new S-Link Programmer now (Internet connection required)?",
                            "New version available",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                    if (dialogResult == DialogResult.Yes)
                    {

                        try
                        {

                            using (WebClient webclient = new WebClient())
                            {
                                Console.WriteLine(imageFileDir);
                                webclient.DownloadFile(Upgrade.SifDownloadLink(), imageFileDir + "\\setup.zip");
                            }


                            FastZip fz = new FastZip();

                            fz.ExtractZip(imageFileDir + "\\setup.zip", imageFileDir + "\\setup", null);
                            File.Delete(imageFileDir + "\\setup.zip");

                            System.Diagnostics.Process.Start(imageFileDir + "\\setup\\SLI.msi");

                            Environment.Exit(1);

                        }
                        catch (Exception exc_upgr)
                        {
                            MessageBox.Show("Upgrade error: " + exc_upgr);
                        }
                    }
                }

                // The info objects come only from an image that passed the version checks, so a
                // rejected image leaves the earlier ones in place.
                _deviceInfo = Upgrade.GetDeviceInfo();
                _loggerInfo = Upgrade.GetLoggerInfo();
                _faultCodeInfo = Upgrade.GetFaultCodeInfo();

                _nonSlinkInfo = Upgrade.GetNonSlinkInfo();
                _configList = Upgrade.GetConfigList();

                listDevices.SetDeviceInfo(_deviceInfo);

                Upgrade.SifUnzipChangelog(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\documentation\\");

                imageStatusLabel.Text = "Image File Loaded.";

                // The content version is appended only when it is exactly "4", giving "Image File
                // Loaded. 4".
                if (Upgrade.GetSifContentVersion() == "4")
                    imageStatusLabel.Text += " " + Upgrade.GetSifContentVersion();
            }
            catch (System.IO.IOException exc)
            {
                // Only IOException is caught here; other exceptions go back to the caller. The
                // error box appears only if no version dialog was shown before the failure.
                if (dialogResult == DialogResult.None) MessageBox.Show(this, "Error when opening image file: \r\n" + fileName + "\r\n" + exc.Message,
                        "Error loading image file",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);

                imageStatusLabel.Text = "No Image File Loaded";
            }
        }
        #endregion

        #region Upgrades

        /// <summary>
        /// Asks for confirmation with No as the default, and adds a note when the device's
        /// bootloader already meets the firmware's requirement. Both branches use the warning icon.
        /// When UpgradeForm returns OK, the device is queued, the main window is disabled and the
        /// waiting window is shown until the device reports again and Upgrade_DeviceChangedNew
        /// takes over.
        /// </summary>
        private void upgradeBootloader(Device upgradeDevice)
        {
            UpgradeForm upgradeForm = null;
            string upgradeMessage = this.UpgradeMessageText(upgradeDevice);
            MessageBoxIcon messageIcon;

            if (bootloaderUpToDate(upgradeDevice))
            {
                messageIcon = MessageBoxIcon.Warning;
                upgradeMessage += "Warning: The selected device already contains a newer or equal bootloader.";
            }
            else
            {
                messageIcon = MessageBoxIcon.Warning;
            }

            if (MessageBox.Show(this, upgradeMessage, "Bootloader Upgrade",
                MessageBoxButtons.YesNo, messageIcon, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                try
                {
                    Bootloader availlableBootloader = _deviceInfo.AvailableBootloader(upgradeDevice);
                    upgradeForm = new UpgradeForm(upgradeDevice, ImageChoice.BOOTLOADER);
                    if (upgradeForm.ShowDialog(this) == DialogResult.OK)
                    {
                        QueuedUpgradeInfo upgradeInfo = new QueuedUpgradeInfo(upgradeDevice.SerialNumber, availlableBootloader.Version);
                        bootloaderUpdateList.Add(upgradeInfo);

                        this.Enabled = false;
                        blForm = new WaitBootloaderForm();
                        blForm.Show();
                        // Centres the waiting window on the main one. For example, main X=100 and
                        // width 1560 with a waiting window 400 wide gives X = 100 + 780 − 200 =
                        // 680.
                        blForm.Location = new Point(this.Location.X + (this.Width / 2) - (blForm.Width / 2), this.Location.Y + (this.Height / 2) - (blForm.Height / 2));
                    }
                    else
                    {
                        MessageBox.Show(this, "Bootloader upgrade Failed!", "Upgrade failed", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(this, "Error reading image file:\r\n" + exc.Message,
                        "Image file error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    // The upgrade form is disposed on every path, including after an exception.
                    if (upgradeForm != null) upgradeForm.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the confirmation text from the device's name, description, serial number and both
        /// bootloader versions. It reads the available bootloader's Version, so callers must only
        /// use it when the image holds a bootloader for the device.
        /// </summary>
        private string UpgradeMessageText(Device upgradeDevice)
        {
            return _deviceInfo.DeviceName(upgradeDevice) + " (" + _deviceInfo.DeviceDescription(upgradeDevice) + ")" +
                                        "\n\nDevice Serial Number: " + upgradeDevice.SerialNumber +
                                        "\nCurrent bootloader version: " + upgradeDevice.BootloaderVersion +
                                        "\nAvailable bootloader version: " + _deviceInfo.AvailableBootloader(upgradeDevice).Version +
                                        "\r\n\nMake sure power is not disconnected during the upgrade procedure! Continue? \r\n\r\n";
        }

        
        delegate Boolean upgradeDelegate(Device d, bool showDialog, bool skipBootloaderCheck);
        /// <summary>
        /// Upgrades one device and returns whether it worked. Devices flagged NoSlinkUpgrade get
        /// the external path: the download manager when online, false when offline. Other devices
        /// first have their bootloader checked, unless skipped: an outdated one is either upgraded
        /// first, with the firmware following later from the queue, or the call ends with false.
        /// Then the firmware dialog and UpgradeForm run, with the main window disabled meanwhile.
        /// </summary>
        private Boolean tryToUpgradeFirmware(Device upgradeDevice, bool showDialog = true, bool skipBootloaderCheck = false)
        {
            Boolean successfullUpgrade = true;

            if (this.InvokeRequired)
            {
                // Called from a library thread, the whole method reruns on the UI thread and its
                // boxed bool result is returned.
                return (bool) Invoke(new upgradeDelegate(tryToUpgradeFirmware),new object[] {upgradeDevice,showDialog,skipBootloaderCheck });
            }

            NoSlinkDevice deviceInfo = _nonSlinkInfo.GetDeviceInfo(upgradeDevice.DeviceType);

            if (deviceInfo != null && deviceInfo.NoSlinkUpgrade)
            {
                if (NetworkInfo.CheckForInternetConnection())
                {
                    NonSlinkUpgradableDevicesForm nonSlinkUpgradableForm = new NonSlinkUpgradableDevicesForm();
                    nonSlinkUpgradableForm.ShowDialog();
                    if (nonSlinkUpgradableForm.startDowloadManager())
                    {
                        openDownloadMAnager();
                    }
                }
                else
                {
                    MessageBox.Show("Could not establish connection to Dorlavio servers. Verify you have a valid internet connection.");
                    successfullUpgrade = false;
                }
                // For these devices the result is true even when the user opened nothing, and
                // false only when the internet check fails.
                return successfullUpgrade;
            }
            else
            {
                this.Enabled = false;
                DialogResult result;
                UpgradeForm upgradeForm = null;

                //Chekc first if Bootloader needs to be upgraded
                try
                {
                    // bootloaderUpToDate is also false when the image holds no firmware for the
                    // device, so that case goes down this branch too.
                    if (!skipBootloaderCheck && !bootloaderUpToDate(upgradeDevice))
                    {

                        if (hasCompatibleBootloader(upgradeDevice))
                        {
                            result = MessageBox.Show(this, "The current bootloader version is not compatible with new firmware.\r\n" +
                                "To be able to upgrade firmware you will first need to upgrade the bootloader firmware." +
                                "\r\n\r\nDo you want to upgrade the bootloader now?", "Firmware Upgrade",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                            if (result == DialogResult.Yes)
                            {
                                upgradeBootloader(upgradeDevice);
                                // True here means the bootloader upgrade was started. The firmware
                                // upgrade is left to the queue entry that upgradeBootloader added.
                                successfullUpgrade = true;
                            }
                            else
                            {
                                successfullUpgrade = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, "The current bootloader version is not compatible with new firmware.\r\n" +
                                "The image file does not contain the required bootloader image.", "Firmware Upgrade",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            successfullUpgrade = false;
                        }
                        this.Enabled = true;
                        return successfullUpgrade;
                    }
                }
                catch (Exception exc)
                {
                    // An exception during the bootloader check is shown, and the firmware upgrade
                    // still goes ahead.
                    MessageBox.Show(this, String.Format("Exception while checking image files:\n\n{0}", exc.Message), "Unhandled exception", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }

                if (showDialog)
                {
                    String deviceText = "Selected device info:\n" +
                                    _deviceInfo.DeviceName(upgradeDevice) + " (" + _deviceInfo.DeviceDescription(upgradeDevice) + ")" +
                                    "\nDevice Serial Number: " + upgradeDevice.SerialNumber;

                    firmwareUpToDate(upgradeDevice);

                    string aMessage = "";
                    String message = deviceText;
                    // The firmware's ALevel, converted to int, and its AMessage set the content of
                    // the confirmation dialog. Upgrade All leaves out every device whose ALevel is
                    // above 0.
                    int aLevel = Convert.ToInt32(_deviceInfo.AvailableFirmware(upgradeDevice).ALevel);
                    aMessage = _deviceInfo.AvailableFirmware(upgradeDevice).AMessage;

                    SlinkUpgradeMessage dialog = new SlinkUpgradeMessage(aLevel, message, aMessage);
                    dialog.Text = "S-Link Firmware upgrade";
                    result = dialog.ShowDialog();
                    dialog.Dispose();

                }
                else
                {
                    // The silent path, used by Upgrade All and by the bootloader queue, acts as if
                    // the user confirmed.
                    result = System.Windows.Forms.DialogResult.Yes;
                }


                if (result == DialogResult.Yes)
                {
                    try
                    {
                        upgradeForm = new UpgradeForm(upgradeDevice, ImageChoice.FIRMWARE);
                        if (upgradeForm.ShowDialog(this) == DialogResult.OK)
                        {
                            this.TopMost = true;
                            if (showDialog) MessageBox.Show(this, "Upgrade successful!", "Upgrade successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // The device is removed and the list rebuilt from the library's
                            // connected devices, so its entry shows the new firmware version.
                            listDevices.RemoveDeviceNew(upgradeDevice);
                            listDevices.ForceRepopulate(Upgrade.GetConnectedDevices());


                            this.TopMost = false;
                        }
                        else
                        {
                            MessageBox.Show(this, "Upgrade failed!", "Upgrade failed", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            listDevices.RemoveDeviceNew(upgradeDevice);
                            listDevices.ForceRepopulate(Upgrade.GetConnectedDevices());
                            // After a failed upgrade the device is removed again once the list has
                            // been rebuilt, so it is left out of the list.
                            listDevices.RemoveDeviceNew(upgradeDevice);
                            successfullUpgrade = false;
                        }
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(this, "Error reading image file:\r\n" + exc.Message,
                            "Image file error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        successfullUpgrade = false;
                    }
                    finally
                    {
                        if (upgradeForm != null) upgradeForm.Dispose();
                        // Re-enables the window on every path, including an exception thrown
                        // during the upgrade.
                        this.Enabled = true;
                    }
                }
                else
                {
                    successfullUpgrade = false;
                }
                this.Enabled = true;
                return successfullUpgrade;
            }
        }


        /// <summary>
        /// True only when the image has firmware for the device and the device's bootloader is at
        /// least the version that firmware requires. With no firmware available it returns false.
        /// </summary>
        private bool bootloaderUpToDate(Device upgradeDevice)
        {
            Firmware availableFirmware = _deviceInfo.AvailableFirmware(upgradeDevice);
            return availableFirmware != null && (upgradeDevice.BootloaderVersion.newerOrEqualThan(availableFirmware.RequiredBootloader));
        }

        /// <summary>
        /// True when the image's bootloader meets the firmware's required version. For example, a
        /// required 2.1 with image bootloader 2.3 gives true, and with 2.0 gives false. A missing
        /// bootloader or firmware also gives false.
        /// </summary>
        private bool hasCompatibleBootloader(Device upgradeDevice)
        {
            Bootloader availableBootloader = _deviceInfo.AvailableBootloader(upgradeDevice);
            Firmware availableFirmware = _deviceInfo.AvailableFirmware(upgradeDevice);
            return availableBootloader != null && availableFirmware != null &&
                availableBootloader.Version.newerOrEqualThan(availableFirmware.RequiredBootloader);
        }

        /// <summary>
        /// Compares the installed firmware with the image's firmware for the device, so the image
        /// must hold firmware for it.
        /// </summary>
        private bool firmwareUpToDate(Device upgradeDevice)
        {
            return upgradeDevice.FirmwareVersion >= _deviceInfo.AvailableFirmware(upgradeDevice).Version;
        }

        #endregion

        #region Image file download

        /// <summary>
        /// Starts the image download in the background. Tool buttons are hidden, every tool form is
        /// closed and the selection is cleared, so nothing keeps using the old image's data. The
        /// file goes to imageTmp.sif, and that path is also passed as the user state so the
        /// completion handler knows which file to move.
        /// </summary>
        private void startImageDownload()
        {
            // The client takes one download at a time.
            if (fileDownloadClient.IsBusy)
                return;

            imageStatusLabel.Text = "Downloading Image File";
            downloadProgressBar.Visible = true;

            loggerToolStripButton.Visible = false;
            uploadToolStripButton.Visible = false;
            if (!bool_slink_logger_view)
            {
                sLinkLoggerToolStripMenuItem.Visible = false;
            }
            deviceControlToolStripMenuItem.Visible = false;
            faultToolStripMenuItem.Visible = false;
            readFaultToolStripButton.Visible = false;

            CloseAllForms();

            listDevices.SelectedItems.Clear();

            Uri imageUri = new Uri(Properties.Resources.ImageUpdateUrl);
            String tempFilePath = CombinePath(new string[] { imageFileDir, "imageTmp.sif" });
            fileDownloadClient.DownloadFileAsync(imageUri, tempFilePath, tempFilePath);
        }


        delegate void downloadCompleteDelegate(object sender, AsyncCompletedEventArgs e);
        /// <summary>
        /// Runs on the UI thread; if called elsewhere it passes itself there with Invoke. On
        /// success the temporary file replaces the default image, which is then opened, and the
        /// profile view is rebuilt. On error or cancel the status reverts. The download button is
        /// enabled again in both cases.
        /// </summary>
        private void fileDownloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {

            if (this.InvokeRequired)
            {
                //create a new instance of the method
                //which must be invoked in GUI thread
                try
                {
                    this.Invoke(new downloadCompleteDelegate(fileDownloadClient_DownloadFileCompleted), new object[] { sender, e });
                }
                catch (System.ObjectDisposedException)
                {
                    //ignore exception sometimes occurring when closing program while trace reading
                }
            }
            else
            {
                if (e.Cancelled || e.Error != null)
                {
                    MessageBox.Show(this, "Error downloading image file:\r\n" + e.Error.Message,
                        "Download error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    imageStatusLabel.Text = "No Image File Loaded";
                }
                else
                {
                    String defaultFilePath = CombinePath(new string[] { imageFileDir, Properties.Resources.ImageFileName });
                    String tempFilePath = (String)e.UserState;
                    // File.Move fails if the target exists, so the old image is deleted first.
                    if (File.Exists(defaultFilePath)) File.Delete(defaultFilePath);
                    System.IO.File.Move(tempFilePath, defaultFilePath);
                    imageStatusLabel.Text = "Download OK";

                    this.TopMost = false;
                    MessageBox.Show(this, "Download OK", "Download successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    downloadProgressBar.Visible = false;

                    openDefaultImageFile();

                    SetupUserProfileView();


                }
                downloadToolStripButton.Enabled = true;
            }
        }

        delegate void downloadProgressDelegate(object sender, DownloadProgressChangedEventArgs e);
        /// <summary>
        /// ProgressPercentage runs from 0 to 100, the progress bar's default range. The value is
        /// set on the UI thread.
        /// </summary>
        private void fileDownloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                //create a new instance of the method
                //which must be invoked in GUI thread
                try
                {
                    this.Invoke(new downloadProgressDelegate(fileDownloadClient_DownloadProgressChanged), new object[] { sender, e });
                }
                catch (System.ObjectDisposedException)
                {
                    //ignore exception sometimes occurring when closing program while trace reading
                }
            }
            else
            {
                this.downloadProgressBar.Value = e.ProgressPercentage;
            }
        }

        #endregion

        #region ChangeLog

        /// <summary>
        /// Opens the changelog index that openImageFile unpacked into the documentation folder,
        /// using the shell's default program. Without a loaded image the file is absent and a
        /// warning is shown.
        /// </summary>
        private void openChangelog()
        {
            String changelogPath = CombinePath(new string[] { Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "documentation", "ChangeLogIndex.htm" });

            if (System.IO.File.Exists(changelogPath))
            {
                System.Diagnostics.Process.Start(changelogPath);
            }
            else
            {
                MessageBox.Show(this, "No changelog was found. Please make sure that an image file is loaded.", "Changelog not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        /// <summary>
        /// Opens the logo's web page in the default browser through the shell.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.thruster-maker.example");
        }

        private void viewChangelogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openChangelog();
        }

        /// <summary>
        /// Folds Path.Combine over the parts, starting from an empty string. For example, {dir,
        /// "documentation", "ChangeLogIndex.htm"} gives dir\documentation\ChangeLogIndex.htm.
        /// </summary>
        private String CombinePath(params string[] paths)
        {
            String combinedPath = "";
            foreach (string path in paths)
            {
                combinedPath = System.IO.Path.Combine(combinedPath, path);
            }
            return combinedPath;
        }

        private void enterUserKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a profile, as after a start with no connection and no stored profile, the key
            // is looked up in an empty one.
            if (_userProfileInfo == null)
                _userProfileInfo = new DorlavioUserProfileInfo();
            // The dialog is modal, so the key is read only after it closes.
            EnterUserKeyForm userKeyForm = new EnterUserKeyForm(_userProfileInfo);
            userKeyForm.ShowDialog();

            _userProfileInfo.SetupUser(userKeyForm.GetUserKey);

            // SetupUserProfileView then reloads the key through GetUSerKeyFromFile and rebuilds
            // the label and the profile-dependent items from it.
            SetupUserProfileView();
        }

        /// <summary>
        /// Applies the stored user key to the controls. A null key changes nothing. A found user
        /// gets the "User : Company." label and the CAN Capture item, upload needs logger access,
        /// and the stored-data folders need graph access. Device Coding is hidden here and
        /// reappears only through the selection handler. Any exception, for example a null profile,
        /// hides every user-dependent control.
        /// </summary>
        private void SetupUserProfileView()
        {
            try
            {
                userKey = _userProfileInfo.GetUSerKeyFromFile();
                if (userKey != null)
                {
                    userLabel.Visible = true;
                    _userProfileInfo.SetupUser(userKey);
                    userLabel.Text = _userProfileInfo.GetUser() + " : " + _userProfileInfo.GetCompany() + ".";

                    if (_userProfileInfo.IsLoggerAccess())
                    {
                        uploadToolStripButton.Visible = true;
                    }

                    if (!_userProfileInfo.IsUserFound())
                    {
                        userLabel.Visible = false;
                        uploadToolStripButton.Visible = false;
                        loggerToolStripButton.Visible = false;
                        busLoggerToolStripMenuItem.Enabled = false;
                        busLoggerToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        busLoggerToolStripMenuItem.Enabled = true;
                        busLoggerToolStripMenuItem.Visible = true;
                    }

                    deviceOptionToolStripMenuItem.Visible = false;
                    deviceOptionToolStripMenuItem.Enabled = false;


                    if (_userProfileInfo.IsLoggerGraphAccess())
                    {
                        showLogsToolStripMenuItem.Visible = true;
                        showFaultCodesToolStripMenuItem.Visible = true;

                    }
                    else
                    {
                        showLogsToolStripMenuItem.Visible = false;
                        showFaultCodesToolStripMenuItem.Visible = false;
                    }


                }
            }
            catch
            {
                userLabel.Visible = false;
                uploadToolStripButton.Visible = false;
                loggerToolStripButton.Visible = false;
                busLoggerToolStripMenuItem.Enabled = false;
                busLoggerToolStripMenuItem.Visible = false;

                deviceOptionToolStripMenuItem.Visible = false;
                deviceOptionToolStripMenuItem.Enabled = false;

            }
        }

        /// <summary>
        /// Toggles the connection and records which action was taken. The button is disabled while
        /// the synchronous connect or disconnect runs.
        /// </summary>
        private void connectToolStripButton_Click(object sender, EventArgs e)
        {
            connectToolStripButton.Enabled = false;
            if (!bool_slink_connected)
            {
                WelsaVik.ExceptionHandler.LogAction("Connect");
                connect();
            }
            else
            {
                WelsaVik.ExceptionHandler.LogAction("Disconnect");
                disconnect();
            }

            connectToolStripButton.Enabled = true;
        }

        /// <summary>
        /// AutoUpgradeEnabled=false selects the older dialog style. Any exception, including non-IO
        /// errors that openImageFile lets through, ends in one generic message.
        /// </summary>
        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.AutoUpgradeEnabled = false;
                dialog.Title = "Open Dorlavio Image File";
                dialog.Filter = "Dorlavio Image File|*.sif";
                dialog.InitialDirectory = "Libraries\\Documents";
                dialog.RestoreDirectory = true;

                listDevices.SelectedItems.Clear();

                if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    WelsaVik.ExceptionHandler.LogAction("Open Image File");
                    this.openImageFile(dialog.FileName);
                    this.customImageLoaded = true;
                }
                dialog.Dispose();

            }
            catch
            {
                MessageBox.Show("Error when opening image file");

            }

        }

        /// <summary>
        /// Uses a new local CheckImageVersion, separate from the field. When online it starts the
        /// download if CheckVersion(false) says so, reopens the stored default if a chosen file was
        /// loaded, and reads the profile again. The profile is read on the UI thread here, unlike
        /// at startup.
        /// </summary>
        private void downloadToolStripButton_Click(object sender, EventArgs e)
        {
            Console.WriteLine("dir: " + Directory.GetParent(Application.LocalUserAppDataPath)?.ToString());
            //test for image version
            CheckImageVersion imageVersion = new CheckImageVersion(this);


            listDevices.UnsetSelectedDevice();
            if (NetworkInfo.CheckForInternetConnection())
            {
                if (imageVersion.CheckVersion(false))
                {
                    startImageDownload();
                }

                if (customImageLoaded)
                {
                    // The asynchronous download may still be running, so this opens the default
                    // image currently on disk.
                    openDefaultImageFile();
                    customImageLoaded = false;
                }
                downloadAndSetupProfileInfo();
                SetupUserProfileView();
            }
            else
            {
                MessageBox.Show("Internet connection required");
            }

        }

        private void changelogToolStripButton_Click(object sender, EventArgs e)
        {
            listDevices.SelectedItems.Clear();
            openChangelog();
        }

        private void loggerToolStripButton_Click(object sender, EventArgs e)
        {
            startLoggerForm();
        }

        /// <summary>
        /// Opens the single logger window for the selected device. The firmware version text is
        /// parsed with the invariant culture, so "1.23" gives 1.23f, and picks the logger
        /// definition together with the device type and options. A matching device configuration is
        /// passed when found, otherwise null.
        /// </summary>
        private void startLoggerForm()
        {
            if (loggerForm == null || loggerForm.IsDisposed)
            {
                WelsaVik.ExceptionHandler.LogAction("Open Logger");

                float devFirmwareVersion = float.Parse(listDevices.GetSelectedDevice().FirmwareVersion.ToString(), CultureInfo.InvariantCulture.NumberFormat);
                DorlavioDeviceConfig deviceConfig = ConfigManager.FindDeviceConfig(_configList, listDevices.GetSelectedDevice());

                if (deviceConfig != null)
                    loggerForm = new LoggerForm(this, _loggerInfo.get_logger_device_info(listDevices.GetSelectedDevice().DeviceType, devFirmwareVersion, listDevices.GetSelectedDevice().DeviceOptions), listDevices.GetSelectedDevice(), _userProfileInfo, listDevices.getDevices(), deviceConfig);
                else
                    loggerForm = new LoggerForm(this, _loggerInfo.get_logger_device_info(listDevices.GetSelectedDevice().DeviceType, devFirmwareVersion, listDevices.GetSelectedDevice().DeviceOptions), listDevices.GetSelectedDevice(), _userProfileInfo, listDevices.getDevices(), null);


                loggerForm.FormClosed += new FormClosedEventHandler(LoggerForm_FormClosed);
                loggerForm.Show();

                loggerToolStripButton.Enabled = false;

                // Keeps the system from sleeping while logging. LoggerForm_FormClosed clears this
                // by calling with ES_CONTINUOUS alone.
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
            }
        }
#region------------upload data---------------------------
        /// <summary>
        /// Uploads stored logs, read logs, fault codes and traces over SFTP into folders named
        /// after the profile user. Each file is deleted locally right after its upload succeeds.
        /// The first failure stops the rest, and those files stay for a later try. "No files to
        /// upload" appears only when no upload was attempted.
        /// </summary>
        private void uploadToolStripButton_Click(object sender, EventArgs e)
        {
            bool dataUploaded = false;

            string imagepath = Directory.GetParent(Application.LocalUserAppDataPath).ToString();
            string[] loggerPath, readLogPath, faultCodePath, tracePath;

            // Total file count over the four folders. It sizes the progress window and decides
            // whether any upload runs.
            int upload_max = 0;

            if (Directory.Exists(imagepath + "//Logs//"))
            {
                loggerPath = Directory.GetFiles(imagepath + "//Logs//", "*.zip", SearchOption.TopDirectoryOnly);
                upload_max += loggerPath.Length;
            }
            else
            {
                loggerPath = null;
            }

            if (Directory.Exists(imagepath + "//Read log//"))
            {
                readLogPath = Directory.GetFiles(imagepath + "//Read log//", "*.txt", SearchOption.TopDirectoryOnly);
                upload_max += readLogPath.Length;
            }
            else
            {
                readLogPath=null;
            }

            if (Directory.Exists(imagepath +"//Fault Codes//"))
            {
                faultCodePath = Directory.GetFiles(imagepath + "//Fault Codes//", "*.zip", SearchOption.TopDirectoryOnly);
                upload_max += faultCodePath.Length;
            }
            else
            {
                faultCodePath = null;
            }

            if (Directory.Exists(imagepath + "//Trace//"))
            {
                tracePath = Directory.GetFiles(imagepath + "//Trace//", "*.zip", SearchOption.TopDirectoryOnly);
                upload_max += tracePath.Length;
            }
            else
            {
                tracePath = null;
            }

            if (upload_max > 0)
            {
                WaitUpload uploadWait = new WaitUpload(upload_max);
                uploadWait.Show();
                // Lets the progress window paint before the uploads block the UI thread.
                Application.DoEvents();
                bool uploadFail = false;

                try
                {
                    WelsaVik.ExceptionHandler.LogAction("Upload Data");
                    //upload log data to the server
                    if (loggerPath != null)
                    {
                        for (int i = 0; i < loggerPath.Length; i++)
                        {
                            loggerPath[i] = loggerPath[i].Remove(0, (imagepath + "//Logs").Length + 1);
                            dataUploaded = true;

                            // A false result is turned into an exception so the shared catch stops
                            // all remaining uploads.
                            if (!(ZipHandler.UploadZipUsingSFTP(imagepath + "//Logs//", loggerPath[i], "//filer//Users//" + _userProfileInfo.GetUser() + "//log data//")))
                            {
                                throw new ArgumentException();
                            }

                            uploadWait.update_bar();
                            File.Delete(imagepath + "//Logs////" + loggerPath[i]);
                        }
                    }

                    if (Directory.Exists(imagepath + "//Read log//"))
                    {
                        for (int i = 0; i < readLogPath.Length; i++)
                        {

                            // Removes the folder prefix from the full path, leaving only the file
                            // name inside the folder.
                            readLogPath[i] = readLogPath[i].Remove(0, (imagepath + "//Read log//").Length);
                            dataUploaded = true;

                            if (!(ZipHandler.UploadZipUsingSFTP(imagepath + "//Read log//", readLogPath[i], "//filer//Users//" + _userProfileInfo.GetUser() + "//log data//")))
                            {
                                throw new ArgumentException();
                            }

                            uploadWait.update_bar();
                            File.Delete(imagepath + "//Read log//" + readLogPath[i]);
                        }
                    }

                    if (Directory.Exists(imagepath + "//Fault Codes//"))
                    {


                        for (int i = 0; i < faultCodePath.Length; i++)
                        {
                            faultCodePath[i] = faultCodePath[i].Remove(0, (imagepath + "//Fault Codes//").Length);
                            dataUploaded = true;

                            if (!(ZipHandler.UploadZipUsingSFTP(imagepath + "//Fault Codes//", faultCodePath[i], "//filer//Users//" + _userProfileInfo.GetUser() + "//faultcode data//")))
                            {
                                throw new ArgumentException();
                            }

                            uploadWait.update_bar();
                            File.Delete(imagepath + "//Fault Codes//" + faultCodePath[i]);
                        }
                    }

                    if(Directory.Exists(imagepath + "//Trace//"))
                    {
                        for (int i = 0; i < tracePath.Length; i++)
                        {
                            tracePath[i] = tracePath[i].Remove(0, (imagepath + "//Trace//").Length);
                            dataUploaded = true;

                            if (!(ZipHandler.UploadZipUsingSFTP(imagepath + "//Trace//", tracePath[i], "//filer//Users//" + _userProfileInfo.GetUser() + "//Trace//")))
                            {
                                throw new ArgumentException();
                            }

                            uploadWait.update_bar();
                            File.Delete(imagepath + "//Trace//" + tracePath[i]);
                        }
                    }


                }
                catch
                {
                    uploadFail = true;
                    MessageBox.Show("Failed to connect with the server, check the internet connection");
                }

                uploadWait.Dispose();
            }

            if (!dataUploaded)
            {
                MessageBox.Show("No files to upload");
            }
        }
#endregion

        /// <summary>
        /// Fills a new upgradeLogger with the user, a timestamp with microseconds and UTC offset,
        /// the device type, name and serial numbers, the instance, the MAC address and the from and
        /// to firmware versions. Each value goes through SafeAssign, so a failing getter stores "-"
        /// or 0 instead of throwing.
        /// </summary>
        private void LogUpgrade(Device device)
        {
            upgradeLogger = new UpgradeLogger();

            // The serial number and product name are joined with no separator, and an empty serial
            // becomes "-".
            string sn_string = string.Join("", device.SerialNumberString);
            if (string.IsNullOrEmpty(sn_string))
                sn_string = "-";

            string productNameString = string.Join("", device.ProductNameString);
            Firmware availableFirmwareInfo = _deviceInfo.AvailableFirmware(device);

            upgradeLogger.Username = SafeAssign(() => _userProfileInfo.GetUser(), "-");
            upgradeLogger.DateTime = SafeAssign(() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffffzzz"), "-");
            upgradeLogger.DeviceType = SafeAssign(() => device.DeviceType, (byte)0);
            upgradeLogger.DeviceId = SafeAssign(() => productNameString, "-");

            if (string.IsNullOrWhiteSpace(sn_string))
                upgradeLogger.ProdSn = SafeAssign(() => device.SerialNumber.ToString(), "-");
            else
                upgradeLogger.ProdSn = SafeAssign(() => sn_string, "-");

            upgradeLogger.ProdSn = SafeAssign(() => sn_string, "-");
            upgradeLogger.SlinkSn = SafeAssign(() => device.SerialNumber.ToString(), "-");
            upgradeLogger.Instance = SafeAssign(() => device.instance, (byte)0);
            upgradeLogger.MacAddress = SafeAssign(() => NetworkInfo.GetMacAddress(), "-");
            upgradeLogger.VersionFrom = SafeAssign(() => device.FirmwareVersion.getAsUInt16(), (ushort)0);
            upgradeLogger.VersionTo = SafeAssign(() => availableFirmwareInfo.Version.getAsUInt16(), (ushort)0);
        }
        /// <summary>
        /// Refuses to start while tool windows stay open. It records the upgrade details first and
        /// saves them as JSON only if the upgrade succeeds, then recomputes the controls because
        /// the device list was rebuilt.
        /// </summary>
        private void upgradeToolStripButton_Click(object sender, EventArgs e)
        {

            if(!closeOtherForms()) { return; }

            WelsaVik.ExceptionHandler.LogAction(string.Format("Upgrade Device {0}", listDevices.GetSelectedDevice().DeviceType));

            LogUpgrade(listDevices.GetSelectedDevice());
            upgradeLogger.PrintContents();
            bool successfullUpgrade = tryToUpgradeFirmware(listDevices.GetSelectedDevice());

            if (successfullUpgrade)
            {
                upgradeLogger.PrintContents();
                upgradeLogger.SaveAsJson();

                WelsaVik.ExceptionHandler.LogAction("Upgrade Success");
            }

            listDevices_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Refreshes the profile file u.def when online; a failed download is only logged and any
        /// older file is used. Both branches then read the file, and a read failure leaves
        /// _userProfileInfo as it was, which is null on first start.
        /// </summary>
        private void downloadAndSetupProfileInfo()
        {
            String userPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\u.def";

            if (NetworkInfo.CheckForInternetConnection())
            {
                using (WebClient webclient = new WebClient())
                {
                    webclient.Proxy = null;
                    Uri uri = new Uri(Properties.Resources.UserProfileFileUrl);
                    Console.WriteLine("url: " + uri + " save addr: " + Directory.GetParent(Application.LocalUserAppDataPath)?.ToString());
                    try
                    {
                        webclient.DownloadFile(uri, userPath);
                    }
                    catch (Exception exc_2)
                    {
                        Console.WriteLine("Download version xml failed: ", exc_2.ToString());
                    }
                }
                try
                {
                    openUserSif(userPath);
                }
                catch
                {
                    Console.WriteLine("user.sif read failed");
                }
            }
            else
            {
                try
                {
                    openUserSif(userPath);
                }
                catch
                {
                    Console.WriteLine("user.sif read failed");
                }
            }



        }

        /// <summary>
        /// Opens the profile archive with its password and reads userProfileContent.xml into
        /// DorlavioXmlUserProfileData. A missing entry, or corrupt XML after a warning, still
        /// produces a fresh empty profile. If the file itself can't be opened, the exception goes
        /// to the caller and the old profile stays.
        /// </summary>
        private void openUserSif(String fileName)
        {
            using ZipFile tempSif = new ZipFile(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            tempSif.Password = "<user-profile-archive-password>";
            // With IsStreamOwner set, closing the archive also closes the FileStream it was built
            // on.
            tempSif.IsStreamOwner = true;
            DorlavioXmlUserProfileData tempUserProfileInfo = null;
            ZipEntry contentZipEntry = tempSif.GetEntry("userProfileContent.xml");

            if (contentZipEntry != null)
            {
                Stream stream = tempSif.GetInputStream(contentZipEntry);
                XmlSerializer serializer = new XmlSerializer(typeof(DorlavioXmlUserProfileData));
                try
                {
                    tempUserProfileInfo = (DorlavioXmlUserProfileData) serializer.Deserialize(stream);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("User profile content file corrupted", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                stream.Close();
            }

            _userProfileInfo = new DorlavioUserProfileInfo();
            if (tempUserProfileInfo != null)
                _userProfileInfo.Populate(tempUserProfileInfo);

            tempSif.Close();
        }

        private void readFaultToolStripButton_Click(object sender, EventArgs e)
        {
            showFaultCodeForm();

        }

        private void faultToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            showFaultCodeForm();

        }

        /// <summary>
        /// Opens a fault code reader for the selected device with the fault, instance and condition
        /// data and the matching logger definition. First it drops this device's entries whose form
        /// is null or disposed. The new reader is recorded with the device's serial number and the
        /// fault button disabled until it closes. Any failure while building it is only logged.
        /// </summary>
        private void showFaultCodeForm()
        {
            WelsaVik.ExceptionHandler.LogAction("Open Faults");
            List<Device> devices = listDevices.getDevices();

            //Remove non existing forms and corresponding serial number
            faultCodeReaderList.RemoveAll(fcTuple => fcTuple.Item2.ToUInt32() == listDevices.GetSelectedDevice().SerialNumber.ToUInt32() && (fcTuple.Item1 == null || fcTuple.Item1.IsDisposed));

            try
            {
                float devFirmwareVersion = float.Parse(listDevices.GetSelectedDevice().FirmwareVersion.ToString(), CultureInfo.InvariantCulture.NumberFormat);
                FaultCodeReader faultForm = new FaultCodeReader(_faultCodeInfo.GetFaultCodeDeviceInfo(listDevices.GetSelectedDevice().DeviceType,
                        listDevices.GetSelectedDevice().DeviceOptions), _faultCodeInfo.GetFaultCodeInfo(),
                        _faultCodeInfo.GetFaultInstanceInfo(), _faultCodeInfo.GetFaultConditionInfo(),
                        listDevices.GetSelectedDevice(), _userProfileInfo, devices,
                        _loggerInfo.get_logger_device_info(listDevices.GetSelectedDevice().DeviceType,
                        devFirmwareVersion, listDevices.GetSelectedDevice().DeviceOptions));
                faultForm.FormClosed += new FormClosedEventHandler(faultCodeReader_FormClosed);

                faultCodeReaderList.Add(Tuple.Create(faultForm, listDevices.GetSelectedDevice().SerialNumber));
                readFaultToolStripButton.Enabled = false;

                faultForm.Show();
            }
            catch
            {
                Console.WriteLine("picked wrong device for FCReader");
            }
        }

        private void showLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the stored-logs folder through the shell. A missing folder throws, which
                // shows the message.
                Process.Start(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "//Logs//");
            }
            catch
            {
                MessageBox.Show("No Logs Stored");
            }
        }

        private void showFaultCodesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "//Fault Codes//");
            }
            catch
            {
                MessageBox.Show("No Fault Codes Stored");
            }
        }

        /// <summary>
        /// Opens the download manager only after the internet check. Any exception from loading it
        /// is logged and ignored.
        /// </summary>
        private void downloadManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (NetworkInfo.CheckForInternetConnection())
                {
                    openDownloadMAnager();
                }
                else
                {
                    MessageBox.Show("Could not establish connection to Dorlavio servers. Verify you have a valid internet connection.");
                }
            }
            catch (Exception exDM) { Console.WriteLine("Exception: "+exDM.Message+exDM.InnerException); }          
        }

        private void upgradeBootloaderToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            upgradeBootloader(listDevices.GetSelectedDevice());
        }

        private void deviceControlToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            openDeviceControl();
        }

        private void sLinkLoggerToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            startLoggerForm();
        }

        private void dowloadUpdatesToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            startImageDownload();
        }

        /// <summary>
        /// Only one bus logger runs at a time. busLoggerForm_FormClosed disposes it, which lets
        /// IsFormOpen report it as closed.
        /// </summary>
        private void busLoggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (IsFormOpen(busLogger))
            {
                MessageBox.Show("Buslogger already running.");
                return;
            }

            WelsaVik.ExceptionHandler.LogAction("Open CAN Logger");
            busLogger = new BusLogger(_userProfileInfo);

            busLogger.FormClosed += new FormClosedEventHandler(busLoggerForm_FormClosed);
            busLogger.Show();
        }

        /// <summary>
        /// Loads "Download Manager.dll" from the parent folder on each call, creates its
        /// DownloadManager type as a Form and shows it modally. Failures to load the file or create
        /// the type go back to the caller.
        /// </summary>
        public void openDownloadMAnager()
        {
            Assembly _assembly;
            string dmPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Download Manager.dll";
            _assembly = Assembly.LoadFile(dmPath);
            var downloadManagerType = _assembly.GetType("Download_Manager.DownloadManager");
            var form = (Form)Activator.CreateInstance(downloadManagerType);

            form.ShowDialog();
        }


        /// <summary>
        /// Asks the device control DLL whether the selected device type is supported, and shows or
        /// hides both device control items to match. Any reflection failure counts as not
        /// supported. Since it is also called from a thread-pool thread, the control changes go
        /// through toolStrip1.Invoke when needed.
        /// </summary>
        private void tryShowDeviceControlButton()
        {
            if (deviceControlType != null && listDevices.DeviceIsSelected())
            {
                bool hasDeviceControl = false;
    
                try
                {
                    MethodInfo isInListMethodInfo = deviceControlType.GetMethod("isDeviceInDeviceControlList");
                    object[] invokeParams = new object[] { listDevices.GetSelectedDevice().DeviceType };
                    hasDeviceControl = (bool) isInListMethodInfo.Invoke(deviceControlObject, invokeParams);

                }
                catch
                {
                    Console.WriteLine("Device control info not availabel");
                }

                if (toolStrip1.InvokeRequired)
                {
                    toolStrip1.Invoke(new MethodInvoker(delegate
                    {
                        deviceControlToolStripMenuItem.Enabled = hasDeviceControl;
                        deviceControlToolStripMenuItem.Visible = hasDeviceControl;

                        deviceControlButton.Enabled = hasDeviceControl;
                        deviceControlButton.Visible = hasDeviceControl;
                    }));

                }
                else
                {

                    deviceControlToolStripMenuItem.Enabled = hasDeviceControl;
                    deviceControlToolStripMenuItem.Visible = hasDeviceControl;

                    deviceControlButton.Enabled = hasDeviceControl;
                    deviceControlButton.Visible = hasDeviceControl;
                }
            }
        }

        private void deviceControlButton_Click(object sender, EventArgs e)
        {
            openDeviceControl();
        }

        /// <summary>
        /// Keeps one device control form per serial number. A disposed entry for the device is
        /// removed and replaced, while a live one shows a message and stops. The form is built
        /// through reflection with the device type, the device and the user's access level,
        /// recorded as { form, type, serial }, and the button is disabled. Exceptions are only
        /// logged.
        /// </summary>
        private void openDeviceControl()
        {

            try
            {
                foreach (object[] deviceFormObject in DeviceControlFormList)
                {
                    if (((SerialNumber)deviceFormObject[2]).ToUInt32() == listDevices.GetSelectedDevice().SerialNumber.ToUInt32())
                    {
                        if ((bool)((Type)deviceFormObject[1]).GetMethod("isDisposed").Invoke(deviceFormObject[0], null))
                        {
                            DeviceControlFormList.Remove(deviceFormObject);
                            break;
                        }
                        else
                        {
                            MessageBox.Show("Device Control for this device already open!");
                            return;
                        }
                    }
                }

                object[] invokeParams = new object[] { listDevices.GetSelectedDevice().DeviceType, listDevices.GetSelectedDevice(), _userProfileInfo.getDeviceControlAccess()  };
                Console.WriteLine("Dev: " + _userProfileInfo.getDeviceControlAccess().ToString()); 

                WelsaVik.ExceptionHandler.LogAction("Open Device Control");

                var deviceFormType = deviceControlAssembly.GetType("DeviceControl.DeviceForm");
                var deviceForm = Activator.CreateInstance(deviceFormType, invokeParams);

                object[] newDeviceFormObject = { deviceForm, deviceFormType, listDevices.GetSelectedDevice().SerialNumber };
                DeviceControlFormList.Add(newDeviceFormObject);

                deviceControlButton.Enabled = false;
                
            }
            catch (Exception e)
            {
                Console.WriteLine("Open device failed: " + e);
            }
            
    }

        /// <summary>
        /// Lets library threads set Upgrade All's enabled state through Invoke.
        /// </summary>
        private delegate void SetUpgradeAllButtonEnabledDelegate(bool enable);

        private void SetUpgradeAllToolStripButtonEnabled(bool enable)
        {
            upgradeAllToolStripButton.Enabled = enable;
        }

        /// <summary>
        /// Upgrades every listed device whose image firmware is newer than its own. Devices with an
        /// ALevel above 0 are skipped and named at the end. For example, with three candidates of
        /// which one has ALevel 2, two are upgraded and one is listed in the warning. A failed
        /// upgrade ends the batch at once, without the final message.
        /// </summary>
        private void upgradeAllToolStripButton_Click(object sender, EventArgs e)
        {
            Boolean foundNonStandardUpgradeDevice = false;

            List<Device> devicesToUpgrade = listDevices.getDevices().FindAll(device => (
                                                            _deviceInfo.AvailableFirmware(device) != null &&
                                                            _deviceInfo.AvailableFirmware(device).Version.newerThan(device.FirmwareVersion)));

            List<Device> standardUpgradeDevices = new List<Device>();
            string message = "";
            string shortIndent = "    ";
            string deviceList = "";

            foreach (Device upgradeDevice in devicesToUpgrade)
            {
                if (Convert.ToInt32(_deviceInfo.AvailableFirmware(upgradeDevice).ALevel) > 0)
                {
                    message += (shortIndent + "•" + shortIndent + _deviceInfo.DeviceName(upgradeDevice) + "\n");
                    foundNonStandardUpgradeDevice = true;
                }
                else
                {
                    // Copies are queued here, while each successful upgrade rebuilds listDevices
                    // from the library.
                    standardUpgradeDevices.Add(upgradeDevice.Clone());
                }
            }

            if (standardUpgradeDevices.Count == 0)
            {
                MessageBox.Show("No Devices To Upgrade.", "Notification",  MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else
            {
                // Check for no other Fault forms open
                if (!closeOtherForms()) { return; }

                standardUpgradeDevices.ForEach(device => deviceList += (shortIndent + "•" + shortIndent + _deviceInfo.DeviceName(device) + "\n") );

                String message1 = "The following S-Link devices will be upgraded:\n\n";
                String message3 = "\nProceed?";
                String caption = "S-Link Upgrade";


                if (MessageBox.Show(message1 + deviceList + message3, caption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    WelsaVik.ExceptionHandler.LogAction("Upgrade All");

                    foreach (Device upgradeDevice in standardUpgradeDevices)
                    {
                        // Message sorting is stopped and the message queue cleared before each
                        // device, then restarted after it on both the success and the failure
                        // path.
                        WelsaVik.MessageSorter.Stop();
                        WelsaVik.Upgrade.clearMessages();
                        LogUpgrade(upgradeDevice);
                        // showDialog=false skips the per-device confirmation and the success
                        // message.
                        bool successfullUpgrade = tryToUpgradeFirmware(upgradeDevice, false);

                        if (successfullUpgrade)
                        {
                            upgradeLogger.PrintContents();
                            upgradeLogger.SaveAsJson();

                            WelsaVik.MessageSorter.Start();
                            WelsaVik.Upgrade.clearMessages();

                        }
                        else
                        {
                            WelsaVik.MessageSorter.Start();
                            return;
                        }

                    }
                }
                else
                {
                    return;
                }
                if (foundNonStandardUpgradeDevice)
                {
                    MessageBox.Show("The following device(s) were not upgraded by the multi-upgrade function due to special upgrade conditions: \n\n" + message, "Notification", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
                else
                {
                    MessageBox.Show("Finished upgrading all devices.", "Notification", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Recomputes the device tools after the upgrades, since the list was rebuilt.
                listDevices_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Only re-enables the button. The selection handler or showFaultCodeForm prunes the closed
        /// reader's entry later.
        /// </summary>
        private void faultCodeReader_FormClosed(object sender, FormClosedEventArgs e)
        {

            WelsaVik.ExceptionHandler.LogAction("Close Faults");
            readFaultToolStripButton.Enabled = true;
        }
        /// <summary>
        /// ES_CONTINUOUS alone clears the system-required flag set when the logger opened, so the
        /// system may sleep again.
        /// </summary>
        private void LoggerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            WelsaVik.ExceptionHandler.LogAction("Close Logger");
            loggerToolStripButton.Enabled = true;
            SetThreadExecutionState(ES_CONTINUOUS);
        }

        /// <summary>
        /// Disposing here is what lets IsFormOpen see the bus logger as closed.
        /// </summary>
        private void busLoggerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            WelsaVik.ExceptionHandler.LogAction("Close CAN Logger");
            busLogger.Dispose();
        }


        /// <summary>
        /// Win32 call that tells the system which idle timeouts to hold off for the calling thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint SetThreadExecutionState([In] uint esFlags);


        /// <summary>
        /// ES_CONTINUOUS keeps the flags until the next call, so combining it with
        /// ES_SYSTEM_REQUIRED holds the system awake until the flag is cleared.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000u;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_USER_PRESENT = 0x00000004; /* Legacy flag, should not be used. */
        /// <summary>
        /// Lowest device control access level that shows Device Coding in the selection handler.
        /// </summary>
        public const uint USER_COMMISSIONING_LEVEL = 100;

        /// <summary>
        /// Lists open device control, logger and fault reader windows. With none open it returns
        /// true at once; otherwise it asks, closes all of them through CloseAllForms and returns
        /// true on Yes, or returns false and leaves them open on No. The device coding form is not
        /// checked here but is closed by CloseAllForms.
        /// </summary>
        private Boolean closeOtherForms()
        {
            string message = "";
            string shortIndent = "    ";

            foreach (object[] deviceControlForm in DeviceControlFormList)
            {
                // One open device control form is enough to add the line, so the loop breaks after
                // the first.
                if (!(bool)((Type)deviceControlForm[1]).GetMethod("isDisposed").Invoke(deviceControlForm[0], null))
                {
                    message += shortIndent + "•" + shortIndent + "Device Control\n";
                    break;
                }
            }
            if (IsFormOpen(loggerForm))
            {
                message += shortIndent + "•" + shortIndent + "Logger View\n";
            }
            if (faultCodeReaderList.Any(fcForm => IsFormOpen(fcForm.Item1)))
            {
                message += shortIndent + "•" + shortIndent + "Fault Code Reader\n";
            }

            if (message.Equals("")){
                return true;
            } else
            {
                String message1 = "The following S-Link applications were detected:\n\n";
                String message3 = "\nClose and continue?";
                String caption = "S-Link Upgrade Warning";

                if (MessageBox.Show(message1 + message + message3, caption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    CloseAllForms();
                    return true;
                }
                else
                {
                    return false;
                }                                                       
            }            
        }

        /// <summary>
        /// Closes every open tool window. Device control forms are closed through their reflected
        /// Close method, and their entries stay until they are later seen disposed. The fault
        /// reader list is cleared after its forms close.
        /// </summary>
        private void CloseAllForms()
        {
            foreach (object[] deviceControlForm in DeviceControlFormList)
            {
                Type closingType = (Type)deviceControlForm[1];
                if (!(bool)closingType.GetMethod("isDisposed").Invoke(deviceControlForm[0], null))
                {
                    closingType.GetMethod("Close").Invoke(deviceControlForm[0], null);
                }
            }

            if (IsFormOpen(deviceOptionForm))
            {
                deviceOptionForm.Close();
            }

            if (IsFormOpen(loggerForm))
            {
                loggerForm.Close();
            }

            foreach (var fcForm in faultCodeReaderList)
            {
                if (IsFormOpen(fcForm.Item1))
                {
                    fcForm.Item1.Close();
                }
            }
            faultCodeReaderList.Clear();
        }


        /// <summary>
        /// IsFormOpen compares a Form to null and then if it is disposed of
        /// </summary>
        /// <param name="form">Form to check if it is disposed of or null</param>
        /// <returns>true if form object is not null and not disposed of</returns>
        private Boolean IsFormOpen(Form form)
        {
            // A null or disposed form counts as closed; any other form counts as open.
            if (form == null || form.IsDisposed)
            {
                return false;
            }
            return true;
        }

        // Needed to exit the application when the main form is closed, because of the timer.
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // ToList takes a copy first, because closing a form changes Application.OpenForms
            // while it is being walked.
            Application.OpenForms
                .OfType<Form>()
                .Where(f => f != this)
                .ToList()
                .ForEach(f => f.Close());
            Environment.ExitCode = 1;
            // Exits the message loop with exit code 1 once the other windows are closed.
            Application.Exit();
        }

        private void deviceOptionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a device coding form for the selected device only when none is open.
            if (deviceOptionForm == null || deviceOptionForm.IsDisposed)
            {
                WelsaVik.ExceptionHandler.LogAction("Open Device Coding");
                deviceOptionForm = new DeviceOptionForm(listDevices.GetSelectedDevice());
                deviceOptionForm.Show();
            }
        }

        private void firmwarePickerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (firmwarePickerForm == null || firmwarePickerForm.IsDisposed)
            {
                try
                {
                    WelsaVik.ExceptionHandler.LogAction("Open Custom Firmware");
                    // The picker receives this form as well as the selected device.
                    firmwarePickerForm = new FirmwarePickerForm(listDevices.GetSelectedDevice(), this);
                    firmwarePickerForm.Show();
                }
                catch (Exception err)
                {
                    Console.WriteLine("Exception: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Shows or hides the special-firmware warning panel, passing the call to the UI thread
        /// when made from another thread.
        /// </summary>
        public void SetCustomFirmwareWarningVisible(Boolean isVisible)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    SetCustomFirmwareWarningVisible(isVisible);
                }));
            }
            else
            {
                CustomFirmwareWarningPanel.Visible = isVisible;
            }
        }

        public void ReloadMetaInfo()
        {
            // Hands the current device info to the list again, so its entries reflect any change
            // made to that info.
            listDevices.SetDeviceInfo(_deviceInfo);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Resets the firmware selection in the loaded image's meta info, reapplies the device
            // info to the list and hides the warning.
            Upgrade.sifFile.getMetaInfo().resetFirmware();
            listDevices.SetDeviceInfo(_deviceInfo);
            SetCustomFirmwareWarningVisible(false);
        }

        /// <summary>
        /// Runs the getter and returns its value, or the default if it throws anything. For
        /// example, a getter that dereferences a null device returns "-" when the default is "-".
        /// </summary>
        public static T SafeAssign<T>(Func<T> assignment, T defaultValue)
        {
            try
            {
                return assignment.Invoke();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Each tick checks and sets _isUploading inside the lock, so a tick that comes while a
        /// push is running returns at once. Ticks are also skipped with no profile, or with a
        /// device control level of 255 or more. The push runs as a task, and its continuation
        /// clears the flag whether or not it failed and logs any exception.
        /// </summary>
        private void UploadTimer_Callback(object state)
        {
            lock (_lockObject)
            {
                if (_isUploading || _userProfileInfo == null || _userProfileInfo.getDeviceControlAccess() >= 255)
                {
                    return;
                }
                _isUploading = true;
            }

            Console.WriteLine("UploadGotHere" + _userProfileInfo.getDeviceControlAccess().ToString());

            try
            {
                Task.Run(async () => await CheckLogsAndUploadAsync()).ContinueWith(t =>
                {
                    lock (_lockObject)
                    {
                        _isUploading = false;
                    }

                    if (t.Exception != null)
                    {
                        Console.WriteLine(t.Exception.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Calls the synchronous PushToServer on the thread that Task.Run supplies. Nothing in it
        /// is awaited, so the task completes when the push returns.
        /// </summary>
        private async Task CheckLogsAndUploadAsync()
        {
            UpgradeLogger.PushToServer();
        }

        private void configureDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfigurationFileManager configurationFileManager;

            // Returns at once with no selection. FindDeviceConfig may give null for a device with
            // no matching configuration, and that value is passed on.
            if (listDevices.GetSelectedDevice() == null)
            {
                return;
            }
            configurationFileManager = new ConfigurationFileManager(ConfigManager.FindDeviceConfig(_configList, listDevices.GetSelectedDevice()), listDevices.GetSelectedDevice(), _userProfileInfo);
            configurationFileManager.Show();
        }
    }
}
