/*
 * Writes diagnostic messages to the trace listeners, optionally prefixed with the local time.
 * Calls to both methods are dropped from builds where the DEBUG symbol is not defined.
 */
using System;
using System.Diagnostics;

namespace cscB1CRAddIn
{
    class DEBUG
    {
        [Conditional("DEBUG")]
        public static void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg);
        }

        [Conditional("DEBUG")]
        public static void TraceCurrentTimeStamp(string msg)
        {
            //12:30:05:123 --- msg
            DateTime currTime = DateTime.Now;

            // No field is zero-padded, so 9:05:07.042 prints as 9:5:7:42.
            string strTimeStamp =
                    currTime.Hour.ToString() + ":" +
                    currTime.Minute + ":" +
                    currTime.Second + ":" +
                    currTime.Millisecond;

            System.Diagnostics.Trace.WriteLine(strTimeStamp + " --- " + msg);
        }

    }
}
