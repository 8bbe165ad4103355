/*
 * Installs a lightweight add-on by copying its binaries for the client's bitness into its own
 * folder under the client's AddOns directory, then registering the COM files its .ard file lists.
 * InstallInternal first resolves the platform, reading it from the main executable's PE header
 * when it is Unknown, and stops with a PlatformMismatched exception when the platform does not
 * suit the client. RegisterFiles then decides for each file whether a shared copy goes to the
 * Common folder by comparing file versions, and runs regsvr32 for each register action.
 */
using System;
using System.Linq;
using Evbetix.Models;
using Evbetix.ClientAgent;
using System.IO;
using System.Diagnostics;

namespace Evbetix.ClientAgent
{
    class LightweightAddOnInstaller : ExtensionInstaller
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        #region Constructors

        public LightweightAddOnInstaller()
            : this(true)
        {
        }

        public LightweightAddOnInstaller(bool updatingStatus)
            : base(updatingStatus)
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives &lt;client folder&gt;\AddOns\&lt;Namespace&gt;\&lt;Name&gt;. Namespace comes from
        /// the .ard file, so GetExtensionModel must have run first; the method is virtual so a
        /// subclass can place files elsewhere.
        /// </summary>
        protected virtual string GetAddOnInstallationPath(Extension extension)
        {
            string path = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath_OD());
            path = Path.Combine(path, "AddOns");
            path = Path.Combine(path, extension.Namespace);
            path = Path.Combine(path, extension.Name);
            return path;
        }
        #endregion

        #region Overrided Methods

        protected override string InstallInternal(Extension extension)
        {
            string sourcePath = string.Empty;
            // Only a schema version that is empty, or for which compareVersion against "3.0"
            // returns zero or more, gets a source folder; for others sourcePath stays empty and
            // nothing is copied below. Example: on a 64-bit client with X64ExecutableDir "x64",
            // sourcePath becomes "x64". Any bitness other than 32 selects the x64 folder.
            if (extension.SchemaVersion == "" || 0 <= Tool.Version.VersionUtility.compareVersion(extension.SchemaVersion, "3.0"))
            {
                sourcePath = OData.ClientBitness == 32 ? extension.ExecutableDir : extension.X64ExecutableDir;
            }

            // this is for compatibility, when the platform of the extension is "unknown", 
            // we need to detect it from the PE information.
            if (extension.ExtensionPlatform == ExtensionPlatform.Unknown)
            {
                string path;
                if(string.IsNullOrEmpty(extension.ExecutableDir))
                {
                    path = Path.Combine(extension.Path, extension.ExecutableFile);
                }
                else
                {
                    path = Path.Combine(extension.Path, extension.ExecutableDir, extension.ExecutableFile);
                }

                string platform = PEParser.GetBinaryPlatform(path);
                extension.ExtensionPlatform = ExtensionPlatforms.Parse(platform);
                if (extension.ExtensionPlatform == ExtensionPlatform.Unknown)
                {
                    logger.Info(InstallationStatus.PlatformMismatched.ToString());
                    // The message must be exactly the status name, because
                    // ExtensionInstaller.Install matches on it to report PlatformMismatched
                    // instead of InstallationFailed.
                    throw new Exception(InstallationStatus.PlatformMismatched.ToString());
                }

                // The detected platform is sent to OData and kept on the Extension, where
                // CreateAddOn later records it in the registration.
                OData.updateExtensionPlatform(extension.ID, extension.ExtensionPlatform);
            }

            if (!ExtensionPlatforms.IsPlatformMatched(extension.ExtensionPlatform, OData.ClientBitness))
            {
                logger.Info(InstallationStatus.PlatformMismatched.ToString());
                throw new Exception(InstallationStatus.PlatformMismatched.ToString());
            }

            string installPath = GetAddOnInstallationPath(extension);

            if (sourcePath != string.Empty)
            {
                // The folder is copied under the same relative name, for example <Path>\x64 to
                // <installPath>\x64. The file <Path>\<Name>.ard goes to the root of installPath,
                // where LightweightUninstaller later looks for an .ard file.
                DirectoryUtils.CopyFolder(Path.Combine(extension.Path, sourcePath), Path.Combine(installPath, sourcePath));
                DirectoryUtils.CopyFile(Path.Combine(extension.Path, extension.Name + ".ard"), installPath);
            }

            string commonFolder = GetCommonFolderPath(extension);

            // Register files
            try
            {
                RegisterFiles(extension, installPath, commonFolder);
            }
            catch (Exception exp)
            {
                logger.Error("Registering files failed");
                logger.Error(exp.ToString());
                throw;
            }

            return installPath;
        }

        private void RegisterFiles(Extension extension, string installationPath, string commonFolderPath)
        {
            foreach (Tool.Model.FileInfo file in GetExtensionModel(extension).InstallationFiles)
            {
                // A shared file without actions is copied to the Common folder every time, without
                // the version check below.
                if (file.IsShared
                    && file.Actions.Count <= 0)
                {
                    DirectoryUtils.CopyFile(Path.Combine(installationPath, file.FileName), commonFolderPath);
                    continue;
                }

                foreach (string action in file.Actions)
                {
                    // isShared decides only whether to copy; the registration folder chosen below
                    // still follows file.IsShared.
                    bool isShared = file.IsShared;
                    if (file.IsShared
                        && File.Exists(Path.Combine(commonFolderPath, file.FileName)))
                    {
                        FileVersionInfo existingFileInfo = FileVersionInfo.GetVersionInfo(Path.Combine(commonFolderPath, file.FileName));
                        string existingVersion = existingFileInfo.FileVersion;

                        FileVersionInfo newFileInfo = FileVersionInfo.GetVersionInfo(Path.Combine(installationPath, file.FileName));
                        string currentVersion = newFileInfo.FileVersion;
                        // The new copy replaces the common one only when its FileVersion is
                        // strictly higher, for example 2.1 over 2.0.5; a null version on the new
                        // file counts as lower. Because this runs once per action, a shared file
                        // with two actions is copied on the first pass and then skipped as equal
                        // on the second.
                        if (compareVersion(currentVersion, existingVersion) <= 0)
                        {
                            isShared = false;
                        }
                    }

                    if (isShared)
                    {
                        DirectoryUtils.CopyFile(Path.Combine(installationPath, file.FileName), commonFolderPath);
                    }

                    // Shared files are always registered from the Common folder, even when the
                    // existing copy with an equal or newer version was kept.
                    string folder = file.IsShared ? commonFolderPath : installationPath;

                    if (string.Equals(action, "Register32bit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegisterCom(Path.Combine(folder, file.FileName), false);
                    }
                    else if (string.Equals(action, "Register64bit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegisterCom(Path.Combine(folder, file.FileName), true);
                    }
                }
            }
        }

        /// <summary>
        /// Compares dotted version strings numerically part by part and returns -1, 0 or 1. Null
        /// sorts below any string, two nulls throw ArgumentException, and an empty string sorts
        /// below any non-empty one. Missing trailing parts count as zero, so "1.2" equals "1.2.0"
        /// but is below "1.2.1", and "1.10" is above "1.9". A part that is not a whole number makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private int compareVersion(string v1, string v2)
        {
            if (v1 == null && v2 != null)
            {
                return -1;
            }
            else if (v1 != null && v2 == null)
            {
                return 1;
            }
            else if (v1 == null && v2 == null)
            {
                throw new ArgumentException("Two compared versions cannot be both null");
            }

            if (v1.Length == 0 && v2.Length == 0)
            {
                return 0;
            }
            else if (v1.Length > 0 && v2.Length == 0)
            {
                return 1;
            }
            else if (v1.Length == 0 && v2.Length > 0)
            {
                return -1;
            }

            char separator = '.';
            string[] sv1 = v1.Split(separator);
            string[] sv2 = v2.Split(separator);

            int i = 0, n1 = sv1.Length, n2 = sv2.Length;
            do
            {
                if (i < n1 && i < n2)
                {
                    int v3 = Convert.ToInt32(sv1[i]);
                    int v4 = Convert.ToInt32(sv2[i]);
                    if (v3 != v4)
                    {
                        if (v3 > v4)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
                else if (i >= n1 && i >= n2)
                {
                    return 0;
                }
                else if (i >= n1)
                {
                    int v5 = Convert.ToInt32(sv2[i]);
                    if (v5 != 0)
                    {
                        return -1;
                    }
                }
                else if (i >= n2)
                {
                    int v6 = Convert.ToInt32(sv1[i]);
                    if (v6 != 0)
                    {
                        return 1;
                    }
                }
                i++;
            } while (true);
        }

        /// <summary>
        /// Runs regsvr32 silently on the file and waits for it to finish. A non-zero exit code
        /// throws, which makes RegisterFiles, and so the whole installation, fail. For a 32-bit
        /// registration while Settings.Is64BitOperatingSystem() is true, the SysWOW64 copy of
        /// regsvr32 is used; otherwise the system32 copy is used.
        /// </summary>
        public static void RegisterCom(string filePath, bool is64Bit)
        {
            logger.Info("Registering " + filePath);

            // system32
            string bit = Environment.GetEnvironmentVariable("WINDIR");
            string sub;
            if (!is64Bit && Settings.Is64BitOperatingSystem())
            {
                sub = "SysWOW64";
            }
            else
            {
                sub = "system32";
            }
            bit = Path.Combine(bit, sub);

            // concatenate path with file name
            bit = Path.Combine(bit, "regsvr32.exe");

            ProcessStartInfo processInfo = new ProcessStartInfo(bit, "/s \"" + filePath + "\"");
            processInfo.UseShellExecute = false;
            using (Process process = new Process())
            {
                process.StartInfo = processInfo;
                process.Start();
                process.WaitForExit();
                
                if (process.ExitCode == 0)
                {
                    logger.Info("Register COM successfully.");
                }
                else
                {
                    logger.Warn("Register COM failed.");
                    throw new Exception("Failed to register COM, exit code " + process.ExitCode);
                }
            }
        }

        #endregion
    }
}
