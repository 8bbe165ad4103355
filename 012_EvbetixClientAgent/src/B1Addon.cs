/*
 * Carries out the agent's add-on operations and reports each as a number. Installers and
 * uninstallers run as child processes that are waited for, and their exit code is returned, or -1
 * when they cannot be started. Copying the uninstaller and writing the install or registration
 * file return 0 on success, or 1 after logging the error. Both file writes hold
 * UpdateDaemon.SynchronizedRoot, the lock WriteLocalMachineConfig also takes, so writers under
 * that lock never interleave.
 */
using System;
using System.IO;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// The client's add-ons: runs their installers and uninstallers and writes the add-on files beside the client.
    /// </summary>
    public class B1Addon : ClientComponent
    {
        public override string ComponentName
        {
            get { return "B1Addon"; }
        }

        public int Install(string installerPath, string installerParameters)
        {
            logger.Info("Installing add-on with " + installerPath);
            return RunProgram(installerPath, installerParameters);
        }

        public int Uninstall(string uninstallerPath, string uninstallerParameters)
        {
            logger.Info("Uninstalling add-on with " + uninstallerPath);
            return RunProgram(uninstallerPath, uninstallerParameters);
        }

        /// <summary>
        /// The destination's folder is created first, because the copy fails without it; an
        /// existing destination file is overwritten.
        /// </summary>
        public int DeployAddonUninstaller(string sourceFile, string destFile)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                File.Copy(sourceFile, destFile, true);
                return 0;
            }
            catch (Exception e)
            {
                logger.Error("DeployAddonUninstaller: " + e.Message);
                return 1;
            }
        }

        public int WriteAddOnsInstallFile(string content, int b1ClientProcessID)
        {
            return Write(ExtensionRegistration.InstallingRegFile, content, b1ClientProcessID);
        }

        public int WriteAddOnsRegistrationFile(string content, int b1ClientProcessID)
        {
            return Write(ExtensionRegistration.InstalledRegFile, content, b1ClientProcessID);
        }

        /// <summary>
        /// The client process ID is only logged; it does not choose the file or change what is
        /// written.
        /// </summary>
        private static int Write(string path, string content, int b1ClientProcessID)
        {
            try
            {
                lock (UpdateDaemon.SynchronizedRoot)
                {
                    WriteFile(path, content);
                }
                logger.Info(string.Format("Wrote {0} for client process {1}.", path, b1ClientProcessID));
                return 0;
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Failed to write {0}: {1}", path, e.Message));
                return 1;
            }
        }
    }
}
