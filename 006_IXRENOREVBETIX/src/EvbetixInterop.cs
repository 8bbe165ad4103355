using System;
using System.Globalization;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Business One Interop Classes
    /// </summary>
    public class EvbetixInterop : IDisposable
    {
        /// <summary>
        /// Owns one Company COM object for the lifetime of this wrapper; Dispose releases it and
        /// sets the field to null.
        /// </summary>
        private Company clsEvbetixCompany;

        /// <summary>
        /// Company Connection Status
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public bool IsConnected
        {
            // Dereferences the Company object, so reading this after Dispose throws
            // NullReferenceException.
            get { return clsEvbetixCompany.Connected; }
        }
        /// <summary>
        /// Company Connection Object
        /// </summary>
        public Company EvbetixCompany
        {
            get { return clsEvbetixCompany; }
            set { clsEvbetixCompany = value; }
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="connectionInfo">Connection Information Object</param>
        public EvbetixInterop(EvbetixConnection connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            // Settings are copied once here, so later changes to connectionInfo do not reach this
            // Company; the EvbetixCompany setter can swap the object out entirely.
            clsEvbetixCompany = new SAPbobsCOM.Company();

            clsEvbetixCompany.Server = connectionInfo.ServerName;
            clsEvbetixCompany.DbUserName = connectionInfo.ServerUser;
            clsEvbetixCompany.DbPassword = connectionInfo.ServerPass;
            clsEvbetixCompany.UseTrusted = connectionInfo.UseTrusted;

            clsEvbetixCompany.CompanyDB = connectionInfo.EvbetixDBName;
            clsEvbetixCompany.UserName = connectionInfo.EvbetixUser;
            clsEvbetixCompany.Password = connectionInfo.EvbetixPass;
            // The session language is always German, whatever the connection settings say.
            clsEvbetixCompany.language = BoSuppLangs.ln_German;
            clsEvbetixCompany.DbServerType = connectionInfo.EvbetixServerType;
        }

        /// <summary>
        /// Disposable Interface Implementation
        /// </summary>
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Finalizer for garbage collector
        /// </summary>
        ~EvbetixInterop()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose Pattern
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and does nothing, so the COM object is released only
            // through an explicit Dispose call.
            if (disposing)
            {
                if (clsEvbetixCompany != null)
                {
                    // Disconnecting before ReleaseComObject lets the session close while the COM
                    // object is still usable.
                    Disconnect();

                    if (clsEvbetixCompany != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(clsEvbetixCompany);
                    }
                    clsEvbetixCompany = null;

                    // Forcing a collection and waiting for finalizers lets the runtime drop any
                    // remaining COM wrappers before the call returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        /// <summary>
        /// Connect To Business One Repository
        /// </summary>
        public void Connect()
        {
            // Calling Connect while already connected does nothing and does not throw.
            if (!this.clsEvbetixCompany.Connected)
            {
                string sErrMsg = "";
                // A nonzero return code means failure; the code and message are then read with
                // GetLastError, which overwrites iRetCode.
                int iRetCode = this.clsEvbetixCompany.Connect();
                if (iRetCode != 0)
                {
                    this.clsEvbetixCompany.GetLastError(out iRetCode, out sErrMsg);
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                                                                        "Connect -> ErrorCode:\t{0}\r\nErrorMsg:\t{1}",
                                                                        iRetCode.ToString(CultureInfo.CurrentCulture),
                                                                        sErrMsg));
                }
            }
        }
        /// <summary>
        /// Disconnect from Business One Repository
        /// </summary>
        public void Disconnect()
        {
            // Calling Disconnect while not connected does nothing, so Dispose can call it
            // unconditionally.
            if (this.clsEvbetixCompany.Connected)
            {
                this.clsEvbetixCompany.Disconnect();
            }
        }
    }
}
