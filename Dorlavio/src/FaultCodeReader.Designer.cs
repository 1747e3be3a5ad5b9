using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dorlavio
{
    partial class FaultCodeReader
    {
        private IContainer components = null;
        private ToolStrip toolStrip1;
        private ToolStripButton readToolStripButton;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox bank0GroupBox;
        private ListView bank0ListView;
        private GroupBox bank1GroupBox;
        private ListView bank1ListView;
        private GroupBox counterGroupBox;
        private ListView counterListView;
        private ColumnHeader registerColumnHeader;
        private ColumnHeader nameColumnHeader;
        private ColumnHeader valueColumnHeader;
        private ColumnHeader designationColumnHeader;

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
            this.toolStrip1 = new ToolStrip();
            this.readToolStripButton = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.bank0GroupBox = new GroupBox();
            this.bank0ListView = new ListView();
            this.bank1GroupBox = new GroupBox();
            this.bank1ListView = new ListView();
            this.counterGroupBox = new GroupBox();
            this.counterListView = new ListView();
            this.registerColumnHeader = new ColumnHeader();
            this.nameColumnHeader = new ColumnHeader();
            this.valueColumnHeader = new ColumnHeader();
            this.designationColumnHeader = new ColumnHeader();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.bank0GroupBox.SuspendLayout();
            this.bank1GroupBox.SuspendLayout();
            this.counterGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.readToolStripButton});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(784, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // readToolStripButton
            // 
            this.readToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.readToolStripButton.Name = "readToolStripButton";
            this.readToolStripButton.Size = new Size(104, 22);
            this.readToolStripButton.Text = "Read Fault Codes";
            this.readToolStripButton.Click += new System.EventHandler(this.readToolStripButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.statusLabel});
            this.statusStrip1.Location = new Point(0, 539);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(784, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(0, 17);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.bank0GroupBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.bank1GroupBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.counterGroupBox, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 30F));
            this.tableLayoutPanel1.Size = new Size(784, 514);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // bank0GroupBox
            // 
            this.bank0GroupBox.Controls.Add(this.bank0ListView);
            this.bank0GroupBox.Dock = DockStyle.Fill;
            this.bank0GroupBox.Name = "bank0GroupBox";
            this.bank0GroupBox.TabIndex = 0;
            this.bank0GroupBox.TabStop = false;
            this.bank0GroupBox.Text = "Fault Codes Bank 0";
            // 
            // bank0ListView
            // 
            this.bank0ListView.Dock = DockStyle.Fill;
            this.bank0ListView.FullRowSelect = true;
            this.bank0ListView.HideSelection = false;
            this.bank0ListView.Name = "bank0ListView";
            this.bank0ListView.TabIndex = 0;
            this.bank0ListView.UseCompatibleStateImageBehavior = false;
            this.bank0ListView.View = View.Details;
            // 
            // bank1GroupBox
            // 
            this.bank1GroupBox.Controls.Add(this.bank1ListView);
            this.bank1GroupBox.Dock = DockStyle.Fill;
            this.bank1GroupBox.Name = "bank1GroupBox";
            this.bank1GroupBox.TabIndex = 1;
            this.bank1GroupBox.TabStop = false;
            this.bank1GroupBox.Text = "Fault Codes Bank 1";
            // 
            // bank1ListView
            // 
            this.bank1ListView.Dock = DockStyle.Fill;
            this.bank1ListView.FullRowSelect = true;
            this.bank1ListView.HideSelection = false;
            this.bank1ListView.Name = "bank1ListView";
            this.bank1ListView.TabIndex = 0;
            this.bank1ListView.UseCompatibleStateImageBehavior = false;
            this.bank1ListView.View = View.Details;
            // 
            // counterGroupBox
            // 
            this.counterGroupBox.Controls.Add(this.counterListView);
            this.counterGroupBox.Dock = DockStyle.Fill;
            this.counterGroupBox.Name = "counterGroupBox";
            this.counterGroupBox.TabIndex = 2;
            this.counterGroupBox.TabStop = false;
            this.counterGroupBox.Text = "Counters";
            // 
            // counterListView
            // 
            this.counterListView.Columns.AddRange(new ColumnHeader[] {
            this.registerColumnHeader,
            this.nameColumnHeader,
            this.valueColumnHeader,
            this.designationColumnHeader});
            this.counterListView.Dock = DockStyle.Fill;
            this.counterListView.FullRowSelect = true;
            this.counterListView.HideSelection = false;
            this.counterListView.Name = "counterListView";
            this.counterListView.TabIndex = 0;
            this.counterListView.UseCompatibleStateImageBehavior = false;
            this.counterListView.View = View.Details;
            // 
            // registerColumnHeader
            // 
            this.registerColumnHeader.Text = "Register";
            this.registerColumnHeader.Width = 80;
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 250;
            // 
            // valueColumnHeader
            // 
            this.valueColumnHeader.Text = "Value";
            this.valueColumnHeader.Width = 150;
            // 
            // designationColumnHeader
            // 
            this.designationColumnHeader.Text = "Designation";
            this.designationColumnHeader.Width = 250;
            // 
            // FaultCodeReader
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 561);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FaultCodeReader";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Fault Code Reader";
            this.FormClosing += new FormClosingEventHandler(this.FaultCodeReader_FormClosing);
            this.Shown += new System.EventHandler(this.FaultCodeReader_Shown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.bank0GroupBox.ResumeLayout(false);
            this.bank1GroupBox.ResumeLayout(false);
            this.counterGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
