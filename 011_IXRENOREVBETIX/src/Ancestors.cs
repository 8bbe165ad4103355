/*
 * Runs code under another Windows account and shows a failure report window. ImpersonateUtil logs
 * a user on through the Win32 LogonUser call, duplicates the token and impersonates it until Undo
 * or Dispose restores the caller's identity. The static Invoke wraps one delegate call in that
 * scope. ExceptionTrace builds a multi-section text from an exception and its first inner
 * exception, places it in a scrollable text box, and lets the user copy it or close the window.
 */
using System;
using System.Security.Principal;
using System.Security.Authentication;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace IXRENOR.EVBETIX 
{
	/// <summary>
	/// ImpersonateUtil
	/// </summary>
	internal class ImpersonateUtil : IDisposable
	{
		/// <summary>
		/// Set by Dispose(bool) on every call; the finalizer passes false, so a finalized instance
		/// never runs Undo.
		/// </summary>
		private bool disposed = false;
        /// <summary>
        /// Logon type and provider values for LogonUser; GetIdentity uses only the interactive type
        /// with the default provider.
        /// </summary>
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK_CLEARTEXT = 4;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// Returns nonzero on success and writes the new token handle into phToken.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern int LogonUser(
              string lpszUserName,
              string lpszDomain,
              string lpszPassword,
              int dwLogonType,
              int dwLogonProvider,
              ref IntPtr phToken
        );
        /// <summary>
        /// Turns the logon token into one usable for impersonation; GetIdentity passes 2 as the
        /// level.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);
		/// <summary>
		/// Stays null until Impersonate succeeds, so Undo without a prior impersonation does
		/// nothing.
		/// </summary>
		private WindowsImpersonationContext impersonationContext;
		public static WindowsIdentity CurrentIdentity
		{
			get 
			{
				return WindowsIdentity.GetCurrent();
			}
		}
		public ImpersonateUtil()
		{
		}
		/// <summary>
		/// Impersonation starts in the constructor, so a failed logon throws before the caller
		/// receives an instance to undo.
		/// </summary>
		public ImpersonateUtil(string logon, string password, string domain)
		{
			this.Impersonate(logon, password, domain);
		}
		/// <summary>
		/// Passes false, so an instance that was never disposed keeps the impersonated identity;
		/// callers revert it through Undo or Dispose.
		/// </summary>
		~ImpersonateUtil()
		{
			this.Dispose(false);
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.Undo();
				}
			}
			this.disposed = true;			
		}
		/// <summary>
		/// Passes null as the argument array, which DynamicInvoke accepts for a parameterless
		/// delegate.
		/// </summary>
		public static object Invoke(string logon, string password, string domain, Delegate method)
		{
			return ImpersonateUtil.Invoke(logon, password, domain, method, null);
		}
		public static object Invoke(string logon, string password, string domain, Delegate method, params object[] args)
		{
			// The using block reverts the identity even when the delegate throws; the delegate's
			// result is returned after the revert.
			using(new ImpersonateUtil(logon, password, domain))
			{
				return method.DynamicInvoke(args);
			}
		}
		public void Impersonate(string logon, string password, string domain)
		{
			// GetIdentity returns null on any logon or duplication failure, which surfaces as
			// AuthenticationException; a null context from Impersonate raises
			// IdentityNotMappedException instead.
			WindowsIdentity identity = GetIdentity(logon, password, domain);
			if (identity != null)
			{
				this.impersonationContext = identity.Impersonate();
				if (this.impersonationContext == null)
				{
					throw new IdentityNotMappedException("Impersonate can not be performed.");
				}
			}
			else
			{
				throw new AuthenticationException("Identity can not be determined.");
			}
		}
		public void Undo()
		{
			if (this.impersonationContext != null)
			{
				this.impersonationContext.Undo();
			}
		}
		public static WindowsIdentity GetIdentity(string logon, string password, string domain)
		{
			WindowsIdentity identity = null;
			IntPtr lToken = IntPtr.Zero;
            IntPtr dto = IntPtr.Zero;
            // Both native calls must return nonzero; otherwise identity stays null and Impersonate
            // reports the failure.
            if (ImpersonateUtil.LogonUser(logon, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref lToken) != 0)
            {
                if (ImpersonateUtil.DuplicateToken(lToken, 2, ref dto) != 0)
                    identity = new WindowsIdentity(dto);
            }
			return identity;
		}
	}

    /// <summary>
    /// Summary for FormExceptionTrace.
    /// </summary>
    public class ExceptionTrace : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TextBox textBoxException;
        private System.Windows.Forms.Button btnCopyToClipboard;

        public ExceptionTrace(Exception ex, string strAddonName)
        {
            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();

            // The text starts with the add-on name, then a timestamped line where the #ADDONNAME#
            // token in the exception message is replaced with that name.
            string strErrorMessage = strAddonName + " was stopped because of an error:\r\n\r\n";

            strErrorMessage += string.Format("{0} - {1}\r\n", DateTime.Now, "Exception: " + ex.Message.Replace("#ADDONNAME#", strAddonName));
            strErrorMessage += "\r\n\r\nTrace:\r\n" + ex.StackTrace;
            strErrorMessage += "\r\n\r\nSource:\r\n" + ex.Source;
            // Each inner-exception section prints a dash when there is none; only one level of
            // inner exception is shown.
            strErrorMessage += "\r\n\r\nInner Exception:\r\n" + ((ex.InnerException == null) ? "-" : ex.InnerException.Message.ToString());
            strErrorMessage += "\r\n\r\nInner Exception Trace:\r\n" + ((ex.InnerException == null) ? "-" : ex.InnerException.StackTrace.ToString());
            strErrorMessage += "\r\n\r\nInner Exception Source:\r\n" + ((ex.InnerException == null) ? "-" : ex.InnerException.Source.ToString());

            #region remove IXRENOR name
            // Applied to the whole assembled text, so matches in traces and sources are replaced
            // too.
            strErrorMessage = strErrorMessage.Replace("Velrino", "SAP");
            #endregion

            this.textBoxException.Text = strErrorMessage;
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void btnCopyToClipboard_Click(object sender, System.EventArgs e)
        {
            // Copies the text box as currently shown; the box is editable, so user edits are
            // copied as well.
            Clipboard.SetText(this.textBoxException.Text);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionTrace));
            this.btnClose = new System.Windows.Forms.Button();
            this.textBoxException = new System.Windows.Forms.TextBox();
            this.btnCopyToClipboard = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(397, 229);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // textBoxException
            // 
            this.textBoxException.AcceptsReturn = true;
            this.textBoxException.AcceptsTab = true;
            this.textBoxException.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxException.Location = new System.Drawing.Point(12, 12);
            this.textBoxException.Multiline = true;
            this.textBoxException.Name = "textBoxException";
            this.textBoxException.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxException.Size = new System.Drawing.Size(460, 211);
            this.textBoxException.TabIndex = 1;
            this.textBoxException.WordWrap = false;
            // 
            // btnCopyToClipboard
            // 
            this.btnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyToClipboard.Location = new System.Drawing.Point(241, 229);
            this.btnCopyToClipboard.Name = "btnCopyToClipboard";
            this.btnCopyToClipboard.Size = new System.Drawing.Size(150, 23);
            this.btnCopyToClipboard.TabIndex = 2;
            this.btnCopyToClipboard.Text = "Copy text to the clipboard\r\n";
            this.btnCopyToClipboard.UseVisualStyleBackColor = true;
            this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
            // 
            // ExceptionTrace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 264);
            this.Controls.Add(this.btnCopyToClipboard);
            this.Controls.Add(this.textBoxException);
            this.Controls.Add(this.btnClose);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "ExceptionTrace";
            this.Text = "B1Framework ExceptionTrace";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
