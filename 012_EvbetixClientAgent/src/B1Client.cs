using System;
using System.IO;
using System.Xml;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// The client program on this machine. Its place is the setting EVBETIX_B1CLIENT_PATH (the full path of
    /// its executable); without it, Client/B1Client.exe beside the agent.
    /// </summary>
    public class B1Client : ClientComponent
    {
        public const string ClientPathVariable = "EVBETIX_B1CLIENT_PATH";
        public const string LocalMachineConfigFile = "LocalMachineConfig.xml";

        public override string ComponentName
        {
            get { return "B1Client"; }
        }

        public static string GetB1ClientInstalledFullPath_OD()
        {
            string path = Environment.GetEnvironmentVariable(ClientPathVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Client", "B1Client.exe");
            }
            return path;
        }

        /// <summary>
        /// Runs the client's installer once the request is verified; returns its exit code, or 300 when
        /// verification fails.
        /// </summary>
        public int Upgrade(string installerPath, int b1ClientProcessID, UInt64 verificationCode)
        {
            if (!Verify(installerPath, b1ClientProcessID, verificationCode, '\\'))
            {
                return 300;
            }

            logger.Info("Upgrading the client with " + installerPath);
            return RunProgram(installerPath, string.Empty);
        }

        /// <summary>
        /// Sets the value of the element leaf below the element path (names separated by '/' or '\', the first
        /// being the root) in the local machine configuration beside the client. Missing elements are created.
        /// </summary>
        public static bool WriteLocalMachineConfig(int b1ClientProcessID, string path, string leaf, string val)
        {
            try
            {
                string file = Path.Combine(Path.GetDirectoryName(GetB1ClientInstalledFullPath_OD()), LocalMachineConfigFile);
                string[] names = path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                XmlDocument doc = new XmlDocument();
                lock (UpdateDaemon.SynchronizedRoot)
                {
                    if (File.Exists(file))
                    {
                        doc.Load(file);
                    }
                    else
                    {
                        doc.AppendChild(doc.CreateElement(names[0]));
                    }

                    XmlNode node = doc.DocumentElement;
                    if (node.Name != names[0])
                    {
                        throw new ArgumentException("The path does not start at the root element " + node.Name);
                    }
                    for (int i = 1; i <= names.Length; i++)
                    {
                        string name = i < names.Length ? names[i] : leaf;
                        node = node.SelectSingleNode(name) ?? node.AppendChild(doc.CreateElement(name));
                    }
                    node.InnerText = val;

                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    doc.Save(file);
                }
                logger.Info(string.Format("Set {0}/{1} in {2} for client process {3}.", path, leaf, file, b1ClientProcessID));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("WriteLocalMachineConfig: " + e.Message);
                return false;
            }
        }
    }
}
