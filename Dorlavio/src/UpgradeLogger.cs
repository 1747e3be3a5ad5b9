using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using WelsaVik;

namespace Dorlavio
{
    /// <summary>
    /// A record of one firmware upgrade. SaveAsJson keeps it in the data folder's "Upgrade Logs"
    /// folder until PushToServer has uploaded it.
    /// </summary>
    public class UpgradeLogger
    {
        public string Username;
        public string DateTime;
        public string DeviceId;
        public string ProdSn;
        public string SlinkSn;
        public string MacAddress;
        public byte DeviceType;
        public byte Instance;
        public ushort VersionFrom;
        public ushort VersionTo;

        private static string Folder
        {
            get { return Path.Combine(Directory.GetParent(Application.LocalUserAppDataPath).ToString(), "Upgrade Logs"); }
        }

        public void PrintContents()
        {
            Console.WriteLine(JsonConvert.SerializeObject(this));
        }

        public void SaveAsJson()
        {
            Directory.CreateDirectory(Folder);
            string name = string.Format("Upgrade_{0}_{1:yyyyMMdd_HHmmss_fff}.json", SlinkSn, System.DateTime.Now);
            File.WriteAllText(Path.Combine(Folder, name), JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Uploads each saved record and deletes it once it is on the server.
        /// </summary>
        public static void PushToServer()
        {
            if (!Directory.Exists(Folder))
                return;
            foreach (string path in Directory.GetFiles(Folder, "*.json"))
                if (ZipHandler.UploadZipUsingSFTP(Folder, Path.GetFileName(path), "//filer//Upgrade Logs//"))
                    File.Delete(path);
        }
    }
}
