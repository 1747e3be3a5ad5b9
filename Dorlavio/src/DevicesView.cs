/*
 * Shows a live table of connected devices, one row per device, and tracks which one the user has
 * selected. Devices arrive through AddDeviceNew and RemoveDeviceNew, which move themselves onto
 * the UI thread and keep _devices and Items parallel, so a device's list index is also its row
 * index. SetDeviceDataNew fills a row's cells from the device and, once SetDeviceInfo has supplied
 * a MetaInfo, from the firmware that MetaInfo reports as available. Selection changes recolour the
 * rows and set _selectedDevice, which GetSelectedDevice hands out. _contentLock guards the list
 * and the rows, and C# locks are re-entrant, so the nested locks taken by these methods on one
 * thread do not block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    public class DevicesView : ListView
    {
        /// <summary>
        /// Signature used to re-invoke AddDeviceNew and RemoveDeviceNew on the UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void deviceOpNew(Device device);
        private Object _contentLock;
        /// <summary>
        /// Kept in the same order as Items: entry i is the device shown in row i, and every add or
        /// remove touches both at the same index.
        /// </summary>
        private List<Device> _devices;
        /// <summary>
        /// Starts at -1 so the first paint sizes the last column, unless the free width happens to
        /// be exactly -1.
        /// </summary>
        private int _lastColumnSpace = -1;
        private MetaInfo _metaInfo = null;
        /// <summary>
        /// Never read or written by any method here.
        /// </summary>
        private List<ListViewItem> _itemsNew;
        /// <summary>
        /// Null means no selection; GetSelectedDevice throws in that state.
        /// </summary>
        private Device _selectedDevice = null;

        public DevicesView(Control parent)
        {
            // Double buffering draws into an off-screen buffer first, which cuts flicker when rows
            // are recoloured or refilled.
            DoubleBuffered = true;
            _contentLock = new Object();

            // The view places itself in its parent and fills it, so callers only pass the
            // container.
            parent.Controls.Add(this);
            _devices = new List<Device>();
            _itemsNew = new List<ListViewItem>();

            Dock = DockStyle.Fill;
            Location = new Point(6, 19);
            BackColor = Color.White;
            ForeColor = SystemColors.WindowText;
            Font = new System.Drawing.Font("Tahoma", 9.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            ColumnHeader column_product = new ColumnHeader();
            ColumnHeader column_location = new ColumnHeader();
            ColumnHeader column_product_snr = new ColumnHeader();
            ColumnHeader column_device = new ColumnHeader();
            ColumnHeader column_serialnumber = new ColumnHeader();
            ColumnHeader column_hw = new ColumnHeader();
            ColumnHeader column_fw = new ColumnHeader();
            ColumnHeader column_av_fw = new ColumnHeader();
            ColumnHeader column_bl = new ColumnHeader();
            ColumnHeader column_description = new ColumnHeader();
            ColumnHeader column_updatestatus = new ColumnHeader();
            ColumnHeader column_device_configuration = new ColumnHeader();

            column_product.Text = "Product";
            column_product.Width = 180;

            column_location.Text = "Location";
            column_location.Width = 100;
            
            column_product_snr.Text = "Product SNR";
            column_product_snr.Width = 200;

            column_device.Text = "Device";
            column_device.Width = 100;

            column_serialnumber.Tag = "Type";
            column_serialnumber.Text = "S-link SNR";
            column_serialnumber.Width = 100;

            column_hw.Text = "HW";
            column_hw.Width = 65;

            column_fw.Text = "FW";
            column_fw.Width = 65;

            column_av_fw.Text = "Available FW";
            column_av_fw.Width = 100;

            column_bl.Text = "Bootloader";
            column_bl.Width = 80;

            column_description.Text = "Description";
            column_description.Width = 150;

            column_updatestatus.Text = "Update Status";
            column_updatestatus.Width = 100;

            column_device_configuration.Text = "Device Config";
            column_device_configuration.Width = 200;

            // The order here fixes the subitem index of each column that SetDeviceDataNew writes:
            // 0 Product, 1 Location, 2 Product SNR, 3 Device, 4 S-link SNR, 5 HW, 6 FW, 7
            // Available FW, 8 Bootloader, 9 Description, 10 Update Status, 11 Device Config.
            Columns.AddRange(new ColumnHeader[] {     column_product,
                                                      column_location,
                                                      column_product_snr,
                                                      column_device,
                                                      column_serialnumber,
                                                      column_hw,
                                                      column_fw,
                                                      column_av_fw,
                                                      column_bl,
                                                      column_description,
                                                      column_updatestatus,
                                                      column_device_configuration
            });

            AutoArrange = false;
            View = View.Details;
            FullRowSelect = true;
            // With single selection, SelectedIndices.Count is only ever 0 or 1, the two cases the
            // selection handler handles.
            MultiSelect = false;
            Name = "listDevices";
            ShowItemToolTips = false;
            TabIndex = 0;
            UseCompatibleStateImageBehavior = false;

            SelectedIndexChanged += new EventHandler(DevicesView_SelectedIndexChanged);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x000F &&
                View == View.Details &&
                Columns.Count > 0)
            {
                // A width of -2 makes Windows Forms size the last column to fill the space left
                // after the other columns, so the table keeps spanning the full control as it is
                // resized. It is set only when that space changed: setting a width repaints the
                // control, so on Mono setting it on every WM_PAINT (0x000F) repaints without end.
                int space = ClientSize.Width;
                // Example with the widths set in the constructor: the other columns sum to 1240,
                // so a 1000 pixel wide client gives space = -240; it changes only when the control
                // is resized or a column is dragged.
                for (int i = 0; i < Columns.Count - 1; i++)
                    space -= Columns[i].Width;
                if (space != _lastColumnSpace)
                {
                    _lastColumnSpace = space;
                    Columns[Columns.Count - 1].Width = -2;
                }
            }
            base.WndProc(ref m);
        }

        public Device GetSelectedDevice()
        {
            lock (this._contentLock)
            {
                // Callers that must not throw can check DeviceIsSelected first.
                if (!DeviceIsSelected())
                {
                    throw new NoDeviceSelectedException();
                }

                return _selectedDevice;
            }
        }

        public bool DeviceIsSelected()
        {
            return (this._selectedDevice != null);
        }

        /// <summary>
        /// Merges the incoming device into the stored one, then redraws that row.
        /// </summary>
        private void updateAtIndexNew(int index, Device device)
        {
            lock (_contentLock)
            {
                try
                {
                    _devices[index].Update(device);
                    SetDeviceDataNew(index);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Rebuilds every cell of one row from _devices[index]; index must be a valid row, since
        /// both _devices and Items are indexed directly.
        /// </summary>
        private void SetDeviceDataNew(int index)
        {
            lock (_contentLock)
            {
                Device device = _devices[index];
                ListViewItem.ListViewSubItem deviceType = this.Items[index].SubItems[3];
                string indicator;
                


                deviceType.Text = device.DeviceType.ToString();

                string productname = "";

                // The name is assembled element by element; if it comes out empty, MetaInfo's
                // device name is used instead, which needs SetDeviceInfo to have been called
                // first.
                for (byte p = 0; p < device.ProductNameString.Length; p++) { productname += device.ProductNameString[p]; }
                
                if (productname.Equals(""))
                {
                    productname = _metaInfo.DeviceName(device);
                }
                
                this.Items[index].SubItems[0].Text = productname;
	
                string productsnr = "";

                for (byte p = 0; p < device.SerialNumberString.Length; p++) { productsnr += device.SerialNumberString[p]; }

                if (productsnr.Equals(""))
                {
                    // Without a product serial string, the numeric serial number is shown.
                    productsnr = device.SerialNumber + "";
                }
            

                this.Items[index].SubItems[2].Text = productsnr ;


                string deviceconfig = "";
                for (byte p = 0; p < device.DeviceInfoString.Length; p++) { deviceconfig += device.DeviceInfoString[p]; }
                this.Items[index].SubItems[11].Text = deviceconfig;

                indicator = "";


                // Maps the device's instance number to a mounting position label; 0 and any value
                // above 6 leave the Location cell blank.
                switch(device.instance)
                {
                    case 0: indicator = ""; break;
                    case 1: indicator = "BOW"; break;
                    case 2: indicator = "STERN"; break;
                    case 3: indicator = "BOW-STB"; break;
                    case 4: indicator = "STERN-STB"; break;
                    case 5: indicator = "PORT"; break;
                    case 6: indicator = "STARBOARD"; break;
                    default: indicator = ""; break;
                }

                this.Items[index].SubItems[1].Text = indicator;

                this.Items[index].SubItems[4].Text = device.SerialNumber + "";

                // A hardware revision with major 0 and a minor in the ASCII range of 'A' to 'Z' is
                // shown as that letter, e.g. minor 66 gives "B"; any other revision is shown
                // through its own string form.
                if( device.HardwareRevision._major < 1 && device.HardwareRevision._minor >= 65 && device.HardwareRevision._minor <= 90)
                {
                    char rev = (char)device.HardwareRevision._minor;
                    this.Items[index].SubItems[5].Text = rev.ToString();
                }
                else
                {
                    this.Items[index].SubItems[5].Text = device.HardwareRevision + "";
                }
                this.Items[index].SubItems[6].Text = device.FirmwareVersion + "";
                this.Items[index].SubItems[8].Text = device.BootloaderVersion + "";
	
	
                        // Without MetaInfo, Device keeps the DeviceType text written above, and
                        // Available FW, Description and Update Status stay as they were.
                        if (_metaInfo != null)
                        {
                            Firmware availablefw = _metaInfo.AvailableFirmware(device);
                            _metaInfo.AvailableBootloader(device);

                            // Replaces the DeviceType text written at the start of this method.
                            Items[index].SubItems[3].Text = _metaInfo.DeviceName(device);
                            Items[index].SubItems[7].Text = availablefw != null ? availablefw.Version + "" : "N/A";
                            Items[index].SubItems[9].Text = availablefw != null ? availablefw.Description : "N/A";

                            // A firmware version of 65535 (all 16 bits set) is reported as
                            // corrupt; this check comes before the version comparisons, so a
                            // corrupt device never gets the newer or older marker.
                            if (device.FirmwareVersion.ToUInt16() == 65535)
                            {
                                Items[index].SubItems[6].Text = "Firmware Corrupt";
                                Items[index].SubItems[6].BackColor = System.Drawing.Color.PaleVioletRed;
                                // Cell 4 holds the S-link serial number written above.
                                if(Items[index].SubItems[4].Text == "Unknown Device")
                                {
                                    Items[index].SubItems[10].Text = "Recovery Image Required, Contact Support";
                                    Items[index].SubItems[10].Font = new System.Drawing.Font("Tahoma", 9.5F, FontStyle.Regular);
                                    Items[index].SubItems[10].ForeColor = System.Drawing.Color.Black;

                                }
                                else
                                {
                                    Items[index].SubItems[10].Text = "Retry Upgrade Device";
                                    Items[index].SubItems[10].Font = new System.Drawing.Font("Tahoma", 9.5F, FontStyle.Regular);
                                    Items[index].SubItems[10].ForeColor = System.Drawing.Color.Black;
                                }
                                
                                Items[index].SubItems[9].Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular);
                                Items[index].SubItems[9].ForeColor = System.Drawing.Color.Black;
                            }
                            else if (availablefw != null && availablefw.Version > device.FirmwareVersion )
                            {
                                Items[index].SubItems[10].Text = "7";
                                Items[index].SubItems[10].Font = new System.Drawing.Font("Marlett", 14, FontStyle.Bold);
                                Items[index].SubItems[10].ForeColor = System.Drawing.Color.Navy;
                            }
                            else if (availablefw != null && availablefw.Version < device.FirmwareVersion )
                            {
                                Items[index].SubItems[10].Text = "7";
                                Items[index].SubItems[10].Font = new System.Drawing.Font("Marlett", 14, FontStyle.Bold);
                                Items[index].SubItems[10].ForeColor = System.Drawing.Color.Orange;
                            }
                            else
                            {
                                // Reached when the versions are equal or when MetaInfo has no
                                // firmware for this device: red if the device reports no firmware
                                // version, green otherwise.
                                if( device.FirmwareVersion == SifVersion.Unavailable)
                                {
                                    Items[index].SubItems[10].Text = "r";
                                    Items[index].SubItems[10].Font = new System.Drawing.Font("Marlett", 11.5F, FontStyle.Bold);
                                    Items[index].SubItems[10].ForeColor = Color.FromArgb(236,34,42);
                                }
                                else
                                {
                                    Items[index].SubItems[10].Text = "b";
                                    Items[index].SubItems[10].Font = new System.Drawing.Font("Marlett", 14, FontStyle.Bold);
                                    Items[index].SubItems[10].ForeColor = Color.FromArgb(22,169,79);
                                }
                            }
                        }
            }
        }

        /// <summary>
        /// Paints a whole row in one colour, except cells whose text is exactly "BOOTLOADER", which
        /// always stay pale violet red.
        /// </summary>
        private void setRowColor(ListViewItem row, System.Drawing.Color c)
        {
            row.BackColor = c;

            for (int i = 0; i < row.SubItems.Count; i++)
            {
                if (row.SubItems[i].Text == "BOOTLOADER") // Special bootloader case...
                {
                    row.SubItems[i].BackColor = (System.Drawing.Color.PaleVioletRed);
                }
                else
                {
                    row.SubItems[i].BackColor = c;
                }
            }
        }

        private void DevicesView_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            lock (this._contentLock)
            {
                
                // Looks up the device through the row index, relying on _devices and Items being
                // in the same order.
                switch (this.SelectedIndices.Count)
                {
                    case 0: UnsetSelectedDevice(); break;
                    case 1: SetSelectedDevice(this._devices[this.SelectedIndices[0]]); break;
                }

            }
        }

        public void AddDeviceNew(Device device)
        {
            // Called from a background thread, the call is replayed on the UI thread and this
            // invocation returns; the caller waits until the UI thread has finished it.
            if (this.InvokeRequired)
            {
                this.Invoke(new DevicesView.deviceOpNew(this.AddDeviceNew), new Object[] { device });
                return;
            }

            lock (this._contentLock)
            {
                try
                {
                    // List.IndexOf compares with Equals, so a device already listed refreshes its
                    // own row instead of adding a second one.
                    int index = this._devices.IndexOf(device);

                    if (index == -1)
                    {
                        index = this._devices.Count;
                        this._devices.Add(device);
                        // A new ListViewItem already has one subitem (its own text, index 0); the
                        // twelve added here give 13 subitems, enough for indices 0 to 11 used by
                        // SetDeviceDataNew.
                        this.Items.Add(new ListViewItem());
                        this.Items[index].SubItems.AddRange(new string[] { "", "", "", "", "", "", "", "", "", "", "","" });
                        // Without this, the ListView would draw every cell with the row's style
                        // and ignore the per-cell colours and fonts set in SetDeviceDataNew and
                        // setRowColor.
                        this.Items[index].UseItemStyleForSubItems = false;
                    }
                    updateAtIndexNew(index, device);
                }catch(Exception ex )
                {
                    Console.WriteLine("Exception: " + ex.Message);
                }
            }
        }

        public void RemoveDeviceNew(Device device)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DevicesView.deviceOpNew(this.RemoveDeviceNew), new Object[] { device });
                return;
            }

            lock (this._contentLock)
            {
                int index = this._devices.IndexOf(device);

                if (index != -1)
                {
                    // Both collections are cut at the same index so later rows keep matching their
                    // devices.
                    this._devices.RemoveAt(index);
                    this.Items.RemoveAt(index);
                    if (this._selectedDevice == device)
                    {
                        this.UnsetSelectedDevice();
                        if (DeviceIsSelected())
                            this.SetSelectedDevice(GetSelectedDevice());
                    }
                }
            }
        }

        /// <summary>
        /// Empties the view and rebuilds it from contents in order; any selection is dropped along
        /// with the old rows.
        /// </summary>
        public void ForceRepopulate(List<Device> contents)
        {
            lock (this._contentLock)
            {
                this.SelectedItems.Clear();
                this.Items.Clear();
                this._devices.Clear();

                foreach (Device device in contents)
                {
                    this.AddDeviceNew(device);
                }
            }
        }

        /// <summary>
        /// Stores the metadata source and redraws every existing row so the firmware and status
        /// columns appear at once.
        /// </summary>
        public void SetDeviceInfo(MetaInfo metaInfo)
        {
            this._metaInfo = metaInfo;

            lock (this._contentLock)
            {
                for (int i = 0; i < this.Items.Count; i++ )
                {
                    SetDeviceDataNew(i);
                }
            }
        }

        /// <summary>
        /// The device must already be in the list: IndexOf returns -1 for an unknown device and
        /// Items[-1] throws ArgumentOutOfRangeException, after the other rows have been reset and
        /// _selectedDevice already changed.
        /// </summary>
        public void SetSelectedDevice(Device device)
        {
            foreach (ListViewItem item in this.Items)
            {
                setRowColor(item, this.BackColor);
            }

            this._selectedDevice = device;
            int deviceIndex = this._devices.IndexOf(device);
            setRowColor(this.Items[deviceIndex], System.Drawing.Color.LightGray);
        }

        /// <summary>
        /// Clears the ListView selection, restores every row to the control background and forgets
        /// the selected device.
        /// </summary>
        public void UnsetSelectedDevice()
        {
            this.SelectedItems.Clear();

            foreach (ListViewItem item in this.Items)
            {
                setRowColor(item, this.BackColor);
            }

            this._selectedDevice = null;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy; adding or removing through it would break
        /// the match between list entries and rows.
        /// </summary>
        public List<Device> getDevices()
        {
            return _devices;
        }
    }

    /// <summary>
    /// Thrown by GetSelectedDevice when no device is selected.
    /// </summary>
    public class NoDeviceSelectedException : Exception
    {
        public NoDeviceSelectedException()
            : base()
        {
        }
    }
}
