/*
 * Writes one semicolon-separated file per qualifying journal entry into a folder. A single query
 * reads all header and line rows of the four transaction types, ordered by entry and line. Rows
 * outside the date range are skipped in code, and the first kept row of each entry creates its
 * file name and header line before its lines are appended. Files are then written one by one, and
 * the result lists which were created and which failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SAP_Datev_AdddOn;

namespace IXRENOR.EVBETIX.DatevExtension
{
    /// <summary>
    /// Single-document export of the GoBD form (type "D"): one file a posted invoice or credit memo
    /// (journal entries of types 13, 14, 18, 19) in the period, with the DATEV consultant, client and
    /// fiscal-year start in its first line and the document's journal lines below.
    /// </summary>
    internal class InvoiceExtensions
    {
        /// <summary>
        /// Raised with ProgramFail when reading or building the documents throws.
        /// </summary>
        internal event Action<ErrorType, string> ErrorOccurred;

        private readonly SAPbobsCOM.Company m_Company;
        private readonly string m_sConsultant;
        private readonly string m_sClient;
        private readonly DateTime m_dtFiscalYearBegin;

        internal InvoiceExtensions(SAPbobsCOM.Company oCompany, SAPbouiCOM.Application oApp, string sDatevPath, string sConsultant, string sClient, DateTime dtFiscalYearBegin)
        {
            m_Company = oCompany;
            m_sConsultant = sConsultant;
            m_sClient = sClient;
            m_dtFiscalYearBegin = dtFiscalYearBegin;
        }

        internal GoBD_ReturnObject InvoiceExtSingleDocumentExport(string sPath, DateTime dtFrom, DateTime dtTo)
        {
            var oResult = new GoBD_ReturnObject();
            try
            {
                var oRS = (SAPbobsCOM.Recordset)m_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                // There is no date condition in SQL: the period is applied per row below. The
                // ordering keeps each entry's lines in Line_ID order in its builder.
                oRS.DoQuery(@"SELECT T0.""TransId"", T0.""TransType"", T0.""Ref1"", T0.""RefDate"", T1.""Line_ID"", T1.""Account"", T1.""ShortName"", T1.""Debit"", T1.""Credit"", T1.""VatGroup"", T1.""LineMemo""
FROM ""OJDT"" T0 INNER JOIN ""JDT1"" T1 ON T1.""TransId"" = T0.""TransId""
WHERE T0.""TransType"" IN ('13', '14', '18', '19') ORDER BY T0.""TransId"", T1.""Line_ID""");
                var oDocuments = new Dictionary<int, StringBuilder>();
                var oNames = new Dictionary<int, string>();
                for (; !oRS.EoF; oRS.MoveNext())
                {
                    DateTime dtDate = Convert.ToDateTime(oRS.Fields.Item("RefDate").Value);
                    // Both ends count, compared on the date part only.
                    if (dtDate.Date < dtFrom.Date || dtDate.Date > dtTo.Date)
                        continue;
                    int iTransId = Convert.ToInt32(oRS.Fields.Item("TransId").Value);
                    if (!oDocuments.ContainsKey(iTransId))
                    {
                        string sRef = Convert.ToString(oRS.Fields.Item("Ref1").Value);
                        // The name is TransType_TransId_Ref1, with characters invalid in file
                        // names turned into '_': type 13, entry 512 and Ref1 "A/7" give
                        // 13_512_A_7.csv on Windows.
                        oNames[iTransId] = string.Format("{0}_{1}_{2}.csv", oRS.Fields.Item("TransType").Value, iTransId,
                            string.Concat(sRef.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)));
                        // Header line: consultant;client;fiscal-year start;type;Ref1;RefDate, with
                        // dates as yyyyMMdd.
                        oDocuments[iTransId] = new StringBuilder().AppendLine(string.Join(";", m_sConsultant, m_sClient, m_dtFiscalYearBegin.ToString("yyyyMMdd"),
                            oRS.Fields.Item("TransType").Value, sRef, dtDate.ToString("yyyyMMdd")));
                    }
                    // Amounts use a comma decimal and two places (1234.5 becomes 1234,50).
                    // Semicolons in the line memo become commas so the column count holds.
                    oDocuments[iTransId].AppendLine(string.Join(";", oRS.Fields.Item("Line_ID").Value, oRS.Fields.Item("Account").Value, oRS.Fields.Item("ShortName").Value,
                        Convert.ToDecimal(oRS.Fields.Item("Debit").Value).ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("de-DE")),
                        Convert.ToDecimal(oRS.Fields.Item("Credit").Value).ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("de-DE")),
                        oRS.Fields.Item("VatGroup").Value, Convert.ToString(oRS.Fields.Item("LineMemo").Value).Replace(";", ",")));
                }
                foreach (var oDocument in oDocuments)
                {
                    string sFile = Path.Combine(sPath, oNames[oDocument.Key]);
                    // A failing write is recorded, and the remaining files are still written.
                    try
                    {
                        File.WriteAllText(sFile, oDocument.Value.ToString(), Encoding.GetEncoding(1252));
                        oResult.FilesCreated.Add(sFile);
                    }
                    catch (Exception)
                    {
                        oResult.FilesNotCreated.Add(sFile);
                    }
                }
                // Also true when no entry fell in the period, since nothing failed.
                oResult.Result = oResult.FilesNotCreated.Count == 0;
            }
            catch (Exception ex)
            {
                // Reached only before writing starts, since write errors are caught per file;
                // Result is then not set by this method.
                ErrorOccurred?.Invoke(ErrorType.ProgramFail, ex.Message);
            }
            return oResult;
        }
    }
}
