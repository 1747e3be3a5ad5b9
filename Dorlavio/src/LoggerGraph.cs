/*
 * Plots logged channels live with ZedGraph and shows a smoothed current value for each channel in
 * a list beside the graph. The log object calls PopulateGraph once per logged line with the whole
 * table and the index of the new row; calls from other threads are re-posted to the window thread.
 * The first call builds a checkbox, a curve and a list row per channel column. Later calls append
 * the new row to each checked curve, feed populateListView, and move the x-axis window from time,
 * timeSpectre and scrollBar unless the user has zoomed. Toolbar buttons and combo boxes only
 * change shared fields, which take effect on the next line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace Dorlavio
{
    public partial class LoggerGraph : Form
    {
        /// <summary>
        /// Curves are stored at their data column index, so slot 0 (the time column) stays empty
        /// and columns 1 through 119 fit.
        /// </summary>
        private LineItem[] graphLine = new LineItem[120];                                          //The graph values variable                                                                                       
        /// <summary>
        /// Last table passed to PopulateGraph; set to null again when the window closes.
        /// </summary>
        private string[,] loggdata;
        private string[] headerArray;
        private string[] unitArray;
        private string[] lastUnitArray;
        /// <summary>
        /// True until the first PopulateGraph call finishes; that call builds the checkboxes,
        /// curves and list rows.
        /// </summary>
        private bool startup;
        /// <summary>
        /// False while paused; PopulateGraph then adds no points and does not feed the list.
        /// </summary>
        private bool updateAxis;
        /// <summary>
        /// True shows a window of timeSpectre ms ending near the latest time; false shows
        /// everything from 0.
        /// </summary>
        private bool scrollView;
        /// <summary>
        /// Set by a user zoom or pan; while true, PopulateGraph leaves the x-axis scale alone.
        /// Scrolling, a range choice, a mode or pause toggle, and restore scale clear it.
        /// </summary>
        private bool zoom;
        /// <summary>
        /// Time in ms of the last plotted point, or the centre of the range after a zoom.
        /// </summary>
        private double time;
        private List<Color> colors;
        private int colorNumber;
        private int listColorNumber;
        private CheckBox[] checkBox;
        /// <summary>
        /// Mirrors hScrollBar1.Value; 1000 keeps the window at the latest time.
        /// </summary>
        private double scrollBar = 1000;
        /// <summary>
        /// Width of the visible window in ms; 10000 matches the "10s" choice and is the value
        /// restore scale sets back.
        /// </summary>
        private double timeSpectre = 10000;                                                         //The time on the x-axis
        /// <summary>
        /// Lines counted since the last average; reset to 0 after an average is taken.
        /// </summary>
        private int sampleCount;
        private float average;
        /// <summary>
        /// Number of lines per average, derived from sampleTime and the spacing of the time column;
        /// never below 1.
        /// </summary>
        private int samples = 1;
        /// <summary>
        /// Last average shown per channel, indexed by column minus one, so the list is only
        /// rewritten on change.
        /// </summary>
        private float[] lastAverageArray;
        private float count;
        private int lastLineNumber;
        private int loggUpdateTime;
        /// <summary>
        /// Averaging period in ms from sampleTimeComboBox; stays 0 until initListView selects the
        /// first entry.
        /// </summary>
        private int sampleTime;
        /// <summary>
        /// One count shared by all curves, incremented per plotted point of any channel.
        /// </summary>
        private int pointCounter;
        private int lastTick;
        private LogToFile log_to_file;
        private Stopwatch stopwatch;

        /// <summary>
        /// Order matters here: InitializeComponent creates the controls that SetSize,
        /// LoggerGraphCreate and the event hookups use, and colors must be filled before the first
        /// PopulateGraph call reads it.
        /// </summary>
        public LoggerGraph(LogToFile log_to_file_ref)
        {
            log_to_file = log_to_file_ref;
            startup = true;
            updateAxis = true;
            scrollView = true;
            zoom = false;
            time = 0;
            ClearLoggdata();
            InitializeComponent();
            SetSize();
            LoggerGraphCreate();

            // Curves (colorNumber) and list rows (listColorNumber) walk these nine colors the same
            // way from 0, so list row k and curve k+1 get the same color.
            colors = new List<Color>();
            colors.Add(Color.Red);
            colors.Add(Color.Green);
            colors.Add(Color.Blue);
            colors.Add(Color.Violet);
            colors.Add(Color.Black);
            colors.Add(Color.DarkRed);
            colors.Add(Color.DarkGreen);
            colors.Add(Color.DarkBlue);
            colors.Add(Color.DarkViolet);        
            colorNumber = 0;
            listColorNumber = 0;

            // The handler takes CancelEventArgs; it still fits FormClosingEventHandler because
            // FormClosingEventArgs derives from CancelEventArgs.
            FormClosing += new FormClosingEventHandler(graphForm_Closing);
            zedGraphControl1.ZoomEvent += new ZedGraphControl.ZoomEventHandler(ZoomEvent);

            // The three columns must exist before initListView adds three-text rows on the first
            // PopulateGraph call.
            setuplistViewHeaders();

            // Initialize and start the stopwatch
            stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Called for each new log line. Column 0 of data holds time in ms, and columns 1 and up
        /// hold the channels named in header_list and unit_list. The first call sizes checkboxes,
        /// curves and the list from these lengths, so later calls need the same layout. A call
        /// from the logger thread is posted to the window thread, which paints the curves, without
        /// waiting: the logger thread holds the log's lock, which the window thread takes to stop
        /// the log.
        /// </summary>
        public void PopulateGraph(string[,] data, List<string> header_list, int lineNumber, List<string> unit_list)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string[,], List<string>, int, List<string>>(PopulateGraph), data, header_list, lineNumber, unit_list);
                return;
            }
            // Headers and units are copied from the lists on every call, so the helpers below see
            // the latest values.
            loggdata = data;
            headerArray = header_list.ToArray();
            unitArray = unit_list.ToArray();
            GraphPane Graph = zedGraphControl1.GraphPane;

            if (startup)
            {
                // Every box starts unchecked, and points are only added for checked channels, so
                // nothing is plotted until the user ticks a box.
                InitCheckBoxes();
                initListView();
                Graph.XAxis.MajorGrid.IsVisible = true;
                Graph.YAxis.MajorGrid.IsVisible = true;
                Graph.XAxis.MajorGrid.Color = Color.LightGray;
                Graph.YAxis.MajorGrid.Color = Color.LightGray;
                Graph.Legend.FontSpec.Size = 7;
                Graph.Margin.All = 2;
                // Tracks the unit text currently shown per column, so populateListView can tell
                // when to switch between rad and deg labels.
                lastUnitArray = unit_list.ToArray();
            }

            // The curves are made on the first call even while paused, as the check boxes are.
            if (updateAxis || startup)
            {
                // Starts at 1 because column 0 holds the time in ms.
                for (int i = 1; i < loggdata.GetLength(1); i++)
                {
                    if (startup)                                                                                                                //Run only at startup
                    {
                        // Each curve starts with the single point of the current row; after
                        // DarkViolet the colour wraps back to Red.
                        graphLine[i] = zedGraphControl1.GraphPane.AddCurve(headerArray[i], SliceColumToList(loggdata, i, lineNumber), colors[colorNumber], SymbolType.None);

                        if ((colorNumber) >= (colors.Count - 1))
                        {                                                                                                                       //Next color
                            colorNumber = 0;
                        }
                        else {
                            colorNumber++;
                        }

                        pointCounter = 0;
                    }
                    else
                    {
                        // A point is added only for a non-null cell, past row 0, on a checked
                        // channel; skipped rows leave the line drawn straight across the gap.
                        if ((data[lineNumber, i] != null) && (lineNumber > 0) && checkBox[(i - 1)].Checked)
                        {
                            // Once the shared count passes 20000, each new point drops the oldest
                            // point of its own curve, so that curve's length stays fixed from then
                            // on.
                            if (pointCounter > 20000)
                            {                                                                                                                   //Limit points
                                graphLine[i].RemovePoint(0);
                            }
                            else {
                                pointCounter++;
                            }

                            double value;
                            // Only "rad" and "rad/s" columns are converted; with the box ticked,
                            // 1.5708 rad plots as about 90. Points already on the curve keep the
                            // unit they were added in.
                            if (unit_list[i] == "rad" || unit_list[i] == "rad/s")
                            {
                                if (degCheckBox.Checked)
                                {
                                    value = (Convert.ToSingle(data[lineNumber, i]) * (180 / Math.PI));
                                }
                                else
                                {
                                    value = Convert.ToSingle(data[lineNumber, i]);
                                }
                            }
                            else
                            {
                                value = Convert.ToSingle(data[lineNumber, i]);
                            }



                            // The x value is the row's time column, so all curves share the time
                            // axis in ms.
                            graphLine[i].AddPoint(Convert.ToDouble(data[lineNumber, 0]), value);
                            time = Convert.ToDouble(data[lineNumber, 0]);
                        }


                        try
                        {
                            // The list is fed from row 51 onward; any exception there is caught,
                            // printed, and does not stop plotting.
                            if (lineNumber > 50)                                                                                                 //The graph takes time to get stable
                            {
                                populateListView(i, lineNumber, data, unit_list);
                            }
                        }
                        catch
                        {
                            Console.WriteLine("populating graph listview exception");
                        }
                        // The legend label is hidden with its curve, so the legend only lists
                        // checked channels.
                        if (checkBox[(i - 1)].Checked)
                        {
                            graphLine[i].IsVisible = true;
                            graphLine[i].Label.IsVisible = true;
                        }
                        else {
                            graphLine[i].IsVisible = false;
                            graphLine[i].Label.IsVisible = false;
                        }
                    }
                }

            }

            if (zoom == false)
            {                                                                                                                                   //Dont update zoom values if user wants to zoom or pan

                try
                {
                    // Example with time 20000 and timeSpectre 10000: scrollBar 1000 gives Max
                    // 20100 and Min 10000; scrollBar 500 shifts both back by time/2, giving Max
                    // 10100 and Min 0. Values above 1000 move the window past the latest time.
                    zedGraphControl1.GraphPane.XAxis.Scale.Max = time + 100 - time * (1 - scrollBar / 1000);                                    //Scale right side
                    if (scrollView)
                    {
                        zedGraphControl1.GraphPane.XAxis.Scale.Min = time - timeSpectre - time * (1 - scrollBar / 1000);                        //Scale left side
                    }
                    else
                    {
                        // Show-all mode pins the left edge at 0 and keeps the right edge from the
                        // line above.
                        zedGraphControl1.GraphPane.XAxis.Scale.Min = 0;
                    }
                }
                catch
                {
                    Console.WriteLine("graph window scale failed");
                }

            }
            // Cleared after the first call, so the setup above happens once per window.
            startup = false;

            // Calculate the milliseconds
            int tickCount = Environment.TickCount & Int32.MaxValue;

            // Call the function in intervals
            if (tickCount - lastTick > 100)
            {
                // Redraws happen only when more than 100 ms passed since the last one, measured
                // with Environment.TickCount masked to non-negative; lines in between update data
                // but wait for the next redraw. lastTick moves only when the redraw succeeds.
                try
                {
                    zedGraphControl1.AxisChange();                                                                          //Update  Data
                    zedGraphControl1.Invalidate();                                                                          //Update  Data
                    lastTick = tickCount;  // Update the last call time
                }
                catch
                {
                    Console.WriteLine("update zedgraph failed");
                }
            }
        }

        public void PopulateList(string[,] data, List<string> header_list, int lineNumber)
        {
        }

        /// <summary>
        /// Runs on every resize and moves the graph to (0, 130), overriding the designer position;
        /// point values show as tooltips on hover.
        /// </summary>
        private void SetSize()
        {
            zedGraphControl1.Location = new Point(0, 130);                                                  //Locaton zed graf
            zedGraphControl1.IsShowPointValues = true;
        }

        private void LoggerGraphResize(object sender, EventArgs e)
        {
            SetSize();
        }

        /// <summary>
        /// Sets static axis text and size-7 fonts once; the grid and legend are set on the first
        /// PopulateGraph call.
        /// </summary>
        private void LoggerGraphCreate()
        {
            zedGraphControl1.GraphPane.Title.IsVisible = false;                                             //Tittle for the graph window visible
            zedGraphControl1.GraphPane.XAxis.Title.Text = "Time(ms)";                                       //X axsis has time 

            zedGraphControl1.GraphPane.XAxis.Title.FontSpec.Size = 7;                                       //Font size axis text
            zedGraphControl1.GraphPane.XAxis.Scale.FontSpec.Size = 7;                                       //Size axis numbers
            zedGraphControl1.GraphPane.YAxis.Title.Text = "Value";                                          //Y axsis named value
            zedGraphControl1.GraphPane.YAxis.Title.Gap = 0f;
            zedGraphControl1.GraphPane.YAxis.Title.FontSpec.Size = 7;                                       //Font size axis text
            zedGraphControl1.GraphPane.YAxis.Scale.FontSpec.Size = 7;                                       //Size axis numbers
        }

        /// <summary>
        /// Builds a one-point list from the given row: x from column 0, y from the given column. A
        /// null cell becomes 0, and non-numeric text throws.
        /// </summary>
        private static PointPairList SliceColumToList(string[,] arrayIn, int colum, int linenumber)
        {
            PointPairList list = new PointPairList();
            list.Clear();
            list.Add(Convert.ToDouble(arrayIn[linenumber, 0]), Convert.ToDouble(arrayIn[linenumber, colum]));                                //Take a colum of the 2+ array and add to slice of the list
            return list;                                                                                                                    //Return the slice to use it in the graph
        }

        /// <summary>
        /// Only stores the value; the new window appears on the next PopulateGraph call, which the
        /// cleared zoom flag lets rescale.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            scrollBar = hScrollBar1.Value;
            if (zoom)
            {
                zoom = false;
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps each label to milliseconds, e.g. "2m" gives 120000; any other text falls back
            // to 5000.
            switch (comboBox1.SelectedItem.ToString())
            {
                case "1s":
                    timeSpectre = 1000;
                    break;
                case "5s":
                    timeSpectre = 5000;
                    break;
                case "10s":
                    timeSpectre = 10000;
                    break;
                case "30s":
                    timeSpectre = 30000;
                    break;
                case "1m":
                    timeSpectre = 60000;
                    break;
                case "2m":
                    timeSpectre = 120000;
                    break;
                case "3m":
                    timeSpectre = 180000;
                    break;
                case "4m":
                    timeSpectre = 240000;
                    break;
                case "5m":
                    timeSpectre = 300000;
                    break;
                case "10m":
                    timeSpectre = 600000;
                    break;
                default:
                    timeSpectre = 5000;
                    break;
            }
            // Clearing zoom makes the next line apply the new width.
            zoom = false;
        }

        private void graphForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Passes false to the log object's populateGraph and drops the stored table.
            log_to_file.populateGraph(false);
            ClearLoggdata();
        }

        private void closeToolStripButton1_Click(object sender, EventArgs e)
        {
            log_to_file.populateGraph(false);
            ClearLoggdata();
            // Close raises FormClosing, so graphForm_Closing repeats the two calls above.
            Close();
        }

        private void resizeToolStripButton_Click(object sender, EventArgs e)
        {
            if (scrollView)
            {
                scrollView = false;
                // The button shows the mode a click switches to: in show-all mode it offers
                // "Scroll View", in scroll mode "Show All".
                resizeToolStripButton.Text = "Scroll\r\nView";
                resizeToolStripButton.Image = Properties.Resources.Scroll;
                resizeToolStripButton.Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            else
            {
                scrollView = true;
                resizeToolStripButton.Text = "Show All";
                resizeToolStripButton.Image = Properties.Resources.ChangeWidth;
            }
            zoom = false;
        }

        /// <summary>
        /// Pausing stops points and list updates only; scaling and redraws keep running. Lines
        /// logged while paused are never plotted, but for the first line, which the curves are
        /// made from.
        /// </summary>
        private void pauseToolStripButton_Click(object sender, EventArgs e)
        {
            if (updateAxis)
            {
                updateAxis = false;
                pauseToolStripButton.Text = "Start";
                pauseToolStripButton.Image = Properties.Resources.Play_64;
            }
            else
            {
                updateAxis = true;
                pauseToolStripButton.Text = "Pause";
                pauseToolStripButton.Image = Properties.Resources.Sleep_Mode_64;
            }
            // Clearing zoom hands the x-axis back to automatic scaling.
            zoom = false;
        }

        private void ZoomEvent(ZedGraphControl control, ZoomState oldState, ZoomState newState)
        {
            // The zoomed width becomes timeSpectre and time is set to its centre; e.g. a 4000 to
            // 6000 view gives timeSpectre 2000 and time 5000.
            timeSpectre = control.GraphPane.XAxis.Scale.Max - control.GraphPane.XAxis.Scale.Min;
            time = control.GraphPane.XAxis.Scale.Max - timeSpectre / 2;
            // Blocks PopulateGraph from rescaling until a control clears this flag.
            zoom = true;
        }

        private void InitCheckBoxes()
        {
            int topCounter = 0;
            int leftCounter = 0;
            int box_space = 0;
            checkBoxPanel.AutoScroll = true;
            // One box per channel, indexed by column minus one, since header 0 names the time
            // column.
            checkBox = new CheckBox[(headerArray.Length - 1)];

            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(InitCheckBoxes));
                return;
            }
            // Sized by header count; only entries 0 to length-2 are set to -1, one per channel, as
            // the starting "no value yet" marker.
            lastAverageArray = new float[(headerArray.Length)];
            for (int i = 0; i < (headerArray.Length - 1); i++)
            {
                checkBox[i] = new CheckBox();
                checkBox[i].Name = (headerArray[i + 1]);
                checkBox[i].Text = (headerArray[i + 1]);
                checkBox[i].TabIndex = i;
                checkBox[i].AutoSize = true;
                checkBox[i].AutoCheck = true;
                checkBox[i].Checked = false;
                // Boxes stack down a column in the panel; leftCounter moves each new column 230
                // pixels right.
                checkBox[i].Bounds = new Rectangle(10 + leftCounter, topCounter, 40, 22);
                checkBoxPanel.Controls.Add(checkBox[i]);
                // After placing a box, a new column starts when topCounter exceeds the space
                // between the tool strip bottom and the graph top less two box heights; the first
                // box never triggers this.
                if ((i != 0) && (topCounter > (zedGraphControl1.Top - (toolStrip1.Top + toolStrip1.Height) - (checkBox[i].Size.Height + box_space + checkBox[i].Size.Height))))
                {
                    leftCounter = leftCounter + 230;
                    topCounter = 0;
                }
                else {
                    topCounter = topCounter + (checkBox[i].Size.Height) + box_space;
                }
                lastAverageArray[i] = (-1);
            }
        }

        private void initListView()
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(initListView));
                return;
            }
            for (int i = 0; i < (headerArray.Length - 1); i++)
            {
                // Row texts are name, empty value and unit, matching the three columns;
                // SubItems[1] and [2] are later written by populateListView.
                ListViewItem itm = new ListViewItem(new[] { headerArray[(i + 1)], null, unitArray[(i + 1)] });
                itm.ForeColor = (colors[listColorNumber]);
                valueListView.Items.Add(itm);
                if ((listColorNumber) >= (colors.Count - 1))                                                                           //Next color
                {
                    listColorNumber = 0;
                }
                else
                {
                    listColorNumber++;
                }
            }
            // Selecting the first entry fires sampleTimeComboBox_SelectedIndexChanged, which sets
            // sampleTime to 100 so averaging can start.
            sampleTimeComboBox.SelectedIndex = 0;

        }

        private void restoreScaleStripButton_Click(object sender, EventArgs e)
        {
            // Horizontal pan and zoom are switched off during the unwinding and back on
            // afterwards.
            zedGraphControl1.IsEnableHPan = false;
            zedGraphControl1.IsEnableHZoom = false;

            // Calls ZoomOut more times than the zoom stack has entries, so every stored zoom state
            // is popped.
            for (int zm = zedGraphControl1.GraphPane.ZoomStack.Count * 2; zm >= 0; zm--)
            {
                zedGraphControl1.ZoomOut(zedGraphControl1.GraphPane);
            }

            zedGraphControl1.IsEnableHPan = true;
            zedGraphControl1.IsEnableHZoom = true;

            // Returns to the 10 second scrolling window with automatic scaling.
            timeSpectre = 10000;
            scrollView = true;
            zoom = false;
        }

        private void sampleTimeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Console.WriteLine(Convert.ToInt32(sampleTimeComboBox.SelectedItem.ToString()));
            // The item text is parsed as whole milliseconds; the new value is used the next time
            // populateListView recomputes samples.
            sampleTime = Convert.ToInt32(sampleTimeComboBox.SelectedItem.ToString());
        }
        /// <summary>
        /// The checkbox state is read directly on each line by PopulateGraph and populateListView.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
        }

        //Samples for å gi stabil visning
        private void populateListView(int index, int lineNumber, string[,] data, List<string> unit_list)
        {
            // samples is recomputed only when sampleCount is 0. Example: sampleTime 500 with rows
            // 50 ms apart gives 10; rows 10 ms apart use the 20 ms floor, giving 25.
            if ((lineNumber > 2) && (sampleCount == 0) && (sampleTime != 0))
            {
                // Convert.ToInt32 on a non-integer time string throws; the caller catches it.
                loggUpdateTime = Convert.ToInt32(data[lineNumber, 0]) - Convert.ToInt32(data[(lineNumber - 1), 0]);
                if (loggUpdateTime > 19)
                {
                    samples = sampleTime / loggUpdateTime;
                }
                else
                {
                    samples = sampleTime / 20; //20Hz
                }
            }

            // e.g. sampleTime 100 with rows 200 ms apart gives 0, raised here to 1.
            if (samples < 1)
            {
                samples = 1;
            }

            // Averaging runs on a call where more lines than samples have been counted since the
            // last reset.
            if ((sampleCount > samples) && (lineNumber > (samples + 1)) && (lineNumber > 2))
            {
                average = 0;
                count = 0;
                // Sums cells from rows lineNumber-sampleCount-i for i from 0 to sampleCount-2;
                // e.g. sampleCount 5 reads rows lineNumber-5 down to lineNumber-8. Null cells are
                // skipped and not counted.
                for (int i = 0; i < (sampleCount - 1); i++)
                {
                    if (data[lineNumber - (sampleCount + i), index] != null)
                    {
                        if (unit_list[index] == "rad" || unit_list[index] == "rad/s")
                        {
                            if (degCheckBox.Checked)
                            {
                                average += Convert.ToSingle(data[lineNumber - (sampleCount + i), index]) * Convert.ToSingle(180 / Math.PI);
                            }
                            else
                            {
                                average += Convert.ToSingle(data[lineNumber - (sampleCount + i), index]);
                            }
                        }
                        else
                        {
                            average += Convert.ToSingle(data[lineNumber - (sampleCount + i), index]);
                        }

                        count++;
                    }
                }
                // With every cell null, count stays 0 and 0/0 gives NaN, handled next.
                average /= count;                                                                                                               //Makes the sample smooth
                if (float.IsNaN(average))
                {                                                                                                                               //If nan hold value
                    // NaN keeps the last shown average, so the list text stays unchanged; 0 is
                    // used only when that stored value is itself NaN.
                    if (float.IsNaN(lastAverageArray[index - 1]))
                    {
                        average = 0;
                    }
                    else
                    {
                        average = lastAverageArray[(index - 1)];
                    }
                }
                // lastAverageArray starts at -1 per channel, so the first real average differs
                // from it and gets written. After that the list is only touched when the value
                // changes. The text is posted to the UI thread without waiting.
                if (lastAverageArray[(index - 1)] != average)
                {                                                                                                                               //Only update if smaple new value
                    lastAverageArray[(index - 1)] = average;
                    // Whole values print as-is; e.g. 3 shows "3".
                    int averageInt = (int)average;
                    if (average == averageInt)
                    {                                                                                                                           //Integers update        
                        this.BeginInvoke(new Action<string>(text => valueListView.Items[index - 1].SubItems[1].Text = text), average.ToString());
                    }
                    else
                    {                                                                                                                           //Float num update 
                        // Otherwise rounded to five decimals and trailing zeros trimmed; e.g. 2.5
                        // becomes "2.50000" then "2.5".
                        average = Convert.ToSingle(Math.Round((Convert.ToDouble(average)), 5));
                        this.BeginInvoke(new Action<string>(text => valueListView.Items[index - 1].SubItems[1].Text = text), average.ToString("F5").TrimEnd("0".ToCharArray()));
                    }
                }

                // The unit text switches only when an average is taken: rad becomes deg and rad/s
                // becomes deg/s while ticked.
                if (degCheckBox.Checked)
                {
                    if ((lastUnitArray[index] == "rad") || (lastUnitArray[index] == "rad/s"))
                    {
                        if (unit_list[index] == "rad")
                        {
                            this.BeginInvoke((MethodInvoker)(() => valueListView.Items[index - 1].SubItems[2].Text = "deg"));
                            lastUnitArray[index] = "deg";
                        }
                        else if (unit_list[index] == "rad/s")
                        {
                            this.BeginInvoke((MethodInvoker)(() => valueListView.Items[index - 1].SubItems[2].Text = "deg/s"));
                            lastUnitArray[index] = "deg/s";
                        }
                    }
                }
                else
                {
                    // When unticked, a deg label reverts to the column's own unit from unit_list.
                    if ((lastUnitArray[index] == "deg") || (lastUnitArray[index] == "deg/s"))
                    {
                        this.BeginInvoke((MethodInvoker)(() => valueListView.Items[index - 1].SubItems[2].Text = unit_list[index]));
                        lastUnitArray[index] = unit_list[index];
                    }
                }


                // sampleCount resets only when this is the first call for a new line; later calls
                // on the same line see it at 0.
                if (lastLineNumber != lineNumber)
                {
                    sampleCount = 0;
                }
            }
            else if (lastLineNumber != lineNumber)
            {
                sampleCount++;                                                                                                                  //Increase samples if new line
            }
            lastLineNumber = lineNumber;
        }

        /// <summary>
        /// Dropping the reference lets the table be collected; PopulateGraph sets it again on the
        /// next call.
        /// </summary>
        private void ClearLoggdata()
        {
            loggdata = null;
        }

        /// <summary>
        /// Columns are Description, value and unit at widths 170, 85 and 50, matching the three
        /// texts of each list row.
        /// </summary>
        private void setuplistViewHeaders()
        {
            List<string> header_data = new List<string>();
            ColumnHeader[] header_ = new ColumnHeader[3];

            string dstr = "Description";
            header_data.Add(dstr);
            header_[0] = new ColumnHeader();
            header_[0].Text = dstr;
            header_[0].Width = 170;
            valueListView.Columns.Add(header_[0]);

            dstr = "value";
            header_data.Add(dstr);
            header_[1] = new ColumnHeader();
            header_[1].Text = dstr;
            header_[1].Width = 85;
            valueListView.Columns.Add(header_[1]);

            dstr = "unit";
            header_data.Add(dstr);
            header_[2] = new ColumnHeader();
            header_[2].Text = dstr;
            header_[2].Width = 50;
            valueListView.Columns.Add(header_[2]);
        }
    }
}
