using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Helper calls for COM release, DI API queries, string trimming and caller-name lookup; holds
    /// no state.
    /// </summary>
    internal class Functions
    {
        /// <summary>
        /// Release the Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ObjectToRelease"></param>
        /// <param name="Final"></param>
        internal void ReleaseCOM<T>(ref T ObjectToRelease, bool Final = false)
        {
            // Final drops every runtime-callable-wrapper reference at once; otherwise only one is
            // released, so other holders of the same wrapper keep working.
            // Only COM objects hold a wrapper to release (the data API stand-in hands over plain objects).
            if (!(ObjectToRelease is object o && Marshal.IsComObject(o))) return;
            if (Final)
            {
                Marshal.FinalReleaseComObject(ObjectToRelease);
            }
            else
            {
                Marshal.ReleaseComObject(ObjectToRelease);
            }
        }

        /// <summary>
        /// Erstellt ein ADODB.Recordset für den SAPB1 SQL/HANA SQL
        /// </summary>
        /// <param name="COMP">Die SAPB1 Company</param>
        /// <param name="strQuery">Die auszuführende Query</param>
        /// <returns></returns>
        internal SAPbobsCOM.Recordset GetRecordset(ref SAPbobsCOM.Company COMP, string strQuery)
        {
            // The caller owns the returned recordset and has to release it, for example through
            // ReleaseCOM.
            SAPbobsCOM.Recordset RS = (SAPbobsCOM.Recordset)COMP.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            RS.DoQuery(strQuery);
            return RS;
        }

        /// <summary>
        /// Verkürzt die Rückgabe Strings aus SAPB1 auf die maximal zugelässige Länge.
        /// </summary>
        /// <param name="objToConvert"></param>
        /// <param name="intLenght"></param>
        /// <returns></returns>
        internal string CutString(object objToConvert, int intLenght)
        {
            // A null value converts to an empty string, so null input gives an empty result rather
            // than an exception.
            string strValue = Convert.ToString(objToConvert).Trim();

            if (strValue.Length > intLenght)
            {
                // Remove(intLenght) keeps intLenght characters, so a length 5 limit turns
                // "ABCDEFG" into "ABCDE"; a negative limit throws.
                strValue = strValue.Remove(intLenght);
            }
            return strValue;
        }

        /// <summary>
        /// Holt sich den Namen der Funktion die die jeweilige Funktion aufgerufen hat.
        /// </summary>
        /// <param name="frame">Frame-Level der aufrufenden Funktion</param>
        /// <returns></returns>
        internal string GetCurrentFunctionName(int frame)
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this method, 1 is its caller and 2 the caller's caller; a frame past the
            // top of the stack yields null and the next line throws.
            StackFrame sf = st.GetFrame(frame);

            MethodBase currentMethodName = sf.GetMethod();
            return currentMethodName.Name.ToString();
        }
    }
}
