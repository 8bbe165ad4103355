/*
 * Turns one journal entry into DATEV booking-batch rows, each returned as a string array.
 * ConvertToDatevFormat first checks the entry's lines and skips invalid, canceled or canceling
 * entries. Otherwise it calls ConvertToDatevRegular, which collects runs of journal lines into
 * DATEV lines and regroups each run by account in GroupAndChooseMode, rebuilding a run through
 * ConvertToDatevMultiAccount when it yields several entries. If any of these throws
 * DatevMainException, ConvertToDatev9999 rebuilds the entry with one DATEV line per journal line.
 * Optimizer then merges lines sharing a key and drops non-positive ones, while all outcomes are
 * recorded as statuses on the Journal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAP_Datev_AdddOn
{
    /// <summary>
    /// Class to convert data to other formats.
    /// 
    /// Klasse zur Datenkonvertierung.
    /// </summary>
    class ConvertData
    {
        /// <summary>
        /// Configuration handed unchanged to every DatevLineBuchungsstapel this class creates.
        /// </summary>
        Configuration.Types.SingleType _SConf = null;
        /// <summary>
        /// GUI values handed to every DatevLineBuchungsstapel; Optimizer also reads
        /// Sachkontennummernlaenge from it to decide whether a dropped zero line is reported.
        /// </summary>
        Configuration.B1Values _VarGUI = null;
        /// <summary>
        /// May be null; every use in this class is guarded by a null check, so conversion also runs
        /// without logging.
        /// </summary>
        LogWriter _Log = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertData"/> class.
        /// </summary>
        /// <param name="Log">EventLog</param>
        /// <param name="SConf">Config</param>
        /// <param name="VarGUI">GUI Values</param>
        /// 
        /// <summary>
        /// Konstruktor für ConvertData Objekt.
        /// </summary>
        /// <param name="Log">EventLog</param>
        /// <param name="SConf">Config</param>
        /// <param name="VarGUI">GUI Werte</param>
        internal ConvertData(ref LogWriter Log, Configuration.Types.SingleType SConf, Configuration.B1Values VarGUI)
        {
            // Any exception while storing the arguments is only logged, so the object is still
            // created, possibly with fields left null.
            try
            {
                _Log = Log;
                _VarGUI = VarGUI;
                if (_Log != null) _Log.Write("Start", GetType().Name);
                _SConf = SConf;
            }
            catch (Exception exc)
            {
                if (_Log != null) _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled);
            }
        }

        /// <summary>
        /// Conversion of Journal to Datev Booking line format.
        /// </summary>
        /// <param name="JEntry">Journal Entry</param>
        /// <returns></returns>
        /// 
        /// <summary>
        /// Datenkonvertierung vom Journal-Format zum Datev-Buchungsformat.
        /// </summary>
        /// <param name="JEntry">Journal Eintrag</param>
        /// <returns></returns>
        internal List<string[]> ConvertToDatevFormat(ref Journal JEntry)
        {
            // Stays empty when validation fails or the entry is a cancellation, because ListOfDLBS
            // is then never filled and Optimizer gets an empty list.
            List<string[]> ListOfDatevBuchungen = new List<string[]>();

            try
            {
                List<DatevLineBuchungsstapel> ListOfDLBS = new List<DatevLineBuchungsstapel>();

                try
                {
                    // Only 'C' and 'D' are accepted in a line's DebCred field; any other character
                    // marks the entry as inconsistent.
                    Char[] CharArr = { 'C', 'D' };
                    Boolean RetVal1 = true; // Sachkonten in Ordnung
                    Boolean RetVal2 = true; // DebCred-Werte in Ordnung
                    List<Int32> ListAccountZero = new List<int>();
                    List<Int32> ListDebCred = new List<int>();
                    // All lines are checked before any conversion, and the failing rows are
                    // collected as Line_ID + 1, so a line with Line_ID 0 is reported as row 1.
                    foreach (JournalLine Line in JEntry.Lines)
                    {
                        // The account value "-9999" is treated as a DATEV account that was not
                        // set, as the status text below states.
                        if (Line.Account == "-9999")
                        {
                            ListAccountZero.Add(Line.Line_ID + 1); RetVal1 = false;
                        }
                        if (!CharArr.Contains(Line.DebCred))
                        {
                            ListDebCred.Add(Line.Line_ID + 1); RetVal2 = false;
                        }
                    }

                    // Only one error status is written: a missing account takes precedence over
                    // invalid DebCred values, even if both occur.
                    if (!RetVal1)
                    {
                        JEntry.AddStatus("DATEV Konto bei mindestens einer Zeile nicht gesetzt.", String.Format("Zeilen: {0}", String.Join<Int32>(",", ListAccountZero)), InformationLevel.Error);
                    }
                    else if (!RetVal2)
                    {
                        JEntry.AddStatus("Datensatz inkonsistent.", String.Format("Feld \"DebCred\" enthält nicht zugelassene Werte. (Zeilen: {0})", String.Join<Int32>(",", ListDebCred)), InformationLevel.Error);
                    }
                    else
                    {
                        // Canceled entries and the cancellations themselves get a warning naming
                        // the other transaction and produce no DATEV lines.
                        if (JEntry.Canceled)
                        {
                            JEntry.AddStatus(String.Format("Stornierung - Ref1: {0}", JEntry.Ref1), String.Format("Buchung wurde nicht exportiert. Storniert durch Buchung mit Transaktionsnr. {0}", JEntry.CanceledBy), InformationLevel.Warning);
                        }
                        else if (JEntry.Cancelation)
                        {
                            JEntry.AddStatus(String.Format("Stornierung - Ref1: {0}", JEntry.Ref1), String.Format("Buchung wurde nicht exportiert. Stornierung für Buchung mit Transaktionsnr. {0}", JEntry.CancelationFor), InformationLevel.Warning);
                        }
                        else
                        {
                            // Für die Normalen-Buchungssätze (Alle Zeilen haben jeweils einen Debitoren OR Kreditor, umsatzsteuerrelevant oder nicht (z.B. Bank!), in einem SKR enthalten, jeweils auf der richtigen Buchungsseite, keine Steuerliche-Sonderfälle wie Kleinunternehmer, etc., usw.)
                            ListOfDLBS = ConvertToDatevRegular(JEntry);
                        }
                    }
                }
                catch (DatevMainException exc)
                {
                    // A DatevMainException from the regular conversion is recorded as a warning,
                    // and the entry is rebuilt line by line instead; ConvertToDatev9999 handles
                    // its own errors, so nothing further is thrown from here.
                    JEntry.AddStatus(exc, InformationLevel.Warning);

                    // Interim
                    ListOfDLBS = ConvertToDatev9999(JEntry);
                }

                // Optimizer fills this list with zero-amount problems; they are recorded as
                // warnings and do not stop the other lines from being returned.
                List<Exception> ListDZLE = new List<Exception>();
                ListOfDatevBuchungen.AddRange(Optimizer(ListOfDLBS, ListDZLE));

                if (ListDZLE.Count > 0)
                {
                    foreach (Exception exc in ListDZLE)
                    {
                        JEntry.AddStatus(exc, InformationLevel.Warning);
                    }
                }

                // The "ok" status is added only when no other status was recorded, including
                // warnings and infos set during conversion.
                if (JEntry.Status.Count() == 0) JEntry.AddStatus(string.Format("ok - Ref1: {0}", JEntry.Ref1), InformationLevel.Info);
            }
            catch (Exception exc)
            {
                // Any other failure is only logged; whatever was already added to the result is
                // returned.
                if (_Log != null) _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled);
            }

            return ListOfDatevBuchungen;
        }

        /// <summary>
        /// Dictionary recognizes contra accounts.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ListDZLE"></param>
        /// <returns></returns>
        /// 
        /// <summary>
        /// Dictionary sortiert die Gegenkonten.
        /// </summary>
        /// <param name="Data">Buchungen im Datev Format</param>
        /// <param name="ListDZLE">ExceptionList</param>
        /// <returns></returns>
        private List<string[]> Optimizer(List<DatevLineBuchungsstapel> Data, List<Exception> ListDZLE)
        {
            // Output rows; filled only at the end and only when at least one positive line
            // survived the merging.
            List<string[]> ListOfDatevBuchungen = new List<string[]>();
            string retVal = string.Empty;
            try
            {
                // Lines with equal OptimizerKey are merged into one entry by adding their
                // LineAmount; the stored object itself is updated, not a copy.
                Dictionary<string, DatevLineBuchungsstapel> dic = new Dictionary<string, DatevLineBuchungsstapel>();

                // Only compared against zero, so it acts as a marker that some positive line was
                // kept rather than as an exact total.
                Decimal gSum = 0;
                foreach (DatevLineBuchungsstapel DLBS in Data)
                {
                    retVal = DLBS.OptimizerKey;
                    DatevLineBuchungsstapel t;
                    // Example: a first line with key K and amount 100 is stored; a second line
                    // with K and amount 50 removes it, raises it to 150 and adds it again.
                    if (dic.TryGetValue(retVal, out t))
                    {
                        dic.Remove(retVal);
                        t.LineAmount = t.LineAmount + DLBS.LineAmount;

                        // A merged sum of zero or less removes the key for good; for instance 100
                        // plus -100 gives 0, and the line is dropped. A later line with the same
                        // key then starts a new entry.
                        if (t.LineAmount > 0)
                        {
                            dic.Add(retVal, t); gSum += t.LineAmount;
                        }
                        else if (Convert.ToInt32(_VarGUI.Sachkontennummernlaenge) < (t.ThisLine[6].Length) || Convert.ToInt32(_VarGUI.Sachkontennummernlaenge) < (t.ThisLine[7].Length))
                        {
                            // A dropped line is reported only when the account or contra account
                            // (fields 6 and 7) is longer than the configured
                            // Sachkontennummernlaenge; with length 4 and contra account "70000" it
                            // is reported, otherwise it vanishes silently. Field 10 supplies the
                            // Ref1 shown in the message.
                            ListDZLE.Add(new DatevMainException(String.Format("0-Line - Ref1: {0}", t.ThisLine[10]), new DatevZeroAmountException(String.Format("Konto ohne Wert bebucht, dies ist in DATEV nicht zulässig. Konto: {0}; Gegenkonto: {1}", t.ThisLine[6], t.ThisLine[7]))));
                        }
                    }
                    else
                    {
                        // A first occurrence is kept only with a positive amount; the same length
                        // test decides whether a dropped one is reported.
                        if (DLBS.LineAmount > 0)
                        {
                            dic.Add(retVal, DLBS); gSum += DLBS.LineAmount;
                        }
                        else if (Convert.ToInt32(_VarGUI.Sachkontennummernlaenge) < (DLBS.ThisLine[6].Length) || Convert.ToInt32(_VarGUI.Sachkontennummernlaenge) < (DLBS.ThisLine[7].Length))
                        {
                            ListDZLE.Add(new DatevMainException(String.Format("0-Line - Ref1: {0}", DLBS.ThisLine[10]), new DatevZeroAmountException(String.Format("Konto ohne Wert bebucht, dies ist in DATEV nicht zulässig. Konto: {0}; Gegenkonto: {1}", DLBS.ThisLine[6], DLBS.ThisLine[7]))));
                        }
                    }
                }

                // nur Buchung in DATEV aufnehmen, falls Summe größer 0 ist (falls nicht, wurde schon eine Exception geworfen)
                    if (gSum > 0)
                    {
                        // Every kept entry becomes one output row, taken from its ThisLine array.
                        foreach (DatevLineBuchungsstapel l in dic.Values)
                        {
                            ListOfDatevBuchungen.Add(l.ThisLine);
                        }
                    }
            }
            catch (Exception exc)
            {
                if (_Log != null) _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled);
            }

            return ListOfDatevBuchungen;
        }

        /// <summary>
        /// Liste aller Journalbuchungen, die auf ein Konto mit SAP Steuerkennzeichen verweisen, aber nicht eindeutig in DATEV verbucht werden können.
        /// </summary>
        /// <param name="JEntry">Alle Journaleinträge</param>
        private List<DatevLineBuchungsstapel> ConvertToDatevRegular(Journal JEntry)
        {
            // Filled as runs of journal lines are collected; cleared before most
            // DatevMainExceptions so the caller discards partial output.
            List<DatevLineBuchungsstapel> ListOfDatevBuchungen = new List<DatevLineBuchungsstapel>();

            try
            {
                DatevLineBuchungsstapel DLine = null;

                // With exactly one document entry, its value becomes the shortened Ref1; otherwise
                // the journal's Ref1 is used.
                if (JEntry.DocEntries.Count == 1)
                {
                    JEntry.SetCuttedRef1(JEntry.DocEntries[0]);
                }
                else
                {
                    JEntry.SetCuttedRef1(JEntry.Ref1);
                }

                // Prüfung, eine Steuerzeile verweist auf mehrere Journalzeilen ohne Interimstyp
                if(JEntry.Lines.Where(x=> x.GoTo9999).Count() > 0) throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Eine Steuerzeile verweist auf mehrere Journalzeilen ohne Interimstyp."));

                // DLine is the DATEV line currently collecting journal lines; it stays open until
                // its CheckAmount call returns true, and then the next suitable line opens a new
                // one.
                DLine = null; // Lokale DLine Variable
                foreach (JournalLine JLine in JEntry.Lines)
                {
                        Func<JournalLineTax, bool> fnc1 = null; // local function vorher.
                    Func<JournalLine, bool> fnc2 = null; // local function vorher

                    // Steuerzeile?
                    if (DLine != null)
                    {
                        // Every line after the first is offered to the open DATEV line as a
                        // possible VAT line before the code decides whether to start a new DATEV
                        // line.
                        DLine.AddVat(JLine); // Bei Vorteile diese im DatevBuchungsstapel setzen, da Prozess in beiden Konvertierungsmethoden benötigt wird (nicht mehr andersrum, zukünftig nur BS)
                    }

                    // A new run starts when none is open yet or the open one reports through
                    // CheckAmount that its amount is complete.
                    if (DLine == null || DLine.CheckAmount())
                    {
                        // Gruppieren, am Anfang damit gruppierte Steuerzeile im ersten Durchlauf wirkt
                        if (DLine != null && JEntry.Lines.LastOrDefault() != JLine && !JLine.VatLine)
                        {
                            // With false, grouping covers the finished run from its start line up
                            // to, but not including, the current line, and the run's DATEV line is
                            // still the last list element.
                            GroupAndChooseMode(ListOfDatevBuchungen, JEntry, JLine, DLine, false); // Buchungen zwischen der letzten und der eigentlichen müssen gruppiert werden
                        }

                        // The last journal line and VAT lines never open a DATEV line; the last
                        // line is folded into the open run by the grouping call further below.
                        if (JEntry.Lines.LastOrDefault() != JLine && !JLine.VatLine)
                        {
                            // The new DATEV line starts from this journal line and becomes DLine,
                            // so the following steps and later lines update it.
                            ListOfDatevBuchungen.Add(new DatevLineBuchungsstapel(ref _Log, _SConf, _VarGUI, JLine, JEntry));
                            DLine = ListOfDatevBuchungen[ListOfDatevBuchungen.Count - 1];
                            // The opening amount is Credit + Debit of the starting line, with the
                            // line's DebCred side.
                            DLine.SetLineAmount(JLine.DebCred, (JLine.Credit + JLine.Debit));
                            // The line's LicTradNum is written to field 40 of the DATEV line.
                            DLine.SetValue(JLine.LicTradNum, 40);

                        }
                    }

                    // Normale Buchung oder Steuerkontenberücksichtigung oder Interoffice-Kostenstellenverrechnungen?
                    if (!JLine.VatLine)
                    {
                        // Allgemein - Betrag
                        // Allgemein - Steuerfelder
                        DLine.AddAmount(JLine, true);
                    }

                    // Wenn Steuerzeile
                    // => Gegenkonto/Gegenkonto EU-Land UStID
                    if (!JLine.VatLine)
                    {
                        // Contra account and info fields are set only from non-VAT lines, so VAT
                        // lines change only amounts through AddVat.
                        DLine.SetContraValues(JLine, false);

                        // Allgemein - Freitextfelder
                        // MatchReferenz
                        DLine.SetInfoFields(ref JEntry);
                    }

                    

                    // Aufbereitung von einzelnen Journaleinträgen als Ganzes, Kontentwechsel wird hierbei gekennzeichnet / markiert
                    // erst hier, da Konvertierung normaler Journaleinträge vor Aufbereitung von einzelnen Journaleinträgen oder ganzen Journalen stattfinden muss
                    if (JEntry.Lines.LastOrDefault() == JLine)
                    {
                        // individuelle Gruppierung beim letzten Journaleintrag, damit DLine sicher zugewiesen wird und im vorletzten Datensatz gruppierte Steuerzeile wirkt
                        //
                        // SAP: DATEV-AUTO-B
                        GroupAndChooseMode(ListOfDatevBuchungen, JEntry, JLine, DLine, true); // Gruppierung letzter Buchungen

                        // Prüfung, falls Automatikkonto verwendet wurde, aber folgende Steuerzeile fehlt
                        if (JEntry.DatevAutoWithoutVatLine()) {
                            // Clearing before throwing makes the caller fall back to line-by-line
                            // conversion with nothing left over from this attempt.
                            ListOfDatevBuchungen.Clear();
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Automatikkonto ohne Steuerzeile."));
                        }
                    }

                    // SAP: DATEV-AUTO-A
                    // Prüfung, falls Automatikkonto verwendet wurde, aber Steuerkennzeichen von Steuerzeile abweicht
                    if (JLine.DatevAutoA)
                    {
                        // Counts tax entries of an automatic-account line whose DATEV VAT group
                        // account differs from the line's own; any such entry sends the whole
                        // entry to the fallback.
                        Int32 VatGroupCount = JLine.TAX1.Where(fnc1 ?? (fnc1 = x => (x.VatGroupDatevAccount != JLine.VatGroupDatevAccount))).Count();

                        if (VatGroupCount > 0)
                        {
                            ListOfDatevBuchungen.Clear();
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Automatikkonto mit abweichenden DATEV-Steuerkennzeichen verwendet."));
                        }
                    }

                    // Letzter Eintrag?
                    if (JLine == JEntry.Lines.LastOrDefault())
                    {
                        // Counts lines inside the last run, from its start line to the last line,
                        // that carry a reverse-charge tax entry.
                        Int32 Cnt = JEntry.Lines.Where(fnc2 ?? (fnc2 = x => x.Line_ID >= DLine._StartLine_ID && x.Line_ID <= JLine.Line_ID && x.TAX1.Where(y => y.AcqstnRvrs).Count() > 0)).Count();
                        if (Cnt == 0) // "Reverse-Charge in Zeile"
                        {
                            // The balance and total checks run only when no line sets a new
                            // account.
                            if(JEntry.Lines.Where(x => x.SetNewAccount).Count() == 0)
                            { 
                                // letztes ungleich bereits geprüft (siehe CheckAmount) 
                                if (!DLine.CheckAmount() && DLine._DebCred == JLine.DebCred && !DLine.CheckVat()) {
                                    // Thrown when the run is not balanced, its side equals the
                                    // last line's side and CheckVat fails.
                                    throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Debitor/Kreditor-Wechsel ohne Ausgleich."));
                                }

                                // Wertvergleich zwischen SAP und DATEV
                                Decimal RetValCredJournal = JEntry.Lines.Sum(x => x.Credit);
                                Decimal RetValDebJournal  = JEntry.Lines.Sum(x => x.Debit);
                                // DATEV-side totals are summed from the unmodified creditor,
                                // debtor and complete amounts of all DATEV lines built so far.
                                Decimal RetValCredDatev   =  ListOfDatevBuchungen.Sum(y => y._AmountCreditor_WhtOutModification);
                                Decimal RetValDebDatev   =  ListOfDatevBuchungen.Sum(y => y._AmountDebitor_WhtOutModification);
                                Decimal RetValComplete    =  ListOfDatevBuchungen.Sum(y => y._AmountComplete_WthOutModification);

                                // If any DATEV line is on the creditor side, the journal's credit
                                // total must equal either the DATEV creditor total or the complete
                                // total; for example, journal credits of 119 pass against a
                                // creditor total of 119.
                                if (ListOfDatevBuchungen.Where(x => x._DebCred == 'C').Count() > 0)
                                {
                                    if ((RetValCredJournal.CompareTo(RetValCredDatev) != 0) && (RetValCredJournal.CompareTo(RetValComplete) != 0))
                                    {
                                        ListOfDatevBuchungen.Clear();
                                        throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Werte stimmen nicht mit den Journaleinträgen überein."));
                                    }
                                }

                                // The same test for the debtor side, against the DATEV debtor
                                // total or the complete total.
                                if (ListOfDatevBuchungen.Where(x => x._DebCred == 'D').Count() > 0)
                                {
                                    if ((RetValDebJournal.CompareTo(RetValDebDatev) != 0) && (RetValDebJournal.CompareTo(RetValComplete) != 0))
                                    {
                                        ListOfDatevBuchungen.Clear();
                                        throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Werte stimmen nicht mit den Journaleinträgen überein."));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With reverse charge in the last run the totals are not compared, and
                            // a warning explains that SAP and DATEV values differ.
                            JEntry.AddStatus(String.Format("ok - Ref1: {0}", JEntry.Ref1), "Abweichende Werte SAP/DATEV aufgrund von automatischer Buchung der Rückerwerbssteuerkonten in DATEV.", InformationLevel.Warning);
                        }
                    }
                }   

                // An info status is added when any line was rounded to two decimals.
                if (JEntry.Lines.Where(x => x.Rounded).Count() > 0) JEntry.AddStatus(String.Format("ok - Ref1: {0}", JEntry.Ref1), "Der Buchungssatz wurde auf zwei Nachkommastellen gerundet.", InformationLevel.Info);
            }
            catch (DatevMainException exc)
            {
                // Passed on so ConvertToDatevFormat can switch to the fallback.
                throw exc;
            }
            catch (Exception exc)
            {
                // Other exceptions are recorded on the entry and logged only when a log writer
                // exists; without one they are swallowed, and the list built so far is returned.
                if (_Log != null) { JEntry.AddStatus(exc, InformationLevel.Error); _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled); }
            }

            return ListOfDatevBuchungen;
        }

        // SAP: DATEV-AUTO-B
        private void GroupAndChooseMode(List<DatevLineBuchungsstapel> ListOfDatevBuchungen, Journal JEntry, JournalLine JLine, DatevLineBuchungsstapel DLine, Boolean GroupWthActualLine)
        {
            // Regroups the lines of the current run by account and related fields, assigns tax
            // entries to each group and decides whether the run's single DATEV line is kept with
            // tax fields set or replaced by one DATEV line per group.
            try
            {
                // LINQ Zeilen gruppieren
                List<JournalLine> WorkingList = new List<JournalLine>();

                if (GroupWthActualLine)
                {
                    // With GroupWthActualLine the current line belongs to the run (used for the
                    // last line); otherwise the run ends just before it.
                    WorkingList = JEntry.Lines.Where(x => (x.Line_ID >= DLine._StartLine_ID) && (x.Line_ID <= JLine.Line_ID)).ToList();
                }
                else
                {
                    WorkingList = JEntry.Lines.Where(x => (x.Line_ID >= DLine._StartLine_ID) && (x.Line_ID < JLine.Line_ID)).ToList();
                }

                List<JournalLinesMultiAccount> WorkingListMultiAccount = new List<JournalLinesMultiAccount>();

                // VAT lines and the run's start line are left out, since the start line is already
                // represented by DLine.
                var groupedJLines = WorkingList.Where(x => !x.VatLine && !(x.Line_ID == DLine._StartLine_ID))
                                     .GroupBy(x => new { Account = x.Account, AcctCount = x.AcctCount, DatevAutoA = x.DatevAutoA, Project = x.Project, ProfitCode = x.ProfitCode, DocArr = x.DocArr, DocLine = x.DocLine, DebCred = x.DebCred, SetNewAccount = x.SetNewAccount, NewAccount = x.NewAccount, NewContraAccount = x.NewContraAccount });

                // Each group sums the GrossAmount of its lines and records the open DATEV line's
                // CheckVat result.
                WorkingListMultiAccount = groupedJLines
                                    .Select(g => new JournalLinesMultiAccount { Account = g.Key.Account, AcctCount = g.Key.AcctCount, DatevAutoA = g.Key.DatevAutoA, GrossSum = g.Sum(xx => xx.GrossAmount), Project = g.Key.Project, ProfitCode = g.Key.ProfitCode, DocArr = g.Key.DocArr, DocLine = g.Key.DocLine, DebCred = g.Key.DebCred, VatCredDebEquals = DLine.CheckVat(), SetNewAccount = g.Key.SetNewAccount, NewAccount = g.Key.NewAccount, NewContraAccount = g.Key.NewContraAccount })
                                    .ToList();

                List<JournalLinesMultiAccount> WorkingListMultiAccountAdd = new List<JournalLinesMultiAccount>();

                foreach (JournalLinesMultiAccount JLineMA in WorkingListMultiAccount)
                {
                    foreach (JournalLine j in WorkingList.Where(x => x.Account == JLineMA.Account))
                    {
                        // Tax entries are attached to a group when their source document type and
                        // line match the group's DocArr and DocLine, searching all run lines with
                        // the same account.
                        List<JournalLineTax> test = j.TAX1.Where(x => (x.SrcArrType == JLineMA.DocArr && x.SrcLineNum == JLineMA.DocLine)).ToList();
                        JLineMA.TAX1.AddRange(test);
                    }

                    // Fall: Es gibt eine MULTI-ACCOUNT b1 Zeile zu einer Interimszeile, die ein "JLineMA.TAX1.Count() == 0" auslöst, aber durch eine weitere Zeile beim vorherigen Durchlauf korrekt zugeordnet wurde
                    Int32 z76   = JLineMA.TAX1.Where(x => x.IsIterim76).ToList().Count();

                    // Tax entries are reassigned when a single-account group found none, or when
                    // any attached entry is an interim type 76.
                    if ((JLineMA.TAX1.Count() == 0 && JLineMA.AcctCount == 1) || z76 > 0)
                    {
                        List<JournalLineTax> JLTax1 = new List<JournalLineTax>();
                        if (z76 == 0)
                        {
                            // Without interim entries, tax entries are looked up by TransAcct
                            // equal to the group's account instead.
                            foreach (JournalLine JLine1 in WorkingList.Where(x => x.Account == JLineMA.Account))
                            {
                                JLTax1.AddRange(JLine1.TAX1.Where(x => x.TransAcct == JLineMA.Account));
                            }
                        }
                        else
                        {
                            JLTax1 = JLineMA.TAX1.ToList();
                        }

                        // Code-Verkürzung und allgemeine Zusammenfassung, Unterteilung JLineMA und Count() - Vor/Nach Split
                        if (JLTax1.Count() == 1)
                        {
                            if (z76 == 0)
                            {
                                JLineMA.TAX1 = JLTax1;
                            }

                            // Gross is base plus VAT, negated when the tax side differs from the
                            // group's side; base 100 and VAT 19 on 'C' for a 'D' group gives -119.
                            Decimal t = JLTax1[0].BaseSum + JLTax1[0].VatSum;
                            if (JLineMA.DebCred != JLTax1[0].CrditDebit)
                            {
                                t *= -1;
                            }
                            JLineMA.GrossSum = t;
                        } // Normal /Wenn zwingend erforderlich: Mindestens eine DATEV-Steuerspalte ist über die Steuerkonten-Nummer identifiziert -> Auslesen inklusive -> mehrere Steueraccounts -> weiter mit dem Split auf Spaltenebene

                        // Sonderlocke: Falls es mehrere Einträge gibt, Einträge auf mehrere Spalten verteilen
                        if (JLTax1.Count() > 1)
                        {
                            // With several tax entries, the group keeps only the first, and its
                            // gross is computed from that entry alone.
                            if (z76 == 0)
                            {
                                JLineMA.TAX1 = new List<JournalLineTax>();
                                JLineMA.TAX1.Add(JLTax1[0]);
                            }

                            Decimal t = JLTax1[0].BaseSum + JLTax1[0].VatSum;
                            if (JLineMA.DebCred != JLTax1[0].CrditDebit)
                            {
                                t *= -1;
                            }
                            JLineMA.GrossSum = t;

                            // Each further tax entry becomes its own group with the gross of that
                            // entry, so one journal line can yield several DATEV lines.
                            for (int i = 1; i < JLTax1.Count(); i++)
                            {
                                t = JLTax1[i].BaseSum + JLTax1[i].VatSum;
                                if (JLineMA.DebCred != JLTax1[i].CrditDebit)
                                {
                                    t *= -1;
                                }

                                // Only these fields are copied into the split group; DebCred,
                                // SetNewAccount, NewAccount and NewContraAccount are not set here.
                                JournalLinesMultiAccount JLineNew = new JournalLinesMultiAccount { Account = JLineMA.Account, AcctCount = JLineMA.AcctCount, DatevAutoA = JLineMA.DatevAutoA, GrossSum = t, Project = JLineMA.Project, ProfitCode = JLineMA.ProfitCode, DocArr = JLineMA.DocArr, DocLine = JLineMA.DocLine, VatCredDebEquals = DLine.CheckVat() };
                                WorkingListMultiAccountAdd.Add(JLineNew);

                                JLineNew.TAX1 = new List<JournalLineTax>();
                                JLineNew.TAX1.Add(JLTax1[i]);

                                // For interim entries the moved tax entry is removed from the
                                // original group so it is not counted twice.
                                if (z76 > 0) // Steuerzeile löschen
                                {
                                    JLineMA.TAX1.Remove(JLTax1[i]);
                                }
                            }
                        }
                    }
                }

                // Split groups are appended after the loop so the loop above does not visit them.
                WorkingListMultiAccount.AddRange(WorkingListMultiAccountAdd);

                // With more than one group the run's DATEV line, still the last list element, is
                // replaced by one line per group.
                if (WorkingListMultiAccount.Count() > 1)
                {
                    ListOfDatevBuchungen.RemoveAt(ListOfDatevBuchungen.Count - 1);
                    ListOfDatevBuchungen.AddRange(ConvertToDatevMultiAccount(WorkingList, WorkingListMultiAccount, JEntry));
                }
                else
                {
                    // Single-group path: tax entries of all run lines, current line included, are
                    // collected regardless of GroupWthActualLine.
                    List<JournalLineTax> JLTax1 = new List<JournalLineTax>();
                    foreach (JournalLine JLine1 in JEntry.Lines.Where(x => x.Line_ID >= DLine._StartLine_ID && x.Line_ID <= JLine.Line_ID))
                    {
                        JLTax1.AddRange(JLine1.TAX1);
                    }

                    // DATEV-AUTO-A - Elster-Steuerkonto-Steuerschluessel
                    Int32 CountVatGroupAccount = JLTax1.GroupBy(x => x.TaxData.TaxSignDatev).Count();

                    // Several distinct DATEV tax signs are rejected only when the current line
                    // uses an automatic account.
                    if(CountVatGroupAccount > 1)
                    {
                        if (JLine.DatevAutoA)
                        {
                            ListOfDatevBuchungen.Clear();
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevRegularException("Unterschiedliche Steuerkennzeichen/Buchungschlüssel für ein Nicht-Automatikkonto."));
                        }
                    }

                    if (CountVatGroupAccount == 1)
                    {
                        // With exactly one tax sign, the tax fields come from the first tax entry,
                        // provided some line of the entry uses DLine's contra account; that line's
                        // DatevAutoA flag is passed on.
                        JournalLine JLine1 = JEntry.Lines
                                                    .FirstOrDefault(x => x.Account == DLine.ContraAccount);

                        if (JLine1 != null)
                        {
                            // Falls ein Konto ohne Steuerfeld verwendet wurde (Vorteile, z.B. Ergebnisvortrag) wird das Steuerfeld vom Gegenkonto gesetzt
                            DLine.SetBU_SachV_FunkE(JLine1.DatevAutoA, JLTax1[0], true);
                        }
                    }

                    // An automatic account without any tax entry is accepted only when CheckVat
                    // succeeds; the tax fields are then set without a tax entry.
                    if (CountVatGroupAccount == 0 && JLine.DatevAutoA) // Steuerzeile mit Automatikkonto fehlt (wird GoTo9999 nicht erfüllt wird, wenn z.B. zwei Zeilen auf eine Steuerzeile verweisen (Nachteil, Bug)
                    {
                        if (DLine.CheckVat())
                        {
                            DLine.SetBU_SachV_FunkE(JLine.DatevAutoA, null, true);
                        }
                        else
                        {
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevMultiAccountException("Steuerzeile für Automatikkonto konnte nicht ermittelt werden."));
                        }
                    }
                }
            }
            catch (DatevMainException exc)
            {
                // Passed on unchanged toward ConvertToDatevFormat.
                throw exc;
            }
            catch (Exception exc)
            {
                // Other failures are only logged, leaving the list as far as it was changed.
                if (_Log != null) _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled);
            }
        }

        private List<DatevLineBuchungsstapel> ConvertToDatevMultiAccount(List<JournalLine> ListJLine, List<JournalLinesMultiAccount> ListJLinesMA, Journal JEntry)
        {
            // One DATEV line per group; the caller puts these in place of the run's original DATEV
            // line.
            List<DatevLineBuchungsstapel> ListOfDatevBuchungen = new List<DatevLineBuchungsstapel>();

            try
            {
                DatevLineBuchungsstapel DLine = null;

                // Every DATEV line is created from the first journal line of the run, so shared
                // fields come from that row.
                JournalLine FirstRow = ListJLine.FirstOrDefault();
                foreach (JournalLinesMultiAccount JLineMA in ListJLinesMA)
                {
                    ListOfDatevBuchungen.Add(new DatevLineBuchungsstapel(ref _Log, _SConf, _VarGUI, FirstRow, JEntry));
                    DLine = ListOfDatevBuchungen[ListOfDatevBuchungen.Count - 1];

                    Boolean DatevAutoA = FirstRow.DatevAutoA;

                    // Counts distinct DATEV tax signs among the group's tax entries to choose how
                    // tax fields are set.
                    Int32 VatGroupAccount = JLineMA.TAX1.GroupBy(x => x.TaxData.TaxSignDatev).Count();

                    if (VatGroupAccount > 1)
                    {
                        if (JLineMA.DatevAutoA)
                        {
                            // Several tax signs are rejected only for an automatic-account group;
                            // for other groups no tax fields are set.
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevMultiAccountException("Unterschiedliche Steuerkennzeichen/Buchungschlüssel für ein Automatikkonto."));
                        }
                    }
                    else if (VatGroupAccount == 1)
                    {
                        // With one tax sign, the first tax entry supplies the tax fields.
                        DLine.SetBU_SachV_FunkE(JLineMA.DatevAutoA, JLineMA.TAX1[0], true);
                    }
                    else if (VatGroupAccount == 0 && JLineMA.DatevAutoA) // Steuerzeile mit Automatikkonto fehlt (wird GoTo9999 nicht erfüllt wird, wenn z.B. zwei Zeilen auf eine Steuerzeile verweisen (Nachteil, Bug)
                    {
                        // An automatic account without tax entries passes only when the
                        // VatCredDebEquals value stored at grouping time is true.
                        if (JLineMA.VatCredDebEquals)
                        {
                            DLine.SetBU_SachV_FunkE(JLineMA.DatevAutoA, null, true);
                        }
                        else
                        {
                            throw new DatevMainException(String.Format("Interim - Ref1: {0}", JEntry.Ref1), new DatevMultiAccountException("Steuerzeile für Automatikkonto konnte nicht ermittelt werden."));
                        }

                    }

                    // Rückerwerbssteuer - Falls WhtAcqstnRvrs-Feld gesetzt wird Umsatzsteuerbetrag abgezogen: Ergibt dann ein korrekten Wert, für die Darstellung in DATEV
                    if (JLineMA.TAX1.Where(x => x.AcqstnRvrs == true).Count() > 0)
                    {
                        // The reverse-charge VAT is taken out of the gross amount; its sign
                        // follows the gross, so gross -119 with VAT 19 gives -119 - (-19) = -100,
                        // and gross 119 gives 100.
                        Decimal MultiAccountVatRevese = JLineMA.TAX1.Where(x => x.AcqstnRvrs == true).Sum(x => x.VatSum);
                        if (JLineMA.GrossSum < 0)
                        {
                            MultiAccountVatRevese *= -1;

                            // The amount's side comes from the group when it sets a new account,
                            // otherwise from the run's first row.
                            if (JLineMA.SetNewAccount)
                                DLine.SetLineAmount(JLineMA.DebCred, (JLineMA.GrossSum - MultiAccountVatRevese));
                            else
                                DLine.SetLineAmount(FirstRow.DebCred, (JLineMA.GrossSum - MultiAccountVatRevese));
                        }
                        else
                        {
                            if (JLineMA.SetNewAccount)
                                DLine.SetLineAmount(JLineMA.DebCred, (JLineMA.GrossSum - MultiAccountVatRevese));
                            else
                                DLine.SetLineAmount(FirstRow.DebCred, (JLineMA.GrossSum - MultiAccountVatRevese));
                        }
                    }
                    else
                    {
                        // Without reverse charge the group's gross sum is used as it is.
                        if (JLineMA.SetNewAccount)
                            DLine.SetLineAmount(JLineMA.DebCred, JLineMA.GrossSum);
                        else
                            DLine.SetLineAmount(FirstRow.DebCred, JLineMA.GrossSum);
                    }

                    // Account-Felderbefüllung
                    DLine.SetValue(FirstRow.LicTradNum, 40);
                    // Contra values are taken from the group, not from the first row.
                    DLine.SetContraValues(JLineMA, false);

                    DLine.SetInfoFields(ref JEntry);
                }
            }
            catch (DatevMainException exc)
            {
                // Unlike the other methods, both exception kinds are passed on here, so other
                // errors also reach GroupAndChooseMode.
                throw exc;
            }
            catch (Exception exc)
            {
                if (_Log != null) _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled);
                throw exc;
            }

            return ListOfDatevBuchungen;
        }

        /// <summary>
        /// Liste aller Journalbuchungen, die NICHT auf "-9999" Konten verweisen.
        /// </summary>
        /// <param name="JEntry">Journaleinträge</param>
        /// <returns>Datev Buchungsformat</returns>
        private List<DatevLineBuchungsstapel> ConvertToDatev9999(Journal JEntry)
        {
            // Each journal line becomes exactly one DATEV line, with no grouping.
            List<DatevLineBuchungsstapel> ListOfDatevBuchungen = new List<DatevLineBuchungsstapel>();

            try
            {
                DatevLineBuchungsstapel DLine = null;

                // The first non-blank LicTradNum of any line is written to field 40 of every DATEV
                // line; if none exists, the field gets an empty string.
                List<JournalLine> ListOfLicTradNums = JEntry.Lines.Where(x => !String.IsNullOrWhiteSpace(x.LicTradNum)).ToList();
                String integrationWorkaround = String.Empty;
                if (ListOfLicTradNums.Count > 0)
                {
                    integrationWorkaround = ListOfLicTradNums[0].LicTradNum;
                }

                foreach (JournalLine JLine in JEntry.Lines)
                {
                    ListOfDatevBuchungen.Add(new DatevLineBuchungsstapel(ref _Log, _SConf, _VarGUI, JLine, JEntry));
                    DLine = ListOfDatevBuchungen[ListOfDatevBuchungen.Count - 1];

                    // Automatikkonto: Buchungsschlüssel 40
                    if (JLine.DatevAutoA)
                    {
                        // Lines on an automatic account get "40" in field 9.
                        DLine.SetValue("40", 9);
                    }

                    // Buchungssatz Steuerzeile bebuchen, falls Bevorzugung in DATEV
                    if (JEntry.AutoVAT)
                    {
                        // Tax fields are set from a line's own tax entries only when the entry's
                        // AutoVAT flag is set.
                        Int32 CountVatGroupAccount = JLine.TAX1.GroupBy(x => x.TaxData.TaxSignDatev).Count();

                        if (CountVatGroupAccount > 1) // MULTIACCOUNT
                        {
                            if (!JLine.DatevAutoA)
                            {
                                // This plain Exception is caught below: the entry gets an error
                                // status and no lines are returned.
                                throw new Exception("Interim + 40er Schlüssel, da unterschiedliche Steuerkennzeichen/Buchungschlüssel für ein Nicht-Automatikkonto verwendet wurden.");
                            }
                        }
                        else if (CountVatGroupAccount == 1)
                        {
                            // One tax sign: its first tax entry supplies the tax fields, with
                            // false as the last argument, unlike the regular path.
                            DLine.SetBU_SachV_FunkE(JLine.DatevAutoA, JLine.TAX1[0], false);
                        }
                    }

                    // LineAmount muss vor Add() ausgeführt werden
                    DLine.SetLineAmount(JLine.DebCred, JLine.Amount);
                    // AddAmount depends on the line amount set just before it.
                    DLine.AddAmount(JLine, false);

                    DLine.SetValue(integrationWorkaround, 40);
                    // Contra values are set with true here, whereas the regular and multi-account
                    // paths pass false.
                    DLine.SetContraValues(JLine, true);

                    DLine.SetInfoFields(ref JEntry);
                }
            }
            catch (Exception exc)
            {
                // The error status is always recorded and the incomplete lines are discarded.
                ListOfDatevBuchungen.Clear();
                JEntry.AddStatus(exc, InformationLevel.Error);
                if (_Log != null) { _Log.WriteError(exc, GetType().Name, LogWriter.Exceptions.Messages.Handled); }
            }

            return ListOfDatevBuchungen;
        }
    }
}
