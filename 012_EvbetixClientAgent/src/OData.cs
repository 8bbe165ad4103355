/*
 * Wraps calls to the SLD service through one shared ODataContext, which is built lazily from the
 * URI that Settings.GetSldUri supplies and logged in through SingleSignOn. Each operation names a
 * service function, adds the host name plus its own parameters, executes the call and logs the
 * result. Most operations log and swallow errors and return a neutral value, while
 * GetDeployedExtensions rethrows OData failures. The host name and the client bitness are cached
 * in static fields after they are first fetched.
 */
using Evbetix.Logger;
using ODataClient;
using Evbetix.Models;
using System;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Evbetix.ClientAgent.Model;

namespace Evbetix.ClientAgent
{
	class OData
	{
		private static ILog logger = LogManager.Instance.GetLogger();
		private static ODataContext context;
		private static int clientBitness = 0;
        private static string hostname;
        /// <summary>
        /// This flag is set on every Initialize. After a failed login it is true, the context stays
        /// assigned, and clientBitness is reset to 0.
        /// </summary>
        public static bool loginFailed = false;

		public static void Initialize()
		{
			// The context is stored before login and before getB1ClientBitness runs, so the
			// Context getter used inside that call finds it non-null and does not recurse into
			// Initialize.
			context = new ODataContext(Settings.GetSldUri(), "2.5");
			context.Initialize();
			SingleSignOn sso = new SingleSignOn(context);
			if (!sso.LogIn())
			{
				loginFailed = true;
				clientBitness = 0;
				ProcessStartInfo startInfo = Process.GetCurrentProcess().StartInfo;
				logger.Error($"Client Agent login failed: UserName:{startInfo.EnvironmentVariables["USERNAME"]},UserDomain:{startInfo.EnvironmentVariables["USERDOMAIN"]}.");
				return;
			}
			loginFailed = false;
			clientBitness = getB1ClientBitness();
		}
        
		public static ODataContext Context
		{
			get
			{
				// Only a null context triggers Initialize. After a failed login the context is
				// already set, so later calls reuse it without trying to log in again.
				if (context == null)
				{
					Initialize();
				}

				return context;
			}
		}

		public static void UpdateStatus(int extensionId, InstallationStatus status)
		{
			try
			{
				string statusString = ExtensionStatus.ToString(status);
				logger.Info("Updating status of extension installation to " + statusString + " (Extension ID: " + extensionId + ", Server Name:" + HostName + ")");
				Context.Call("UpdateExtensionInstallationStatus")
					.WithParameter("ExtensionId", extensionId)
					.WithParameter("ServerName", HostName)
					.WithParameter("Status", statusString)
					.Execute();

			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
			}
		}

		public static string GetStatus(int extensionId)
		{
			ODataObject status = null;
			try
			{
				logger.Info("Getting extension status from SLD (Extension ID: " + extensionId + ")");
				status = Context.Call("GetExtensionStatus")
					.WithParameter("ExtensionId", extensionId)
					.WithParameter("HostName", HostName)
					.Execute();
				logger.Info("Status: " + status);
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				// A null return means the call failed; on success the string form of the result
				// object is returned.
				return null;
			}

			return status.ToString();
		}

		public static string HostName
		{
			get
			{
				// The host name is resolved once and then reused as the server identity in every
				// call below.
				if (hostname == null)
				{
					hostname = Dns.GetHostName();
				}

				return hostname;
			}
		}

		/// <summary>
		/// SAP Business One client bitness
		/// </summary>
		/// <returns>
		/// 2 indicates WOW64
		/// 1 indicates non-WOW64.
		/// not initialized (value=0)
		/// </returns>
		public static int ClientBitness
		{
			get
			{
				// Zero doubles as "not known", and getB1ClientBitness returns 0 on any error, so
				// every read retries the service call until it returns a nonzero value.
				if (clientBitness == 0)
				{
					clientBitness = getB1ClientBitness();
				}

				return clientBitness;
			}
		}

		/// <summary>
		/// Get the list of deployed extensions for this server.
		/// </summary>
		/// <returns>
		/// List of extensions that were deployed for this server.
		/// </returns>
		public static List<Extension> GetDeployedExtensions()
		{
			ODataObject extensions = null;
			try
			{
				logger.Info("Getting extension list from SLD");
				extensions = Context.Call("GetDeployedExtensionsList")
					.WithParameter("HostName", HostName)
					.Execute();
				logger.Info(extensions.Count() + " extensions retrieved from SLD");
			}
			catch (ODataException exc)
			{
				logger.Error("Failed to get extension list from SLD");
				logger.Error(exc.ToString());
				// Only ODataException is logged and rethrown here; any other exception from the
				// call propagates without this log.
				throw;
			}

			List<Extension> extensionsList = new List<Extension>();
			// Each record is handled on its own. A missing property or an unparsable value logs
			// the error and skips only that record, so the returned list can be shorter than the
			// server's count.
			for (int i = 0; i < extensions.Count(); i++)
			{
				try
				{
					// Add only lightweight addons and multi-version addons.
					string extensionType = extensions.Get(i).GetProperty("Type").ToString();
					ExtensionType type = ExtensionTypes.Parse(extensionType);
					// Native add-ons also pass this filter; records of every other type are
					// skipped without logging.
					if (type != ExtensionType.LightweightAddOn
						&& type != ExtensionType.MultipleVersionAddOn
						&& type != ExtensionType.NativeAddOn
						)
						continue;
				
					// Add extension to list
					Extension item = new Extension();
					item.ExtensionType = type;
					item.ID = extensions.Get(i).GetProperty("ID").ToInt();
					item.Name = extensions.Get(i).GetProperty("Name").ToString();
					item.Vendor = extensions.Get(i).GetProperty("Vendor").ToString();
					item.Version = extensions.Get(i).GetProperty("Version").ToString();
					item.Path = extensions.Get(i).GetProperty("Path").ToString();
					item.ExtensionPlatform = ExtensionPlatforms.Parse(extensions.Get(i).GetProperty("Platform").ToString());
					item.SchemaVersion = extensions.Get(i).GetProperty("SchemaVersion").ToString();

					extensionsList.Add(item);
				}
				catch (Exception exc) 
				{ 
					logger.Error(exc.ToString());;
				}
				

			}
			return extensionsList;
		}

		public static bool IsUpgradeFailed(string addOnName)
		{
			try
			{
				logger.Info("Getting extension installation from SLD (Extension Name: " + addOnName + ")");
				ODataObject installation = Context.Call("GetExtensionInstallation")
					.WithParameter("ExtensionName", addOnName)
					.WithParameter("HostName", HostName)
					.Execute();

				// Only the first installation returned is checked, and only an exact,
				// case-sensitive match on "UpgradeFailed" counts as failed.
				if (installation.Count() > 0)
				{
					ODataObject i = installation.Get(0);
					logger.Info("Status: " + i.GetProperty("Status"));
					return i.GetProperty("Status").ToString() == "UpgradeFailed";
				}
				else
					return false;
			}
			catch (Exception exc)
			{
				logger.Error(exc.ToString());
				// Any error reads as "not failed", so a failed service call never reports an
				// upgrade failure.
				return false;
			}
		}

		public static int getB1ClientBitness()
		{
			ODataObject obj = null;
			try
			{
				logger.Info("Getting the registered B1 client bitness from SLD");

				obj = Context.Call("GetEVBETIXClientBitness")
					.WithParameter("ServerName", HostName)
					.Execute();
				logger.Info("bitness: " + obj.ToInt());

				// Whatever integer the service returns is passed on without checking;
				// ClientBitness treats 0 as not yet known.
				return obj.ToInt();

			}
			catch (Exception exc)
			{
				logger.Error(exc.ToString());

				return 0;
			}
		}

		/// <summary>
		/// Updates platform field in the SLD extension table according to the binary of the extension.
		/// </summary>
		/// <param name="extensionId"> extension id</param>
		/// <param name="platform">platform type</param>
		public static void updateExtensionPlatform(int extensionId, ExtensionPlatform platform)
		{
			try
			{
				string platformStr = ExtensionPlatforms.ToString(platform);
				logger.Info("Updating platform of extension " + platformStr + " ( Extension ID: " + extensionId + ")");
				Context.Call("UpdateExtensionPlatform")
					.WithParameter("ExtensionId", extensionId)
					.WithParameter("Platform", platformStr)
					.Execute();
			}
			catch (Exception ex)
			{
				// As in UpdateStatus, a failure here is only logged.
				logger.Error(ex.ToString());
			}
		}
	}
}
