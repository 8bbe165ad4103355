/*
 * Builds journal entries for export by loading tax lines and journal lines from the company
 * database and attaching the tax lines to the matching journal lines of each header. Query text
 * comes from resources, and the HANA or SQL Server version is chosen by the company's server type.
 * The constructor stores the company, log and settings, loads the tax code list used for
 * date-dependent lookups, and maps the configured export dimension to a column name for the line
 * query. GetJournalLines loads all rows once, splits them per header by TransId, assigns TAX1
 * lists, sets GoTo9999 and rebooking flags, and then resorts each header's lines. Exceptions are
 * caught inside each method and passed to ProgramError rather than rethrown, so a failure can
 * leave data partly filled.
 */
using SAP_Datev_AdddOn.Properties;
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAP_Datev_AdddOn
{
    internal class GetData
    {
        /// <summary>
        /// Raised by ProgramError with ErrorType.ProgramFail and a message built from the class
        /// name, the calling function name and the full exception text; it is raised only while a
        /// handler is attached.
        /// </summary>
        internal event Action<ErrorType, string> ErrorOccurred;

        #region private
        private LogWriter _Log = null;
        private Company _COMP = null;
        /// <summary>
        /// Transaction types handled as bank postings. For these, each line first looks for tax
        /// lines by source document line and falls back to tax lines booked on the same account,
        /// and the header also collects origin document numbers.
        /// </summary>
        private List<string> TransTypes_Bank = new List<string>() { "24", "46" };
        /// <summary>
        /// Column name passed as format argument {0} into the entry-lines query; it keeps this
        /// initial value when the constructor's switch is not reached.
        /// </summary>
        private string ExDimension = "ProfitCode";
        /// <summary>
        /// Passed to every JournalLine built from the entry-lines query.
        /// </summary>
        private int _Sachkontennummernlaenge = 0;
        private Configuration.B1Values _GUI = null;
        /// <summary>
        /// Filled once by FillTaxList. Each lookup takes the first entry whose SAP sign matches and
        /// whose EffecDate is on or before the line's TaxDate, so the list order decides which of
        /// several valid entries is used.
        /// </summary>
        private List<TaxCode> _Taxes;
        #endregion private

        #region constructor
        public GetData(ref Company COMP, ref LogWriter Log, Configuration.B1Values _GUI_Values)
        {
            try
            {
                _Log = Log;
                _COMP = COMP;
                _GUI = _GUI_Values;
                // If this conversion throws, the catch skips FillTaxList and the dimension
                // mapping, so _Taxes stays null and ExDimension keeps "ProfitCode".
                _Sachkontennummernlaenge = Convert.ToInt32(_GUI.Sachkontennummernlaenge);

                if (_Log != null)
                {
                    _Log.Write("Start", GetType().Name);
                }

                // Must run after _COMP is assigned, because FillTaxList reads the server type and
                // runs its query through LoadSQLData.
                FillTaxList();

                switch (_GUI.ExportDimension)
                {
                    case Dimensions.Dimension1:
                        ExDimension = "ProfitCode";
                        break;
                    case Dimensions.Dimension2:
                        ExDimension = "OcrCode2";
                        break;
                    case Dimensions.Dimension3:
                        ExDimension = "OcrCode3";
                        break;
                    case Dimensions.Dimension4:
                        ExDimension = "OcrCode4";
                        break;
                    case Dimensions.Dimension5:
                        ExDimension = "OcrCode5";
                        break;
                    // Dimension1 and any unmapped value both use ProfitCode.
                    default:
                        ExDimension = "ProfitCode";
                        break;
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
        #endregion constructor

        #region public
        /// <summary>
        /// Read Tax from SAP HANA/MSSQL database
        /// </summary>
        private void FillTaxList()
        {
            try
            {
                _Taxes = new List<TaxCode>();

                string Query = string.Empty;

                if (_COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                {
                    Query = Resources.HANA_TaxCodes;
                }
                else
                {
                    Query = Resources.SQL_TaxCodes;
                }

                // A null recordset from LoadSQLData, caused by a blank query or a failed call,
                // makes RecordCount throw, and the catch below handles it.
                Recordset RecSet = LoadSQLData(Query);

                // An empty result leaves _Taxes as an empty list, so every later lookup yields
                // null TaxData.
                if (RecSet.RecordCount > 0)
                {
                    RecSet.MoveFirst();

                    while (!RecSet.EoF)
                    {
                        _Taxes.Add(new TaxCode(RecSet.Fields));
                        RecSet.MoveNext();
                    }
                }

                // Releases the COM recordset once all rows have been copied into TaxCode objects.
                new Functions().ReleaseCOM<Recordset>(ref RecSet, false);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// Load SQL Data
        /// </summary>
        /// <param name="Query"></param>
        /// <param name="Param1"></param>
        /// <returns></returns>
        public Recordset LoadSQLData(string Query, object[] Param1 = null)
        {
            Recordset oRecordSet = null;

            try
            {
                if (Param1 != null)
                {
                    // Query is a composite format string, and the elements of Param1 fill {0}, {1}
                    // and so on in order. For the entry-lines query, {0} is ExDimension, {1} is
                    // TransIDs and {2} is the date column. The values go into the SQL text exactly
                    // as given.
                    Query = string.Format(Query, Param1);
                }

                // A blank query returns null without touching the database.
                if (!String.IsNullOrWhiteSpace(Query))
                {
                    if (_Log != null)
                    {
                        _Log.WriteQuery(Query, "LoadSQLData");
                    }
                    oRecordSet = new Functions().GetRecordset(ref _COMP, Query);
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }

            // Null when the query was blank or the call threw.
            return oRecordSet;
        }

        /// <summary>
        /// Load Journal Lines
        /// </summary>
        /// <param name="HeaderList"></param>
        /// <param name="TransIDs"></param>
        public void GetJournalLines(List<Journal> HeaderList, string TransIDs)
        {
            try
            {
                #region load all data

                #region TAX1
                List<JournalLineTax> AllTaxLines = new List<JournalLineTax>();
                Recordset RST = null;
                string Query = string.Empty;

                if (_COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                {
                    Query = Resources.HANA_BS_EntryLinesTAX1;
                }
                else
                {
                    Query = Resources.SQL_BS_EntryLinesTAX1;
                }

                // TransIDs fills {0} of the tax query, and every tax line for all headers is
                // loaded in this single call.
                RST = LoadSQLData(Query, new object[] { TransIDs });

                if (RST.RecordCount > 0)
                {
                    RST.MoveFirst();

                    while (!RST.EoF)
                    {
                        AllTaxLines.Add(new JournalLineTax(RST.Fields));
                        RST.MoveNext();
                    }
                }

                #endregion TAX1

                #region Lines OJDT und JDT1
                List<JournalLine> AllLines = new List<JournalLine>();
                Query = string.Empty;
                // The date column passed as {2}. TaxDate is the default, and RefDate is used when
                // the export date type is Buchungsdatum.
                string LocDate = "TaxDate";

                if(_GUI.ExportDatumstyp == ExportDateType.Buchungsdatum)
                {
                    LocDate = "RefDate";
                }

                if (_COMP.DbServerType == BoDataServerTypes.dst_HANADB)
                {
                    Query = Resources.HANA_BS_EntryLines;
                }
                else
                {
                    Query = Resources.SQL_BS_EntryLines;
                }

                // Same TransIDs as the tax query, so both lists cover the same set of entries and
                // are split per header in memory below.
                RST = LoadSQLData(Query, new object[] { ExDimension, TransIDs, LocDate });

                if (RST.RecordCount > 0)
                {
                    RST.MoveFirst();

                    while (!RST.EoF)
                    {
                        AllLines.Add(new JournalLine(RST.Fields, _Sachkontennummernlaenge));
                        RST.MoveNext();
                    }
                }
                #endregion Lines OJDT und JDT1
                #endregion load all data

                #region create journal

                //sort lines by ID
                foreach (var Header in HeaderList)
                {
                    // Holds the number of tax lines the header had before any were assigned. At
                    // the end it limits the GoTo9999 fallback to headers that had tax lines.
                    int TaxTransID = 0;

                    //Fill Header Tax Lines
                    List<JournalLineTax> LocTax = new List<JournalLineTax>();
                    LocTax.AddRange(AllTaxLines.Where(x => x.TransId == Header.TransId));

                    TaxTransID = LocTax.Count;

                    //Fill lines for one ID
                    List<JournalLine> LocLines = new List<JournalLine>();
                    List<JournalLine> TempLines = new List<JournalLine>(AllLines.Where(x => x.TransId == Header.TransId));

                    //Iterate over lines
                    foreach (var TLine in LocTax)
                    {
                        // Candidate base lines for this tax line: same source line number and
                        // array type, not a VAT line, and not interim type 1.
                        List<JournalLine> sLines = TempLines.Where(x => x.DocLine == TLine.SrcLineNum && x.DocArr == TLine.SrcArrType && x.VatLine == false && x.InterimType != 1).ToList();

                        if (sLines.Count > 1)
                        {
                            // Because && binds tighter than ||, the condition reads (credit tax
                            // line and credit sum matches) or (debit tax line and debit sum
                            // matches). Example: a credit tax line with BaseSum 100 and two credit
                            // lines of 60 and 40 gives a sum of 100, so both lines are marked.
                            if (TLine.CrditDebit == 'C' && sLines.Where(x => x.DebCred == 'C').Sum(y => y.Credit) == TLine.BaseSum || TLine.CrditDebit == 'D' && sLines.Where(x => x.DebCred == 'D').Sum(y => y.Debit) == TLine.BaseSum)
                            {
                                foreach (var sline in sLines)
                                {
                                    sline.GoTo9999 = true;
                                }
                            }
                        }
                    }

                    //Iterate over all lines
                    for (int i = 0; i < TempLines.Count; i++)
                    {
                        #region Process line in transaction types
                        if (TransTypes_Bank.Contains(Header.TransType))
                        {
                            List<JournalLineTax> SpecTax = new List<JournalLineTax>();

                            //LineId durch die aus der OPCH/OINV ersetzt
                            if (TempLines[i].DocLine != null)
                            {
                                // The VatLine check is on the journal line itself, so a VAT line
                                // never gets a match here and falls through to the account lookup.
                                SpecTax = LocTax.Where(x => x.SrcArrType == TempLines[i].DocArr && x.SrcLineNum == TempLines[i].DocLine && TempLines[i].VatLine == false).ToList();
                            }
                            if (SpecTax.Count == 0)
                            {
                                //Add only one TAX Position if there is not a base Line
                                TempLines[i].TAX1 = LocTax.Where(x => x.TransAcct == TempLines[i].Account).ToList();
                                // Removing assigned tax lines from LocTax stops later lines, and
                                // the leftover handling below, from claiming them again.
                                LocTax = LocTax.Except(TempLines[i].TAX1).ToList();

                                foreach (var jlt in TempLines[i].TAX1)
                                {
                                    // TaxData stays null when no tax code with this sign is valid
                                    // on the line's TaxDate.
                                    jlt.TaxData = _Taxes.FirstOrDefault(x => x.TaxSignSAP == jlt.TaxCodeSAP && x.EffecDate <= TempLines[i].TaxDate);
                                }
                            }
                            else
                            {
                                TempLines[i].TAX1 = SpecTax;
                                LocTax = LocTax.Except(TempLines[i].TAX1).ToList();

                                foreach (var jlt in TempLines[i].TAX1)
                                {
                                    jlt.TaxData = _Taxes.FirstOrDefault(x => x.TaxSignSAP == jlt.TaxCodeSAP && x.EffecDate <= TempLines[i].TaxDate);
                                }
                            }
                        }
                        #endregion Process line in transaction types

                        //Inc if Base lines
                        if (TempLines[i].TAX1.Count == 0 && TempLines[i].DocLine != null)
                        {
                            //Dont include files with downpayment
                            if (TempLines[i].SourceLine == null)
                            {
                                // Reached by non-bank lines, and by bank lines that got no tax
                                // lines above; tax lines are matched by source line number and
                                // array type.
                                TempLines[i].TAX1 = LocTax.Where(x => x.SrcLineNum == TempLines[i].DocLine && x.SrcArrType == TempLines[i].DocArr).ToList();
                                LocTax = LocTax.Except(TempLines[i].TAX1).ToList();

                                foreach (var jlt in TempLines[i].TAX1)
                                {
                                    jlt.TaxData = _Taxes.FirstOrDefault(x => x.TaxSignSAP == jlt.TaxCodeSAP && x.EffecDate <= TempLines[i].TaxDate);
                                }
                            }
                        }

                        try
                        {
                            // An interim line of type 1 followed directly by a line of type 0 is
                            // rebooked when its amount differs from the summed tax base: its debit
                            // or credit becomes the summed tax base, and the next line gets
                            // this line's account as contra account. The bounds check on i + 1
                            // keeps the last line from reading past the list.
                            if (TempLines[i].InterimType == 1 && TempLines[i].TAX1 != null && TempLines[i].TAX1.Count() > 0 && TempLines.Count > i + 1 && TempLines[i + 1].InterimType == 0)
                            {
                                // Example: Amount 119 and a summed BaseSum of 100 differ. A credit
                                // line then gets Credit 100, and the next line is redirected with
                                // this line's account as its contra account.
                                if (TempLines[i].Amount != TempLines[i].TAX1.Sum(x => x.BaseSum))
                                {
                                    // With a summed base of zero the amounts stay unchanged, but
                                    // the next line is still redirected.
                                    if (TempLines[i].TAX1.Sum(x => x.BaseSum) != 0)
                                    {
                                        if (TempLines[i].DebCred == 'C')
                                        {
                                            TempLines[i].Credit = TempLines[i].TAX1.Sum(x => x.BaseSum);
                                        }
                                        else
                                        {
                                            TempLines[i].Debit = TempLines[i].TAX1.Sum(x => x.BaseSum);
                                        }
                                    }

                                    TempLines[i + 1].NewAccount = TempLines[i + 1].Account;
                                    TempLines[i + 1].NewContraAccount = TempLines[i].Account;
                                    TempLines[i + 1].SetNewAccount = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            int ID = TempLines[0].TransId;
                        }

                        // Lines keep their original order here; ResortJournalEntrys reorders them
                        // afterwards.
                        LocLines.Add(TempLines[i]);
                    }

                    #region Process line in transaction types
                    if (TransTypes_Bank.Contains(Header.TransType))
                    {
                        string SubQuery = string.Empty;
                        // The query takes a table argument as {0} and the header's CreatedBy as
                        // {1}.
                        Query = Resources.SQL_BS_Entries_DocEntries_ZL_BL;
                        Recordset RST_2 = (Recordset)_COMP.GetBusinessObject(BoObjectTypes.BoRecordset);

                        switch (Header.TransType)
                        {
                            // Only the two bank types reach this switch, so RST_2 is always
                            // reassigned from LoadSQLData.
                            case "24":
                                RST_2 = LoadSQLData(Query, new object[] { "RCT", Header.CreatedBy });
                                break;
                            case "46":
                                RST_2 = LoadSQLData(Query, new object[] { "VPM", Header.CreatedBy });
                                break;
                        }

                        if (RST_2.RecordCount > 0)
                        {
                            RST_2.MoveFirst();

                            while (!RST_2.EoF)
                            {
                                // Each OriginDocNum is stored as text in the header's DocEntries.
                                Header.DocEntries.Add(Convert.ToString(RST_2.Fields.Item("OriginDocNum").Value));
                                RST_2.MoveNext();
                            }
                        }

                        new Functions().ReleaseCOM<Recordset>(ref RST_2, false);
                    }
                    #endregion Process line in transaction types

                    #region Add missing tax core lines
                    // Tax lines that no journal line has claimed so far.
                    if (LocTax.Count > 0)
                    {
                        //Nur wenn waagerechte Steuerdruckfeststellung
                        List<aa<string, int>> VatGroups = LocLines.Where(x => x.VatLine == true).GroupBy(y => y.VatGroup).Select(z => new aa<string, int>(z.Key, z.Count())).ToList();
                        // Goes on only when VAT lines exist and each VatGroup occurs on exactly
                        // one VAT line.
                        if (VatGroups != null && VatGroups.Count > 0 && VatGroups.Where(x => x.Count > 1).ToList().Count == 0)
                        {
                            List<JournalLine> InterimLine6 = LocLines.Where(x => x.InterimType == 6).ToList();

                            // A single interim type 6 line takes all remaining tax lines. With
                            // zero or several such lines nothing is assigned.
                            if (InterimLine6.Count == 1)
                            {
                                InterimLine6[0].TAX1 = LocTax;
                                // TAX1 is the same list as LocTax, so Except leaves LocTax empty,
                                // and the GoTo9999 check below then does not fire.
                                LocTax = LocTax.Except(InterimLine6[0].TAX1).ToList();
                                // The line takes its array type and line number from the first tax
                                // line, and the loop then rewrites every tax line to point back to
                                // those values.
                                InterimLine6[0].DocArr = InterimLine6[0].TAX1[0].SrcArrType;
                                InterimLine6[0].DocLine = InterimLine6[0].TAX1[0].SrcLineNum;

                                foreach (var jlt in InterimLine6[0].TAX1)
                                {
                                    jlt.TaxData = _Taxes.FirstOrDefault(x => x.TaxSignSAP == jlt.TaxCodeSAP && x.EffecDate <= InterimLine6[0].TaxDate);
                                    jlt.IsIterim76 = true;
                                    jlt.SrcArrType = InterimLine6[0].DocArr;

                                    if (InterimLine6[0].DocLine != null)
                                    {
                                        jlt.SrcLineNum = (int)InterimLine6[0].DocLine;
                                    }
                                }
                            }
                        }
                    }
                    #endregion Add missing tax core lines
                    // Example: one leftover tax line with BaseSum 100 and VatSum 19 totals 119,
                    // which is above 0, so every line of this header is marked.
                    if (TaxTransID != 0 && LocTax.Count > 0 && LocTax.Sum(x => x.BaseSum + x.VatSum) > 0)
                    {
                        foreach (var line in LocLines)
                        {
                            line.GoTo9999 = true;
                        }
                    }

                    // Copies the collected lines into the header before ResortJournalEntrys
                    // reorders them.
                    Header.Lines = new List<JournalLine>(LocLines);
                    Header.ResortJournalEntrys();
                }
                #endregion create journal
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
        #endregion public

        #region private
        /// <summary>
        /// Fehler Prozess
        /// </summary>
        /// <param name="ex">Exeption</param>
        private void ProgramError(Exception ex)
        {
            if (ErrorOccurred != null)
            {
                // Passes stack depth 2 to the helper, so the reported name is resolved from the
                // frames above ProgramError.
                string FunctionName = new Functions().GetCurrentFunctionName(2);
                ErrorOccurred(ErrorType.ProgramFail, string.Format("{0} - {1}, Msg: {2}", GetType().Name, FunctionName, ex.ToString()));
            }

            if (_Log != null)
            {
                // Logs the exception with the class name and a depth of 3, and is skipped when no
                // log was given.
                _Log.WriteError(ex, GetType().Name, 3);
            }
        }
        #endregion private
    }
}
