/*
 * Checks the web bridge's service-layer and landscape connectors, found through MEF in the
 * connector assembly, against a local Server built from one user with one company and one
 * on-premise service unit. Each test gets a new server whose Start returns its base URL, and
 * Dispose stops it. SignOn posts form credentials to the identity endpoint and returns the
 * JSESSIONID cookie, or null when none is set; the connectors pass that session on to reach the
 * server.
 */
using SAP.BusinessOne.WebBridge;
using SAP.BusinessOne.WebBridge.Utils;
using ServiceLayerStandIn;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Xunit;

namespace Tests.WebBridge
{
    public class WebBridgeTests : IDisposable
    {
        readonly Server server;
        readonly string url;
        /// <summary>
        /// GetExportedValue requires exactly one export of the requested type in this catalog, so
        /// IServiceLayerConnector must have a single implementation there.
        /// </summary>
        readonly CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ISLDConnector).Assembly));

        public WebBridgeTests()
        {
            var user = new User { Name = "anna", Password = "s3cret" };
            user.Companies.Add(new Company { Server = "hana:30015", Database = "SBODEMO", UserCode = "manager" });
            var settings = new Settings();
            settings.Users.Add(user);
            // The unit's Name equals the company's Server value, the key the tests pass to the
            // connectors.
            settings.ServiceUnits.Add(new ServiceUnit { Name = "hana:30015", UnitType = "OP", XAppServer = "https://xapp:40000", AnalyticServer = "https://ana:43000", ProxyServer = "https://sl:50000/b1s/v1" });
            server = new Server(settings);
            url = server.Start();
        }

        public void Dispose() { server.Stop(); }

        string SignOn(string password)
        {
            var r = HttpBot.Post(url + "/idp/logon", "user=anna&password=" + password, "application/x-www-form-urlencoded", null, null, null, null, null, 10, false);
            object id;
            ((IDictionary<string, object>)r.Cookies).TryGetValue("JSESSIONID", out id);
            return (string)id;
        }

        [Fact]
        public void J37_Login_returns_session_cookie()
        {
            var cookie = container.GetExportedValue<IServiceLayerConnector>().Login(url, "hana:30015", "SBODEMO", "manager", 3, SignOn("s3cret"));
            var b1session = server.B1Sessions.Single();
            // The cookie joins the key of the server's only session with ROUTEID .node1.
            Assert.Equal("B1SESSION=" + b1session.Key + ";ROUTEID=.node1", cookie);
            // The fifth Login argument, 3, is recorded as the session's Item3.
            Assert.Equal(3, b1session.Value.Item3);
        }

        [Fact]
        public void J38_Landscape_addresses()
        {
            var session = SignOn("s3cret");
            // Keyed by class name because two ISLDConnector implementations are exported.
            var connectors = container.GetExportedValues<ISLDConnector>().ToDictionary(c => c.GetType().Name);
            var op = connectors["OnPremiseSLDConnector"];
            // A trailing slash on the base URL gives the same answer.
            Assert.Equal("https://xapp:40000", op.GetXAppServerAddress(url + "/", session, "hana:30015"));
            Assert.Equal("https://ana:43000", op.GetAnalyticServerAddress(url, session, "hana:30015"));
            Assert.Equal("https://sl:50000/b1s/v1", op.GetProxyServerAddress(url, session, "hana:30015"));
            var od = connectors["OnDemandSLDConnector"];
            // The on-demand connector ignores session and unit and returns the given URL without
            // its trailing slash or query.
            Assert.Equal("https://od:50000/b1s/v1", od.GetXAppServerAddress("https://od:50000/b1s/v1/", null, null));
            Assert.Equal("https://od:50000/b1s/v1", od.GetAnalyticServerAddress("https://od:50000/b1s/v1/?x=1", null, null));
            Assert.Equal("https://od:50000/b1s/v1", od.GetProxyServerAddress("https://od:50000/b1s/v1", null, null));
        }

        [Fact]
        public void Refused_sign_on_and_lookups_give_empty()
        {
            var sl = container.GetExportedValue<IServiceLayerConnector>();
            Assert.Null(SignOn("wrong"));
            // Every failure gives an empty string rather than an exception.
            Assert.Equal("", sl.Login(url, "hana:30015", "SBODEMO", "manager", 3, null));
            Assert.Equal("", sl.Login(url, "hana:30015", "OTHERDB", "manager", 3, SignOn("s3cret")));
            Assert.Equal("", sl.Login("http://127.0.0.1:1", "hana:30015", "SBODEMO", "manager", 3, SignOn("s3cret")));
            var op = container.GetExportedValues<ISLDConnector>().Single(c => c.GetType().Name == "OnPremiseSLDConnector");
            Assert.Equal("", op.GetXAppServerAddress(url, "nosession", "hana:30015"));
            Assert.Equal("", op.GetXAppServerAddress(url, SignOn("s3cret"), "other"));
            // None of the failed logins left a session on the server.
            Assert.Empty(server.B1Sessions);
        }
    }
}
