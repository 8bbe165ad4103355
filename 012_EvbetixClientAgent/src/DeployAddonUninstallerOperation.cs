/*
 * Copies an add-on uninstaller file synchronously, but only after the B1Addon component's Verify
 * check accepts the request. The constructor picks the component and parses four positional
 * arguments. Do verifies the source file against the given process ID and code, then asks the
 * component to copy the file and turns its return value into a description.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Evbetix.ClientAgent;

namespace Evbetix.ClientAgent
{
	public class DeployAddonUninstallerOperation : SynchronousUpdateOperation
	{
        private string m_sourceFile;
        private string m_destFile;
        private int m_B1ClientProcessID;
        private UInt64 m_verificationCode;
        private B1Addon m_addon;

        public DeployAddonUninstallerOperation(List<ClientComponent> components, List<string> parameters)
        {
            // If several components are named B1Addon, the last one wins. If none is, m_addon
            // stays null and Do returns without touching Result.
            foreach (ClientComponent component in components)
            {
                if (component.ComponentName == "B1Addon")
                {
                    m_addon = component as B1Addon;
                }
            }

            try
            {
                m_sourceFile = parameters[0];
                m_destFile = parameters[1];
                // Parses in base 10. Non-numeric or out-of-range text throws FormatException or
                // OverflowException, which is logged and rethrown, so no operation object is
                // created.
                m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
                m_verificationCode = Convert.ToUInt64(parameters[3], 10);
            }
            catch
            {
                LogManager.Instance.GetLogger().Error("DeployAddonUninstallerOperation: Exception in converting parameters.");
                throw;
            }
        }

        protected override void Do()
        {
            if (m_addon == null)
            {
                return;
            }

            bool bVerified = m_addon.Verify(m_sourceFile, m_B1ClientProcessID, m_verificationCode, '\\');
            if (!bVerified)
            {
                // Result 300 with "Verification failed" is the same pair the install and uninstall
                // operations report when Verify rejects them.
                Result = 300;
                Description = "Verification failed";
                return;
            }

            Result = m_addon.DeployAddonUninstaller(m_sourceFile, m_destFile);
            Description = (Result == 0) ? "File was copied successfully." : "Failed to copy file.";
        }
    }
}
