/*
 * Reads two machine facts once and caches them in static fields: whether the OS is 64-bit, and
 * whether this machine is set up as a hosting environment together with its SLD address. Each
 * public getter first runs its initializer, which does the work only while its inited flag is
 * false. Reset clears only the hosting flag, so the registry is read again on the next hosting
 * call.
 */
using System;
using Evbetix.Logger;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace Evbetix.ClientAgent
{
	class Settings
	{
		private static ILog logger = LogManager.Instance.GetLogger();
		private static bool systemInfoInited = false;
		private static bool hostingInfoInited = false;
		private static bool isHostingEnvironment = false;
		private static Uri sldUri = null;
		private static bool is64BitOS = false;

		public static bool IsHostingEnvironment()
		{
			InitHostingInfo();
			return isHostingEnvironment;
		}

		public static Uri GetSldUri()
		{
			InitHostingInfo();
			return sldUri;
		}

		[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private extern static bool IsWow64Process([In] IntPtr hProcess,
			[Out, MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr GetProcAddress(
			IntPtr hModule,
			string procName);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		private static void InitSystemInfo()
		{
			if (!systemInfoInited)
			{
				// A 64-bit process implies a 64-bit OS; a 32-bit process instead checks whether it
				// runs under WOW64.
				if (Is64BitProcess())
				{
					is64BitOS = true;
				}
				else
				{
					bool wow64;
					// Short-circuit evaluation checks that kernel32 exports IsWow64Process before
					// calling it, and wow64 is read only after the call succeeded.
					is64BitOS = DoesWin32MethodExist("kernel32.dll", "IsWow64Process") &&
					IsWow64Process(Process.GetCurrentProcess().Handle, out wow64) && wow64;
				}

				systemInfoInited = true;
			}
		}

		private static void InitHostingInfo()
		{
			if (!hostingInfoInited)
			{
				logger.Info("Check whether it's running in the hosting environment.");

				Object hosting;
				// A 64-bit process reads the key under Wow6432Node; a 32-bit process reads the
				// plain path.
				if (Is64BitProcess()) hosting = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP\SAP Manage", "Hosting", null);
				else hosting = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SAP Manage", "Hosting", null);
				// A missing value counts as not hosting; a value that Convert.ToBoolean cannot
				// convert throws out of the getter.
				bool temp = hosting != null && Convert.ToBoolean(hosting);
				logger.Info(string.Format("Done. It's {0}running in hosting environment.", (temp ? "" : "not ")));

				if (temp == true)
				{
					if (Is64BitProcess()) hosting = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP\SAP Manage", "SLDAddress", null);
					else hosting = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SAP Manage", "SLDAddress", null);
					if (hosting == null)
					{
						logger.Info("The address of SLD is null.");
					}
					else
					{
						// Every occurrence of sld.svc in the stored address is replaced with
						// sld0100.svc before parsing.
						var uriStr = hosting.ToString().Replace("sld.svc", "sld0100.svc");
						if (!Uri.TryCreate(uriStr, UriKind.Absolute, out sldUri))
						{
							logger.Info("The address of SLD is not valid URI");
							// Returning here leaves hostingInfoInited false, so the next getter
							// call reads the registry again, and isHostingEnvironment is not set
							// by this pass.
							return;
						}

						// This flag is set only when the Hosting value is true and the address
						// parsed as an absolute URI.
						isHostingEnvironment = temp;
						logger.Info("Done");
					}
				}

				hostingInfoInited = true;
			}
		}

		private static bool Is64BitProcess()
		{
			return IntPtr.Size == 8;
		}

		public static bool Is64BitOperatingSystem()
		{
			InitSystemInfo();
			return is64BitOS;
		}

		private static bool DoesWin32MethodExist(string moduleName, string methodName)
		{
			// GetModuleHandle finds only modules already loaded into this process; a zero handle
			// makes the check report false.
			IntPtr moduleHandle = GetModuleHandle(moduleName);
			if (moduleHandle == IntPtr.Zero)
			{
				LogManager.Instance.GetLogger().Error("DoesWin32MethodExist failed in GetModuleHandle.");
				return false;
			}
			return GetProcAddress(moduleHandle, methodName) != IntPtr.Zero;
		}

		public static void Reset()
		{
			// Only the hosting check is redone. is64BitOS stays cached, and isHostingEnvironment
			// and sldUri keep their old values unless the next read overwrites them.
			hostingInfoInited = false;
		}
	}
}
