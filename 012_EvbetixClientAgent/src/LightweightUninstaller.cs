/*
 * Uninstalls a lightweight add-on from its installation folder. It unregisters the COM files
 * listed in the folder's .ard file, then deletes the folder through
 * DirectoryUtils.DeleteDirectoryTransacted. Unregistration results are only logged, so a failing
 * regsvr32 never stops the deletion.
 */
using System;
using Evbetix.ClientAgent.Model;
using System.IO;
using System.Diagnostics;
using Tool.Parser;

namespace Evbetix.ClientAgent
{
    class LightweightUninstaller : ExtensionUninstaller
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        public LightweightUninstaller()
            : this(true)
        {
        }

        public LightweightUninstaller(bool updatingStatus)
            : base(updatingStatus)
        {
        }

        protected override void UninstallInternal(Model.InstalledAddOn addon)
        {
            Tool.Model.Extension ext = Parse(addon.Path);

            // With no folder or no .ard file, nothing is unregistered and only the deletion runs.
            if (ext != null)
            {
                foreach (Tool.Model.FileInfo file in ext.UninstallationFiles)
                {
                    string path = Path.Combine(addon.Path, file.FileName);
                    foreach (string action in file.Actions)
                    {
                        if (string.Equals(action, "Unregister32bit", StringComparison.InvariantCultureIgnoreCase))
                        {
                            UnregisterCom(path, false);
                        }
                        else if (string.Equals(action, "Unregister64bit", StringComparison.InvariantCultureIgnoreCase))
                        {
                            UnregisterCom(path, true);
                        }
                    }
                }
            }

            // An exception from parsing or from the deletion goes up to
            // ExtensionUninstaller.Uninstall, which reports UninstallationFailed or rethrows.
            DirectoryUtils.DeleteDirectoryTransacted(addon.Path);
        }

        public static void UnregisterCom(string fileName, bool is64Bit)
        {
            string bit = Environment.GetEnvironmentVariable("WINDIR");
            // Uses the same folder choice as RegisterCom: SysWOW64 for 32-bit files while
            // Settings.Is64BitOperatingSystem() is true, system32 otherwise.
            string sub = (!is64Bit && Settings.Is64BitOperatingSystem()) ? "SysWOW64" : "system32";
            bit = Path.Combine(bit, sub);

            // concatenate path with file name
            bit = Path.Combine(bit, "regsvr32.exe");
            ProcessStartInfo processInfo = new ProcessStartInfo(bit, "/s /u \"" + fileName + "\"");
            processInfo.UseShellExecute = false;
            using (Process process = new Process())
            {
                process.StartInfo = processInfo;
                logger.Info("Unregistering \"" + fileName + "\"" + (is64Bit ? " (64 bit)" : " (32 bit)"));
                process.Start();
                process.WaitForExit();
                // Unlike in RegisterCom, a non-zero exit code is only logged and never thrown.
                logger.Info("Unregistering " + (process.ExitCode == 0 ? "succeeded" : "failed"));
            }
        }

        private Tool.Model.Extension Parse(string addOnPath)
        {
            if (Directory.Exists(addOnPath))
            {
                // Get ard file
                string[] ardFiles = Directory.GetFiles(addOnPath, "*.ard");
                // Only the first .ard file at the top level of the folder is read, such as the
                // <Name>.ard copy that LightweightAddOnInstaller places there.
                if (ardFiles.Length > 0)
                {
                    string ardFile = ardFiles[0];
                    // ArdParser is used here whatever the schema version, whereas the installer
                    // picks NewArdParser for newer schemas. Parser exceptions are not caught here.
                    ArdParser ardParser = new ArdParser();

                    // We have to make sure the add-on uninstallation can be successfully performed, no matter of dependencies
                    Tool.Model.Extension ext = ardParser.parse(ardFile, true);
                    return ext;
                }
            }

            return null;
        }
    }
}
