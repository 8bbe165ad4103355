/*
 * Uninstalls an add-on in the background through the B1Addon component, mirroring the install
 * operation. The arguments are the uninstaller path, the uninstaller arguments, the process ID and
 * the verification code, in that order. Prepare runs on the caller's thread and checks the
 * uninstaller path with Verify. A false result stops the daemon from starting the thread, and a
 * failed check leaves Result 300 for the reply.
 */
using System;
using System.Collections.Generic;
using Evbetix.ClientAgent;

namespace Evbetix.ClientAgent
{
	public class UninstallAddonOperation : AsynchronousUpdateOperation
	{
        private string m_uninstallerPath;
        private string m_uninstallerParameters;
        private int m_B1ClientProcessID;
        private UInt64 m_verificationCode;
        private B1Addon m_addon;

        public UninstallAddonOperation(List<ClientComponent> components, List<string> parameters)
        {
            foreach (ClientComponent component in components)
            {
                if (component.ComponentName == "B1Addon")
                {
                    m_addon = component as B1Addon;
                }
            }

            try
            {
                m_uninstallerPath = parameters[0];
                m_uninstallerParameters = parameters[1];
                // Parses in base 10. Bad text throws, is logged and is rethrown, so the daemon
                // gets no operation.
                m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
                m_verificationCode = Convert.ToUInt64(parameters[3], 10);
            }
            catch
            {
                LogManager.Instance.GetLogger().Error("UninstallAddonOperation: Exception in converting parameters.");
                throw;
            }
        }

        public override bool Prepare()
        {
            if (m_addon == null)
            {
                return false;
            }

            bool bVerified = m_addon.Verify(m_uninstallerPath, m_B1ClientProcessID, m_verificationCode, '\\');
            if (!bVerified)
            {
                Result = 300;
                Description = "Verification failed";
            }
            return bVerified;
        }

        protected override void Do()
        {
            if (m_addon == null)
            {
                return;
            }

            // Runs on the worker thread. CheckResult returns these values only after the operation
            // has moved to the finished list.
            Result = m_addon.Uninstall(m_uninstallerPath, m_uninstallerParameters);
 	        Description = (Result == 0) ? "B1 Addon uninstalled successfully" : "B1 Addon failed to uninstall";
        }
    }
}
