// Tools of the cash-and-bank add-on: the query texts, the language's strings and quoting of text in SQL.
using System;
using System.Collections.Generic;
using System.IO;

namespace CashBank
{
    internal static class modTools
    {
        /// <summary>Language enum value times 100; set by CreateMenu.</summary>
        internal static int giLanguageOffset;
        /// <summary>Quote of column names: HANA needs them quoted, other servers take them bare.</summary>
        internal static string sQuote = "";
        /// <summary>The lines of one account, in the order of modCBformOP.LineColumns; the account is its parameter @p0.</summary>
        internal static string sLinesQuery;
        private static Dictionary<int, string> s_Strings;

        /// <summary>Builds the query texts for the company's server type.</summary>
        internal static void InitializeQuery()
        {
            sQuote = modCashAndBank.oCmp.DbServerType == SAPbobsCOM.BoDataServerTypes.dst_HANADB ? "\"" : "";
            var cols = new List<string>();
            for (int i = 0; i < modCBformOP.LineColumns.GetLength(0); i++)
                cols.Add(Q(modCBformOP.LineColumns[i, 1]));
            sLinesQuery = "SELECT " + string.Join(", ", cols) + " FROM OBNK WHERE " + Q("AcctCode") + " = @p0 ORDER BY " + Q("Sequence");
        }

        internal static string Q(string sColumn) { return sQuote + sColumn + sQuote; }

        /// <summary>String nID of the client's language (Strings.txt holds id + language offset); empty when there is none.</summary>
        internal static string LoadMyResString(short nID)
        {
            if (s_Strings == null)
            {
                var strings = new Dictionary<int, string>();
                using (Stream oStream = typeof(modTools).Assembly.GetManifestResourceStream("CashBank.Strings.txt"))
                using (var oReader = new StreamReader(oStream))
                {
                    string sLine;
                    while ((sLine = oReader.ReadLine()) != null)
                    {
                        int iTab = sLine.IndexOf('\t');
                        if (iTab > 0) strings[int.Parse(sLine.Substring(0, iTab))] = sLine.Substring(iTab + 1);
                    }
                }
                s_Strings = strings;
            }
            string sText;
            return s_Strings.TryGetValue(nID + giLanguageOffset, out sText) ? sText : "";
        }

        /// <summary>The text with its single quotes doubled, for a string literal in SQL.</summary>
        internal static string SolveSingleQuotation(string sText)
        {
            return (sText ?? "").Replace("'", "''");
        }
    }
}
