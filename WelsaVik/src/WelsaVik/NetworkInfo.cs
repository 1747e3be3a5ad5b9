using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace WelsaVik
{
    public static class NetworkInfo
    {
        /// <summary>
        /// An address on the program's own update server; the program sets it from its
        /// ImageVersionUrl at start.
        /// </summary>
        public static string ServerUrl = "http://localhost:8090/";

        /// <summary>
        /// True when the update server answers within two seconds, whatever its answer.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ServerUrl), "/"));
                request.Method = "HEAD";
                request.Proxy = null;
                request.Timeout = 2000;
                using (request.GetResponse())
                    return true;
            }
            catch (WebException e)
            {
                // An error answer is closed too, so its connection to the server is freed.
                using (e.Response)
                    return e.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetMacAddress()
        {
            NetworkInterface first = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return first == null ? "" : first.GetPhysicalAddress().ToString();
        }
    }
}
