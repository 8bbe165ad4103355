// Stand-in for the landscape server (SLD): answers the agent's service operations from a JSON data file.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SLDServer
{
    /// <summary>
    /// Listens on 127.0.0.1 only. The data file holds {"Bitness": 32|64, "Extensions": [{"ID", "Name", "Vendor",
    /// "Version", "Path", "Platform", "SchemaVersion", "Type", "Status"}]}; the status and platform that the
    /// agent reports are written back to it and printed, one line each.
    /// </summary>
    public class SldServer
    {
        private readonly string dataFile;
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();

        public SldServer(string dataFile, int port)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int code = 200;
                string body;
                try
                {
                    string operation = context.Request.Url.Segments.Last().Trim('/');
                    body = new JObject(new JProperty("d", Answer(operation, context.Request.QueryString))).ToString();
                }
                catch (Exception e)
                {
                    code = e is ArgumentException ? 404 : 500;
                    body = new JObject(new JProperty("error", e.Message)).ToString();
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = code;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JToken Answer(string operation, NameValueCollection query)
        {
            lock (sync)
            {
                JObject data = JObject.Parse(File.ReadAllText(dataFile));
                JArray extensions = (JArray)data["Extensions"];
                switch (operation)
                {
                    // LogIn answers true for every request, whatever credentials it carries, and
                    // no other operation here asks for a prior LogIn, unlike the landscape server,
                    // which checks the credentials it is given.
                    case "LogIn":
                        return true;
                    case "GetDeployedExtensionsList":
                        return extensions;
                    case "GetEVBETIXClientBitness":
                        return data["Bitness"];
                    case "GetExtensionStatus":
                        return Find(extensions, query)["Status"];
                    case "GetExtensionInstallation":
                        string name = Literal(query["ExtensionName"]);
                        return new JArray(extensions.Where(e => (string)e["Name"] == name)
                            .Select(e => new JObject(new JProperty("ExtensionId", e["ID"]), new JProperty("Status", e["Status"]))));
                    case "UpdateExtensionInstallationStatus":
                        return Update(data, Find(extensions, query), "Status", Literal(query["Status"]), Literal(query["ServerName"]));
                    case "UpdateExtensionPlatform":
                        return Update(data, Find(extensions, query), "Platform", Literal(query["Platform"]), null);
                    default:
                        throw new ArgumentException("Unknown operation " + operation);
                }
            }
        }

        private JToken Update(JObject data, JObject extension, string property, string value, string host)
        {
            extension[property] = value;
            File.WriteAllText(dataFile, data.ToString());
            Console.WriteLine("Extension {0}: {1} = {2}{3}", extension["ID"], property, value, host == null ? "" : " (" + host + ")");
            return JValue.CreateNull();
        }

        private static JObject Find(JArray extensions, NameValueCollection query)
        {
            string id = Literal(query["ExtensionId"]);
            JObject extension = extensions.OfType<JObject>().FirstOrDefault(e => (string)e["ID"] == id);
            if (extension == null)
            {
                throw new ArgumentException("Unknown extension " + id);
            }
            return extension;
        }

        /// <summary>
        /// The value of a parameter literal: strings come quoted ('it''s'), numbers as they are.
        /// </summary>
        private static string Literal(string literal)
        {
            if (literal != null && literal.Length >= 2 && literal[0] == '\'' && literal[literal.Length - 1] == '\'')
            {
                return literal.Substring(1, literal.Length - 2).Replace("''", "'");
            }
            return literal;
        }
    }
}
