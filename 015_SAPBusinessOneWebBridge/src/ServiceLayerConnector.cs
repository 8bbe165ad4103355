/*
 * Logs in to the Service Layer through a five-step SAML exchange and returns the session cookie
 * string. The step 1 response supplies both the cookies reused in steps 3 to 5 and the identity
 * provider location. Step 2 sends the stripped envelope there, and its reply names the destination
 * for step 3. Steps 4 and 5 choose the company database and set the language, and the Set-Cookie
 * header from step 5 becomes the result. Every failure, thrown or not, returns an empty string.
 */
using log4net;
using SAP.BusinessOne.WebBridge.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Authentication;
using System.ComponentModel.Composition;
using Nancy.Security;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// Exported under IServiceLayerConnector; creating an instance runs the constructor, so its
    /// process-wide settings take effect at that point.
    /// </summary>
    [Export(typeof(IServiceLayerConnector))]
    class ServiceLayerConnector : ConnectorBase, IServiceLayerConnector
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string COOKIE_JSESSIONID = "JSESSIONID";
        private const string COOKIE_ROUTEID = "ROUTEID";
        private const string COOKIE_B1SESSION = "B1SESSION";
        public ServiceLayerConnector()
        {
            // ServicePointManager settings are static, so the callback, the protocol set and
            // Expect100Continue apply to every HTTP request in the process, not only to this
            // connector.
            ServicePointManager.ServerCertificateValidationCallback += MyRemoteCertificateValidationCallback;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;
        }

        /// <summary>
        /// login B1 Service Layer via SAML
        /// </summary>
        /// <param name="url"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="locale"></param>
        /// <param name="jsessionId"></param>
        /// <returns></returns>
        public string Login(string url, string server, string database, string username, int locale, string jsessionId)
        {
            ServicePointManager.ServerCertificateValidationCallback -= MyRemoteCertificateValidationCallback;
            // Removing the handler before adding it keeps repeated logins from stacking copies of
            // the same handler on the static callback.
            ServicePointManager.ServerCertificateValidationCallback += MyRemoteCertificateValidationCallback;
            Clean();
            try
            {
                //Step 1: Send B1SLayer /ssob1s/ requiest to get redirect URL
                int i = 0;
                int count = 3;
                var headers = new Dictionary<string, object>();
                headers.Add("PAOS", "ver='urn:liberty:paos:2003-08' ;'urn:oasis:names:tc:SAML:2.0:profiles:SSO:ecp'");
                HttpResult result = null;
                for (i = 0; i < count; i++)
                {
                    result = HttpBot.Post(url + "/ssob1s/", null, "application/x-www-form-urlencoded", headers, null, null, null, "application/vnd.paos+xml", 100, true);
                    if (result.Status == HttpStatusCode.OK) break;
                }
                if (i == count)
                {
                    log.ErrorFormat("Failed in B1 Service Layer SAML: {0}", result);
                    return string.Empty;
                }
                var cookies = new Dictionary<string, object>();
                // Cookies parsed by the HTTP layer are copied here; these, not jsessionId, are
                // sent with steps 3 to 5.
                foreach (var c in result.Cookies as IDictionary<string, object>)
                    cookies.Add(c.Key, c.Value);
                //Another failover path for retrieving cookies if not parsed normally
                if((result.Cookies as IDictionary<string, object>).Count == 0)
                {
                    foreach(var h in result.Headers as IDictionary<string, object>)
                    {
                        if(string.Equals(h.Key, "Set-Cookie", StringComparison.CurrentCultureIgnoreCase))
                        {
                            string headerValue = h.Value.ToString();
                            // Fallback parse: split on ';' and then on '=', keeping only pairs
                            // with exactly two parts. "JSESSIONID=a; Path=/; HttpOnly" yields
                            // JSESSIONID→a and Path→/ and drops HttpOnly, and a value containing
                            // '=' is dropped too. A repeated name makes Add throw, and the outer
                            // catch turns that into an empty result.
                            string[] cookie = headerValue.Split(';');
                            foreach(string cook in cookie)
                            {
                                string[] keyValue = cook.Trim().Split('=');
                                if (keyValue.Length == 2)
                                {
                                    cookies.Add(keyValue[0], keyValue[1]);
                                }
                            }
                        }
                    }
                }

                var body = result.Body;
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(body);
                System.Xml.XmlNodeList nlist = doc.GetElementsByTagName("ns4:IDPEntry");
                // GetElementsByTagName matches the prefixed name literally, so a response using
                // another prefix gives an empty list, nlist[0] is null, and the catch returns an
                // empty string.
                var redirectUri = nlist[0].Attributes["Loc"].Value;
                System.Xml.XmlNodeList nl = doc.GetElementsByTagName("soap-env:Header");
                // RemoveAll clears the header's children and attributes, and the whole envelope,
                // with that header left empty, becomes the step 2 body.
                nl[0].RemoveAll();
                var bodyToken = doc.DocumentElement.OuterXml;
                // Step 2 carries only the caller's jsessionId as a cookie, not the cookies from
                // step 1.
                var cookies1 = new Dictionary<string, object>() { { COOKIE_JSESSIONID, jsessionId } };
                string redirectResult = redirectUri;

                //Step 2: Send Redirect URL again. 
                result = HttpBot.Post(redirectResult, bodyToken, "text/xml", headers, cookies1, null, null, null, 100, true);
                if (result.Status != HttpStatusCode.OK)
                {
                    log.ErrorFormat("Failed in B1 Service Layer SAML: {0}", result);
                    return string.Empty;
                }
                doc.LoadXml(result.Body);            
                // Line breaks are stripped only from the string sent in step 3; doc itself keeps
                // the parsed response unchanged.
                var postResponse = doc.DocumentElement.OuterXml.Replace("\r\n", "");
                // The destination is found by position, as the first child of the root's second
                // child node, so a reply with a different element order ends in the catch.
                string redirectUri2 = doc.DocumentElement.ChildNodes[1].FirstChild.Attributes["Destination"].Value;

                //Step 3: Send resp back to B1 Service Layer
                result = null;
                for (i = 0; i < count; i++)
                {
                    // The step 1 cookies are sent back here, and the last argument is false in
                    // steps 3 to 5, whereas steps 1 and 2 pass true.
                    result = HttpBot.Post(redirectUri2, postResponse, "text/xml", headers, cookies, null, null, null, 100, false);
                    if (result.Status == HttpStatusCode.OK) break;
                }
                if (i == count)
                {
                    log.ErrorFormat("Failed in B1 Service Layer SAML: {0}", result);
                    return string.Empty;
                }

                //Step 4: Choose the target company database
                string chooseCompanyUrl = url + "/ssob1s" + "/saml2/sp/choose_company";
                // Each value is URL-encoded so that a space or '&' in a server, database or user
                // name cannot split the form fields.
                string chooseCompanyBody = String.Format("dbserver_name={0}&company_database_name={1}&evbetix_user_code={2}",
                                    Nancy.Helpers.HttpUtility.UrlEncode(server),
                                    Nancy.Helpers.HttpUtility.UrlEncode(database),
                                    Nancy.Helpers.HttpUtility.UrlEncode(username));
                result = null;
                for(i = 0; i < count; i++)
                {
                    result = HttpBot.Post(chooseCompanyUrl, chooseCompanyBody, "application/x-www-form-urlencoded", headers, cookies, null, null, null, 100, false);
                    // A 302 Redirect counts as success here, as does 200 OK.
                    if (result.Status == HttpStatusCode.OK || result.Status == HttpStatusCode.Redirect) break;
                }
                if (i == count)
                {
                    log.ErrorFormat("Failed to choose company ({0})", database);
                    return string.Empty;
                }

                //Step 5: Set default language for session.
                string setLanguageUrl = url + "/ssob1s";
                var setLanguageRequestBody = new Dictionary<string, object>();
                setLanguageRequestBody.Add("Language", locale);
                // The language dictionary goes in the argument position that held the header
                // dictionary in earlier steps, and the body is null.
                result = HttpBot.Post(setLanguageUrl, null, "text/plain;charset=UTF-8", setLanguageRequestBody, cookies, null, null, null, 100, false);

                // Accepts 200 OK or 303 See Other; the Set-Cookie header of this response is what
                // the method returns.
                if (result.Status != HttpStatusCode.OK && result.Status != HttpStatusCode.SeeOther)
                {

                    log.ErrorFormat("Failed in B1 Service Layer SAML: {0}", result);
                    return string.Empty;
                }

                string cookieString = string.Empty;
                foreach(var h in result.Headers as IDictionary<string, object>)
                {
                    // Unlike the step 1 fallback, this key match is case-sensitive. Matching
                    // values are joined with ';', so "B1SESSION=x" followed by "ROUTEID=.n1"
                    // becomes "B1SESSION=x;ROUTEID=.n1".
                    if(h.Key == "Set-Cookie")
                    {
                        if (string.IsNullOrEmpty(cookieString))
                        {
                            cookieString = h.Value.ToString();
                        }
                        else
                        {
                            if (!cookieString.EndsWith(";"))
                            {
                                cookieString += ";";
                            }
                            cookieString += h.Value.ToString();
                        }
                    }
                }

                //Failover
                //B1 SL will not give route info out when taking the first session
                //so need to replace the initial route.
                if (!string.IsNullOrEmpty(cookieString) && !cookieString.Contains(COOKIE_ROUTEID))
                {
                    if (!cookieString.EndsWith(";"))
                    {
                        cookieString += ";";
                    }
                    // When the final cookies lack a route, the step 1 ROUTEID is appended:
                    // "B1SESSION=x" with a step 1 route ".n0" becomes "B1SESSION=x;ROUTEID=.n0".
                    // Without a step 1 route, the string just ends in ';'.
                    if (cookies.ContainsKey(COOKIE_ROUTEID))
                    {
                        cookieString += "ROUTEID=" + cookies[COOKIE_ROUTEID];
                    }
                }

                if (string.IsNullOrEmpty(cookieString))
                {
                    log.ErrorFormat("Failed to login B1 Service Layer");
                    return string.Empty;
                }
                this.url = url;
                // url is stored and _timer enabled only once a cookie string exists, so a failed
                // login never reaches them.
                _timer.Enabled = true;
                return cookieString;
            }
            catch (Exception e)
            {
                // XML parse errors, missing nodes, null list items and duplicate cookie names all
                // land here and yield an empty string.
                log.Error("Unexpected error occurred during B1 Service Layer SAML:{0}", e);
            }
            return string.Empty;
        }
    }
}
