/*
 * Holds up to 50 logger device entries copied by populate and picks the one that fits a device
 * type, option and firmware version. device_type mirrors the entries' types, with 0xFF marking
 * empty slots, so lookups scan it instead of the entries. The index field is a loop counter shared
 * by populate and is_there_logger_for_type, and each call resets it before use.
 */
using System;

namespace WelsaVik
{
    public class DorlavioLoggerInfo
    {
        LoggerDeviceInfo[] logger_device_info = new LoggerDeviceInfo[50];
        Byte[] device_type = new Byte[50];
        int index;

        internal void populate(DorlavioXmlLoggerData content)
        {
            // Marks all 50 slots empty first, so slots beyond the new content read as unused. More
            // than 50 entries in content throws IndexOutOfRangeException in the copy loop.
            index = 0;
            while (index < device_type.Length)
            {
                device_type[index] = 0xFF;
                index++;
            }

            index = 0;
            while (index < content.DeviceInfo.Length)
            {
                logger_device_info[index] = content.DeviceInfo[index];
                device_type[index] = content.DeviceInfo[index].DeviceType;
                index++;
            }
        }

        public bool is_there_logger_for_type(byte type)
        {
            index = 0;
            while (index < device_type.Length)
            {
                if (device_type[index] == type)
                {
                    return true;
                }
                index++;
            }
            return false;
        }

        public LoggerDeviceInfo get_logger_device_info(byte type, float fwVersion, byte device_option = 255)
        {
            // Works in two passes. The first collects the RequiredFw of every entry for the type.
            // The second returns the entry whose RequiredFw equals the highest of those that is
            // not above fwVersion.
            float? fwVersion_tmp = null;
            System.Collections.Generic.List<float?> fw_version_list = new System.Collections.Generic.List<float?>();
            
            for (int i = 0; i < device_type.Length; i++)
            {
                if (device_type[i] == type)
                {
                    LoggerDeviceInfo device_info = null;
                    float? tmp = logger_device_info[i].RequiredFw;
                    // Option items are consulted when the entry has no RequiredFw of its own, or
                    // when the caller gave a specific option; both 0 and 255 mean no option. The
                    // first item whose option parses to device_option replaces the entry.
                    if (tmp == null || device_option != 255 && device_option != 0)
                    {
                        if (logger_device_info[i].LoggerDeviceInfoItem != null && logger_device_info[i].LoggerDeviceInfoItem.Length > 0)
                        {
                            foreach (LoggerDeviceInfoItem item in logger_device_info[i].LoggerDeviceInfoItem)
                            {
                                if (Byte.Parse(item.DeviceOption) == device_option)
                                {
                                    device_info = item.GetLoggerDeviceInfo(type);
                                    break;
                                }
                            }
                        }
                    }
                    if (device_info == null)
                    {
                        device_info = logger_device_info[i];
                    }
                    tmp = device_info.RequiredFw;
                    if (tmp != null)
                    {
                        fw_version_list.Add(device_info.RequiredFw);
                    }
                }
            }

            // After sorting and reversing, the list is in descending order, so the first value not
            // above fwVersion is the highest usable one. For example, RequiredFw values 1.0, 2.5
            // and 3.0 with fwVersion 2.7 become [3.0, 2.5, 1.0], and 2.5 is selected. If every
            // value exceeds fwVersion, nothing is selected.
            fw_version_list.Sort();
            fw_version_list.Reverse();

            for (int i = 0; i < fw_version_list.Count; i++)
            {
                float? tmp = fw_version_list[i];
                if (tmp!=null&&(tmp <= fwVersion))
                {
                    fwVersion_tmp = fw_version_list[i];
                    break;
                }
            }

            // Repeats the first pass's choice between entry and option item, so each candidate's
            // resolved RequiredFw can be compared with the selected version.
            for (int i = 0; i < device_type.Length; i++)
            {
                if (device_type[i] == type)
                {
                    bool find_device_option = false;
                    LoggerDeviceInfo device_info = null;
                    if ((logger_device_info != null && logger_device_info[i] != null && logger_device_info[i].RequiredFw == null) || (device_option != 255 && device_option != 0))
                    {
                        if (logger_device_info[i].LoggerDeviceInfoItem != null && logger_device_info[i].LoggerDeviceInfoItem.Length > 0)
                        {
                            foreach (LoggerDeviceInfoItem item in logger_device_info[i].LoggerDeviceInfoItem)
                            {
                                if (Byte.Parse(item.DeviceOption) == device_option)
                                {                                                                        
                                    find_device_option = true;
                                    device_info = item.GetLoggerDeviceInfo(type);
                                    break;
                                }
                            }
                        }
                    }
                    if (!find_device_option)
                    {
                        device_info = logger_device_info[i];
                    }
                    // With no version selected, the first entry for the type is returned.
                    // Otherwise, entries whose RequiredFw differs are skipped, including entries
                    // that have none.
                    if (fwVersion_tmp != null && device_info.RequiredFw != fwVersion_tmp)
                    {
                        continue;
                    }
                    return device_info;
                }
            }
            // Reached when no entry for the type matched the selected version, or the type is
            // absent.
            return null;
        }

    }
}
