/*
 * Upgrades the B1 client in the background through the B1Client component. Unlike the add-on
 * operations, it takes three arguments: the installer path, the process ID and the verification
 * code. Prepare does no check and always accepts. The process ID and code go straight to the
 * component's Upgrade call on the worker thread, and its return code becomes Result.
 */
using System;
using System.Collections.Generic;
using Evbetix.ClientAgent;

namespace Evbetix.ClientAgent
{
	public class UpgradeB1ClientOperation : AsynchronousUpdateOperation
	{
        private string m_installerPath;
        private int m_B1ClientProcessID;
        private UInt64 m_verificationCode;
        private B1Client m_client;
        private static ILog logger = LogManager.Instance.GetLogger();

        public UpgradeB1ClientOperation(List<ClientComponent> components, List<string> parameters)
        {
            logger.Info("UpgradeB1ClientOperation::UpgradeB1ClientOperation()");

            foreach (ClientComponent component in components)
            {
                // The last component named B1Client wins. Without one, Do returns early without
                // setting Result.
                if (component.ComponentName == "B1Client")
                {
                    m_client = component as B1Client;
                }
            }

            try
            {
                m_installerPath = parameters[0];
                // The arguments sit at positions 1 and 2 here, not 2 and 3 as in the add-on
                // operations, because there is no installer-arguments string.
                m_B1ClientProcessID = Convert.ToInt32(parameters[1], 10);
                m_verificationCode = Convert.ToUInt64(parameters[2], 10);

                logger.Debug(
                    string.Format("UpgradeB1ClientOperation::UpgradeB1ClientOperation(): m_installerPath = {0}, m_B1ClientProcessID = {1},  m_verificationCode = {2}.",
                    m_installerPath, 
                    m_B1ClientProcessID,
                    m_verificationCode));
            }
            catch
            {
                LogManager.Instance.GetLogger().Error("UpgradeB1ClientOperation: Exception in converting parameters.");
                throw;
            }
        }

        public override bool Prepare()
        {
            return true;
        }

        protected override void Do()
        {
            logger.Info("UpgradeB1ClientOperation::Do()");

            if (m_client == null)
            {
                return;
            }

            // 0 selects the success text and any other code selects the failure text; both
            // outcomes are logged at debug level.
            Result = m_client.Upgrade(m_installerPath, m_B1ClientProcessID, m_verificationCode);
 	        Description = (Result == 0) ? "B1 Client upgraded successfully" : "B1 Client failed to upgrade";

            logger.Debug(
                    string.Format("UpgradeB1ClientOperation::Do(): Result = {0}, Description = {1}.",
                    Result,
                    Description));
        }
    }
}
