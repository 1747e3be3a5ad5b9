namespace Dorlavio
{
    partial class MainForm
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripStatusLabel toolStripPaddingLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.showLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showFaultCodesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dowloadUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewChangelogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.busLoggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enterUserKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firmwarePickerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeBootloaderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sLinkLoggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.faultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceOptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.connectionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.imageStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.downloadProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.userLabel = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.connectToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.upgradeToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.downloadToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.changelogToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.upgradeAllToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.uploadToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.loggerToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.readFaultToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.deviceControlButton = new System.Windows.Forms.ToolStripButton();
            this.devicePanel = new System.Windows.Forms.Panel();
            this.customFirmwareResetLabel = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.CustomFirmwareWarningPanel = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            toolStripPaddingLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.CustomFirmwareWarningPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripPaddingLabel
            // 
            toolStripPaddingLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            toolStripPaddingLabel.Name = "toolStripPaddingLabel";
            toolStripPaddingLabel.Size = new System.Drawing.Size(1344, 17);
            toolStripPaddingLabel.Spring = true;
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.MenuBar;
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.deviceToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1560, 25);
            this.menuStrip1.TabIndex = 14;
            this.menuStrip1.TabStop = true;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.toolStripSeparator,
            this.showLogsToolStripMenuItem,
            this.showFaultCodesToolStripMenuItem,
            this.dowloadUpdatesToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(39, 21);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
            this.openToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.openToolStripMenuItem.Text = "&Open .Sif File";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.btnOpenFolder_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(219, 6);
            // 
            // showLogsToolStripMenuItem
            // 
            this.showLogsToolStripMenuItem.Name = "showLogsToolStripMenuItem";
            this.showLogsToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.showLogsToolStripMenuItem.Text = "Show Stored Logs";
            this.showLogsToolStripMenuItem.Click += new System.EventHandler(this.showLogsToolStripMenuItem_Click);
            // 
            // showFaultCodesToolStripMenuItem
            // 
            this.showFaultCodesToolStripMenuItem.Name = "showFaultCodesToolStripMenuItem";
            this.showFaultCodesToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.showFaultCodesToolStripMenuItem.Text = "Show Stored Fault Codes";
            this.showFaultCodesToolStripMenuItem.Click += new System.EventHandler(this.showFaultCodesToolStripMenuItem_Click);
            // 
            // dowloadUpdatesToolStripMenuItem
            // 
            this.dowloadUpdatesToolStripMenuItem.Name = "dowloadUpdatesToolStripMenuItem";
            this.dowloadUpdatesToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.dowloadUpdatesToolStripMenuItem.Text = "Download Updates";
            this.dowloadUpdatesToolStripMenuItem.Click += new System.EventHandler(this.dowloadUpdatesToolStripMenuItem_Click_1);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.viewChangelogToolStripMenuItem,
            this.downloadManagerToolStripMenuItem,
            this.busLoggerToolStripMenuItem,
            this.enterUserKeyToolStripMenuItem});
            this.toolsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(51, 21);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // viewChangelogToolStripMenuItem
            // 
            this.viewChangelogToolStripMenuItem.Name = "viewChangelogToolStripMenuItem";
            this.viewChangelogToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.viewChangelogToolStripMenuItem.Text = "View Changelog";
            this.viewChangelogToolStripMenuItem.Click += new System.EventHandler(this.viewChangelogToolStripMenuItem_Click);
            // 
            // downloadManagerToolStripMenuItem
            // 
            this.downloadManagerToolStripMenuItem.Name = "downloadManagerToolStripMenuItem";
            this.downloadManagerToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.downloadManagerToolStripMenuItem.Text = "Download Manager";
            this.downloadManagerToolStripMenuItem.Click += new System.EventHandler(this.downloadManagerToolStripMenuItem_Click);
            // 
            // busLoggerToolStripMenuItem
            // 
            this.busLoggerToolStripMenuItem.Name = "busLoggerToolStripMenuItem";
            this.busLoggerToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.busLoggerToolStripMenuItem.Text = "CAN Capture";
            this.busLoggerToolStripMenuItem.Click += new System.EventHandler(this.busLoggerToolStripMenuItem_Click);
            // 
            // enterUserKeyToolStripMenuItem
            // 
            this.enterUserKeyToolStripMenuItem.Name = "enterUserKeyToolStripMenuItem";
            this.enterUserKeyToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.enterUserKeyToolStripMenuItem.Text = "Enter User key";
            this.enterUserKeyToolStripMenuItem.Click += new System.EventHandler(this.enterUserKeyToolStripMenuItem_Click);
            // 
            // deviceToolStripMenuItem
            // 
            this.deviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.firmwarePickerToolStripMenuItem,
            this.upgradeBootloaderToolStripMenuItem,
            this.sLinkLoggerToolStripMenuItem,
            this.faultToolStripMenuItem,
            this.deviceControlToolStripMenuItem,
            this.deviceOptionToolStripMenuItem,
            this.configureDeviceToolStripMenuItem});
            this.deviceToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.deviceToolStripMenuItem.Name = "deviceToolStripMenuItem";
            this.deviceToolStripMenuItem.Size = new System.Drawing.Size(58, 21);
            this.deviceToolStripMenuItem.Text = "Device";
            // 
            // firmwarePickerToolStripMenuItem
            // 
            this.firmwarePickerToolStripMenuItem.Name = "firmwarePickerToolStripMenuItem";
            this.firmwarePickerToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.firmwarePickerToolStripMenuItem.Text = "Special Purpose Firmware";
            this.firmwarePickerToolStripMenuItem.Click += new System.EventHandler(this.firmwarePickerToolStripMenuItem_Click);
            // 
            // upgradeBootloaderToolStripMenuItem
            // 
            this.upgradeBootloaderToolStripMenuItem.Name = "upgradeBootloaderToolStripMenuItem";
            this.upgradeBootloaderToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.upgradeBootloaderToolStripMenuItem.Text = "Upgrade Bootloader";
            this.upgradeBootloaderToolStripMenuItem.Click += new System.EventHandler(this.upgradeBootloaderToolStripMenuItem_Click_1);
            // 
            // sLinkLoggerToolStripMenuItem
            // 
            this.sLinkLoggerToolStripMenuItem.Name = "sLinkLoggerToolStripMenuItem";
            this.sLinkLoggerToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.sLinkLoggerToolStripMenuItem.Text = "S-Link Logger";
            this.sLinkLoggerToolStripMenuItem.Click += new System.EventHandler(this.sLinkLoggerToolStripMenuItem_Click_1);
            // 
            // faultToolStripMenuItem
            // 
            this.faultToolStripMenuItem.Name = "faultToolStripMenuItem";
            this.faultToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.faultToolStripMenuItem.Text = "Fault Code Reader";
            this.faultToolStripMenuItem.Click += new System.EventHandler(this.faultToolStripMenuItem_Click_1);
            // 
            // deviceControlToolStripMenuItem
            // 
            this.deviceControlToolStripMenuItem.Name = "deviceControlToolStripMenuItem";
            this.deviceControlToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.deviceControlToolStripMenuItem.Text = "Device Control";
            this.deviceControlToolStripMenuItem.Click += new System.EventHandler(this.deviceControlToolStripMenuItem_Click_1);
            // 
            // deviceOptionToolStripMenuItem
            // 
            this.deviceOptionToolStripMenuItem.Name = "deviceOptionToolStripMenuItem";
            this.deviceOptionToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.deviceOptionToolStripMenuItem.Text = "Device Coding";
            this.deviceOptionToolStripMenuItem.Click += new System.EventHandler(this.deviceOptionToolStripMenuItem_Click);
            // 
            // configureDeviceToolStripMenuItem
            // 
            this.configureDeviceToolStripMenuItem.Name = "configureDeviceToolStripMenuItem";
            this.configureDeviceToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.configureDeviceToolStripMenuItem.Text = "Configure Device";
            this.configureDeviceToolStripMenuItem.Click += new System.EventHandler(this.configureDeviceToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentsToolStripMenuItem,
            this.toolStripSeparator5,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(47, 21);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // contentsToolStripMenuItem
            // 
            this.contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            this.contentsToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.contentsToolStripMenuItem.Text = "&Manual";
            this.contentsToolStripMenuItem.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(117, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectionStatusLabel,
            this.statusStatusLabel,
            this.imageStatusLabel,
            toolStripPaddingLabel,
            this.downloadProgressBar});
            this.statusStrip.Location = new System.Drawing.Point(0, 688);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1560, 22);
            this.statusStrip.TabIndex = 16;
            this.statusStrip.Text = "statusStrip1";
            // 
            // connectionStatusLabel
            // 
            this.connectionStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.connectionStatusLabel.Name = "connectionStatusLabel";
            this.connectionStatusLabel.Size = new System.Drawing.Size(79, 17);
            this.connectionStatusLabel.Text = "Disconnected";
            // 
            // statusStatusLabel
            // 
            this.statusStatusLabel.Name = "statusStatusLabel";
            this.statusStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // imageStatusLabel
            // 
            this.imageStatusLabel.Name = "imageStatusLabel";
            this.imageStatusLabel.Size = new System.Drawing.Size(122, 17);
            this.imageStatusLabel.Text = "No Image File Loaded";
            // 
            // downloadProgressBar
            // 
            this.downloadProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.downloadProgressBar.AutoSize = false;
            this.downloadProgressBar.Name = "downloadProgressBar";
            this.downloadProgressBar.Size = new System.Drawing.Size(200, 16);
            this.downloadProgressBar.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::Dorlavio.Properties.Resources.Dorlavio_Logo_1_Negative_RGB_;
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(1416, 611);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(125, 78);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // userLabel
            // 
            this.userLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.userLabel.AutoSize = true;
            this.userLabel.ForeColor = System.Drawing.SystemColors.Window;
            this.userLabel.Location = new System.Drawing.Point(2, 672);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(150, 13);
            this.userLabel.TabIndex = 40;
            this.userLabel.Text = "user information is printed here";
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(40, 40);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripButton,
            this.openToolStripButton,
            this.upgradeToolStripButton,
            this.downloadToolStripButton,
            this.changelogToolStripButton,
            this.upgradeAllToolStripButton,
            this.uploadToolStripButton,
            this.loggerToolStripButton,
            this.readFaultToolStripButton,
            this.deviceControlButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.Size = new System.Drawing.Size(1560, 47);
            this.toolStrip1.TabIndex = 41;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // connectToolStripButton
            // 
            this.connectToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("connectToolStripButton.Image")));
            this.connectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.connectToolStripButton.Name = "connectToolStripButton";
            this.connectToolStripButton.Size = new System.Drawing.Size(96, 44);
            this.connectToolStripButton.Text = "Connect";
            this.connectToolStripButton.Click += new System.EventHandler(this.connectToolStripButton_Click);
            // 
            // openToolStripButton
            // 
            this.openToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripButton.Image")));
            this.openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openToolStripButton.Name = "openToolStripButton";
            this.openToolStripButton.Size = new System.Drawing.Size(87, 44);
            this.openToolStripButton.Text = "Open\n.sif File";
            this.openToolStripButton.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // upgradeToolStripButton
            // 
            this.upgradeToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.upgradeToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("upgradeToolStripButton.Image")));
            this.upgradeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upgradeToolStripButton.Name = "upgradeToolStripButton";
            this.upgradeToolStripButton.Size = new System.Drawing.Size(96, 44);
            this.upgradeToolStripButton.Text = "Upgrade\nDevice";
            this.upgradeToolStripButton.Click += new System.EventHandler(this.upgradeToolStripButton_Click);
            // 
            // downloadToolStripButton
            // 
            this.downloadToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("downloadToolStripButton.Image")));
            this.downloadToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downloadToolStripButton.Name = "downloadToolStripButton";
            this.downloadToolStripButton.Size = new System.Drawing.Size(104, 44);
            this.downloadToolStripButton.Text = "Check For\nUpdates";
            this.downloadToolStripButton.Click += new System.EventHandler(this.downloadToolStripButton_Click);
            // 
            // changelogToolStripButton
            // 
            this.changelogToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("changelogToolStripButton.Image")));
            this.changelogToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changelogToolStripButton.Name = "changelogToolStripButton";
            this.changelogToolStripButton.Size = new System.Drawing.Size(109, 44);
            this.changelogToolStripButton.Text = "View\nChangelog";
            this.changelogToolStripButton.Click += new System.EventHandler(this.changelogToolStripButton_Click);
            // 
            // upgradeAllToolStripButton
            // 
            this.upgradeAllToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.upgradeAllToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("upgradeAllToolStripButton.Image")));
            this.upgradeAllToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upgradeAllToolStripButton.Name = "upgradeAllToolStripButton";
            this.upgradeAllToolStripButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.upgradeAllToolStripButton.Size = new System.Drawing.Size(113, 44);
            this.upgradeAllToolStripButton.Text = "Upgrade All\r\nDevices";
            this.upgradeAllToolStripButton.Click += new System.EventHandler(this.upgradeAllToolStripButton_Click);
            // 
            // uploadToolStripButton
            // 
            this.uploadToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.uploadToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("uploadToolStripButton.Image")));
            this.uploadToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.uploadToolStripButton.Name = "uploadToolStripButton";
            this.uploadToolStripButton.Size = new System.Drawing.Size(89, 44);
            this.uploadToolStripButton.Text = "Upload\nData";
            this.uploadToolStripButton.Click += new System.EventHandler(this.uploadToolStripButton_Click);
            // 
            // loggerToolStripButton
            // 
            this.loggerToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.loggerToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("loggerToolStripButton.Image")));
            this.loggerToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.loggerToolStripButton.Name = "loggerToolStripButton";
            this.loggerToolStripButton.Size = new System.Drawing.Size(88, 44);
            this.loggerToolStripButton.Text = "Logger";
            this.loggerToolStripButton.Click += new System.EventHandler(this.loggerToolStripButton_Click);
            // 
            // readFaultToolStripButton
            // 
            this.readFaultToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.readFaultToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("readFaultToolStripButton.Image")));
            this.readFaultToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.readFaultToolStripButton.Name = "readFaultToolStripButton";
            this.readFaultToolStripButton.Size = new System.Drawing.Size(113, 44);
            this.readFaultToolStripButton.Text = "Fault Codes";
            this.readFaultToolStripButton.Click += new System.EventHandler(this.readFaultToolStripButton_Click);
            // 
            // deviceControlButton
            // 
            this.deviceControlButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.deviceControlButton.Image = ((System.Drawing.Image)(resources.GetObject("deviceControlButton.Image")));
            this.deviceControlButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deviceControlButton.Name = "deviceControlButton";
            this.deviceControlButton.Size = new System.Drawing.Size(129, 44);
            this.deviceControlButton.Text = "Device Control";
            this.deviceControlButton.Click += new System.EventHandler(this.deviceControlButton_Click);
            // 
            // devicePanel
            // 
            this.devicePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.devicePanel.AutoScroll = true;
            this.devicePanel.Location = new System.Drawing.Point(12, 85);
            this.devicePanel.Name = "devicePanel";
            this.devicePanel.Size = new System.Drawing.Size(1538, 531);
            this.devicePanel.TabIndex = 42;
            // 
            // customFirmwareResetLabel
            // 
            this.customFirmwareResetLabel.AutoSize = true;
            this.customFirmwareResetLabel.Cursor = System.Windows.Forms.Cursors.Default;
            this.customFirmwareResetLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F);
            this.customFirmwareResetLabel.ForeColor = System.Drawing.Color.Black;
            this.customFirmwareResetLabel.Location = new System.Drawing.Point(58, 14);
            this.customFirmwareResetLabel.Name = "customFirmwareResetLabel";
            this.customFirmwareResetLabel.Size = new System.Drawing.Size(437, 20);
            this.customFirmwareResetLabel.TabIndex = 43;
            this.customFirmwareResetLabel.Text = "NB: Special purpose firmware loaded. Click here to reset.";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::Dorlavio.Properties.Resources.warning_yellow;
            this.pictureBox2.InitialImage = global::Dorlavio.Properties.Resources.warning_yellow;
            this.pictureBox2.Location = new System.Drawing.Point(3, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(49, 44);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 44;
            this.pictureBox2.TabStop = false;
            // 
            // CustomFirmwareWarningPanel
            // 
            this.CustomFirmwareWarningPanel.BackColor = System.Drawing.Color.White;
            this.CustomFirmwareWarningPanel.Controls.Add(this.button1);
            this.CustomFirmwareWarningPanel.Controls.Add(this.customFirmwareResetLabel);
            this.CustomFirmwareWarningPanel.Controls.Add(this.pictureBox2);
            this.CustomFirmwareWarningPanel.Location = new System.Drawing.Point(12, 622);
            this.CustomFirmwareWarningPanel.Name = "CustomFirmwareWarningPanel";
            this.CustomFirmwareWarningPanel.Size = new System.Drawing.Size(592, 47);
            this.CustomFirmwareWarningPanel.TabIndex = 43;
            this.CustomFirmwareWarningPanel.Visible = false;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F);
            this.button1.Location = new System.Drawing.Point(501, 8);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 33);
            this.button1.TabIndex = 45;
            this.button1.Text = "Reset";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(8, 62, 72);
            this.ClientSize = new System.Drawing.Size(1560, 710);
            this.Controls.Add(this.CustomFirmwareWarningPanel);
            this.Controls.Add(this.devicePanel);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.pictureBox1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1055, 720);
            this.Name = "MainForm";
            this.Tag = "Information";
            this.Text = "S-link Programmer";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.CustomFirmwareWarningPanel.ResumeLayout(false);
            this.CustomFirmwareWarningPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel connectionStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel connectionStatusLabel_cp;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel imageStatusLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripMenuItem viewChangelogToolStripMenuItem;
        private System.Windows.Forms.ToolStripProgressBar downloadProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel statusStatusLabel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem enterUserKeyToolStripMenuItem;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton connectToolStripButton;
        private System.Windows.Forms.ToolStripButton openToolStripButton;
        private System.Windows.Forms.ToolStripButton upgradeToolStripButton;
        private System.Windows.Forms.ToolStripButton downloadToolStripButton;
        private System.Windows.Forms.ToolStripButton changelogToolStripButton;
        private System.Windows.Forms.ToolStripButton uploadToolStripButton;
        private System.Windows.Forms.ToolStripButton loggerToolStripButton;
        private System.Windows.Forms.Panel devicePanel;
        private System.Windows.Forms.ToolStripButton readFaultToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem showLogsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showFaultCodesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upgradeBootloaderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deviceControlToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sLinkLoggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem faultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dowloadUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem busLoggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton deviceControlButton;
        private System.Windows.Forms.ToolStripButton upgradeAllToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem deviceOptionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem firmwarePickerToolStripMenuItem;
        private System.Windows.Forms.Label customFirmwareResetLabel;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Panel CustomFirmwareWarningPanel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolStripMenuItem configureDeviceToolStripMenuItem;
    }
}
