/*
 * Bundles stateless helpers behind the ISBOHelp interface. Its core is a fixed in-memory catalog
 * of thirteen document and master data objects, built once and shared. GetEVBETIXConfigValue
 * filters the catalog with DataTable expressions, and the Get lookups each read one column of the
 * result, giving null, -1 or an empty array when nothing matches. The file dialogs all go through
 * RunDialog, which runs them on a separate STA thread and blocks the caller until the user closes
 * them. The other methods convert dates, numbers and times to and from the data source text forms
 * and cut substrings out of text.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// General helpers: encryption of stored settings, file dialogs, the catalog of the host's
    /// document and master data objects (form type, object type, tables, menu), data source
    /// formats and text helpers.
    /// </summary>
    public class EvbetixHelp : ISBOHelp
    {
        /// <summary>
        /// Dates in data sources are eight digits (year, month and day without separators). They
        /// are always written and read with the invariant culture.
        /// </summary>
        private const string DataSourceDateFormat = "yyyyMMdd";
        /// <summary>
        /// Built on the first read of ObjectCatalog and shared by all instances for the life of the
        /// process.
        /// </summary>
        private static DataTable oObjectCatalog;

        #region Encryption
        /// <summary>
        /// The launcher's scheme (evbetixHelpUtil), which reads the values back.
        /// </summary>
        public string Encrypt(string clearText)
        {
            return evbetixHelpUtil.Encrypt(clearText);
        }

        public string Decrypt(string cipherText)
        {
            return evbetixHelpUtil.Decrypt(cipherText);
        }
        #endregion

        #region File dialogs
        public string GetDirectoryPath(string StartPath)
        {
            return RunDialog(() =>
            {
                // Cancelling or closing the dialog gives an empty string, which SaveChecked in
                // Main treats as no choice.
                using (var oDialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = StartPath })
                    return oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? oDialog.SelectedPath : "";
            });
        }

        public string GetOpenFilePath(string sFilter, string sStartPath)
        {
            return RunDialog(() =>
            {
                using (var oDialog = new System.Windows.Forms.OpenFileDialog() { Filter = sFilter, InitialDirectory = sStartPath })
                    return oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? oDialog.FileName : "";
            });
        }

        public string GetSaveFilePath(string sFilter, string sStartPath)
        {
            // Opens the same dialog without a proposed file name.
            return GetSaveFilePath(sFilter, sStartPath, "");
        }

        public string GetSaveFilePath(string sFilter, string sStartPath, string sFileName)
        {
            return RunDialog(() =>
            {
                using (var oDialog = new System.Windows.Forms.SaveFileDialog() { Filter = sFilter, InitialDirectory = sStartPath, FileName = sFileName })
                    return oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? oDialog.FileName : "";
            });
        }

        /// <summary>
        /// Dialogs need a single-threaded apartment, so they run on their own STA thread.
        /// </summary>
        private static string RunDialog(Func<string> oDialog)
        {
            string sResult = "";
            // The lambda writes into the captured local, and the caller reads it only after Join,
            // so it sees the value the dialog thread stored.
            System.Threading.Thread oThread = new System.Threading.Thread(() => sResult = oDialog());
            oThread.SetApartmentState(System.Threading.ApartmentState.STA);
            oThread.Start();
            // Join blocks the calling thread until the dialog closes, so the call behaves like a
            // modal dialog even though the dialog runs on another thread.
            oThread.Join();
            return sResult;
        }
        #endregion

        #region Object catalog
        /// <summary>
        /// One row per object: FormName (description), FormType, ObjectType (BoObjectTypes name),
        /// TableName, SubTables (comma separated), MenuID, Document, UsableForDI.
        /// </summary>
        private static DataTable ObjectCatalog
        {
            get
            {
                if (oObjectCatalog == null)
                {
                    // The column order must match the order of values in the Rows.Add calls below,
                    // because Add assigns the values by position.
                    DataTable oTable = new DataTable("Objects");
                    oTable.Columns.Add("FormName", typeof(string));
                    oTable.Columns.Add("FormType", typeof(int));
                    oTable.Columns.Add("ObjectType", typeof(string));
                    oTable.Columns.Add("TableName", typeof(string));
                    oTable.Columns.Add("SubTables", typeof(string));
                    oTable.Columns.Add("MenuID", typeof(string));
                    oTable.Columns.Add("Document", typeof(bool));
                    oTable.Columns.Add("UsableForDI", typeof(bool));
                    // Document is true for the eleven sales and purchase documents and false for
                    // the two master data rows. Every row has UsableForDI set to true, so
                    // GetDocuments(false) returns no rows.
                    oTable.Rows.Add("Angebot", 149, "oQuotations", "OQUT", "QUT1", Base.Const.B1MENU_SALE_SALES_QUOTATION, true, true);
                    oTable.Rows.Add("Auftrag", 139, "oOrders", "ORDR", "RDR1", Base.Const.B1MENU_SALE_SALES_ORDER, true, true);
                    oTable.Rows.Add("Lieferung", 140, "oDeliveryNotes", "ODLN", "DLN1", Base.Const.B1MENU_SALE_DELIVERY, true, true);
                    oTable.Rows.Add("Retoure", 180, "oReturns", "ORDN", "RDN1", Base.Const.B1MENU_SALE_RETURNS, true, true);
                    oTable.Rows.Add("Ausgangsrechnung", 133, "oInvoices", "OINV", "INV1", Base.Const.B1MENU_SALE_AR_INVOICE, true, true);
                    oTable.Rows.Add("Ausgangsgutschrift", 179, "oCreditNotes", "ORIN", "RIN1", Base.Const.B1MENU_SALE_AR_CREDIT_MEMO, true, true);
                    oTable.Rows.Add("Bestellung", 142, "oPurchaseOrders", "OPOR", "POR1", Base.Const.B1MENU_PURC_PURCHASE_ORDER, true, true);
                    oTable.Rows.Add("Wareneingang", 143, "oPurchaseDeliveryNotes", "OPDN", "PDN1", Base.Const.B1MENU_PURC_GOODS_RECEIPT_PO, true, true);
                    oTable.Rows.Add("Warenrücksendung", 182, "oPurchaseReturns", "ORPD", "RPD1", Base.Const.B1MENU_PURC_GOODS_RETURNS, true, true);
                    oTable.Rows.Add("Eingangsrechnung", 141, "oPurchaseInvoices", "OPCH", "PCH1", Base.Const.B1MENU_PURC_AP_INVOICE, true, true);
                    oTable.Rows.Add("Eingangsgutschrift", 181, "oPurchaseCreditNotes", "ORPC", "RPC1", Base.Const.B1MENU_PURC_AP_CREDIT_MEMO, true, true);
                    // Several sub tables share one comma-separated cell, which SplitSubTables
                    // breaks into an array.
                    oTable.Rows.Add("Geschäftspartner", 134, "oBusinessPartners", "OCRD", "CRD1,OCPR", Base.Const.B1MENU_BP_BUSINESS_PARTNER_MASTER_DATA, false, true);
                    oTable.Rows.Add("Artikel", 150, "oItems", "OITM", "ITM1,OITW", Base.Const.B1MENU_INVE_ITEM_MASTER_DATA, false, true);
                    oObjectCatalog = oTable;
                }
                return oObjectCatalog;
            }
        }

        /// <summary>
        /// The values of the first catalog row that matches the DataTable filter, e.g.
        /// "FormType=133" or "FormName = 'Auftrag'"; empty when none matches.
        /// </summary>
        public NameValueCollection GetEVBETIXConfigValue(string sFilter)
        {
            NameValueCollection oResult = new NameValueCollection();
            // Select throws on a malformed filter expression, while a valid filter that matches
            // nothing yields an empty array.
            DataRow[] oRows = ObjectCatalog.Select(sFilter);
            // Only the first match counts, and every column, including booleans and numbers, is
            // returned as text.
            if (oRows.Length > 0)
                foreach (DataColumn oColumn in ObjectCatalog.Columns)
                    oResult.Add(oColumn.ColumnName, oRows[0][oColumn].ToString());
            return oResult;
        }

        private static string Quote(string sValue)
        {
            // Doubling quotes keeps an apostrophe inside the literal, so it's becomes 'it''s'. A
            // null value becomes ''.
            return "'" + (sValue ?? "").Replace("'", "''") + "'";
        }

        public bool CheckFormTypDocument(int iFormTyp)
        {
            // FormType is an integer column, so the number goes into the filter unquoted. The
            // count is the number of returned columns, which is above zero exactly when a document
            // row matched.
            return GetEVBETIXConfigValue("Document = true AND FormType=" + iFormTyp).Count > 0;
        }

        public bool CheckDocument(BoObjectTypes ObjectType)
        {
            return GetEVBETIXConfigValue("Document = true AND ObjectType = " + Quote(ObjectType.ToString())).Count > 0;
        }

        public int GetFormType(string Description)
        {
            // The indexer yields null when no row matched, and the ?? turns that into -1. For
            // example, "Auftrag" finds 139.
            return Convert.ToInt32(GetEVBETIXConfigValue("FormName = " + Quote(Description))["FormType"] ?? "-1");
        }

        public int GetFormType(BoObjectTypes ObjectType)
        {
            return Convert.ToInt32(GetEVBETIXConfigValue("ObjectType = " + Quote(ObjectType.ToString()))["FormType"] ?? "-1");
        }

        public string GetTableName(string Description)
        {
            // Returns null when no row matches the description.
            return GetEVBETIXConfigValue("FormName = " + Quote(Description))["TableName"];
        }

        public string GetTableName(int FormType)
        {
            return GetEVBETIXConfigValue("FormType=" + FormType)["TableName"];
        }

        public string GetTableName(BoObjectTypes ObjectType)
        {
            return GetEVBETIXConfigValue("ObjectType = " + Quote(ObjectType.ToString()))["TableName"];
        }

        public BoObjectTypes? GetDocumentObject(string sFormTypeEx)
        {
            int iFormType;
            // Text that is not an integer gives null instead of an exception.
            if (!Int32.TryParse(sFormTypeEx, out iFormType))
                return null;
            string sObjectType = GetEVBETIXConfigValue("Document = true AND FormType=" + iFormType)["ObjectType"];
            if (string.IsNullOrEmpty(sObjectType))
                return null;
            // The catalog stores enum member names, so parsing them back while ignoring case
            // yields the value. For example, form type 140 gives oDeliveryNotes.
            return (BoObjectTypes)Enum.Parse(typeof(BoObjectTypes), sObjectType, true);
        }

        private static string[] SplitSubTables(string sSubTables)
        {
            // No match or an empty cell gives an empty array, while "CRD1,OCPR" gives two names.
            return string.IsNullOrEmpty(sSubTables) ? new string[0] : sSubTables.Split(',');
        }

        public string[] GetSubTableNames(string sDescription)
        {
            return SplitSubTables(GetEVBETIXConfigValue("FormName = " + Quote(sDescription))["SubTables"]);
        }

        public string[] GetSubTableNames(int FormType)
        {
            return SplitSubTables(GetEVBETIXConfigValue("FormType=" + FormType)["SubTables"]);
        }

        public string[] GetSubTableNames(BoObjectTypes ObjectType)
        {
            return SplitSubTables(GetEVBETIXConfigValue("ObjectType = " + Quote(ObjectType.ToString()))["SubTables"]);
        }

        public string GetMenuIDFromDescription(string sDescription)
        {
            return GetEVBETIXConfigValue("FormName = " + Quote(sDescription))["MenuID"];
        }

        public string GetDescriptionFromType(int iType)
        {
            return GetEVBETIXConfigValue("FormType=" + iType)["FormName"];
        }

        public DataRow[] GetDocuments()
        {
            return ObjectCatalog.Select("Document = true");
        }

        public DataRow[] GetDocuments(bool UsableForDI)
        {
            // The bool is lowered to true or false to form the filter literal.
            return ObjectCatalog.Select("Document = true AND UsableForDI = " + UsableForDI.ToString().ToLower());
        }

        public ArrayList GetFormNames()
        {
            // Returns the names in catalog order, all thirteen rows including the master data
            // objects.
            return new ArrayList(ObjectCatalog.Rows.Cast<DataRow>().Select(r => r["FormName"].ToString()).ToList());
        }
        #endregion

        #region Dates, numbers and texts
        public DateTime GetLastWeekDayDate(DayOfWeek WeekDay)
        {
            // Today's date goes through the data source text form and is parsed back by the
            // overload below.
            return GetLastWeekDayDate(WeekDay, GetEVBETIXDataSourceDate(DateTime.Today));
        }

        /// <summary>
        /// The last day with the given weekday on or before the data source date.
        /// </summary>
        public DateTime GetLastWeekDayDate(DayOfWeek WeekDay, string sDate)
        {
            DateTime dtDate = GetDateFromEVBETIXDataSource(sDate);
            // The number of days to go back is (date weekday - wanted weekday + 7) mod 7, which
            // ranges from 0 to 6. From a Wednesday (3), Monday (1) gives 2, Wednesday gives 0, and
            // Friday (5) gives 5, the Friday of the week before.
            return dtDate.AddDays(-(((int)dtDate.DayOfWeek - (int)WeekDay + 7) % 7));
        }

        public bool IsValidEmail(string Email)
        {
            return !string.IsNullOrEmpty(Email) && Regex.IsMatch(Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public string GetResourcePath(ResourceImage Image)
        {
            // The bitmap is looked for next to the executing assembly, named after the enum member
            // with .bmp appended.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Image.ToString() + ".bmp");
        }

        public string GetResourcePath(Stream ResourceStream, string FileName, bool CreateAsTemp)
        {
            // File.Create overwrites an existing file of that name, and the copy starts at the
            // stream's current position.
            string sPath = Path.Combine(CreateAsTemp ? Path.GetTempPath() : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), FileName);
            using (FileStream oFile = File.Create(sPath))
                ResourceStream.CopyTo(oFile);
            return sPath;
        }

        public string GetResourcePath(Stream ResourceStream, string FileName)
        {
            return GetResourcePath(ResourceStream, FileName, true);
        }

        public string GetResourcePath(Bitmap BitmapFile)
        {
            // A new GUID in N form (32 hex digits) gives each call its own temp file name.
            return GetResourcePath(BitmapFile, Guid.NewGuid().ToString("N") + ".bmp");
        }

        public string GetResourcePath(Bitmap BitmapFile, string FileName)
        {
            string sPath = Path.Combine(Path.GetTempPath(), FileName);
            // Save overwrites a file of the same name in the temp folder.
            BitmapFile.Save(sPath, System.Drawing.Imaging.ImageFormat.Bmp);
            return sPath;
        }

        public string GetEVBETIXDataSourceDate(DateTime Date)
        {
            // The invariant culture keeps the digits and calendar independent of the user's
            // settings.
            return Date.ToString(DataSourceDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A data source's yyyyMMdd value, or a date column read as text (a DataTable cell's ToString(), in the
        /// current culture).
        /// </summary>
        public DateTime GetDateFromEVBETIXDataSource(string Date)
        {
            DateTime dtDate;
            // The exact format is tried first, after trimming spaces. A null Date throws here.
            if (DateTime.TryParseExact(Date.Trim(), DataSourceDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate))
                return dtDate;
            // Any other text is read in the current culture, which throws a FormatException when
            // the text is not a date at all.
            return DateTime.Parse(Date, CultureInfo.CurrentCulture);
        }

        public string GetEVBETIXDataSourceDouble(double dValue)
        {
            return dValue.ToString(CultureInfo.InvariantCulture);
        }

        public double GetDoubleFromEVBETIXDataSource(string sValue)
        {
            // Empty or null text reads as 0. Otherwise a dot is the decimal separator, so "1.5"
            // gives 1.5, and text in any other format throws.
            return string.IsNullOrEmpty(sValue) ? 0 : Double.Parse(sValue, CultureInfo.InvariantCulture);
        }

        public string GetEVBETIXDataSourceDecimal(decimal dValue)
        {
            return dValue.ToString(CultureInfo.InvariantCulture);
        }

        public decimal GetDecimalFromEVBETIXDataSource(string sValue)
        {
            // Follows the same rules as the double reader, with decimal precision.
            return string.IsNullOrEmpty(sValue) ? 0 : Decimal.Parse(sValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Time as the host stores it: hours and minutes as one number, 14:30 gives 1430.
        /// </summary>
        public int GetTimeFormated(DateTime dtDate)
        {
            return dtDate.Hour * 100 + dtDate.Minute;
        }

        /// <summary>
        /// The stored time "1430" (or "930") shown as "14:30" ("09:30").
        /// </summary>
        public string GetTimeFormated(string sBase)
        {
            // Padding to four digits handles early hours: "930" becomes "0930" and then "09:30",
            // "5" becomes "00:05", and empty or null gives "00:00". With five or more digits, all
            // but the last two go before the colon.
            string sTime = (sBase ?? "").Trim().PadLeft(4, '0');
            return sTime.Substring(0, sTime.Length - 2) + ":" + sTime.Substring(sTime.Length - 2);
        }

        public bool IsKeyPressed(System.Windows.Forms.Keys key)
        {
            // ModifierKeys holds only Shift, Control and Alt. For a combined value such as
            // Shift|Control all of them must be held, and Keys.None always gives true.
            return (System.Windows.Forms.Control.ModifierKeys & key) == key;
        }

        /// <summary>
        /// The text between the first sStart and the next sEnd; empty when either is missing.
        /// </summary>
        public string GetSubstringBetween(string sStart, string sEnd, string sText)
        {
            // sText must not be null, and only the first occurrence of sStart is used.
            int iStart = sText.IndexOf(sStart);
            if (iStart < 0)
                return "";
            iStart += sStart.Length;
            int iEnd = sText.IndexOf(sEnd, iStart);
            // For example, with "[" and "]" in "a[bc]d", the start 1 moves past the marker to 2,
            // the end is found at 4, and the result is "bc".
            return iEnd < 0 ? "" : sText.Substring(iStart, iEnd - iStart);
        }

        /// <summary>
        /// The text from the first sStart through the next sEnd, both included; without sEnd up to
        /// the end of the text.
        /// </summary>
        public string GetSubstringInclusive(string sStart, string sEnd, string sText)
        {
            int iStart = sText.IndexOf(sStart);
            if (iStart < 0)
                return "";
            int iEnd = sText.IndexOf(sEnd, iStart + sStart.Length);
            // The same example gives "[bc]", with a length of 4 + 1 - 1 = 4 from the start at 1.
            // Without a closing marker, "a[bcd" gives "[bcd".
            return iEnd < 0 ? sText.Substring(iStart) : sText.Substring(iStart, iEnd + sEnd.Length - iStart);
        }
        #endregion
    }
}
