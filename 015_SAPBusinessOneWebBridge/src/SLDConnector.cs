/*
 * Provides two exported ISLDConnector parts that differ in the unit type code they report, "OP" or
 * "OD". The on-premise part keeps every address lookup from AbstractSLDConnector. The on-demand
 * part overrides all three lookups to return the given host after local trimming, and never uses
 * sessionId or serviceUnit. Both are exported under the same contract, so a composition container
 * holds two parts for ISLDConnector.
 */
using Newtonsoft.Json.Linq;
using SAP.BusinessOne.WebBridge.Utils;
using log4net;
using System.Net.Security;
using System.Reflection;
using System.ComponentModel.Composition;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// connector for OnPremise
    /// </summary>
    [Export(typeof(ISLDConnector))]
    class OnPremiseSLDConnector : AbstractSLDConnector
    {
        /// <summary>
        /// On-Premise
        /// </summary>
        protected override string UnitType
        {
            get
            {
                // This value is the only member that sets this connector apart from the on-demand
                // one.
                return "OP";
            }
        }
    }

    /// <summary>
    /// connector for OnDemand
    /// </summary>
    [Export(typeof(ISLDConnector))]
    class OnDemandSLDConnector : AbstractSLDConnector
    {
        /// <summary>
        /// One static logger per declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// On-Demand
        /// </summary>
        protected override string UnitType
        {
            get
            {
                return "OD";
            }
        }

        /// <summary>
        /// Get Analytics Server url, trim suffix.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="sessionId"></param>
        /// <param name="serviceUnit"></param>
        /// <returns></returns>
        public override string GetAnalyticServerAddress(string host, string sessionId, string serviceUnit)
        {
            log.DebugFormat("The input raw AnalyticsURL is {0}", host);
            // The address comes only from the host argument; sessionId and serviceUnit are ignored
            // in this override.
            host = TrimSurfix(host);
            log.DebugFormat("The refined AnalyticsURL is {0}", host);
            return host;
        }
        /// <summary>
        /// Get XApp Server url, trim last slash.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="sessionId"></param>
        /// <param name="serviceUnit"></param>
        /// <returns></returns>
        public override string GetXAppServerAddress(string host, string sessionId, string serviceUnit)
        {
            log.DebugFormat("The input raw XSURL is {0}", host);
            // Uses TrimLastSlash, while the analytics and proxy lookups both use TrimSurfix, so
            // this address goes through a different trimming helper.
            host = TrimLastSlash(host);
            log.DebugFormat("The refined XSProxyURL is {0}", host);
            return host;
        }

        /// <summary>
        /// Get Proxy server addresss.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="sessionId"></param>
        /// <param name="serviceUnit"></param>
        /// <returns></returns>
        public override string GetProxyServerAddress(string host, string sessionId, string serviceUnit)
        {
            log.DebugFormat("The input raw XSProxyURL is {0}", host);//XSProxyURL in SLD is always "https://<SL-URL>/b1s/v1"
            // Shares TrimSurfix with the analytics lookup, so both addresses are refined the same
            // way.
            host = TrimSurfix(host);
            log.DebugFormat("The refined XSProxyURL is {0}", host);
            return host;
        }
    }
}
