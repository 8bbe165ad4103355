/*
 * The three public getters differ only in the JSON field they read from the same SLD call, so each
 * one costs a separate request. GetAddress posts the unit name and the subclass's UnitType, with
 * the caller's SLD session as the JSESSIONID cookie, and returns the named field. A non-OK status,
 * a missing field or any exception is logged and gives an empty string, never null.
 */
using log4net;
using Newtonsoft.Json.Linq;
using SAP.BusinessOne.WebBridge.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// asks the landscape server (SLD) for the addresses of a service unit
    /// </summary>
    abstract class AbstractSLDConnector : ISLDConnector
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string COOKIE_JSESSIONID = "JSESSIONID";

        /// <summary>
        /// kind of landscape: OP (on-premise) or OD (on-demand)
        /// </summary>
        protected abstract string UnitType { get; }

        public virtual string GetXAppServerAddress(string host, string sessionId, string serviceUnit)
        {
            return GetAddress(host, sessionId, serviceUnit, "XAppServer");
        }

        public virtual string GetAnalyticServerAddress(string host, string sessionId, string serviceUnit)
        {
            return GetAddress(host, sessionId, serviceUnit, "AnalyticServer");
        }

        public virtual string GetProxyServerAddress(string host, string sessionId, string serviceUnit)
        {
            return GetAddress(host, sessionId, serviceUnit, "ProxyServer");
        }

        /// <summary>
        /// POST {host}/sld/ServiceUnit {"Name", "UnitType"} in the SLD session; the answer holds the unit's addresses
        /// </summary>
        private string GetAddress(string host, string sessionId, string serviceUnit, string name)
        {
            try
            {
                var body = new JObject { { "Name", serviceUnit }, { "UnitType", UnitType } }.ToString();
                var cookies = new Dictionary<string, object>() { { COOKIE_JSESSIONID, sessionId } };
                // The remaining arguments send no extra headers and no credentials, accept JSON,
                // allow 100 seconds and do not follow redirects.
                HttpResult result = HttpBot.Post(TrimLastSlash(host) + "/sld/ServiceUnit", body, "application/json", null, cookies, null, null, "application/json", 100, false);
                // An unreachable SLD comes back from HttpBot as status 0, which lands here with
                // the error text logged.
                if (result.Status != HttpStatusCode.OK)
                {
                    log.ErrorFormat("Failed to get {0} of {1} from SLD: {2}", name, serviceUnit, result);
                    return string.Empty;
                }
                // The cast gives null when the field is absent or JSON null, which becomes the
                // empty string; a body that is not a JSON object throws and is caught below.
                var address = (string)JObject.Parse(result.Body)[name] ?? string.Empty;
                log.DebugFormat("The {0} of {1} is {2}", name, serviceUnit, address);
                return address;
            }
            catch (Exception e)
            {
                // Catches every exception, so the getters report any failure only as an empty
                // string.
                log.Error("Unexpected error occurred asking the SLD", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// drop the query or fragment and the last slash: "https://h:1/b1s/v1/?x" gives "https://h:1/b1s/v1"
        /// </summary>
        protected static string TrimSurfix(string host)
        {
            // Null passes through unchanged, and an empty string stays empty.
            if (host == null) return host;
            int end = host.IndexOfAny(new[] { '?', '#' });
            // Only the first '?' or '#' counts: "h/a/#f?q" is cut at '#' to "h/a/", and the slash
            // is then trimmed, giving "h/a".
            return TrimLastSlash(end < 0 ? host : host.Substring(0, end));
        }

        protected static string TrimLastSlash(string host)
        {
            // Removes one slash only, so "h//" gives "h/".
            if (host != null && host.EndsWith("/"))
                return host.Substring(0, host.Length - 1);
            return host;
        }
    }
}
