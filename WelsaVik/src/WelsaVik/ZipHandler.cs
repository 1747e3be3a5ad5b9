using System;
using System.Configuration;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Renci.SshNet;

namespace WelsaVik
{
    /// <summary>
    /// Zips logs and uploads them to the SFTP server named by the settings SftpHost, SftpPort,
    /// SftpUser and SftpPassword (appSettings of the program's config).
    /// </summary>
    public static class ZipHandler
    {
        public static string SftpHost = Setting("SftpHost", "localhost");
        public static int SftpPort = int.Parse(Setting("SftpPort", "2222"));
        public static string SftpUser = Setting("SftpUser", "dorlavio");
        public static string SftpPassword = Setting("SftpPassword", "dorlavio");

        private static string Setting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>
        /// Packs every file under sourceDir into a zip protected by password.
        /// </summary>
        public static void CreateZip(string zipPath, string password, string sourceDir)
        {
            FastZip zip = new FastZip();
            zip.Password = password;
            zip.CreateZip(zipPath, sourceDir, true, null);
        }

        /// <summary>
        /// Puts localDir/fileName into remoteDir on the server, making remoteDir when missing.
        /// False on any failure.
        /// </summary>
        public static bool UploadZipUsingSFTP(string localDir, string fileName, string remoteDir)
        {
            try
            {
                // The logs' callers cut the name from a listed "...//Logs//name" path with its
                // leading separator still on.
                fileName = Path.GetFileName(fileName);
                using (SftpClient client = new SftpClient(SftpHost, SftpPort, SftpUser, SftpPassword))
                {
                    client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    client.Connect();
                    string path = "";
                    foreach (string folder in remoteDir.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        path += "/" + folder;
                        if (!client.Exists(path))
                            client.CreateDirectory(path);
                    }
                    using (FileStream file = File.OpenRead(Path.Combine(localDir, fileName)))
                        client.UploadFile(file, path + "/" + fileName);
                    client.Disconnect();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
