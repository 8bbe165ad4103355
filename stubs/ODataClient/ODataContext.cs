// Stand-in for the OData client library: calls service operations of an OData service over HTTP.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ODataClient
{
    /// <summary>
    /// A service operation is called as GET {service}/{Name}?{parameter}={literal}&amp;... with JSON answers
    /// {"d": value}; numbers go as they are, strings as quoted literals ('it''s').
    /// </summary>
    public class ODataContext
    {
        private readonly Uri serviceUri;
        private readonly string version;
        private bool initialized;

        public ODataContext(Uri serviceUri, string version)
        {
            this.serviceUri = serviceUri;
            this.version = version;
        }

        public void Initialize()
        {
            if (serviceUri == null)
            {
                throw new ODataException("No service address is set.");
            }
            initialized = true;
        }

        public ODataCall Call(string operation)
        {
            return new ODataCall(this, operation);
        }

        internal ODataObject Get(string operation, string query)
        {
            if (!initialized)
            {
                throw new ODataException("The context is not initialized.");
            }

            string url = serviceUri.AbsoluteUri.TrimEnd('/') + "/" + operation + (query.Length > 0 ? "?" + query : "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Accept = "application/json";
            request.Headers["DataServiceVersion"] = version;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    JToken body = JToken.Parse(reader.ReadToEnd());
                    return new ODataObject(body["d"]);
                }
            }
            catch (WebException e)
            {
                string detail = e.Message;
                if (e.Response != null)
                {
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                    {
                        detail += ": " + reader.ReadToEnd();
                    }
                }
                throw new ODataException(operation + " failed: " + detail, e);
            }
        }
    }
}
