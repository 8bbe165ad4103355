/*
 * Writes add-on install content synchronously through the B1Addon component. The first argument is
 * Base64 of UTF-16 little-endian text and is decoded once in the constructor. Do hands the text,
 * together with the process ID from the second argument, to WriteAddOnsInstallFile and reports its
 * return code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evbetix.ClientAgent;

namespace Evbetix.ClientAgent
{
	public class WriteAddOnsInstallFileOperation : SynchronousUpdateOperation
	{
        private string m_content;
        private B1Addon m_addon;
        private int m_B1ClientProcessID;

        public WriteAddOnsInstallFileOperation(List<ClientComponent> components, List<string> parameters)
        {
            foreach (ClientComponent component in components)
            {
                if (component.ComponentName == "B1Addon")
                {
                    m_addon = component as B1Addon;
                }
            }

            //convert base64 string back to encoding string
            try
            {
                // Example: the text "A" arrives as "QQA=", which is the bytes 0x41 0x00, and
                // decodes back to "A". Bad Base64 or a bad ID throws, is logged and is rethrown.
                byte[] B64content = Convert.FromBase64String(parameters[0]);
                m_content = System.Text.Encoding.Unicode.GetString(B64content);
                m_B1ClientProcessID = Convert.ToInt32(parameters[1], 10);
            }
            catch
            {
                LogManager.Instance.GetLogger().Error("WriteAddOnsInstallFileOperation: Exception in decoding base64 string.");
                throw;
            }
        }
        
        protected override void Do()
        {
            if (m_addon == null)
            {
                return;
            }

            Result = m_addon.WriteAddOnsInstallFile(m_content, m_B1ClientProcessID);
            Description = (Result == 0) ? "Write to xml file successfully" : "Failed to write to xml file";
        }
    }
}
