/*
 * Holds the non-slink device list passed to Populate and looks up entries by device type byte.
 * GetDeviceInfo scans the whole list with no early exit, so with duplicate types the last match
 * wins. It returns null if nothing was populated or nothing matches.
 */
using System;
using System.Net.Http;
using System.IO.Ports;

namespace WelsaVik
{
    public class DorlavioNoSlinkInfo
    {

        private DorlavioXmlNonSlinkDevices noSlinkContent;

        internal void Populate(DorlavioXmlNonSlinkDevices content)
        {
            this.noSlinkContent = content;
           
        }

        public NoSlinkDevice GetDeviceInfo(byte deviceType)
        {
            NoSlinkDevice noSlinkDevice = null;
            if (noSlinkContent != null)
            {
                try
                {
                    // A null device array or null entry throws here; the catch logs it and returns
                    // whatever match was found before the throw.
                    foreach (NoSlinkDevice item in noSlinkContent.noSlinkDevice)
                    {
                        if (item.DeviceType == deviceType)
                            noSlinkDevice = item;
                    }
                }
                catch
                {
                    Console.WriteLine("failed to read noSlinkDevice");
                }
            }
            return noSlinkDevice;
        }
    }
}
