/*
 * Writes the framework's errors and log entries to one log4net logger. On request it also forwards
 * an error as a message through the framework reference given to the constructor. WriteError
 * always logs before it sends, and it reports a failure of either step by returning false instead
 * of throwing.
 */
using System;
using log4net;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Error log of the framework and its plugins: entries go to log4net; WriteError can also send
    /// the error as an internal message to the recipient of the setting SendErrorMessageTo.
    /// </summary>
    public class EVBETIXErrorLog : ISBOErrorLog
    {
        private static readonly ILog oLog = LogManager.GetLogger(typeof(EVBETIXErrorLog));
        private ISBORef evbetixRef;

        public EVBETIXErrorLog(ISBORef FrameWorkRef)
        {
            evbetixRef = FrameWorkRef;
        }

        public bool WriteError(string UserName, string ErrorMessage, string ObjectTyp, string ObjectCode, bool SendMessageImmediately)
        {
            try
            {
                // For example, user "U1", type "Order" and code "7" give "U1 (Order 7): text".
                Log(LogType.Error, String.Format("{0} ({1} {2}): {3}", UserName, ObjectTyp, ObjectCode, ErrorMessage));
                // Sending needs all three conditions: the flag, a non-empty recipient setting and
                // an existing message service. The last argument is true only when an object code
                // was given.
                if (SendMessageImmediately && !String.IsNullOrEmpty(Settings.SendErrorMessageTo) && evbetixRef.evbetixMessages != null)
                    evbetixRef.evbetixMessages.SendMessage(Settings.SendErrorMessageTo, Settings.AddonName + ": " + UserName, ErrorMessage, ObjectCode, ObjectTyp, !String.IsNullOrEmpty(ObjectCode));
                return true;
            }
            catch (Exception ex)
            {
                oLog.Error(ex.Message);
                return false;
            }
        }

        public void Log(LogType oType, string Message)
        {
            // Info and Success share one level, and any value not listed here is logged as Fatal.
            switch (oType)
            {
                case LogType.Debug: oLog.Debug(Message); break;
                case LogType.Info:
                case LogType.Success: oLog.Info(Message); break;
                case LogType.Warning: oLog.Warn(Message); break;
                case LogType.Error: oLog.Error(Message); break;
                default: oLog.Fatal(Message); break;
            }
        }
    }
}
