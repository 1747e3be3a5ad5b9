using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace Dorlavio
{
    partial class LoggerGraph
    {
        private IContainer components = null;
        private ZedGraphControl zedGraphControl1;
        private PictureBox pictureBox1;
        private HScrollBar hScrollBar1;
        private ComboBox comboBox1;
        private Label timeSpecterLabel;
        private ToolStrip toolStrip1;
        private ToolStripButton closeToolStripButton1;
        private ToolStripButton pauseToolStripButton;
        private ToolStripButton resizeToolStripButton;
        private ListView valueListView;
        private ComboBox sampleTimeComboBox;
        private Label sampleTimeLabel;
        private ToolStripButton restoreScaleStripButton;
        private CheckBox degCheckBox;
        private Panel checkBoxPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoggerGraph));
            this.zedGraphControl1 = new ZedGraphControl();
            this.pictureBox1 = new PictureBox();
            this.hScrollBar1 = new HScrollBar();
            this.comboBox1 = new ComboBox();
            this.timeSpecterLabel = new Label();
            this.toolStrip1 = new ToolStrip();
            this.closeToolStripButton1 = new ToolStripButton();
            this.pauseToolStripButton = new ToolStripButton();
            this.restoreScaleStripButton = new ToolStripButton();
            this.resizeToolStripButton = new ToolStripButton();
            this.valueListView = new ListView();
            this.sampleTimeComboBox = new ComboBox();
            this.sampleTimeLabel = new Label();
            this.degCheckBox = new CheckBox();
            this.checkBoxPanel = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // zedGraphControl1
            // 
            this.zedGraphControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.zedGraphControl1.AutoScroll = true;
            this.zedGraphControl1.AutoScrollMargin = new Size(1, 1);
            this.zedGraphControl1.BackColor = Color.LightSteelBlue;
            this.zedGraphControl1.IsAutoScrollRange = true;
            this.zedGraphControl1.Location = new Point(2, 132);
            this.zedGraphControl1.Margin = new Padding(4);
            this.zedGraphControl1.Name = "zedGraphControl1";
            this.zedGraphControl1.ScrollGrace = 0D;
            this.zedGraphControl1.ScrollMaxX = 0D;
            this.zedGraphControl1.ScrollMaxY = 0D;
            this.zedGraphControl1.ScrollMaxY2 = 0D;
            this.zedGraphControl1.ScrollMinX = 0D;
            this.zedGraphControl1.ScrollMinY = 0D;
            this.zedGraphControl1.ScrollMinY2 = 0D;
            this.zedGraphControl1.Size = new Size(669, 266);
            this.zedGraphControl1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.pictureBox1.Cursor = Cursors.Hand;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(886, 421);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(103, 49);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 18;
            this.pictureBox1.TabStop = false;
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.hScrollBar1.Location = new Point(2, 398);
            this.hScrollBar1.Maximum = 1020;
            this.hScrollBar1.Minimum = 1;
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new Size(669, 20);
            this.hScrollBar1.TabIndex = 19;
            this.hScrollBar1.Value = 1000;
            this.hScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "1s",
            "5s",
            "10s",
            "30s",
            "1m",
            "2m",
            "3m",
            "4m",
            "5m",
            "10m"});
            this.comboBox1.Location = new Point(2, 449);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(119, 21);
            this.comboBox1.TabIndex = 20;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // timeSpecterLabel
            // 
            this.timeSpecterLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.timeSpecterLabel.AutoSize = true;
            this.timeSpecterLabel.ForeColor = SystemColors.Desktop;
            this.timeSpecterLabel.Location = new Point(-1, 433);
            this.timeSpecterLabel.Name = "timeSpecterLabel";
            this.timeSpecterLabel.Size = new Size(33, 13);
            this.timeSpecterLabel.TabIndex = 21;
            this.timeSpecterLabel.Text = "x-axis";
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = SystemColors.Control;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new Size(40, 40);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.closeToolStripButton1,
            this.pauseToolStripButton,
            this.restoreScaleStripButton,
            this.resizeToolStripButton});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(993, 47);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // closeToolStripButton1
            // 
            this.closeToolStripButton1.Image = ((Image)(resources.GetObject("closeToolStripButton1.Image")));
            this.closeToolStripButton1.ImageTransparentColor = Color.Magenta;
            this.closeToolStripButton1.Name = "closeToolStripButton1";
            this.closeToolStripButton1.Size = new Size(82, 44);
            this.closeToolStripButton1.Text = "Close\ngraph";
            this.closeToolStripButton1.Click += new System.EventHandler(this.closeToolStripButton1_Click);
            // 
            // pauseToolStripButton
            // 
            this.pauseToolStripButton.Image = ((Image)(resources.GetObject("pauseToolStripButton.Image")));
            this.pauseToolStripButton.ImageTransparentColor = Color.Magenta;
            this.pauseToolStripButton.Name = "pauseToolStripButton";
            this.pauseToolStripButton.Size = new Size(82, 44);
            this.pauseToolStripButton.Text = "Pause";
            this.pauseToolStripButton.Click += new System.EventHandler(this.pauseToolStripButton_Click);
            // 
            // restoreScaleStripButton
            // 
            this.restoreScaleStripButton.Image = ((Image)(resources.GetObject("restoreScaleStripButton.Image")));
            this.restoreScaleStripButton.ImageTransparentColor = Color.Magenta;
            this.restoreScaleStripButton.Name = "restoreScaleStripButton";
            this.restoreScaleStripButton.Size = new Size(90, 44);
            this.restoreScaleStripButton.Text = "Restore\nscale";
            this.restoreScaleStripButton.Click += new System.EventHandler(this.restoreScaleStripButton_Click);
            // 
            // resizeToolStripButton
            // 
            this.resizeToolStripButton.Image = Dorlavio.Properties.Resources.ChangeWidth;
            this.resizeToolStripButton.ImageTransparentColor = Color.Magenta;
            this.resizeToolStripButton.Name = "resizeToolStripButton";
            this.resizeToolStripButton.Size = new Size(95, 44);
            this.resizeToolStripButton.Text = "Show all";
            this.resizeToolStripButton.Click += new System.EventHandler(this.resizeToolStripButton_Click);
            // 
            // valueListView
            // 
            this.valueListView.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Right)));
            this.valueListView.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.valueListView.HideSelection = false;
            this.valueListView.Location = new Point(678, 132);
            this.valueListView.Name = "valueListView";
            this.valueListView.Size = new Size(303, 283);
            this.valueListView.TabIndex = 23;
            this.valueListView.UseCompatibleStateImageBehavior = false;
            this.valueListView.View = View.Details;
            // 
            // sampleTimeComboBox
            // 
            this.sampleTimeComboBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.sampleTimeComboBox.FormattingEnabled = true;
            this.sampleTimeComboBox.Items.AddRange(new object[] {
            "100",
            "500",
            "1000",
            "5000",
            "10000"});
            this.sampleTimeComboBox.Location = new Point(678, 105);
            this.sampleTimeComboBox.Name = "sampleTimeComboBox";
            this.sampleTimeComboBox.Size = new Size(121, 21);
            this.sampleTimeComboBox.TabIndex = 24;
            this.sampleTimeComboBox.SelectedIndexChanged += new EventHandler(this.sampleTimeComboBox_SelectedIndexChanged);
            // 
            // sampleTimeLabel
            // 
            this.sampleTimeLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.sampleTimeLabel.AutoSize = true;
            this.sampleTimeLabel.ForeColor = SystemColors.Desktop;
            this.sampleTimeLabel.Location = new Point(675, 89);
            this.sampleTimeLabel.Name = "sampleTimeLabel";
            this.sampleTimeLabel.Size = new Size(86, 13);
            this.sampleTimeLabel.TabIndex = 25;
            this.sampleTimeLabel.Text = "Sample time (ms)";
            // 
            // degCheckBox
            // 
            this.degCheckBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.degCheckBox.AutoSize = true;
            this.degCheckBox.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.degCheckBox.ForeColor = SystemColors.Desktop;
            this.degCheckBox.Location = new Point(805, 106);
            this.degCheckBox.Name = "degCheckBox";
            this.degCheckBox.Size = new Size(184, 20);
            this.degCheckBox.TabIndex = 26;
            this.degCheckBox.Text = "Display angels in degrees";
            this.degCheckBox.UseVisualStyleBackColor = true;
            this.degCheckBox.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            // 
            // checkBoxPanel
            // 
            this.checkBoxPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.checkBoxPanel.Location = new Point(2, 48);
            this.checkBoxPanel.Name = "checkBoxPanel";
            this.checkBoxPanel.Size = new Size(667, 78);
            this.checkBoxPanel.TabIndex = 27;
            // 
            // LoggerGraph
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(993, 482);
            this.Controls.Add(this.checkBoxPanel);
            this.Controls.Add(this.degCheckBox);
            this.Controls.Add(this.sampleTimeLabel);
            this.Controls.Add(this.sampleTimeComboBox);
            this.Controls.Add(this.valueListView);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.timeSpecterLabel);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.zedGraphControl1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(950, 520);
            this.Name = "LoggerGraph";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Logger";
            this.WindowState = FormWindowState.Maximized;
            this.ResizeEnd += new EventHandler(this.LoggerGraphResize);
            this.SizeChanged += new EventHandler(this.LoggerGraphResize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
