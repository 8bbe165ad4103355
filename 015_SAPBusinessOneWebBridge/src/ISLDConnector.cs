/*
 * Declares the SLD connector contract: three lookups, each mapping a host, sessionId and
 * serviceUnit to a server address string.
 */
using log4net;
using System.ComponentModel.Composition;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// SLD connector
    /// </summary>
    interface ISLDConnector
    {
        /// <summary>
        /// Takes the same parameters as the proxy lookup, but only the proxy result has a
        /// documented format.
        /// </summary>
        string GetXAppServerAddress(string host, string sessionId, string serviceUnit);

        string GetAnalyticServerAddress(string host, string sessionId, string serviceUnit);

        /// <summary>
        /// get proxyserver host
        /// </summary>
        /// <param name="host"></param>
        /// <param name="sessionId"></param>
        /// <param name="serviceUnit"></param>
        /// <returns>
        ///     Format must be protocol :// host(:port) /b1s/v1
        /// </returns>
        string GetProxyServerAddress(string host, string sessionId, string serviceUnit);
    }
}
