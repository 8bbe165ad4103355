// Stand-in for the web host of the bridge: composes the MEF catalog as the host does and calls the connectors.
// WebBridgeHost.exe <server url> <user> <password> <db server> <database> <user code> <locale> <service unit> <on-demand url>
using SAP.BusinessOne.WebBridge;
using SAP.BusinessOne.WebBridge.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;

namespace WebBridgeHost
{
    static class Program
    {
        static void Main(string[] a)
        {
            // the browser's sign-on at the landscape's identity provider gives the session the host hands on
            var logon = HttpBot.Post(a[0] + "/idp/logon", "user=" + Uri.EscapeDataString(a[1]) + "&password=" + Uri.EscapeDataString(a[2]),
                "application/x-www-form-urlencoded", null, null, null, null, null, 100, false);
            object jsessionId;
            ((IDictionary<string, object>)logon.Cookies).TryGetValue("JSESSIONID", out jsessionId);
            Console.WriteLine("IdP sign-on: " + (int)logon.Status);

            var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "SAP.BusinessOne.WebBridge.dll"));
            var sl = container.GetExportedValue<IServiceLayerConnector>();
            Console.WriteLine("Cookie: " + sl.Login(a[0], a[3], a[4], a[5], int.Parse(a[6]), (string)jsessionId));
            foreach (var sld in container.GetExportedValues<ISLDConnector>())
            {
                var host = sld.GetType().Name.StartsWith("OnDemand") ? a[8] : a[0];
                Console.WriteLine(sld.GetType().Name + ": " + sld.GetXAppServerAddress(host, (string)jsessionId, a[7]) + " | "
                    + sld.GetAnalyticServerAddress(host, (string)jsessionId, a[7]) + " | " + sld.GetProxyServerAddress(host, (string)jsessionId, a[7]));
            }
        }
    }
}
