using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Label = System.Windows.Forms.Label;

namespace Dorlavio
{
    partial class ConfigurationFileManager
    {
        private IContainer components = null;
        private Label deviceLabel;
        private Label sourceLabel;
        private DataGridView registerGridView;
        private DataGridViewTextBoxColumn numberColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn typeColumn;
        private DataGridViewTextBoxColumn unitColumn;
        private DataGridViewTextBoxColumn deviceValueColumn;
        private DataGridViewTextBoxColumn valueColumn;
        private DataGridViewTextBoxColumn statusColumn;
        private Button readButton;
        private Button writeButton;
        private Label statusLabel;
        private Label fileLabel;
        private ComboBox fileComboBox;
        private Button loadButton;
        private Button saveButton;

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
            this.deviceLabel = new Label();
            this.sourceLabel = new Label();
            this.registerGridView = new DataGridView();
            this.numberColumn = new DataGridViewTextBoxColumn();
            this.nameColumn = new DataGridViewTextBoxColumn();
            this.typeColumn = new DataGridViewTextBoxColumn();
            this.unitColumn = new DataGridViewTextBoxColumn();
            this.deviceValueColumn = new DataGridViewTextBoxColumn();
            this.valueColumn = new DataGridViewTextBoxColumn();
            this.statusColumn = new DataGridViewTextBoxColumn();
            this.readButton = new Button();
            this.writeButton = new Button();
            this.statusLabel = new Label();
            this.fileLabel = new Label();
            this.fileComboBox = new ComboBox();
            this.loadButton = new Button();
            this.saveButton = new Button();
            ((ISupportInitialize)(this.registerGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new Point(12, 9);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new Size(44, 13);
            this.deviceLabel.TabIndex = 0;
            this.deviceLabel.Text = "Device:";
            // 
            // sourceLabel
            // 
            this.sourceLabel.AutoSize = true;
            this.sourceLabel.Location = new Point(12, 29);
            this.sourceLabel.Name = "sourceLabel";
            this.sourceLabel.Size = new Size(72, 13);
            this.sourceLabel.TabIndex = 1;
            this.sourceLabel.Text = "Configuration";
            // 
            // registerGridView
            // 
            this.registerGridView.AllowUserToAddRows = false;
            this.registerGridView.AllowUserToDeleteRows = false;
            this.registerGridView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.registerGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.registerGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.numberColumn,
            this.nameColumn,
            this.typeColumn,
            this.unitColumn,
            this.deviceValueColumn,
            this.valueColumn,
            this.statusColumn});
            this.registerGridView.Location = new Point(12, 50);
            this.registerGridView.Name = "registerGridView";
            this.registerGridView.RowHeadersVisible = false;
            this.registerGridView.Size = new Size(760, 330);
            this.registerGridView.TabIndex = 2;
            // 
            // numberColumn
            // 
            this.numberColumn.HeaderText = "Register";
            this.numberColumn.Name = "numberColumn";
            this.numberColumn.ReadOnly = true;
            this.numberColumn.Width = 60;
            // 
            // nameColumn
            // 
            this.nameColumn.HeaderText = "Name";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            this.nameColumn.Width = 200;
            // 
            // typeColumn
            // 
            this.typeColumn.HeaderText = "Type";
            this.typeColumn.Name = "typeColumn";
            this.typeColumn.ReadOnly = true;
            this.typeColumn.Width = 60;
            // 
            // unitColumn
            // 
            this.unitColumn.HeaderText = "Unit";
            this.unitColumn.Name = "unitColumn";
            this.unitColumn.ReadOnly = true;
            this.unitColumn.Width = 60;
            // 
            // deviceValueColumn
            // 
            this.deviceValueColumn.HeaderText = "Device value";
            this.deviceValueColumn.Name = "deviceValueColumn";
            this.deviceValueColumn.ReadOnly = true;
            this.deviceValueColumn.Width = 110;
            // 
            // valueColumn
            // 
            this.valueColumn.HeaderText = "Value";
            this.valueColumn.Name = "valueColumn";
            this.valueColumn.Width = 110;
            // 
            // statusColumn
            // 
            this.statusColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.statusColumn.HeaderText = "Status";
            this.statusColumn.Name = "statusColumn";
            this.statusColumn.ReadOnly = true;
            // 
            // readButton
            // 
            this.readButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.readButton.Location = new Point(12, 390);
            this.readButton.Name = "readButton";
            this.readButton.Size = new Size(120, 23);
            this.readButton.TabIndex = 3;
            this.readButton.Text = "Read from device";
            this.readButton.UseVisualStyleBackColor = true;
            this.readButton.Click += new System.EventHandler(this.readButton_Click);
            // 
            // writeButton
            // 
            this.writeButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.writeButton.Location = new Point(138, 390);
            this.writeButton.Name = "writeButton";
            this.writeButton.Size = new Size(120, 23);
            this.writeButton.TabIndex = 4;
            this.writeButton.Text = "Write to device";
            this.writeButton.UseVisualStyleBackColor = true;
            this.writeButton.Click += new System.EventHandler(this.writeButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new Point(270, 395);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(0, 13);
            this.statusLabel.TabIndex = 5;
            // 
            // fileLabel
            // 
            this.fileLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.fileLabel.AutoSize = true;
            this.fileLabel.Location = new Point(12, 430);
            this.fileLabel.Name = "fileLabel";
            this.fileLabel.Size = new Size(95, 13);
            this.fileLabel.TabIndex = 6;
            this.fileLabel.Text = "Configuration file:";
            // 
            // fileComboBox
            // 
            this.fileComboBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.fileComboBox.Location = new Point(113, 427);
            this.fileComboBox.Name = "fileComboBox";
            this.fileComboBox.Size = new Size(497, 21);
            this.fileComboBox.TabIndex = 7;
            // 
            // loadButton
            // 
            this.loadButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.loadButton.Location = new Point(616, 426);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new Size(75, 23);
            this.loadButton.TabIndex = 8;
            this.loadButton.Text = "Load";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.saveButton.Location = new Point(697, 426);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(75, 23);
            this.saveButton.TabIndex = 9;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // ConfigurationFileManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 461);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.loadButton);
            this.Controls.Add(this.fileComboBox);
            this.Controls.Add(this.fileLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.writeButton);
            this.Controls.Add(this.readButton);
            this.Controls.Add(this.registerGridView);
            this.Controls.Add(this.sourceLabel);
            this.Controls.Add(this.deviceLabel);
            this.MinimumSize = new Size(600, 300);
            this.Name = "ConfigurationFileManager";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Configure Device";
            ((ISupportInitialize)(this.registerGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
