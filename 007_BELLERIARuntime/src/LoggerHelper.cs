/*
 * Wraps the VALBETRO.Addon logger behind a one-time initialization, so GetLogger returns a
 * configured logger even when Initialize was never called, and points RptLogger's debug, info,
 * warning and error delegates at that same logger. It also turns exception chains into log text:
 * either every level with message and stack trace, or only the innermost exception's type and
 * message.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using VALBETRO.Addon;
using VALBETRO.XBRL;
using BELLERIA.Data.Adapter;

namespace BELLERIA.Runtime
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LoggerHelper
	{
		/// <summary>
		/// Set by Initialize; GetLogger reads it to decide whether a default initialization is
		/// still needed.
		/// </summary>
		private static bool bInitialized = false;

		public static void Initialize(string id)
		{
			VALBETRO.Addon.Logger.Initialize(id);
			bInitialized = true;

			// Report-side messages sent through RptLogger end up in the same log as runtime
			// messages.
			RptLogger.DebugMethod = VALBETRO.Addon.Logger.GetLogger().Debug;
			RptLogger.InfoMethod = VALBETRO.Addon.Logger.GetLogger().Info;
			RptLogger.WarningMethod = VALBETRO.Addon.Logger.GetLogger().Warning;
			RptLogger.ErrorMethod = VALBETRO.Addon.Logger.GetLogger().Error;
		}

		public static VALBETRO.Addon.Logger GetLogger()
		{
			if (!bInitialized)
				Initialize("EFMRT");
			return VALBETRO.Addon.Logger.GetLogger();
		}

		/// <summary>
		/// 获取异常的堆栈
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static string GetInnerExceptionMessage(Exception ex)
		{
			StringBuilder sb = new StringBuilder();
			Exception tempEx = ex;
            try
            {
                // Walks from the outer exception inward through InnerException. Each level adds
                // its message, a CRLF, its stack trace and a CRLF. Every level after the first
                // also adds " -> " before a final CRLF. For an exception with one inner exception,
                // this gives two blocks, and only the second has the arrow.
                while (tempEx != null)
                {
                    string errorMessage = tempEx.Message;
                    errorMessage += "\r\n";
                    errorMessage += tempEx.StackTrace + "\r\n";
                    if (tempEx != ex)
                    {
                        errorMessage += " -> ";
                    }
                    errorMessage += "\r\n";
                    sb.Append(errorMessage);
                    tempEx = tempEx.InnerException;
                }
            }
            catch (Exception exp)
            {
                // If building the text throws, whatever was collected so far is still returned.
                GetLogger().Error("LoggerHelper.GetInnerExceptionMessage failed, technical info: {0}", exp.Message);
            }
			return sb.ToString();
		}

		/// <summary>
		/// 刨出最底层的异常，转成string格式，以方便日志输出
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public static string ExceptionToString(Exception e)
		{
			if(e == null)
				return null;
			Exception innerest = e;
			// For a wrapper exception around an IOException the result is "System.IO.IOException:"
			// followed by the inner message; a null argument returns null.
			while(innerest.InnerException != null)
				innerest = innerest.InnerException;
			return string.Format("{0}:{1}", innerest.GetType(), innerest.Message);
		}
	}
}
