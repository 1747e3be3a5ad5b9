// Stand-in for the maker's "Download Manager.dll" plug-in that the image file ships, the tool
// that upgrades devices outside S-Link: a plain window the program opens as a dialog.
using System.Windows.Forms;

namespace Download_Manager
{
    public class DownloadManager : Form
    {
        public DownloadManager()
        {
            Text = "Download Manager";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Download Manager stand-in: no devices to download to." });
        }
    }
}
