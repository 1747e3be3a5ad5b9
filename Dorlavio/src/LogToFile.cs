using BusLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public class LogToFile
    {
        // Store PGN Index variables for log populate
        private const int PGN130821_index = 0;
        private const int PGN130822_index = 1;
        private const int PGN130823_index = 2;
        private const int PGN130824_index = 3;

        // Limitations
        private const uint MAXLINENUMBERSTOLOG = 500000;

        // To identify different log sessions
        private LoggerForm loggerForm;

        // Device properties
        private LoggerDeviceInfo logger_device_info;
        private Device device;

        // Logger graph for plot
        private LoggerGraph loggerGraph;

        // Storing device specific information
        private int[,] setup_loggdata_2darray; // stores dataindex
        private int[,] setup_channelnr_2darray; // stores devicechannel index

        // Init varaibles
        string[,] loggdata; // store logg data
        uint last_time; // Local reference time in case to get time befor new time
        uint time; // Reference time when last=0xFF..F
        uint pgn130821LastPlotTime, pgn130822LastPlotTime, pgn130823LastPlotTime,
            pgn130824LastPlotTime, pgn130817LastPlotTime;

        int linenumber;

        String path; // Path to temp store log files before they are zipped
        String storeLogPath; // Path to store compressed log to the user

        String logPath; // path to log file
        static Boolean inUse = false; // flag to see if there is one access to a log

        // Log related
        string logFileName; // The log file name that will be displayed to the user
        string header_csv; // generated header
        List<String> header_list = new List<String>(); // used to populate headerString
        List<String> unit_list = new List<String>(); // used to populate unit string

        string boatName;    // text typed by the user
        string purpose;     // text typed by the user
        string universalTime;   // true/false, choice made by the user

        // Data storage
        string timeString; // used to prepare strings to the log file
        String[] last_logg_data;
        System.Text.StringBuilder string_builder;   // To store log data
        bool populate_graph;
        System.Threading.Mutex mutexLock; // Mutex lock for ctrl Log function

        /// <summary>
        /// Creates a instance that saves log data to file 
        /// after it has been populated.
        /// </summary>
        public LogToFile(LoggerDeviceInfo logger_device_info, 
            LoggerForm loggerForm, Device device)
        {
            this.device = device;
            this.loggerForm = loggerForm;
            this.logger_device_info = logger_device_info;
            mutexLock = new System.Threading.Mutex();
        }

        /// <summary>
        /// Initiate the log filenames and paths, and open a graph view if
        /// graphing has been activated.
        /// </summary>
        public void start(string boatName, string purpose, string universalTime)
        {
            // The mutex serializes start, stop, header setup and packet storage, which may come
            // from different threads.
            mutexLock.WaitOne();

            try
            {
                this.boatName = boatName;
                this.purpose = purpose;
                this.universalTime = universalTime;

                DateTime currentTime = DateTime.Now;
                // The same timestamp text goes into both the CSV name and the archive name.
                timeString = currentTime.Day.ToString() + "." + LoggerForm.MontNumToString(currentTime.Month) + "." + currentTime.Year.ToString()
                    + " " + System.DateTime.Now.ToString("HH.mm.ss");

                // Both folders sit in the parent of the per-version local app data folder. The
                // temp "Log" folder is removed after zipping, while "Logs" keeps the archives.
                path = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Log\\";
                storeLogPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Logs\\";

                logFileName = logger_device_info.DeviceName.ToString() + "_" + this.boatName + "_" + this.purpose + "_" + timeString + "_log.csv";

                logPath = path + logFileName;

                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                if (!System.IO.Directory.Exists(storeLogPath))
                    System.IO.Directory.CreateDirectory(storeLogPath);

                linenumber = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("LogToFilException: " + e.Message + e.InnerException);
            }
            finally
            {
                mutexLock.ReleaseMutex();
            }

            // The graph is opened after the mutex is released, because it is a form shown from
            // this call.
            if (loggerForm.graphBox.Checked == true)
            {
                populateGraph(true);
                startNewGraphView();
            }
        }

        /// <summary>
        /// Close graph in case it is opened.
        /// </summary>
        public void CloseGraph()
        {
            if (loggerGraph != null)
            {
                if (loggerGraph.IsDisposed == false)
                    loggerGraph.Dispose();
            }
        }

        /// <summary>
        /// A new LoggerGraph object will be created.
        /// Then will give it descriptions from 'log' and show itself.
        /// </summary>
        public void startNewGraphView()
        {
            // Each call creates a new graph window, and only the newest one is kept in
            // loggerGraph.
            loggerGraph = new LoggerGraph(this);

            loggerGraph.Show();
        }

        /// <summary>
        /// access functions from LoggerGraph class
        /// </summary>
        public void populateGraph(bool on_off) { populate_graph = on_off; }

        /// <summary>
        /// Closes all open stream objects and writes everything to log file.
        /// Log file is compressed and saved.
        /// </summary>
        public bool stop()
        {
            mutexLock.WaitOne();

            bool log_saved = true;

            try
            {
                // Use stringbuilder instead of string
                string line = null;

                // Make a new stringbuilder with a larger capacity than is reserved by default.
                string_builder = new System.Text.StringBuilder(1, int.MaxValue);
                // There is one carry-forward slot per column, including time. The slots are
                // recreated on each stop, so values never leak between sessions.
                last_logg_data = new String[loggdata.GetLength(1)];
                pgn130817LastPlotTime = 0;
                pgn130821LastPlotTime = 0;
                pgn130822LastPlotTime = 0;
                pgn130823LastPlotTime = 0;
                pgn130824LastPlotTime = 0;

                // create structure for new log file
                StreamWriter logfile = new StreamWriter(logPath);

                // The header is written to both the builder and the file, so the graph text and
                // the CSV share the same first line.
                string_builder.AppendLine(header_csv);
                logfile.WriteLine(header_csv);

                int sbIndexBefore;
                // This marks the position just after the header. Any removal when the builder is
                // full starts here, so the header is never removed.
                sbIndexBefore = string_builder.Length;

                try
                {
                    for (int i = 0; i < linenumber; i++)
                    {
                        for (int j = 0; j < loggdata.GetLength(1); j++)
                        {
                            if (loggdata[i, j] != null)
                            {
                                // Commas inside a value are turned into dots because the comma is
                                // the CSV delimiter. A float formatted with a comma decimal
                                // separator would otherwise split into two columns.
                                if (loggdata[i, j].Contains(','))
                                    line += loggdata[i, j].Replace(",", ".");
                                else
                                    line += loggdata[i, j];
                            }

                            // A channel with no new value in this row repeats its last written
                            // value, so every CSV row is complete. A channel that has never
                            // reported writes "0".
                            if (loggdata[i, j] == null)
                            {
                                // If data is not new, insert data from last log record
                                if (last_logg_data[j] == null)
                                    line += "0";
                                else
                                    line += last_logg_data[j];

                                last_logg_data[j] = last_logg_data[j];
                            }
                            else
                            {
                                // update last data;
                                last_logg_data[j] = loggdata[i, j];

                                if (loggdata[i, j] != null)
                                {
                                    if (loggdata[i, j].Contains(','))
                                        last_logg_data[j] = loggdata[i, j].Replace(",", ".");
                                    else
                                        last_logg_data[j] = loggdata[i, j];
                                }
                            }

                            if (j != loggdata.GetLength(1) - 1)
                            {
                                line += ",";
                            }
                        }

                        logfile.WriteLine(line);

                        // Add string to stringbuilder
                        if ((string_builder.Capacity + line.Length) < 2000000000)
                        {
                            string_builder.AppendLine(line);
                        }
                        else // Remove last line and add new line to the end of the string
                        {
                            string_builder.Remove(sbIndexBefore, (line.Length + 2));
                            string_builder.AppendLine(line);
                        }

                        // Clear line string
                        line = null;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("store log fault, Exception: " + e.ToString());
                }

                logfile.Close();

                if ((Directory.Exists(path) && Directory.Exists(storeLogPath)))
                {
                    // Apostrophes separate the fields of the archive name. The serial number makes
                    // archives from different devices with the same boat and purpose distinct.
                    // Everything under the temp path is packed, which is why the directory is
                    // deleted afterwards.
                    ZipHandler.CreateZip(storeLogPath + "\\" + logger_device_info.DeviceName.ToString() + "'SN" + device.SerialNumber.ToString() + "'" + boatName + "'" + purpose + "'" + timeString + "'log.zip", "ZIP_PASSWORD_PLACEHOLDER", path.ToString());
                }

                // Delete uncompressed log
                Directory.Delete(path, true);

                if (loggerGraph != null)
                    loggerGraph.Dispose();

                // remove all logged data
                reset_logger_time();
                // This replaces the table with a zero-size array so the large buffer can be freed.
                // init_and_set_header must run again before the next session stores data.
                ClearLoggdata();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception Stop Log: " + e.Message + e.InnerException);
                log_saved = false;
            }
            finally
            {
                mutexLock.ReleaseMutex();
            }

            return log_saved;
        }

        public void reset_logger_time()
        {
            time = 0;
            last_time = 0;
        }

        /// <summary>
        /// Access to log data
        /// </summary>
        /// <returns></returns>
        public System.Text.StringBuilder getLoggStringBuilder() { return string_builder; }
        /// <summary>
        /// This empties the builder but keeps its capacity. It needs stop to have run first, or
        /// string_builder is null.
        /// </summary>
        public void clearLoggerStringBuilder() { string_builder.Clear(); }

        /// <summary>
        /// Populate_log arranges the channels in order to which positions they
        /// have in the log 2D Array. It stores data in a 2D array with data
        /// indexes, and a 2D array with which get_val_int funktion they should
        /// use to get data from device channel.
        /// </summary>
        public void populate_log(uint ID, uint[] PGNdata, 
            bool busData, List<BusDeviceLoggingFilter> busDeviceFilter, 
            uint sourceAddress, string busDataName = null)
        {
            mutexLock.WaitOne();

            Boolean newData = false;
            Boolean newTime = false;

            try
            {
                // Populate log
                // Mark new data to log
#region measurementBox

                if (!busData)
                {
                    switch (ID)
                    {
                        case CanHandleFastPacket.PGN130821:
                        case CanHandleFastPacket.PGN130822:
                        case CanHandleFastPacket.PGN130823:
                        case CanHandleFastPacket.PGN130824:
                            // Word 0 of a measurement packet is the device timestamp. Channel
                            // values follow from word 1, which is why the loops read PGNdata[i +
                            // 1].
                            time = PGNdata[0];

                            // Mark new data to log. A full table takes no new row, so the
                            // full-buffer check below stops the logger.
                            if (time != last_time &&
                                time > last_time && linenumber < MAXLINENUMBERSTOLOG)
                            {
                                newTime = true;
                                loggdata[linenumber, 0] = Convert.ToString(time);
                            }
                            break;
                        default:
                            break;
                    }
                }

                // This check runs before anything is stored for the packet. When the table holds
                // MAXLINENUMBERSTOLOG rows, a running logger is stopped through the form's read
                // button handler, which saves the log. That runs on the window thread, because it
                // waits for this logger thread and takes the mutex held here; packets arriving
                // before it runs find the logger stopped. The return still goes through the
                // finally block, so the mutex is released.
                if (linenumber == MAXLINENUMBERSTOLOG)
                {
                    loggerForm.BeginInvoke(new MethodInvoker(() =>
                    {
                        if (loggerForm.GetLoggerStarted() == true)
                        {
                            loggerForm.readButton_Click(null, null);

                            MessageBox.Show("The log buffer is full, log is saved and logger is stopped");
                        }
                    }));
                    return;
                }

                switch (ID)
                {
                    // Store in log dependent on what is being logged
                    // Measurement logback case:
                    case CanHandleFastPacket.PGN130821:

                        // Row 0 of the setup arrays belongs to this packet type. setup_channelnr
                        // gives the ChannelInfo entry and setup_loggdata gives the column. If the
                        // packet is shorter than expected, the index throws and that channel is
                        // skipped.
                        for (int i = 0; i < loggerForm.GetPGNLength(PGN130821_index); i++)
                        {
                            // If we receive packets with unexpected length, we need to catch
                            // the exception in case the last data element can't be found.
                            try
                            {
                                switch (logger_device_info.ChannelInfo[setup_channelnr_2darray[PGN130821_index, i]].ChDataType)
                                {
                                    case "uInt32":
                                        // The column is offset by 1 because column 0 holds the
                                        // time.
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130821_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                    case "Int32":
                                        // The raw 32 bits are reinterpreted rather than converted.
                                        // For example, 0xFFFFFFFF becomes -1 here, where the
                                        // uInt32 case would give 4294967295.
                                        int my_int = BitConverter.ToInt32(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130821_index, i] + 1] = Convert.ToString(my_int);
                                        break;
                                    case "Binary":
                                        // Binary channels are written as a base-2 string without
                                        // leading zeros. For example, 5 becomes "101".
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130821_index, i] + 1] = Convert.ToString(PGNdata[i + 1], 2);
                                        break;
                                    case "Float":
                                        // A float channel arrives as its IEEE 754 bit pattern in a
                                        // uint, so the bytes are reinterpreted, not cast.
                                        float my_float = BitConverter.ToSingle(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130821_index, i] + 1] = Convert.ToString(my_float);
                                        break;
                                    default:
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130821_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;

                    // Measurement logback case:
                    case CanHandleFastPacket.PGN130822:

                        for (int i = 0; i < loggerForm.GetPGNLength(PGN130822_index); i++)
                        {
                            // If data packet has unexpected length, we need to 
                            // catch exception in case we receive a zero length packet
                            try
                            {
                                switch (logger_device_info.ChannelInfo[setup_channelnr_2darray[PGN130822_index, i]].ChDataType)
                                {
                                    case "uInt32":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130822_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                    case "Int32":
                                        int my_int = BitConverter.ToInt32(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130822_index, i] + 1] = Convert.ToString(my_int);
                                        break;
                                    case "Binary":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130822_index, i] + 1] = Convert.ToString(PGNdata[i + 1], 2);
                                        break;
                                    case "Float":
                                        float my_float = BitConverter.ToSingle(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130822_index, i] + 1] = Convert.ToString(my_float);
                                        break;
                                    default:
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130822_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Populate log fault 2: " + e.ToString());
                            }
                        }
                        break;

                    // Measurement logback case:
                    case CanHandleFastPacket.PGN130823:

                        for (int i = 0; i < loggerForm.GetPGNLength(PGN130823_index); i++)
                        {
                            // If data packet has unexpected length, we need to 
                            // catch exception in case we receive a zero length packet
                            try
                            {
                                switch (logger_device_info.ChannelInfo[setup_channelnr_2darray[PGN130823_index, i]].ChDataType)
                                {
                                    case "uInt32":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130823_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                    case "Int32":
                                        int my_int = BitConverter.ToInt32(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130823_index, i] + 1] = Convert.ToString(my_int);
                                        break;
                                    case "Binary":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130823_index, i] + 1] = Convert.ToString(PGNdata[i + 1], 2);
                                        break;
                                    case "Float":
                                        float my_float = BitConverter.ToSingle(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130823_index, i] + 1] = Convert.ToString(my_float);
                                        break;
                                    default:
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130823_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                        Console.WriteLine("Populate log fault 3: " + e.ToString());
                            }
                        }
                        break;

                    // Measurement logback case:
                    case CanHandleFastPacket.PGN130824:

                        for (int i = 0; i < loggerForm.GetPGNLength(PGN130824_index); i++)
                        {
                            // If data packet has unexpected length, we need to 
                            // catch exception in case we receive a zero length packet
                            try
                            {
                                switch (logger_device_info.ChannelInfo[setup_channelnr_2darray[PGN130824_index, i]].ChDataType)
                                {
                                    case "uInt32":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130824_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                    case "Int32":
                                        int my_int = BitConverter.ToInt32(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130824_index, i] + 1] = Convert.ToString(my_int);
                                        break;
                                    case "Binary":
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130824_index, i] + 1] = Convert.ToString(PGNdata[i + 1], 2);
                                        break;
                                    case "Float":
                                        float my_float = BitConverter.ToSingle(BitConverter.GetBytes(PGNdata[i + 1]), 0);
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130824_index, i] + 1] = Convert.ToString(my_float);
                                        break;
                                    default:
                                        loggdata[linenumber, setup_loggdata_2darray[PGN130824_index, i] + 1] = Convert.ToString(PGNdata[i + 1]);
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Populate log fault 4: " + e.ToString());
                            }
                        }
                        break;
                    default:
                        break;
                }
#endregion

                try
                {
                    // A null name means the packet holds no bus device value, so bus filters are
                    // skipped entirely.
                    if (busDataName != null)
                    {
                        foreach (BusDeviceLoggingFilter filter in busDeviceFilter)
                        {
                            if (filter.pgnID == ID)
                            {
                                // A filter matches on its PGN and data name, and also needs either
                                // the same source address or the notNMEA200 flag. Filters for
                                // other PGNs are passed over without checking the name.
                                if (filter.sourceAddress == sourceAddress || filter.notNMEA200 == true)
                                {
                                    if (!filter.dataName.Equals(busDataName))
                                        continue;
                                    else
                                        newData = true;
                                }
                                else
                                    continue;

                                float value;

                                switch (filter.dataType)
                                {
                                    case "uint8":
                                    case "uint16":
                                    case "uint32":
                                        // Raw value times resolution plus offset. For example, raw
                                        // 200 with resolution 0.5 and offset -10 gives 90. The
                                        // "0.######" format keeps up to six decimals and drops
                                        // trailing zeros.
                                        value = (Convert.ToSingle(PGNdata[0])) * filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                    case "int8":
                                        // The cast keeps only the low 8 bits as signed. For
                                        // example, raw 0xFF gives -1 before scaling.
                                        value = ((sbyte)PGNdata[0]) * filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                    case "int16":
                                        // Only the low 16 bits of the word are read, as a signed
                                        // value. For example, 0xFFFE gives -2.
                                        value = (BitConverter.ToInt16(BitConverter.GetBytes(PGNdata[0]), 0)) *
                                            filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                    case "int32":
                                        value = (BitConverter.ToInt32(BitConverter.GetBytes(PGNdata[0]), 0)) *
                                            filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                    case "Float":
                                        value = (BitConverter.ToSingle(BitConverter.GetBytes(PGNdata[0]), 0)) *
                                            filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                    default:
                                        value = ((float)PGNdata[0]) * filter.resolution + filter.offset;
                                        loggdata[linenumber, filter.loggerIndex + 1] = value.ToString("0.######");
                                        break;
                                }
                                // Only the first filter that matches fully is applied for each
                                // packet.
                                break;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("busDevice log to file ex: " + e);
                }

                // Every packet updates last_time, but for bus packets time is unchanged, so this
                // only matters after measurement packets.
                last_time = time;

                // Graphing part
                if (populate_graph == true)
                {
                    bool updatePlots = false;
                    uint min_graph_step = 100;
                    switch (ID)
                    {
                        case CanHandleFastPacket.PGN130821:
                            // This throttles plotting per measurement packet type to at most one
                            // refresh every 100 time units. For example, with the last plot at
                            // 1000, a stamp of 1101 plots and a stamp of 1100 does not.
                            if (time > pgn130821LastPlotTime + min_graph_step)
                            {
                                pgn130821LastPlotTime = time;
                                updatePlots = true;
                            }
                            break;
                        case CanHandleFastPacket.PGN130822:
                            if (time > pgn130822LastPlotTime + min_graph_step)
                            {
                                pgn130822LastPlotTime = time;
                                updatePlots = true;
                            }
                            break;
                        case CanHandleFastPacket.PGN130823:
                            if (time > pgn130823LastPlotTime + min_graph_step)
                            {
                                pgn130823LastPlotTime = time;
                                updatePlots = true;
                            }
                            break;
                        case CanHandleFastPacket.PGN130824:
                            if (time > pgn130824LastPlotTime + min_graph_step)
                            {
                                pgn130824LastPlotTime = time;
                                updatePlots = true;
                            }
                            break;
                        default:
                            // Bus packets have no throttle. They refresh the graph whenever a
                            // filter matched the value.
                            if (newData)
                                updatePlots = true;
                            break;
                    }
                    if (updatePlots && linenumber > 0)
                    {
                        // The current row is still being filled here, because linenumber is only
                        // incremented in finally. Passing linenumber - 1 hands the graph the last
                        // completed row, so nothing is plotted before the first row is complete.
                        loggerGraph.PopulateGraph(loggdata, header_list, linenumber - 1, unit_list);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Populate log fault: " + e.ToString() 
                    + " linenuber: " + linenumber.ToString());
            }
            finally
            {
                // The row index advances only when a measurement packet carried a newer timestamp.
                // Bus values and other packets that arrive in between are written into the same
                // row. This is done in finally so that a partly filled row still closes when a
                // later step throws.
                if(newTime)
                {
                    linenumber++;
                    newTime = false;
                }

                mutexLock.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Stores Header in string_builder and create a matrix for what channel
        /// should be stored at what logdata index.
        /// </summary>
        public void init_and_set_header(int[,] data_log_2darray, List<BusDeviceLoggingFilter> busDeviceFilter, bool checkboxXhecked)
        {
            mutexLock.WaitOne();

            try
            {
                // There is room for at most 200 measurement channels in total. More than that
                // throws, which is printed below and handed on to the caller.
                int[] chnr_order_array = new int[200];

                // More efficient way to not have to check the entire array
                int index = 0;

                // Clear and populate header_list
                header_list.Clear();
                header_list.Add("Time");
                unit_list.Clear(); ;
                unit_list.Add("ms");

                // Initiate arrays
                setup_loggdata_2darray = new int[data_log_2darray.GetLength(0), data_log_2darray.GetLength(1)];
                setup_channelnr_2darray = new int[data_log_2darray.GetLength(0), data_log_2darray.GetLength(1)];

                // Initiate chnr_order_array
                for (int i = 0; i < chnr_order_array.Length; i++)
                    chnr_order_array[i] = -1;
                
                // Set the array element 0 in chnr_order_array to point to the
                // chosen channel. chnr_order_array stores them in the order
                // whey should be logged, and appended to header and unit string
                for (int i = 0; i < data_log_2darray.GetLength(0); i++)
                {
                    // Each row of data_log_2darray is one packet type. Column 0 is not a channel,
                    // and -1 ends a row or the list of rows. Rows must be in the same order as the
                    // PGN index constants above.
                    if (data_log_2darray[i, 0] == -1)
                        break;
                    for (int j = 1; j < data_log_2darray.GetLength(1); j++)
                    {
                        if (data_log_2darray[i, j] == -1)
                            break;

                        // Create a ordered array with index to ch_nr so we can
                        // populate header later need to be done in order.
                        chnr_order_array[index] = data_log_2darray[i, j];
                        // Columns are numbered across all rows in sequence. For example, rows
                        // {x,5,7,-1} and {x,2,-1} give channel 5 in column 0, 7 in column 1 and 2
                        // in column 2, before the +1 shift for time.
                        setup_loggdata_2darray[i, j - 1] = index;
                        setup_channelnr_2darray[i, j - 1] = data_log_2darray[i, j];
                        index++;
                    }
                }

                // Populate header_list
                for (int i = 0; i < chnr_order_array.Length; i++)
                {
                    if (chnr_order_array[i] == -1)
                        break;

                    header_list.Add(logger_device_info.ChannelInfo[chnr_order_array[i]].ChName);
                    unit_list.Add(logger_device_info.ChannelInfo[chnr_order_array[i]].ChUnit);
                }

                foreach (BusDeviceLoggingFilter filter in busDeviceFilter)
                {
                    header_list.Add(filter.deviceName + "." + filter.serialNumber.ToString() + "." + filter.dataName);
                    unit_list.Add(filter.unit);

                    // Bus values take the columns after all measurement channels, in filter order.
                    // populate_log writes to loggerIndex + 1.
                    filter.loggerIndex = index;
                    index++;
                }

                // Create the header, (every element in header_list string delimited by , )
                reset_logger_time();
                // The extra column holds the time. The whole MAXLINENUMBERSTOLOG-row table is
                // allocated up front when the header is built.
                loggdata = new String[MAXLINENUMBERSTOLOG, index + 1];
                // header_list starts with "Time", so the header columns line up with the table
                // columns one to one.
                header_csv = String.Join(",", header_list);
            }
            catch (Exception e)
            {
                Console.WriteLine("LogToFile Exception: " + e.Message + e.InnerException);
                throw;
            }
            finally
            {
                mutexLock.ReleaseMutex();
            }
        }

        private void ClearLoggdata()
        {
            loggdata = new String[, ] { };
        }

        /// <summary>
        /// Ref back to the graph window to close it
        /// </summary>
        /// <returns></returns>
        public LoggerGraph getLoggerGraph()
        {
            return loggerGraph;
        }
    }
}
