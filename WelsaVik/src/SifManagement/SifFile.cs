/*
 * Opens a password-protected zip image and loads everything it carries in the constructor. It
 * picks the newest content XML, validates it and deserializes it into MetaInfo together with the
 * version data. It then reads the optional logger, fault-code, non-upgradeable-device, bus-data
 * and nested device-config entries into fields that the getters return. The archive is closed once
 * loading ends, and only its path is kept, so getImageFile and unzipDocumentation reopen it on
 * each call. During loading two DLLs are copied beside the app-data folder, and if the first copy
 * fails a batch script restarts the program. The private Process* helpers do the same loading in
 * smaller steps, but they only warn when validation fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using WelsaVik;

namespace SifManagement {

    /// <summary>
    /// A constructed instance is fully loaded, because every failure that matters throws from the
    /// constructor. A missing optional entry leaves its data empty rather than failing.
    /// </summary>
    public class SifFile {
        /// <summary>
        /// Built from the parsed content and then, when a custom-build file parses, updated from
        /// it. getMetaInfo returns this same reference.
        /// </summary>
        public MetaInfo info;

        /// <summary>
        /// Holds "5" only when content5.xml is used. It holds "4" for content4.xml, for
        /// content3.xml and for the fallback taken when the version entry is missing.
        /// </summary>
        public String contentName;

        /// <summary>
        /// Assigned to every ZipFile that OpenZipFile creates, so encrypted entries can be read.
        /// The nested config archive is opened without it.
        /// </summary>
        private const string password = "<zip-password>";

        /// <summary>
        /// Filled from the separate version entry for new-format content, or from the section
        /// inside legacy content. The string is parsed by System.Version, so "2.1.0" gives Major 2,
        /// Minor 1, Build 0.
        /// </summary>
        public Version RequiredVersion { get; private set; }

        public Version AvailableVersion { get; private set; }

        public string DownloadLink { get; private set; }

        /// <summary>
        /// Always created in the constructor, even when its entry is missing or corrupt, so
        /// GetLoggerInfo returns an unpopulated object instead of null.
        /// </summary>
        private DorlavioLoggerInfo loggerInfo;

        private DorlavioFaultCodeInfo faultCodeInfo;

        private DorlavioUserProfileInfo userProfileInfo;

        private DorlavioNoSlinkInfo nonSlinkInfo;

        /// <summary>
        /// Holds one item per .json file in the nested DeviceConfigs.zip. The list is created
        /// before reading starts, so a failure part-way keeps the configs already parsed.
        /// </summary>
        private List<DorlavioDeviceConfig> configList;

        /// <summary>
        /// Raw text of busData.json, read without parsing. It stays null when the entry is absent.
        /// </summary>
        private String busDataJsonString;

        /// <summary>
        /// Static, so it is shared by every instance in the process. Once the first extraction
        /// attempt sets it, later instances skip the DLL copy entirely.
        /// </summary>
        private static bool DeviceControlOpened { get; set; } = false;



        /// <summary>
        /// Kept because the constructor closes the archive. Later image and documentation reads
        /// reopen the file from this path.
        /// </summary>
        private String zipFilename = "";



        /// <summary>
        /// Loading order is: main content and versions, then the DLLs and a possible restart, then
        /// the optional entries. The main part throws FileNotFoundException, IOException or
        /// deserializer errors. The optional parts only show warnings. The finally block closes the
        /// archive on every path.
        /// </summary>
        public SifFile(String filename) {
            ZipFile zipFile = null;

            try {
                this.zipFilename = filename;
                try {
                    // Any open failure is logged and swallowed here. A missing path and a corrupt
                    // archive therefore both end as the same FileNotFoundException just below.
                    zipFile = OpenZipFile(filename);
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }

                if (zipFile is null) {
                    throw new FileNotFoundException("Invalid image file. Try download updates under tools to get new image file");
                }


                bool useOldContent = false;

                // Ordered newest first, and the first entry found wins. An archive holding
                // content4.xml and content3.xml uses content4.xml, with contentName "4" and
                // useOldContent true.
                string[] possibleZipEntries = new string[] { "content5.xml", "content4.xml", "content3.xml" };
                ZipEntry contentEntry = null;
                foreach (string fileName in possibleZipEntries) {
                    contentEntry = zipFile.GetEntry(fileName);
                    if (contentEntry != null) {

                        if (fileName != "content5.xml") {
                            contentName = "4";
                            useOldContent = true;
                            break;
                        } else {
                            contentName = "5";
                            break;
                        }
                    }
                }
                if (contentEntry is null) {
                    throw new FileNotFoundException("Content file not found");
                }


                // New-format content needs the separate version entry. Without it, loading falls
                // back to content4.xml even when content5.xml exists, and throws if content4.xml
                // is also absent.
                ZipEntry slinkProgVersionEntry = zipFile.GetEntry("S-LinkProgrammerVersion.xml");
                if (slinkProgVersionEntry is null && !useOldContent) {
                    useOldContent = true;
                    contentName = "4";
                    contentEntry = zipFile.GetEntry("content4.xml");
                    MessageBox.Show("S-Link Programmer Version file not found. Download S-Link Programmer from the Dorlavio website.");
                    if (contentEntry is null) {
                        throw new FileNotFoundException("Content file not found");
                    }
                }

                // Optional. When it is missing, cf stays null and MetaInfo is built from the
                // content alone.
                ZipEntry customBuildEntry = zipFile.GetEntry("SpecialPurposeFirmware.xml");

                var validator = new ContentValidator();

                Stream sfStream = null;
                Stream slinkProgVersionStream = null;
                // The version stream is opened only for new-format content, because
                // slinkProgVersionEntry may be null in legacy mode.
                Stream contentStream = zipFile.GetInputStream(contentEntry);
                if (!useOldContent) {
                    slinkProgVersionStream = zipFile.GetInputStream(slinkProgVersionEntry);
                }
                CustomFiles cf = null;
                // A broken custom-build file is only logged. Loading goes on with cf null.
                if (customBuildEntry is not null) {
                    try {
                        sfStream = zipFile.GetInputStream(customBuildEntry);
                        var serializer = new XmlSerializer(typeof(CustomFiles));
                        cf = (CustomFiles) serializer.Deserialize(sfStream);
                    } catch (Exception ex) {
                        Console.WriteLine("Failed to load custom firmware: " + ex.Message + ex.InnerException);
                    }
                }
                // Only new-format content is checked against the validator. Legacy content goes
                // straight to deserialization, and a failed check aborts the whole construction.
                if (!useOldContent && !validator.Validate(contentStream, out var errors)) {
                    Console.WriteLine("Validation errors: ");
                    foreach (var ve in errors) {
                        Console.WriteLine("    Position: line {0}, column {1}", ve.LineNumber, ve.LinePosition);
                        Console.WriteLine("    Message: {0}", ve.Message);
                    }
                    Console.WriteLine("File {0} is NOT valid.", contentEntry);
                    throw new IOException("Content file is invalid.");
                }
                // The stream is reopened so deserialization starts at the first byte, however far
                // validation read into it.
                contentStream.Close();
                contentStream = zipFile.GetInputStream(contentEntry);

                Dorlavio deserializedInfo;
                var deserializer = new XmlSerializer(typeof(Dorlavio));
                // Deserialization errors are not caught here. Malformed main content propagates
                // out of the constructor after the finally block closes the archive.
                deserializedInfo = (Dorlavio) deserializer.Deserialize(contentStream);
                SlinkProgrammerVersion slinkProgInfo = null;
                if (!useOldContent) {
                    slinkProgInfo = (SlinkProgrammerVersion) new XmlSerializer(typeof(SlinkProgrammerVersion)).Deserialize(slinkProgVersionStream);
                }

                info = new MetaInfo();
                // Custom-build data is applied after the content. Its exceptions are logged,
                // leaving the content-derived values in place.
                info.PopulateFromContent(deserializedInfo);
                try {
                    if (cf is not null) {
                        info.PopulateFromCustomBuild(cf);
                    }
                } catch (Exception ex) {
                    Console.WriteLine("Exception: " + ex.Message + ex.InnerException);
                }

                // System.Version throws on null or malformed strings, and neither branch catches
                // that, so a bad version string fails construction.
                if (useOldContent) {
                    AvailableVersion = new Version(deserializedInfo.SlinkProgrammer.AvailableVersion);
                    RequiredVersion = new Version(deserializedInfo.SlinkProgrammer.RequiredVersion);
                    DownloadLink = deserializedInfo.SlinkProgrammer.DownloadLink;
                } else {
                    AvailableVersion = new Version(slinkProgInfo.AvailableVersion);
                    RequiredVersion = new Version(slinkProgInfo.RequiredVersion);
                    DownloadLink = slinkProgInfo.DownloadLink;
                }

                //setup Download manager before device controll so only 1 restart is needed
                bool restartApp = false;
                // The download manager is copied first, and only its failure schedules a restart.
                // A failed device-control copy just shows a message. Running both before the
                // restart means one restart picks up both files.
                if (!setupDownloadManagerDll(zipFile)) {
                    //does not exist or it is older so it needs re-start for upgrade
                    MessageBox.Show("S-link Programmer require restart for updates.");
                    restartApp = true;
                }
                if (!setupDeviceControlDll(zipFile)) {
                    MessageBox.Show("Couldn't unpack Device Control DLL.");
                }
                if (restartApp) {
                    // Application.Exit returns to this code, so the optional entries below are
                    // still read before the process closes.
                    RestartApllication();
                }



                // A missing logger entry passes silently. A corrupt one shows a warning and leaves
                // loggerContentFile null.
                DorlavioXmlLoggerData loggerContentFile = null;
                ZipEntry loggerContentEntry = zipFile.GetEntry("loggerContent.xml");
                if (loggerContentEntry is not null) {
                    Stream loggerContentStream = zipFile.GetInputStream(loggerContentEntry);
                    var loggerSerializer = new XmlSerializer(typeof(DorlavioXmlLoggerData));
                    try {
                        loggerContentFile = (DorlavioXmlLoggerData) loggerSerializer.Deserialize(loggerContentStream);
                    } catch (Exception ex) {
                        MessageBox.Show("logger content file corrupted", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Console.WriteLine(ex.Message);
                    }

                    loggerContentStream.Close();
                }

                this.loggerInfo = new DorlavioLoggerInfo();
                if (loggerContentFile is not null) {
                    loggerInfo.populate(loggerContentFile);
                }

                // Unlike the logger, a missing fault-code entry also shows a warning.
                DorlavioXmlFaultCodeData faultCodeContentFile = null;
                ZipEntry faultCodeContentEntry = zipFile.GetEntry("faultCodeContent.xml");
                if (faultCodeContentEntry is not null) {
                    Stream faultCodeContentStream = zipFile.GetInputStream(faultCodeContentEntry);
                    var faultCodeSerializer = new XmlSerializer(typeof(DorlavioXmlFaultCodeData));
                    try {
                        faultCodeContentFile = (DorlavioXmlFaultCodeData) faultCodeSerializer.Deserialize(faultCodeContentStream);
                    } catch (Exception ex) {
                        MessageBox.Show("fault content file corrupted" + ex.Message + ex.InnerException, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    faultCodeContentStream.Close();
                } else {
                    MessageBox.Show("Fault content file not found", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                this.faultCodeInfo = new DorlavioFaultCodeInfo();
                if (faultCodeContentFile is not null) {
                    faultCodeInfo.Populate(faultCodeContentFile);
                }

                // The whole JSON text is read into memory. The using declarations dispose the
                // reader and the stream at the end of this block.
                ZipEntry busDataEntry = zipFile.GetEntry("busData.json");
                if (busDataEntry is not null) {
                    using Stream fileStream = zipFile.GetInputStream(busDataEntry);
                    using StreamReader reader = new StreamReader(fileStream);
                    busDataJsonString = reader.ReadToEnd();
                    fileStream.Close();
                }
                faultCodeInfo = new DorlavioFaultCodeInfo();
                if (faultCodeContentFile is not null) {
                    faultCodeInfo.Populate(faultCodeContentFile);
                }


                // When this entry is missing or corrupt, nonSlinkInfo ends up as an empty object,
                // not null.
                DorlavioXmlNonSlinkDevices nonSlinkContentFile = null;
                ZipEntry NonSlinkContentEntry = zipFile.GetEntry("NonSlinkDevices.xml");
                if (NonSlinkContentEntry is not null) {
                    Stream nonSlinkContentStream = zipFile.GetInputStream(NonSlinkContentEntry);
                    var nonSlinkSerializer = new XmlSerializer(typeof(DorlavioXmlNonSlinkDevices));
                    try {
                        nonSlinkContentFile = (DorlavioXmlNonSlinkDevices) nonSlinkSerializer.Deserialize(nonSlinkContentStream);
                    } catch (Exception) {
                        MessageBox.Show("fault content file corrupted", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    nonSlinkContentStream.Close();
                }

                this.nonSlinkInfo = new DorlavioNoSlinkInfo();
                if (nonSlinkContentFile is not null) {
                    nonSlinkInfo.Populate(nonSlinkContentFile);
                }


                //Config files
                try {
                    // The nested archive gets a fresh list. Each config comes from its own JSON
                    // file, deserialized with ConfigJsonManager as a converter.
                    ZipEntry configEntry = zipFile.GetEntry("DeviceConfigs.zip");
                    configList = new List<DorlavioDeviceConfig>();
                    if (configEntry is not null) {
                        using (Stream configStream = zipFile.GetInputStream(configEntry)) {
                            // SharpZipLib's ZipFile needs a seekable stream to find its central
                            // directory, which an entry stream does not offer. The nested archive
                            // is therefore buffered fully in memory first.
                            MemoryStream memoryStream = new MemoryStream();
                            configStream.CopyTo(memoryStream);
                            memoryStream.Position = 0;

                            using (var configZipFile = new ZipFile(memoryStream)) {
                                foreach (ZipEntry configEntryInZip in configZipFile) {
                                    // Only file entries whose names end in ".json" are read.
                                    // Folders and other files inside the nested archive are
                                    // ignored.
                                    if (configEntryInZip.IsFile && configEntryInZip.Name.EndsWith(".json")) {
                                        using (Stream jsonStream = configZipFile.GetInputStream(configEntryInZip)) {
                                            using (var reader = new StreamReader(jsonStream)) {
                                                var settings = new JsonSerializerSettings {
                                                    Formatting = Newtonsoft.Json.Formatting.Indented,
                                                    Converters = new List<JsonConverter>
                                                    {
                                                            new ConfigJsonManager()
                                                    }
                                                };

                                                DorlavioDeviceConfig deviceConfig = JsonConvert.DeserializeObject<DorlavioDeviceConfig>(reader.ReadToEnd(), settings);
                                                configList.Add(deviceConfig);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                } catch (Exception e) {
                    // One bad config file stops the loop. Configs added before it stay in
                    // configList.
                    MessageBox.Show("Config file corrupt. " + e.Message + e.InnerException);
                }

            } finally {
                // IsStreamOwner is set in OpenZipFile, so closing the ZipFile also releases the
                // underlying file handle.
                if (zipFile is not null) {
                    zipFile.Close();
                }
            }

        }


        // Helper method to process the main content file
        private void ProcessMainContent(ZipFile zipFile) {
            string[] possibleZipEntries = { "content5.xml", "content4.xml", "content3.xml" };
            ZipEntry contentEntry = FindFirstExistingEntry(zipFile, possibleZipEntries);

            ZipEntry slinkProgVersionEntry = FindEntry(zipFile, "S-LinkProgrammerVersion.xml");
            ZipEntry customBuildEntry = FindEntry(zipFile, "CustomBuild.xml");

            bool useOldContent = false;
            // This repeats the search only to set useOldContent and contentName. The entry it
            // finds matches the one found above.
            foreach (string fileName in possibleZipEntries) {
                contentEntry = zipFile.GetEntry(fileName);
                if (contentEntry != null) {
                    if (fileName != "content5.xml") {
                        contentName = "4";
                        useOldContent = true;
                        break;
                    } else {
                        contentName = "5";
                        break;
                    }
                }
            }

            if (contentEntry == null) {
                throw new FileNotFoundException("Content file not found");
            }

            // Validate and deserialize the content
            ValidateAndDeserializeContent(zipFile, contentEntry, slinkProgVersionEntry, customBuildEntry, useOldContent);
            // Because of the short-circuit, a failed download-manager copy skips the
            // device-control copy and restarts at once.
            if (!setupDownloadManagerDll(zipFile) || !setupDeviceControlDll(zipFile)) {
                RestartApllication();
            }
        }

        // Helper method to process the logger content
        private void ProcessLoggerContent(ZipFile zipFile) {
            ZipEntry loggerContentEntry = FindEntry(zipFile, "loggerContent.xml");
            // DeserializeEntry returns null for a missing entry and for a corrupt one, so both
            // leave loggerInfo empty.
            DorlavioXmlLoggerData loggerContentFile = DeserializeEntry<DorlavioXmlLoggerData>(zipFile, loggerContentEntry);

            loggerInfo = new DorlavioLoggerInfo();
            if (loggerContentFile != null) {
                loggerInfo.populate(loggerContentFile);
            }
        }

        // Helper method to process fault code content
        private void ProcessFaultCodeContent(ZipFile zipFile) {
            ZipEntry faultCodeContentEntry = FindEntry(zipFile, "faultCodeContent.xml");
            DorlavioXmlFaultCodeData faultCodeContentFile = DeserializeEntry<DorlavioXmlFaultCodeData>(zipFile, faultCodeContentEntry);

            faultCodeInfo = new DorlavioFaultCodeInfo();
            if (faultCodeContentFile != null) {
                faultCodeInfo.Populate(faultCodeContentFile);
            }
        }

        // Helper method to process bus data JSON
        private void ProcessBusDataContent(ZipFile zipFile) {
            ZipEntry busDataEntry = FindEntry(zipFile, "busData.json");
            if (busDataEntry != null) {
                // Disposing the reader also closes the entry stream it wraps.
                using (var reader = new StreamReader(zipFile.GetInputStream(busDataEntry))) {
                    busDataJsonString = reader.ReadToEnd();
                }
            }
        }

        // Helper method to process non-S-Link devices
        private void ProcessNonSlinkUpgradeableDevices(ZipFile zipFile) {
            ZipEntry nonSlinkContentEntry = FindEntry(zipFile, "NonSlinkDevices.xml");
            DorlavioXmlNonSlinkDevices nonSlinkContentFile = DeserializeEntry<DorlavioXmlNonSlinkDevices>(zipFile, nonSlinkContentEntry);

            nonSlinkInfo = new DorlavioNoSlinkInfo();
            if (nonSlinkContentFile != null) {
                nonSlinkInfo.Populate(nonSlinkContentFile);
            }
        }

        // Utility method to find the first existing file among alternatives
        private ZipEntry FindFirstExistingEntry(ZipFile zipFile, string[] fileNames) {
            foreach (string fileName in fileNames) {
                ZipEntry entry = zipFile.GetEntry(fileName);
                if (entry != null) {
                    return entry;
                }
            }
            throw new FileNotFoundException("Content file not found");
        }

        // Utility method to find a specific entry by name
        private ZipEntry FindEntry(ZipFile zipFile, string fileName) {
            // GetEntry returns null for a missing name, and every caller here checks for that.
            return zipFile.GetEntry(fileName);
        }

        // Utility method to deserialize an entry into a given type
        private T DeserializeEntry<T>(ZipFile zipFile, ZipEntry entry) {
            if (entry != null) {
                var stream = zipFile.GetInputStream(entry);
                try {
                    var serializer = new XmlSerializer(typeof(T));
                    return (T) serializer.Deserialize(stream);
                } catch (Exception ex) {
                    MessageBox.Show(entry.Name + " file corrupted", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Console.WriteLine(ex.Message);
                } finally {
                    stream.Close();
                }
            }
            return default;
        }

        // Validate and deserialize general content like firmware info
        private void ValidateAndDeserializeContent(ZipFile zipFile, ZipEntry contentXml, ZipEntry slinkProgVersion, ZipEntry customBuild, bool useOldContent) {
            var validator = new ContentValidator();
            List<ValidationError> errors;

            Stream customBuildStream = null, slinkProgStream = null;
            Stream contentXmlStream = zipFile.GetInputStream(contentXml);
            if (!useOldContent) {
                slinkProgStream = zipFile.GetInputStream(slinkProgVersion);
            }

            CustomFiles cf = null;
            if (customBuild != null) {
                try {

                    customBuildStream = zipFile.GetInputStream(customBuild);
                    cf = (CustomFiles) new XmlSerializer(typeof(CustomFiles)).Deserialize(customBuildStream);
                } catch (Exception ex) {
                    Console.WriteLine(ex.InnerException?.Message ?? ex.Message);
                }
            }
            // Validation runs only for new-format content. A failure is logged in detail, and then
            // the user is asked to upgrade.
            if (!useOldContent && !validator.Validate(contentXmlStream, out errors)) {
                Console.WriteLine("Validation errors: ");
                foreach (var ve in errors) {
                    Console.WriteLine("    Position: line {0}, column {1}", ve.LineNumber, ve.LinePosition);
                    Console.WriteLine("    Message: {0}", ve.Message);
                }
                Console.WriteLine("File {0} is NOT valid.", contentXml);
                MessageBox.Show("Content file failed validation. Please upgrade S-Link Programmer.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            contentXmlStream.Close();
            contentXmlStream = zipFile.GetInputStream(contentXml);

            // A parse failure here is logged, and info is not rebuilt.
            try {
                var deserializer = new XmlSerializer(typeof(Dorlavio));
                Dorlavio deserializedInfo = (Dorlavio) deserializer.Deserialize(contentXmlStream);

                info = new MetaInfo();
                info.PopulateFromContent(deserializedInfo);
                if (useOldContent) {
                    AvailableVersion = new Version(deserializedInfo.SlinkProgrammer.AvailableVersion);
                    RequiredVersion = new Version(deserializedInfo.SlinkProgrammer.RequiredVersion);
                    DownloadLink = deserializedInfo.SlinkProgrammer.DownloadLink;
                }
            } catch (Exception e) {
                Console.WriteLine("Content Screwed" + e.Message);
            }

            SlinkProgrammerVersion slinkProgInfo = null;
            if (!useOldContent) {
                // Not caught, so a malformed version entry propagates to the caller.
                slinkProgInfo = (SlinkProgrammerVersion) new XmlSerializer(typeof(SlinkProgrammerVersion)).Deserialize(slinkProgStream);
            }
            try {
                info.PopulateFromCustomBuild(cf);
            } catch (Exception e) {
                Console.WriteLine("CustomBuildException: " + e.Message);
            }

            // Versions for new-format content are applied last. Legacy versions were set inside
            // the try block above.
            if (!useOldContent) {
                AvailableVersion = new Version(slinkProgInfo.AvailableVersion);
                RequiredVersion = new Version(slinkProgInfo.RequiredVersion);
                DownloadLink = slinkProgInfo.DownloadLink;
            }
        }






        /// <summary>
        /// Sets the culture of the whole calling thread to en-US, and it stays that way after the
        /// call. The caller owns the returned ZipFile and must close it. That also closes the
        /// FileStream, because IsStreamOwner is true.
        /// </summary>
        public ZipFile OpenZipFile(string fileName) {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            FileStream fileStream = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read);
            System.Threading.Thread.Sleep(5);

            ZipFile zf = new ZipFile(fileStream);
            zf.Password = password;
            zf.IsStreamOwner = true;

            return zf;
        }


        /// <summary>
        /// Returns true when the archive has no such entry. It returns false only when creating or
        /// writing the target file throws. The constructor treats false as a reason to restart.
        /// </summary>
        Boolean setupDownloadManagerDll(ZipFile zipFile) {
            bool sucess = true;
            var drivers = zipFile.GetEntry("Download Manager.dll");
            if (drivers != null) {

                // The parent of LocalUserAppDataPath drops its version-specific last folder, so
                // the DLL lands in a folder shared across program versions. File.Create overwrites
                // any existing copy there.
                string newDllPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\Download Manager.dll";
                Stream driverStream = zipFile.GetInputStream(drivers);
                Console.WriteLine("Download manager.dll Path: " + Directory.GetParent(Application.ExecutablePath).ToString());
                try {
                    using (Stream fileStream = File.Create(newDllPath)) {
                        CopyStream(driverStream, fileStream);
                    }

                } catch (Exception) {
                    sucess = false;
                }
                driverStream.Dispose();
            }
            return sucess;
        }


        /// <summary>
        /// The static flag is set before extraction, so only the first call in a process tries to
        /// copy the file. Later calls return true even if that first attempt failed.
        /// </summary>
        Boolean setupDeviceControlDll(ZipFile zipFile) {
            bool sucess = true;
            if (DeviceControlOpened) {
                return true;
            }
            DeviceControlOpened = true;
            var drivers = zipFile.GetEntry("DeviceControl.dll");
            if (drivers != null) {
                string newDllPath = Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\DeviceControl.dll";
                Stream driverStream = zipFile.GetInputStream(drivers);
                try {
                    // Opening with FileShare.None probes whether the file is held elsewhere. If it
                    // is already loaded, this throws an IOException before the overwrite.
                    using (FileStream fileStream = new FileStream(newDllPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
                        // Файл успешно открыт, и к нему есть доступ для записи
                    }
                    using (Stream fileStream = File.Create(newDllPath)) {
                        CopyStream(driverStream, fileStream);
                    }

                } catch (IOException ex) {
                    Console.WriteLine("File is in use: " + ex.Message);
                    sucess = true;
                } catch (Exception ex) {
                    // Other failures, such as access denied, report false. In the constructor that
                    // only leads to a message box.
                    Console.WriteLine("Other error: " + ex.Message);
                    sucess = false;
                }
                driverStream.Dispose();
            }
            return sucess;
        }



        /// <summary>
        /// Copy stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void CopyStream(Stream input, Stream output) {
            var buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers show up in this instance.
        /// </summary>
        public List<DorlavioDeviceConfig> GetDeviceConfigList() {
            return this.configList;
        }

        public DorlavioLoggerInfo GetLoggerInfo() {
            return this.loggerInfo;
        }

        public DorlavioFaultCodeInfo GetFaultCodeInfo() {
            return this.faultCodeInfo;
        }
        public String GetBusDataJsonString() {
            return this.busDataJsonString;
        }


        public DorlavioUserProfileInfo GetUserProfileInfo() {
            return this.userProfileInfo;
        }

        public DorlavioNoSlinkInfo GetNonSlinkInfo() {
            return this.nonSlinkInfo;
        }


        public MetaInfo getMetaInfo() {
            return this.info;
        }


        /// <summary>
        /// The image type picks the parser: SREC and BOOTLOADER share SrecData, IHEX uses HexData
        /// and BIN uses BinData. Any other type throws before the archive is opened. The archive is
        /// reopened for each call, and the entry name is matched ignoring case.
        /// </summary>
        internal ImageData getImageFile(string name, WelsaVik.ImageType type, bool containsCrc = false) {
            ImageData imageFile = null;
            if (type == ImageType.SREC || type == ImageType.BOOTLOADER) {
                imageFile = new SrecData();
            } else if (type == ImageType.IHEX) {
                imageFile = new HexData();
            } else if (type == ImageType.BIN) {
                imageFile = new BinData();
                // Binary images have no address records, so they start at 0.
                imageFile.beginAddress = 0;
            } else {
                throw new IOException("Image file format not supported: " + type.ToString());
            }

            ZipFile zipFile = null;
            StreamReader reader = null;
            try {

                zipFile = OpenZipFile(this.zipFilename);
                int index = zipFile.FindEntry(name, true);

                if (index == -1) {
                    throw new FileNotFoundException("Image file not found: " + name);
                }

                ZipEntry entry = zipFile[index];
                if (type == ImageType.BIN) {
                    BinaryReader bReader = new BinaryReader(zipFile.GetInputStream(entry));
                    imageFile.UpdateStream(zipFile.GetInputStream(entry));
                    // The end address comes from the count of loaded data, so 1024 data items give
                    // endAddress 1024. CRC is never checked for BIN.
                    imageFile.endAddress = (uint) imageFile.data.Count;

                } else {
                    reader = new StreamReader(zipFile.GetInputStream(entry));
                    Console.WriteLine("PATH: " + zipFile.GetInputStream(entry));
                    string line = "";
                    // Line numbers start at 1, so a parser error on the third line is reported as
                    // "line: 3", with the original exception kept as the inner exception.
                    int lineNr = 0;
                    line = reader.ReadLine();
                    while (line != null) {
                        lineNr++;
                        try {
                            imageFile.Update(line);
                        } catch (Exception e) {
                            throw new IOException($"Error in image file: {name}, line: {lineNr}\n{e.Message}", e);
                        }

                        line = reader.ReadLine();
                    }
                    // The CRC is checked only after every line has been parsed.
                    if (containsCrc) {
                        imageFile.verifyCrc();
                    }

                }
                return imageFile;
            } catch (Exception) {
                throw;
            } finally {
                if (reader is not null) {
                    reader.Close();
                }
                if (zipFile is not null) {
                    zipFile.Close();
                }
            }
        }


        /// <summary>
        /// Extracts only entries ending in .htm, .html or .pdf, keeping their folder structure
        /// inside the archive. Existing files are overwritten. All other entries are ignored.
        /// </summary>
        public void unzipDocumentation(string destinationPath) {
            ZipFile zipFile = null;
            try {
                zipFile = OpenZipFile(this.zipFilename);

                // Создаем папку, если её нет
                if (!Directory.Exists(destinationPath)) {
                    Directory.CreateDirectory(destinationPath);
                }

                string basePath = Path.GetFullPath(destinationPath);
                // The trailing separator stops the prefix test below from matching sibling
                // folders. With base "C:\docs\", a path under "C:\docs2" fails the test, where it
                // would have passed without the separator.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    basePath += Path.DirectorySeparatorChar;
                }

                foreach (ZipEntry entry in zipFile) {
                    if (!entry.IsFile)
                        continue;

                    // Проверка имени файла или директории, которую хотим пропустить
                    if (entry.Name.EndsWith(".htm")  || entry.Name.EndsWith(".html") || entry.Name.EndsWith(".pdf")) {


                        string filePath = entry.Name;

                        // Полный путь к файлу в папке назначения
                        string fullPath = Path.GetFullPath(Path.Combine(destinationPath, filePath));
                        // Entries whose resolved path leaves the destination, for example through
                        // "..\" segments or a rooted name, are skipped.
                        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
                            continue;
                        }

                        byte[] buffer = new byte[4096];
                        Stream zipStream = zipFile.GetInputStream(entry);

                        string directoryName = Path.GetDirectoryName(fullPath);

                        // Создаем директорию, если её нет
                        if (directoryName.Length > 0) {
                            Directory.CreateDirectory(directoryName);
                        }

                        // Извлекаем файл
                        using (FileStream streamWriter = File.Create(fullPath)) {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }
                }
            } finally {
                zipFile?.Close();
            }
        }

        /// <summary>
        /// Writes a batch script beside the app-data folder. Once a second, it polls tasklist for
        /// the program's executable name, and when no such process is listed it starts the
        /// executable from the current install folder. The line "(goto) 2&gt;nul &amp; del" then
        /// makes the script delete itself. The poll matches any process with that image name, not
        /// only this one.
        /// </summary>
        private void RestartApllication() {
            Process parentProcess = Process.GetCurrentProcess();
            StreamWriter writer = new StreamWriter(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\restart.bat");
            writer.WriteLine("@ECHO OFF");
            writer.WriteLine(":LOOP");
            writer.WriteLine("tasklist | find /i \"S-LINK Programmer.exe\" >nul 2>&1");
            writer.WriteLine("IF ERRORLEVEL 1 (");
            writer.WriteLine("GOTO CONTINUE");
            writer.WriteLine(") ELSE (");
            writer.WriteLine("ECHO waiting for S-Link Programmer to close");
            writer.WriteLine("Timeout /T 1 /Nobreak");
            writer.WriteLine("GOTO LOOP");
            writer.WriteLine(")");
            writer.WriteLine(":CONTINUE");
            writer.WriteLine("start \" \" \"" + Directory.GetParent(Application.ExecutablePath).ToString() + "\\S-LINK Programmer.exe\" ");
            writer.WriteLine("(goto) 2>nul & del \"%~f0\"");
            writer.Close();

            Process.Start(Directory.GetParent(Application.LocalUserAppDataPath)?.ToString() + "\\restart.bat");

            // Exit lets this process close, which is what ends the script's wait loop.
            Application.Exit();
        }



    }
}
