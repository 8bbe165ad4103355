/*
 * Holds process-wide diagnostic settings for the runtime. The static constructor runs loadConfig,
 * which may read an encrypted "<process>.efmtrace.config" from the application base directory. If
 * that file is inside its validity window and addressed to this machine, it turns
 * intermediate-file output on or off and adjusts the logger's level, file size and file count. The
 * constructor then hands the temp folder, the temp-file naming method and the output flag to
 * CRAdapterConfiguration. The Output and Copy methods save snapshots of intermediate data into
 * TempEFMData under local application data, named by time, step and appendix, and swallow their
 * own errors so diagnostics do not interrupt the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using VALBETRO.XBRL;
using BELLERIA.Data.Adapter;

namespace BELLERIA.Runtime
{
    public static class RuntimeDiagnotor
    {
        /// <summary>
        /// Off by default; it is changed only by a valid config file or by the
        /// OutputIntermediateFile setter.
        /// </summary>
        private static bool m_bOutputIntermediateFiles;


        private static void loadConfig()
        {
            LoggerHelper.GetLogger().Debug("Enter RuntimeDiagnotor.loadConfig()");
            AppDomain currentDomain = AppDomain.CurrentDomain;
            string strBaseDictory = AppDomain.CurrentDomain.BaseDirectory;
            LoggerHelper.GetLogger().Debug("BaseDictory={0}", strBaseDictory);
            string processName = FileSystemHelper.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            LoggerHelper.GetLogger().Debug("FriendlyName={0}", processName);
            // When the domain's friendly name is "DefaultDomain", the process name is used
            // instead, so the config file is still named after the executable.
            if (string.Equals(processName, "DefaultDomain", StringComparison.OrdinalIgnoreCase))
            {
                processName = Process.GetCurrentProcess().ProcessName;
                LoggerHelper.GetLogger().Debug("Process Name={0}", processName);
            }
            // A process named "App.vshost" is reduced to "App", so it looks for the same config
            // file as the plain executable.
            if (processName != null && processName.EndsWith(".vshost"))
            {
                processName = FileSystemHelper.GetFileNameWithoutExtension(processName);
            }
            // For base directory C:\App\ and process App, the file searched for is
            // C:\App\App.efmtrace.config.
            string traceConfigName = FileSystemHelper.ConcatToPath(strBaseDictory, processName + ".efmtrace.config");
            LoggerHelper.GetLogger().Debug("Searching for traceConfigName={0}", traceConfigName);
            StringBuilder builder = new StringBuilder();

            if (File.Exists(traceConfigName))
            {
                try
                {
                    // Blank lines and lines starting with '#' after trimming are dropped, and the
                    // rest are joined with no separator into one Base64 string. The payload can
                    // therefore wrap across many lines and carry comment lines.
                    var lines = File.ReadAllLines(traceConfigName).Where(x => !string.IsNullOrWhiteSpace(x) && !x.Trim().StartsWith("#"));

                    foreach (var item in lines)
                    {
                        builder.Append(item);
                    }
                    byte[] rgb = Convert.FromBase64String(builder.ToString());
                    using (MemoryStream ms = new MemoryStream(rgb))
                    {
                        // The decoded bytes are decrypted by TripleDESCryptoHelper and parsed as
                        // UTF-8 XML. The root must contain StartTime, EndTime and ComputerName; if
                        // any is missing, reading its Value throws and control goes to the catch
                        // block.
                        byte[] bytes = TripleDESCryptoHelper.DecryptFromStream(ms);
                        string str3 = Encoding.UTF8.GetString(bytes);
                        XDocument doc = XDocument.Parse(str3);
                        string start = doc.Root.Element("StartTime").Value;
                        string end = doc.Root.Element("EndTime").Value;
                        XbrlDateTime startTime = DateTimeHelper.DateTimeFromISOString(start);
                        XbrlDateTime endTime = DateTimeHelper.DateTimeFromISOString(end);
                        LoggerHelper.GetLogger().Debug("This config file is value from {0} to {1}", startTime.ToString(), endTime.ToString());
                        DateTimeOffset now = DateTimeOffset.Now;
                        // The validity window and machine name are checked before any setting is
                        // applied. A file rejected on these grounds therefore changes nothing.
                        if (startTime.DateTimeOffset > now)
                        {
                            return;
                        }
                        if (endTime.DateTimeOffset < now)
                        {
                            return;
                        }
                        string computerName = doc.Root.Element("ComputerName").Value;
                        LoggerHelper.GetLogger().Debug("This config file is serve for '{0}' only", computerName);
                        if (!string.Equals(computerName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                        // The optional elements are applied one after another. A malformed value
                        // throws partway through, leaving the settings applied before it in place.
                        bool cif = m_bOutputIntermediateFiles;
                        if (doc.Root.Element("CreateIntermediateFile") != null)
                        {
                            cif = bool.Parse(doc.Root.Element("CreateIntermediateFile").Value);
                            m_bOutputIntermediateFiles = cif;
                        }
                        if (doc.Root.Element("LogLevel") != null)
                        {
                            int intLoggerLevel = int.Parse(doc.Root.Element("LogLevel").Value);
                            // The number is cast to System.Diagnostics.TraceLevel: 0 Off, 1 Error,
                            // 2 Warning, 3 Info, 4 Verbose.
                            LoggerHelper.GetLogger().SetMaxLogLevel((TraceLevel)intLoggerLevel);
                        }
                        if (doc.Root.Element("LogFileSize") != null)
                        {
                            string strLogFileSize = doc.Root.Element("LogFileSize").Value;
                            long logFileSize = 0L;
                            // A trailing non-digit is a unit: "10K" gives 10240, "5M" gives
                            // 5242880, "1G" gives 1073741824, and a plain "2048" is taken as is.
                            // Any other trailing letter, such as "10B", is dropped without
                            // multiplying, giving 10. An empty value throws on the index.
                            if (!char.IsDigit(strLogFileSize[strLogFileSize.Length - 1]))
                            {
                                logFileSize = long.Parse(strLogFileSize.Substring(0, strLogFileSize.Length - 1));
                                if (strLogFileSize.EndsWith("K", StringComparison.OrdinalIgnoreCase))
                                {
                                    logFileSize *= 1024L;
                                }
                                else if (strLogFileSize.EndsWith("M", StringComparison.OrdinalIgnoreCase))
                                {
                                    logFileSize *= 1048576L;
                                }
                                else if (strLogFileSize.EndsWith("G", StringComparison.OrdinalIgnoreCase))
                                {
                                    logFileSize *= 1073741824L;
                                }
                            }
                            else
                            {
                                logFileSize = long.Parse(strLogFileSize);
                            }
                            LoggerHelper.GetLogger().SetMaxLogFileSize(logFileSize);
                        }
                        if (doc.Root.Element("LogFileCount") != null)
                        {
                            string strLogFileCount = doc.Root.Element("LogFileCount").Value;
                            int intLogFileCount = int.Parse(strLogFileCount);
                            LoggerHelper.GetLogger().SetMaxLogFileCount(intLogFileCount);
                        }
                        LoggerHelper.GetLogger().Debug("This config file imported successfully");
                    }
                }
                catch (Exception ex)
                {
                    // Bad Base64, decryption failure, invalid XML or an unparsable value are
                    // logged only at debug level.
                    LoggerHelper.GetLogger().Debug("Can't import this config file, msg={0}, {1}", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs before first use of any member, which is why the empty InitStaticMembers can force
        /// it. The config is loaded first so that the flag handed to CRAdapterConfiguration already
        /// reflects it.
        /// </summary>
        static RuntimeDiagnotor()
        {
            try
            {
                loadConfig();
                // The current TempStorage value is evaluated here, which also creates the folder.
                // The next line, by contrast, hands over the GenerateTempFile method as a
                // delegate.
                CRAdapterConfiguration.TempStorage = TempStorage;
                CRAdapterConfiguration.GenerateTempFileMethod = GenerateTempFile;
                CRAdapterConfiguration.OutputIntermediateFile = OutputIntermediateFile;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the type still finishes initializing.
                LoggerHelper.GetLogger().Error("Failed to init RuntimeDiagnotor static constructor,error type={0}, msg={1}, call stack={2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Defenitly no use, but you can call this to explicitly initialize all these static members.
        /// </summary>
        public static void InitStaticMembers()
        {
        }

        public static string TempStorage
        {
            get
            {
                // Recomputed on each read, creating LocalApplicationData/TempEFMData if it is
                // missing, so every caller gets an existing directory.
                string tempStorage = string.Format("{0}" + Path.DirectorySeparatorChar + "TempEFMData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                if (!Directory.Exists(tempStorage))
                {
                    Directory.CreateDirectory(tempStorage);
                }
                return tempStorage;
            }
        }

        public static string GenerateTempFile(string prefix, string extention)
        {
            string str;
            // Prefix "report" with extension "pdf" gives TempStorage/<time>_report.pdf. An empty
            // prefix is replaced by a GUID, and a null or empty extension leaves the name without
            // one. Only the path is built; no file is created.
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = Guid.NewGuid().ToString();
            }
            if (!string.IsNullOrEmpty(extention) && !extention.StartsWith("."))
            {
                extention = "." + extention;
            }
            str = string.Format("{0}" + Path.DirectorySeparatorChar + "{1}_{2}{3}", TempStorage, DateTimeHelper.ToDateTimeString(DateTime.Now), PackageHelper.GetValidFileName(prefix), PackageHelper.GetValidFileName(string.IsNullOrEmpty(extention) ? "" : extention));

            return str;
        }

        public static bool OutputIntermediateFile
        {
            get
            {
                return m_bOutputIntermediateFiles;
            }
            set
            {
                m_bOutputIntermediateFiles = value;
                // Pushes each change to CRAdapterConfiguration so the adapter follows changes made
                // after startup.
                CRAdapterConfiguration.OutputIntermediateFile = OutputIntermediateFile;
            }
        }

        public static void OutputStreamToTempFolder(Stream stream, string stepInfo, string appendix)
        {
            // Passes the default extension without a dot, because the file-name format adds the
            // dot itself.
            OutputStreamToTempFolder(stream, stepInfo, appendix, "xml");
        }

        public static void OutputStreamToTempFolder(Stream stream, string stepInfo, string appendix, string fileExt)
        {
            // Without bForce, the stream is written only when OutputIntermediateFile is on.
            OutputStreamToTempFolder(stream, stepInfo, appendix, fileExt, false);
        }

        public static void OutputStreamToTempFolder(Stream stream, string stepInfo, string appendix, string fileExt, bool bForce)
        {
            if (stream == null)
            {
                return;
            }
            try
            {
                // The stream is rewound before the flag check, so the caller gets it back at
                // position 0 even when nothing is written. A stream that cannot seek throws into
                // the catch, and nothing is saved.
                stream.Seek(0L, SeekOrigin.Begin);
                if (!OutputIntermediateFile && !bForce)
                {
                    return;
                }
                // The name is built as TempStorage/<time>_<step>_<appendix>.<ext>. Only appendix
                // is filtered; stepInfo and fileExt are inserted unchanged, and fileExt should
                // carry no leading dot.
                string path = string.Format("{0}" + Path.DirectorySeparatorChar + "{2}_{3}_{1}.{4}", new object[]
			    {
				    TempStorage,
				    PackageHelper.GetValidFileName(appendix),
				    DateTimeHelper.ToDateTimeString(DateTime.Now),
				    stepInfo,
				    fileExt
			    });
                StreamHelper.SaveToFile(stream, path);
                // Rewinds again after saving so the caller can read the stream from the start.
                stream.Seek(0L, SeekOrigin.Begin);
            }
            catch
            {
            } 

        }

        public static void OutputStringToTempFolder(string text, string stepInfo, string appendix)
        {
            OutputStringToTempFolder(text, stepInfo, appendix, "xml");
        }

        public static void OutputStringToTempFolder(string text, string stepInfo, string appendix, string fileExt)
        {
            // Unlike the stream version there is no force option, and null text writes nothing.
            if (!OutputIntermediateFile)
            {
                return;
            }
            if (text == null)
            {
                return;
            }
            try
            {
                string path = string.Format("{0}" + Path.DirectorySeparatorChar + "{2}_{3}_{1}.{4}", new object[]
			    {
				    TempStorage,
				    PackageHelper.GetValidFileName(appendix),
				    DateTimeHelper.ToDateTimeString(DateTime.Now),
				    stepInfo,
				    fileExt
			    });
                // Uses the same naming as the stream version. Two calls with the same time, step
                // and appendix write to the same file, and the later one replaces the earlier.
                File.WriteAllText(path, text, Encoding.UTF8);
            }
            catch
            {
            } 
        }

        internal static void OutputBytesToTempFolder(byte[] bytes, string stepInfo, string appendix, string fileExt)
        {
            if (!OutputIntermediateFile)
            {
                return;
            }
            // A null or empty array writes nothing.
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            try
            {
                string path = string.Format("{0}" + Path.DirectorySeparatorChar + "{2}_{3}_{1}.{4}", new object[]
			    {
				    TempStorage,
				    PackageHelper.GetValidFileName(appendix),
				    DateTimeHelper.ToDateTimeString(DateTime.Now),
				    stepInfo,
				    fileExt
			    });
                File.WriteAllBytes(path, bytes);
            }
            catch
            {
            } 
        }

        internal static void CopyFileToTempFolder(string tempPath, string stepInfo, string appendix, string fileExt)
        {
            if (!OutputIntermediateFile)
            {
                return;
            }
            // Nothing is copied unless the source path is non-empty and the file exists; the copy
            // is delegated to FileSystemHelper.CopyFile, and its errors are swallowed.
            if (string.IsNullOrEmpty(tempPath) || !File.Exists(tempPath))
            {
                return;
            }
            try
            {
                string path = string.Format("{0}" + Path.DirectorySeparatorChar + "{2}_{3}_{1}.{4}", new object[]
			    {
				    TempStorage,
				    PackageHelper.GetValidFileName(appendix),
				    DateTimeHelper.ToDateTimeString(DateTime.Now),
				    stepInfo,
				    fileExt
			    });
                VALBETRO.XBRL.FileSystemHelper.CopyFile(tempPath, path);
            }
            catch
            {
            } 
        }
    }
}
