using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class BusLogger
    {
        private IContainer components = null;
        private Button startButton;
        private Button stopButton;
        private ListView traceListView;
        private ColumnHeader timeColumnHeader;
        private ColumnHeader idColumnHeader;
        private ColumnHeader typeColumnHeader;
        private ColumnHeader lengthColumnHeader;
        private ColumnHeader dataColumnHeader;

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
            this.startButton = new Button();
            this.stopButton = new Button();
            this.traceListView = new ListView();
            this.timeColumnHeader = new ColumnHeader();
            this.idColumnHeader = new ColumnHeader();
            this.typeColumnHeader = new ColumnHeader();
            this.lengthColumnHeader = new ColumnHeader();
            this.dataColumnHeader = new ColumnHeader();
            this.SuspendLayout();
            // 
            // startButton
            // 
            this.startButton.Location = new Point(12, 12);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Enabled = false;
            this.stopButton.Location = new Point(93, 12);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new Size(75, 23);
            this.stopButton.TabIndex = 1;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // traceListView
            // 
            this.traceListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.traceListView.Columns.AddRange(new ColumnHeader[] {
            this.timeColumnHeader,
            this.idColumnHeader,
            this.typeColumnHeader,
            this.lengthColumnHeader,
            this.dataColumnHeader});
            this.traceListView.FullRowSelect = true;
            this.traceListView.HideSelection = false;
            this.traceListView.Location = new Point(12, 41);
            this.traceListView.Name = "traceListView";
            this.traceListView.Size = new Size(560, 408);
            this.traceListView.TabIndex = 2;
            this.traceListView.UseCompatibleStateImageBehavior = false;
            this.traceListView.View = View.Details;
            // 
            // timeColumnHeader
            // 
            this.timeColumnHeader.Text = "Time (s)";
            this.timeColumnHeader.Width = 80;
            // 
            // idColumnHeader
            // 
            this.idColumnHeader.Text = "ID";
            this.idColumnHeader.Width = 90;
            // 
            // typeColumnHeader
            // 
            this.typeColumnHeader.Text = "Type";
            this.typeColumnHeader.Width = 70;
            // 
            // lengthColumnHeader
            // 
            this.lengthColumnHeader.Text = "Length";
            this.lengthColumnHeader.Width = 55;
            // 
            // dataColumnHeader
            // 
            this.dataColumnHeader.Text = "Data";
            this.dataColumnHeader.Width = 240;
            // 
            // BusLogger
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 461);
            this.Controls.Add(this.traceListView);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.startButton);
            this.Name = "BusLogger";
            this.Text = "CAN Capture";
            this.FormClosing += new FormClosingEventHandler(this.BusLogger_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
