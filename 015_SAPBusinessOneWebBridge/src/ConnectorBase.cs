using log4net;
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// common part of the connectors: the server url of the session and its lifetime timer
    /// </summary>
    abstract class ConnectorBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Service Layer session timeout (minutes)
        /// </summary>
        protected const int SESSION_TIMEOUT = 30;

        protected string url;
        protected readonly Timer _timer;

        protected ConnectorBase()
        {
            _timer = new Timer(SESSION_TIMEOUT * 60 * 1000) { AutoReset = false };
            _timer.Elapsed += (s, e) => Clean();
        }

        /// <summary>
        /// forget the session's server and stop its timer
        /// </summary>
        protected void Clean()
        {
            _timer.Enabled = false;
            url = null;
        }

        /// <summary>
        /// servers of a landscape often have self-signed certificates: they are accepted and the policy error logged
        /// </summary>
        protected bool MyRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
                log.WarnFormat("Accepting certificate {0}: {1}", certificate == null ? "" : certificate.Subject, sslPolicyErrors);
            return true;
        }
    }
}
