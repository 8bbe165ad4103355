using log4net;
using System.Net.Security;
using SAP.BusinessOne.WebBridge.Log;
using SAP.BusinessOne.WebBridge.Utils;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using Nancy;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// XSE error code
    /// </summary>
    enum XSEngineCode
    {
        /// <summary>
        /// cannot access XSE Server
        /// </summary>
        ServerDown = -700,

        /// <summary>
        /// certification cannot be trusted
        /// </summary>
        UntrustedServer = -701,

        /// <summary>
        /// cannot retrieve XSRF Token
        /// </summary>
        FetchXSRFTokenError = -702,

        /// <summary>
        /// tenant, hdbuser or hdbpwd error
        /// </summary>
        EVBETIXAuthenticationFailure = -703,

        /// <summary>
        /// b1user or b1pwd error
        /// </summary>
        AuthenticationFailure = -704,
    }
}
