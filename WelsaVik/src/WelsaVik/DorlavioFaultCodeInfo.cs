/*
 * Wraps fault-code data stored by Populate and answers lookups by device type and option. Populate
 * must run first, because every query reads the stored content. The list getters return the stored
 * lists themselves, so changes a caller makes to them show up in later calls.
 */
using System;
using System.Collections.Generic;

namespace WelsaVik
{
    public class DorlavioFaultCodeInfo
    {
        byte[] device_type = new byte[120];
        DorlavioXmlFaultCodeData faultContent;

        internal void Populate(DorlavioXmlFaultCodeData content)
        {
            this.faultContent = content;
        }

        public bool isThereFaultCodeForThistype(byte type)
        {
            // Linear scan that returns true at the first entry whose type matches.
            for (int i = 0; i < faultContent.DeviceInfo.Count; i++)
            {
                if (faultContent.DeviceInfo[i].type == type)
                {
                    return true;
                }
            }
            return false;

        }

        public FaultCodeDeviceInfo GetFaultCodeDeviceInfo(byte type, byte device_option = 255)
        {
            for (int i = 0; i < faultContent.DeviceInfo.Count; i++)
            {
                if (faultContent.DeviceInfo[i].type == type)
                {
                    // Takes the first entry with a matching type. Among that entry's items, the
                    // first whose DeviceOption parses to device_option wins; otherwise the entry
                    // itself is returned. Byte.Parse throws on a non-numeric option. The method
                    // returns null when no entry has the type.
                    if (faultContent.DeviceInfo[i].FaultDeviceInfoItem != null && faultContent.DeviceInfo[i].FaultDeviceInfoItem.Count > 0)
                    {
                        foreach (FaultDeviceInfoItem item in faultContent.DeviceInfo[i].FaultDeviceInfoItem)
                        {
                            if (item.DeviceOption != null && Byte.Parse(item.DeviceOption) == device_option)
                            {
                                return item.GetFaultCodeDeviceInfo();
                            }
                        }

                    }
                    return faultContent.DeviceInfo[i];
                }
            }
            return null;
        }

        public List<FaultCodeInfo> GetFaultCodeInfo()
        {
            return faultContent.FaultCodes;
        }

        public List<FaultInstanceInfo> GetFaultInstanceInfo()
        {
            return faultContent.FaultInstance;
        }

        public List<FaultConditionInfo> GetFaultConditionInfo()
        {
            return faultContent.FaultCondition;
        }
    }
}
