// Stand-in for the Service Layer (SAML service provider at /ssob1s), its identity provider (/idp) and the landscape server (/sld), on 127.0.0.1 only.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml;

namespace ServiceLayerStandIn
{
    public class Server
    {
        const string SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        const string SAMLP = "urn:oasis:names:tc:SAML:2.0:protocol";
        const string SAML = "urn:oasis:names:tc:SAML:2.0:assertion";
        const string ECP = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:ecp";
        const string PAOS = "urn:liberty:paos:2003-08";
        const string SUCCESS = "urn:oasis:names:tc:SAML:2.0:status:Success";
        const string ROUTE = ".node1";

        class SpSession { public string RequestId, User; public Company Company; }
        class Assertion { public string User, InResponseTo; }

        readonly Settings settings;
        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        /// <summary>
        /// These tables only grow, apart from an assertion that is removed once consumed, and no
        /// session here ever expires, unlike the sessions of a SAML identity provider or service
        /// provider, which time out.
        /// </summary>
        readonly Dictionary<string, User> idpSessions = new Dictionary<string, User>();
        readonly Dictionary<string, Assertion> issued = new Dictionary<string, Assertion>();
        readonly Dictionary<string, SpSession> spSessions = new Dictionary<string, SpSession>();
        /// <summary>B1SESSION id to user, company and language of the Service Layer session</summary>
        public readonly Dictionary<string, Tuple<string, Company, int>> B1Sessions = new Dictionary<string, Tuple<string, Company, int>>();
        string baseUrl;

        public Server(Settings settings) { this.settings = settings; }

        /// <summary>starts listening; returns the base address http://127.0.0.1:port</summary>
        public string Start()
        {
            int port = settings.Port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            baseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            listener.BeginGetContext(OnContext, null);
            return baseUrl;
        }

        public void Stop() { listener.Close(); }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); } catch { return; }
            listener.BeginGetContext(OnContext, null);
            var res = ctx.Response;
            try
            {
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                lock (sync) Handle(ctx.Request, body, res);
            }
            catch (Exception e) { Answer(res, 400, "text/plain", e.Message); }
        }

        void Handle(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            var path = req.Url.AbsolutePath;
            // Only POST is answered, so even the first ECP request must be a POST, whereas the
            // SAML ECP profile lets a client open the service provider with an ordinary GET.
            if (req.HttpMethod != "POST") { Answer(res, 405, "text/plain", "POST only"); return; }
            if (path == "/idp/logon") Logon(body, res);
            else if (path == "/idp/saml2/sso") SingleSignOn(req, body, res);
            else if (path == "/ssob1s" || path == "/ssob1s/")
            {
                if (req.Headers["PAOS"] != null) StartSignOn(req, res);
                else SetLanguage(req, res);
            }
            else if (path == "/ssob1s/saml2/sp/acs") Consume(req, body, res);
            else if (path == "/ssob1s/saml2/sp/choose_company") ChooseCompany(req, body, res);
            else if (path == "/sld/ServiceUnit") ServiceUnitAddresses(req, body, res);
            else Answer(res, 404, "text/plain", "not found");
        }

        /// <summary>the identity provider's own sign-on: form user, password; a session cookie JSESSIONID when they match</summary>
        void Logon(string body, HttpListenerResponse res)
        {
            var form = HttpUtility.ParseQueryString(body);
            var user = settings.Users.FirstOrDefault(u => u.Name == form["user"] && u.Password == form["password"]);
            if (user == null) { Answer(res, 401, "text/plain", "wrong user or password"); return; }
            var id = NewId();
            idpSessions[id] = user;
            res.AppendHeader("Set-Cookie", "JSESSIONID=" + id);
            Answer(res, 200, "text/plain", "signed on");
        }

        /// <summary>step 1: an ECP client gets a PAOS request with the SAML AuthnRequest naming the identity provider</summary>
        void StartSignOn(HttpListenerRequest req, HttpListenerResponse res)
        {
            // Only the Accept header is checked; the PAOS header only has to be present, and its
            // content is not read, where the ECP profile requires it to name the PAOS version and
            // the ECP service.
            if ((req.AcceptTypes ?? new string[0]).All(a => !a.StartsWith("application/vnd.paos+xml")))
            { Answer(res, 400, "text/plain", "no PAOS client"); return; }
            var session = new SpSession { RequestId = "_" + NewId() };
            var id = NewId();
            spSessions[id] = session;
            string acs = baseUrl + "/ssob1s/saml2/sp/acs";
            res.AppendHeader("Set-Cookie", "JSESSIONID=" + id);
            res.AppendHeader("Set-Cookie", "ROUTEID=" + ROUTE);
            Answer(res, 200, "application/vnd.paos+xml",
                "<soap-env:Envelope xmlns:soap-env=\"" + SOAP + "\"><soap-env:Header>" +
                "<paos:Request xmlns:paos=\"" + PAOS + "\" responseConsumerURL=\"" + acs + "\" service=\"" + ECP + "\"/>" +
                "</soap-env:Header><soap-env:Body>" +
                "<ns4:AuthnRequest xmlns:ns4=\"" + SAMLP + "\" xmlns:ns2=\"" + SAML + "\" ID=\"" + session.RequestId + "\" Version=\"2.0\" IssueInstant=\"" + Now() +
                "\" AssertionConsumerServiceURL=\"" + acs + "\"><ns2:Issuer>" + baseUrl + "/ssob1s</ns2:Issuer>" +
                "<ns4:Scoping><ns4:IDPList><ns4:IDPEntry ProviderID=\"" + baseUrl + "/idp\" Loc=\"" + baseUrl + "/idp/saml2/sso\"/></ns4:IDPList></ns4:Scoping>" +
                "</ns4:AuthnRequest></soap-env:Body></soap-env:Envelope>");
        }

        /// <summary>step 2: the identity provider answers the AuthnRequest of a signed-on user with an assertion for the service provider</summary>
        void SingleSignOn(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            var cookie = req.Cookies["JSESSIONID"];
            User user;
            if (cookie == null || !idpSessions.TryGetValue(cookie.Value, out user)) { Answer(res, 401, "text/plain", "not signed on"); return; }
            var doc = new XmlDocument();
            doc.LoadXml(body);
            var request = (XmlElement)doc.GetElementsByTagName("AuthnRequest", SAMLP)[0];
            if (request == null) { Answer(res, 400, "text/plain", "no AuthnRequest"); return; }
            string acs = request.GetAttribute("AssertionConsumerServiceURL"), assertionId = "_" + NewId();
            // The assertion is remembered here instead of being signed: Consume accepts it by
            // finding its ID in this table, where a SAML service provider checks the identity
            // provider's signature on it.
            issued[assertionId] = new Assertion { User = user.Name, InResponseTo = request.GetAttribute("ID") };
            // The assertion holds only an issuer and a NameID, without the Conditions,
            // AuthnStatement and bearer SubjectConfirmation that the SAML single sign-on profiles
            // require.
            Answer(res, 200, "text/xml",
                "<soap-env:Envelope xmlns:soap-env=\"" + SOAP + "\"><soap-env:Header>" +
                "<ecp:Response xmlns:ecp=\"" + ECP + "\" AssertionConsumerServiceURL=\"" + acs + "\"/></soap-env:Header><soap-env:Body>" +
                "<ns4:Response xmlns:ns4=\"" + SAMLP + "\" xmlns:ns2=\"" + SAML + "\" ID=\"_" + NewId() + "\" Version=\"2.0\" IssueInstant=\"" + Now() +
                "\" Destination=\"" + acs + "\" InResponseTo=\"" + request.GetAttribute("ID") + "\"><ns2:Issuer>" + baseUrl + "/idp</ns2:Issuer>" +
                "<ns4:Status><ns4:StatusCode Value=\"" + SUCCESS + "\"/></ns4:Status>" +
                "<ns2:Assertion ID=\"" + assertionId + "\" Version=\"2.0\" IssueInstant=\"" + Now() + "\"><ns2:Issuer>" + baseUrl + "/idp</ns2:Issuer>" +
                "<ns2:Subject><ns2:NameID>" + SecurityElement(user.Name) + "</ns2:NameID></ns2:Subject></ns2:Assertion>" +
                "</ns4:Response></soap-env:Body></soap-env:Envelope>");
        }

        /// <summary>step 3: the service provider takes an assertion that its identity provider issued for this session's request, once</summary>
        void Consume(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            var session = SpSessionOf(req);
            if (session == null) { Answer(res, 401, "text/plain", "no session"); return; }
            var doc = new XmlDocument();
            doc.LoadXml(body);
            var response = (XmlElement)doc.GetElementsByTagName("Response", SAMLP)[0];
            var assertion = (XmlElement)doc.GetElementsByTagName("Assertion", SAML)[0];
            var status = (XmlElement)doc.GetElementsByTagName("StatusCode", SAMLP)[0];
            Assertion a;
            if (response == null || assertion == null || status == null || status.GetAttribute("Value") != SUCCESS
                || !issued.TryGetValue(assertion.GetAttribute("ID"), out a) || a.InResponseTo != session.RequestId
                || response.GetAttribute("InResponseTo") != session.RequestId)
            { Answer(res, 403, "text/plain", "assertion refused"); return; }
            issued.Remove(assertion.GetAttribute("ID"));
            session.User = a.User;
            Answer(res, 200, "text/plain", "signed on as " + a.User);
        }

        /// <summary>step 4: the signed-on user opens a company database that is his, with his user code there</summary>
        void ChooseCompany(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            var session = SpSessionOf(req);
            if (session == null || session.User == null) { Answer(res, 401, "text/plain", "not signed on"); return; }
            var form = HttpUtility.ParseQueryString(body);
            var company = settings.Users.First(u => u.Name == session.User).Companies.FirstOrDefault(c =>
                c.Server == form["dbserver_name"] && c.Database == form["company_database_name"] && c.UserCode == form["evbetix_user_code"]);
            if (company == null) { Answer(res, 403, "text/plain", "company refused"); return; }
            session.Company = company;
            res.RedirectLocation = baseUrl + "/ssob1s";
            Answer(res, 302, "text/plain", "");
        }

        /// <summary>step 5: the language is set and the Service Layer session begins: cookie B1SESSION</summary>
        void SetLanguage(HttpListenerRequest req, HttpListenerResponse res)
        {
            var session = SpSessionOf(req);
            int language;
            if (session == null || session.Company == null) { Answer(res, 401, "text/plain", "no company chosen"); return; }
            if (!int.TryParse(req.Headers["Language"], out language)) { Answer(res, 400, "text/plain", "no language"); return; }
            var id = NewId();
            B1Sessions[id] = Tuple.Create(session.Company.UserCode, session.Company, language);
            res.AppendHeader("Set-Cookie", "B1SESSION=" + id);
            Answer(res, 200, "text/plain", "");
        }

        /// <summary>the landscape server: a signed-on user asks for a service unit's addresses</summary>
        void ServiceUnitAddresses(HttpListenerRequest req, string body, HttpListenerResponse res)
        {
            var cookie = req.Cookies["JSESSIONID"];
            if (cookie == null || !idpSessions.ContainsKey(cookie.Value)) { Answer(res, 401, "text/plain", "not signed on"); return; }
            var ask = JObject.Parse(body);
            var unit = settings.ServiceUnits.FirstOrDefault(u => u.Name == (string)ask["Name"] && u.UnitType == (string)ask["UnitType"]);
            if (unit == null) { Answer(res, 404, "text/plain", "no such service unit"); return; }
            Answer(res, 200, "application/json", JObject.FromObject(unit).ToString());
        }

        SpSession SpSessionOf(HttpListenerRequest req)
        {
            var cookie = req.Cookies["JSESSIONID"];
            SpSession s;
            return cookie != null && spSessions.TryGetValue(cookie.Value, out s) ? s : null;
        }

        static string NewId() { return Guid.NewGuid().ToString("N"); }
        static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"); }
        static string SecurityElement(string s) { return System.Security.SecurityElement.Escape(s); }

        static void Answer(HttpListenerResponse res, int status, string type, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
