/*
 * Decodes a process id and three Base64 strings (path, leaf, value) in the constructor, then Do
 * passes them to B1Client.WriteLocalMachineConfig and maps its boolean outcome to Result 0 or 1
 * with a matching Description.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evbetix.ClientAgent;

namespace Evbetix.ClientAgent
{
	public class WriteB1ConfigFileOperation : SynchronousUpdateOperation
	{
        private int m_B1ClientProcessID;
        private string m_path;
        private string m_leaf;
        private string m_val;

        public WriteB1ConfigFileOperation(List<string> parameters)
        {
            //convert base64 string back to encoding string
            try
            {
                m_B1ClientProcessID = Convert.ToInt32(parameters[0], 10);

                byte[] B64path = Convert.FromBase64String(parameters[1]);
                // Base64 bytes are read as UTF-16 little-endian, e.g. QQA= gives bytes 41 00,
                // which decode to A.
                m_path = System.Text.Encoding.Unicode.GetString(B64path);

                byte[] B64leaf = Convert.FromBase64String(parameters[2]);
                m_leaf = System.Text.Encoding.Unicode.GetString(B64leaf);

                byte[] B64val = Convert.FromBase64String(parameters[3]);
                m_val = System.Text.Encoding.Unicode.GetString(B64val);
            }
            catch
            {
                // Any failure here, including a non-numeric process id, logs this same message and
                // is rethrown, so no operation is constructed.
                LogManager.Instance.GetLogger().Error("WriteB1ConfigFileOperation: Exception in decoding base64 string.");
                throw;
            }
        }

        protected override void Do()
        {
            bool bSuccess = B1Client.WriteLocalMachineConfig(m_B1ClientProcessID, m_path, m_leaf, m_val);
            Result = (bSuccess) ? 0 : 1;
            Description = (bSuccess) ? "Write to xml file successfully" : "Failed to write to xml file";
        }
    }
}
