/*
 * Checks whether a different image version has been published and lets the user accept it.
 * CheckVersion reads the version last saved in the current user's registry (1 if none), downloads
 * an XML file into the parent of the local app data folder, and compares its version field. On a
 * difference it shows UpgradeImageWindow on the UI thread; if the user accepts, it stores the new
 * number so later checks compare against it, and the downloaded file is then deleted. The startup
 * flag suppresses the message boxes for the no-update and no-connection cases.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    class CheckImageVersion
    {
        private DorlavioXMLImageVersion versionXml;
        MainForm main;
        System.Xml.Serialization.XmlSerializer serializer;
        uint currentVersion;
        uint newVersion;
        public CheckImageVersion(MainForm main)
        {
            this.main = main;
            serializer = new System.Xml.Serialization.XmlSerializer(typeof(DorlavioXMLImageVersion));
        }

        /// <summary>
        /// checks for new version in and ask user to update
        /// </summary>
        /// <returns>return true if new version is selected for update</returns>

        public bool CheckVersion(bool startup)
        {
            const string fileName = "imageVersion.xml";
            string fileAddress = Directory.GetParent(Application.LocalUserAppDataPath) + "\\" + fileName;
            bool newVersionAvailable = false;
            WaitConnect waitForm = new WaitConnect();

            if(startup == false)
            {
                Application.DoEvents();
            }

            System.IO.Stream fileReader = null;

            string storedVersion = GetStoredImageVersion();

            // UInt32.Parse throws if the stored value is not a plain unsigned number, and this
            // call is outside any try.
            currentVersion = UInt32.Parse(storedVersion);
                
            if (DownloadVersionXml() == true)
            {
                try
                {
                    fileReader = File.OpenRead(fileAddress);
                    // If the file cannot be read, newVersion is taken as the current version, so
                    // no update is offered.
                    versionXml = (DorlavioXMLImageVersion)serializer.Deserialize(fileReader);
                    newVersion = versionXml.version;
                    fileReader.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("OpenFail1: " + ex.Message);
                    fileReader?.Close();
                    newVersion = currentVersion;
                }

                // Any difference, lower as well as higher, opens the prompt.
                if (currentVersion != newVersion)
                {
                    // Control.Invoke runs the dialog on the form's UI thread and waits for it to
                    // finish, so newVersionAvailable is set before this method returns.
                    this.main.Invoke(new Action(() =>
                    {
                        UpgradeImageWindow uiw = new UpgradeImageWindow();

                        uiw.ShowDialog();

                        if ((uiw.updateOk == true))
                        {
                            // The version is saved as soon as the user accepts, so a repeat check
                            // no longer offers the same version.
                            SaveImageVersion(newVersion.ToString());
                            newVersionAvailable = true;
                        }
                        else
                        {
                            newVersionAvailable = false;
                        }
                    }));
                }
                else
                {
                    if(startup == false)
                    {
                        waitForm.Dispose();
                        MessageBox.Show("No new updates available");
                    }
                    newVersionAvailable = false;
                }

                // Runs after every successful download, including when the XML could not be read.
                File.Delete(fileAddress);
            }
            else
            {
                if (startup == false)
                {
                    waitForm.Dispose();
                    MessageBox.Show("Internet connection required");
                }

                newVersionAvailable = false;
            }
            return newVersionAvailable;
        }

        /// <summary>
        /// Returns false without contacting the server when no connection is detected, and also on
        /// any download exception, which is only logged.
        /// </summary>
        private bool DownloadVersionXml()
        {
            if (NetworkInfo.CheckForInternetConnection() == true)
            {
                bool ret = false;

                using (WebClient wc = new WebClient())
                {
                    // With no proxy set, WebClient connects directly and ignores the system proxy
                    // settings.
                    wc.Proxy = null;

                    Uri uri = new Uri(Properties.Resources.ImageVersionUrl);

                    Console.WriteLine("url: " + uri + " save addr: " +
                        Directory.GetParent(Application.LocalUserAppDataPath));

                    try
                    {
                        // Saves to the same path that CheckVersion reads and then deletes.
                        wc.DownloadFile(uri, Directory.GetParent(Application.LocalUserAppDataPath) + "\\imageVersion.xml");

                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Download version xml failed: " + ex.ToString());
                        ret = false;
                    }
                }

                return ret;
            }
            else
            {
                return false;
            }
        }

        private string GetStoredImageVersion()
        {
            Microsoft.Win32.RegistryKey Rkey;
            string versionNumber = "";

            // CreateSubKey opens the key or creates it if absent, and a missing value yields the
            // default "1".
            using (Rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Dorlavio keys"))
                versionNumber = (String)Rkey.GetValue("version", "1");

            return versionNumber;
        }

        public void SaveImageVersion(string version)
        {
            Microsoft.Win32.RegistryKey Rkey;

            using (Rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Dorlavio keys"))
                Rkey.SetValue("version", version);
        }
    }
}
