using System.Windows.Forms;

using SAPbobsCOM;
using SAPbouiCOM;
using log4net;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// SAP Business One Connection class
    /// </summary>

    public class EvbetixConnection
    {
        /// <summary>
        /// Holds the settings that EvbetixInterop copies onto a DI API Company before connecting; this
        /// class does not connect by itself.
        /// </summary>
        private string strServerName;
        private string strServerUser;
        private string strServerPass;
        private bool bUseTrusted;
        private string strEvbetixDBName;
        private string strEvbetixUser;
        private string strEvbetixPass;
        /// <summary>
        /// Defaults to the SQL Server 2005 server type, so callers on any other database server
        /// must set EvbetixServerType before EvbetixInterop is constructed.
        /// </summary>
        private BoDataServerTypes oServerType = BoDataServerTypes.dst_MSSQL2005;

        public string ServerName
        {
            get { return strServerName; }
            set { strServerName = value; }
        }
        public string ServerUser
        {
            get { return strServerUser; }
            set { strServerUser = value; }
        }
        public string ServerPass
        {
            get { return strServerPass; }
            set { strServerPass = value; }
        }
        public bool UseTrusted
        {
            get { return bUseTrusted; }
            set { bUseTrusted = value; }
        }
        public string EvbetixDBName
        {
            get { return strEvbetixDBName; }
            set { strEvbetixDBName = value; }
        }
        public string EvbetixUser
        {
            get { return strEvbetixUser; }
            set { strEvbetixUser = value; }
        }
        public string EvbetixPass
        {
            get { return strEvbetixPass; }
            set { strEvbetixPass = value; }
        }
        public BoDataServerTypes EvbetixServerType
        {
            get { return oServerType; }
            set { oServerType = value; }
        }
        /// <summary>
        /// Every string starts empty rather than null, so a caller that sets only some of the
        /// values still passes empty strings to the Company object.
        /// </summary>
        public EvbetixConnection()
        {
            strServerName = string.Empty;
            strServerUser = string.Empty;
            strServerPass = string.Empty;
            strEvbetixDBName = string.Empty;
            strEvbetixUser = string.Empty;
            strEvbetixPass = string.Empty;
        }
    }
}
