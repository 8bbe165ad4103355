namespace SAP_Datev_AdddOn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Xsl;

    /// \addtogroup SAP_BusinessOne_Datev
    /// \{
    /// 
    /// \~german
    /// \file  Export_DataMain.cs
    /// \brief Hauptklasse, die Grundfunktionen zum Einlesen und Verarbeiten der SQL Daten beinhaltet.\n\n
    /// Klasse, die für das Einlesen und die Verarbeitung der SQL Daten und deren Verarbeitung.\n\n
    /// \~english
    /// \file  Export_DataMain.cs
    /// \brief Main class, the basic functions for reading and processing the SQL data includes.\n\n
    /// Class responsible for the loading and processing of SQL data and processing.
    /// 
    /// 
    /// \version Sap Business One 9.00 - 9.20 (ok)
    /// \date C# Version 15.12.2011 - VS 2012
    /// \remarks -
    /// 
    internal class Export_DataMain
    {
        // Properties
        internal LogWriter _Log = null;
        internal SAPbobsCOM.Company _COMP = null;
        internal SAPbobsCOM.Recordset _Rec = null;
        internal ReadDatabase _RawData = null;

        internal Configuration.Types.SingleType _SConf;
        internal Configuration.B1Values _GUI_Values;
                
        /// <summary>
        /// PackageSize counts records in Export_DataMain and SendResult callbacks in
        /// Export_DataJournal.
        /// </summary>
        internal int PackageSize = 10;

        #region Events
        /// \~english
        /// 
        /// \brief  Fehler beim Einlesen der Daten
        /// \details Formatfehler wie z.B. falsc langes Pflichtfeld
        /// 
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        /// \~german
        /// 
        /// \brief  Fehler beim Einlesen der Daten
        /// \details Formatfehler wie z.B. falsc langes Pflichtfeld
        /// 
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        internal virtual event Action<string, string> FormatErrorOccurred;

        /// \~english
        /// 
        /// \brief  Allgemeiner Fehler [Runtimerfehler]
        /// \details Alle Fehler außer Formatfehlern werden so ausgegeben
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        /// \~german
        /// 
        /// \brief  Allgemeiner Fehler [Runtimerfehler]
        /// \details Alle Fehler außer Formatfehlern werden so ausgegeben
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        /// 
        internal virtual event Action<ErrorType, string> ErrorOccurred;
                
        /// \~english
        /// 
        /// \brief  Paket erstellt
        /// \details Ein Datenpaket mit den eingelesen und umgewandelten Daten ist fertig. Die jeweilige Ausgabeklasse soll die Daten hier abholen.
        /// 
        /// \param  List<string[]> Datapackage - Paket mit Zeilen
        /// \param  int Count - Anzahl Datensätze
        /// \param  bool EndOdData - Stimmt es das alle Sätze verarbeitet wurden
        /// \param  List<string> ProcInfo - Verarbeitungsinformationen/Fehlerinformationen
        /// 
        /// \remarks -
        /// \~german
        /// 
        /// \brief  Paket erstellt
        /// \details Ein Datenpaket mit den eingelesen und umgewandelten Daten ist fertig. Die jeweilige Ausgabeklasse soll die Daten hier abholen.
        /// 
        /// \param  List<string[]> Datapackage - Paket mit Zeilen
        /// \param  int Count - Anzahl Datensätze
        /// \param  bool EndOdData - Stimmt es das alle Sätze verarbeitet wurden
        /// \param  List<string> ProcInfo - Verarbeitungsinformationen/Fehlerinformationen
        /// 
        /// \remarks -
        internal virtual event Action<List<string[]>, int, bool, List<ProcessInformation>> SendPackage;
        #endregion
        
        internal Export_DataMain(ref SAPbobsCOM.Company COMP, ref LogWriter Log, Configuration.B1Values VarGUI, Configuration.Types.SingleType SConf)
        {   
            try
            {
             _Log = Log;
           
            _COMP = COMP;

            _GUI_Values = VarGUI;
            _SConf = SConf;
            
            // Any exception during setup is reported through ProgramError. Because events cannot
            // yet have subscribers at this point, such an error only reaches the log.
            if (_Log != null) { _Log.Write("Start",this.GetType().Name); }
            }
	        catch (Exception ex)
	        {
		        ProgramError(ex);
	        }
        }

        #region Methods

        /// <summary>
        /// \~english
        /// 
        /// \brief  Daten einlesen und im Recordset legen
        ///\details  
        ///
        /// \return int - Anzahl Datensätze
        /// \~german
        /// 
        /// \brief  Daten einlesen und im Recordset legen
        ///\details  
        ///
        /// \return int - Anzahl Datensätze
        /// </summary>
        internal virtual int GetRecordsAndCount()
        {
            int ret = 0;
            try
            {
                // A new reader is created on every call. Its format errors are turned into
                // FormatErrorOccurred texts by Reader_ErrorOccurred.
                _RawData = new ReadDatabase(ref _COMP, ref _Log, _SConf, _GUI_Values);
                _RawData.ErrorOccurred += new Action<object, object, FieldDefinition>(Reader_ErrorOccurred);
                _Rec = _RawData.LoadDataToRecordSet(_SConf.SQLQuery);

                // Returns 0 when loading fails, because the exception is reported and ret keeps
                // its initial value.
                ret = _Rec.RecordCount;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return ret;
        }

        /// <summary>
        /// \~english
        /// 
        /// \brief  Daten einlesen und im Recordset lesen, danach alle Daten einlesen und in Datapackages schreiben.
        ///\details  
        ///
        /// \return void - 
        /// \~german
        /// 
        /// \brief  Daten einlesen und im Recordset lesen, danach alle Daten einlesen und in Datapackages schreiben.
        ///\details  
        ///
        /// \return void - 
        /// </summary>
        internal virtual void GetData()
        {
            try
            {
                // With no records nothing is sent, not even an empty package with the end flag, so
                // subscribers must not wait for EndOfData in that case.
                if (_Rec != null && _Rec.RecordCount > 0)
                {
                    int ActualPackageSize = 0;

                    List<string[]> Lines = new List<string[]>();
                    List<ProcessInformation> ProcInfo = new List<ProcessInformation>();
                    
                    _Rec.MoveFirst();
                    while (!_Rec.EoF)
                    {
                        // Counts source records, not output lines. One record can produce several
                        // lines through _RawData.GetData, so Count in SendPackage is the record
                        // count.
                        ActualPackageSize++;

                        List<string[]> LineData = _RawData.GetData(_Rec.Fields);
                        Lines.AddRange(LineData);

                        // Only partner accounts and ledger account labels get a per-record "ok"
                        // entry, keyed by the value of the first column. Other file types send an
                        // empty ProcInfo list.
                        if (_SConf.Type == FileType.DebitKreditoren)
                        {
                            string KontoNr = System.Convert.ToString(_Rec.Fields.Item(0).Value);
                            ProcInfo.Add(new ProcessInformation { Id = KontoNr, Level = InformationLevel.Info, Msg = "ok" });
                        }

                        if (_SConf.Type == FileType.Sachkontenbeschriftungen)
                        {
                            string KontoNr = System.Convert.ToString(_Rec.Fields.Item(0).Value);
                            ProcInfo.Add(new ProcessInformation { Id = KontoNr, Level = InformationLevel.Info, Msg = "ok" });
                        }
                        
                        _Rec.MoveNext();
                        // MoveNext runs before this check so that EoF already reflects whether
                        // this record was the last one. The final partial package is then flushed
                        // with EndOfData true; for example, 23 records with PackageSize 10 give
                        // packages of 10, 10 and 3.
                        if (ActualPackageSize == PackageSize || _Rec.EoF)
                        {
                            if (SendPackage != null)
                            {
                                // Handlers receive the same list instances that are cleared right
                                // after the call, so a subscriber must copy or fully consume Lines
                                // and ProcInfo before returning. With no subscriber the lists are
                                // not cleared and keep growing across packages.
                                SendPackage(Lines, ActualPackageSize, _Rec.EoF, ProcInfo);
                                Lines.Clear();
                                ProcInfo.Clear();
                            }
                            ActualPackageSize = 0;
                        }
                    }
                }

                Functions CFunc = new Functions();
                // The recordset is released even when it was empty, so after GetData the _Rec
                // field cannot be reused and GetRecordsAndCount must run again before another
                // pass.
                CFunc.ReleaseCOM<SAPbobsCOM.Recordset>(ref _Rec,false);
             
            }
	        catch (Exception ex)
	        {
		        ProgramError(ex);
	        }
        }

        #endregion

        #region EventHandler

        internal void Reader_ErrorOccurred(object ID, object Value, FieldDefinition Def)
        {
            try
            {
                // Format-Fehler weiterreichen
                string errText = String.Format("Id {0} - Feldname {1} - Formatdefinition: Länge {2}; Max. {3}; NKS {4}; Pflicht {5} - Wert: {6}",
                    ID, Def.FName, Def.FLaenge, Def.FMaxLaenge, Def.FNKS, Def.FPflicht, Value);

                // The file type name is passed as the event's first argument, so receivers can
                // group errors by export type.
                if (FormatErrorOccurred != null) { FormatErrorOccurred(_SConf.Type.ToString("f"), errText); }                
            }
	        catch (Exception ex)
	        {
		        ProgramError(ex);
	        }
        }
                
        #endregion

        #region Misc

        internal void SendError(ErrorType Type, string Msg) { if (ErrorOccurred != null) ErrorOccurred(Type, Msg); }

        internal void ProgramError(Exception ex)
        {
            if (ErrorOccurred != null)
            {
                Functions CFunc = new Functions();
                // Depth 2 is meant to name the method that caught the exception and called
                // ProgramError, not ProgramError itself.
                string name = CFunc.GetCurrentFunctionName(2);

                // Only raised when someone subscribes. The log below is written either way when a
                // log writer is present.
                ErrorOccurred(ErrorType.ProgramFail, String.Format("{0} - {1}, Msg: {2}", this.GetType().Name, name, ex.ToString()));
            }            
            if (_Log != null) { _Log.WriteError(ex, this.GetType().Name, 3); }
        }

        #endregion
    }

    /// <summary>
    /// \~english
    /// \class Export_DataJournal
    /// \brief Main class, the basic Journalfunctions for reading and Preprocessing the SQL journal data includes.
    /// \details class for loading and preprocessing of SQL journal data.
    /// 
    /// \remarks private object - None
    /// 
    /// \par Dependencies Klassen
    /// 
    /// Klasse: Export_DataJounral \n
    ///  \li ReadDatabase, loading sql data to businessobjects
    ///  \li Journal, compiling a new journal business object to reuse within all routines
    /// 
    /// \version Sap Business One 9.00 - 9.20 (ok)
    /// \date C# Version 21.11.2013 - VS 2012
    /// \remarks -
    /// \~german
    /// \class Export_DataJournal
    /// \brief Hauptklasse, die die Funktionen zum Einlesen und Vorbereiten der SQL Journal-Verarbeitungsdaten beinhaltet.
    /// \details Klasse, die für das Einlesen und Vorbereitung der SQL-Daten.
    /// 
    /// \remarks private object - Keine
    /// 
    /// \par Klassenabhängigkeiten
    /// 
    /// Klasse: Export_DataJounral \n
    ///  \li ReadDatabase, Laden von SQL-Daten zu geschäftsobjecten und Task_ConvertToDatev
    ///  \li Journal, Verdichten eines neuen Journal Geschäftsobjektes, um es in allen Routinen wiederverwenden zu können
    /// 
    /// \version Sap Business One 9.00 - 9.20 (ok)
    /// \date C# Version 21.11.2013 - VS 2012
    /// \remarks -
    /// </summary>
    /// \~
    /// \image html Export_DataJournal.png
    /// \image latex Export_DataJournal.png "Klassen Export_DataMain, Export_DataJournal, ReadDatabase, FieldDefinition" width=15cm
    ///
    internal class Export_DataJournal : Export_DataMain
    {
        #region Properties

        internal GetData _GData = null;
        List<string[]> _Lines = new List<string[]>();
        List<ProcessInformation> _ProcInfo = new List<ProcessInformation>();
        List<List<Journal>> _AllLists = new List<List<Journal>>();

        int ActualPackageSize = 0;

        #endregion

        #region Events

        /// <summary>
        /// \~english
        /// 
        /// \brief  Allgemeiner Fehler [Runtimerfehler]
        /// \details Alle Fehler außer Formatfehlern werden so ausgegeben
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        ///  \~german
        /// 
        /// \brief  Allgemeiner Fehler [Runtimerfehler]
        /// \details Alle Fehler außer Formatfehlern werden so ausgegeben
        /// \param  obj als Objekt - Aufrufer
        /// 
        /// \remarks -
        ///  
        /// </summary>
        
        /// \~english
        /// 
        /// \brief  Paket erstellt
        /// \details Ein Datenpaket mit den eingelesen und umgewandelten Daten ist fertig. Die jeweilige Ausgabeklasse soll die Daten hier abholen.
        /// 
        /// \param  List<string[]> Datapackage - Paket mit Zeilen, jede Zeile entspricht einem Datev Satz im richtigen Format
        /// \param  int Count - Anzahl Datensätze
        /// \param  bool EndOdData - Stimmt es das alle Sätze verarbeitet wurden
        /// \param  List<string> ProcInfo - Verarbeitungsinformationen/Fehlerinformationen
        /// 
        /// \remarks -
        /// \~german
        /// 
        /// \brief  Paket erstellt
        /// \details Ein Datenpaket mit den eingelesen und umgewandelten Daten ist fertig. Die jeweilige Ausgabeklasse soll die Daten hier abholen.
        /// 
        /// \param  List<string[]> Datapackage - Paket mit Zeilen, jede Zeile entspricht einem Datev Satz im richtigen Format
        /// \param  int Count - Anzahl Datensätze
        /// \param  bool EndOdData - Stimmt es das alle Sätze verarbeitet wurden
        /// \param  List<string> ProcInfo - Verarbeitungsinformationen/Fehlerinformationen
        /// 
        /// \remarks -
        internal override event Action<List<string[]>, int, bool, List<ProcessInformation>> SendPackage;

        #endregion

        internal Export_DataJournal(ref SAPbobsCOM.Company COMP, ref LogWriter Log, Configuration.B1Values VarGUI, Configuration.Types.SingleType SConf)
            : base(ref COMP, ref Log, VarGUI, SConf)
        { }

        #region Methods

        /// <summary>
        /// \~english
        /// 
        /// \brief  Daten einlesen und im Recordset legen
        /// \details  Benutzt die GetData Klasse um ein Recordset mit den Journaldaten zu füllen und diese danach in die Businessobjekte umzuwandeln.\n
        /// Ebenfalls werden die jeweils buchungsrelevanten, weiteren Buchungszeilendaten von der jeweiligen im Journalsatz (oberes Geschäftsobjekt) enthaltenden Transid aus den GetData geladen.
        ///
        /// \return int - Anzahl Datensätze
        /// \~german
        /// 
        /// \brief  Daten einlesen und im Recordset legen
        /// \details Benutzt die Getdata Klasse um ein Recordset mit den Journaldaten zu füllen und diese danach um diese Daten in die Journal Geschäftsobjekte umzufüllen. Ebenfalls werden
        /// die jeweils buchungsrelevanten, weitere Buchungszeilendaten von der jeweiligen Transaktion-Id im Journalsatz (oberes Geschäftsobjekt) aus der GetData geladen.
        ///
        /// \return int - Anzahl Datensätze
        /// 
        /// </summary>
        internal override int GetRecordsAndCount()
        {
            int RCount = 0;
            try
            {
                // Each call builds a new reader and adds a new handler, so calling this repeatedly
                // leaves earlier readers subscribed.
                _RawData = new ReadDatabase(ref _COMP, ref _Log, _SConf, _GUI_Values);
                _RawData.ErrorOccurred += new Action<object, object, FieldDefinition>(Reader_ErrorOccurred);
                _GData = new GetData(ref _COMP, ref _Log, _GUI_Values);
                // Runtime errors from GetData are passed on through the base class's ErrorOccurred.
                _GData.ErrorOccurred += new Action<ErrorType,string>(_GData_ErrorOccurred);
                // Journal headers are loaded through GetData rather than ReadDatabase. _RawData is
                // still created here because its format errors are routed to Reader_ErrorOccurred.
                _Rec = _GData.LoadSQLData(_SConf.SQLQuery, null);

                RCount = _Rec.RecordCount;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
            return RCount;
        }

        private void _GData_ErrorOccurred(ErrorType arg1, string arg2)
        {
            try
            {
                SendError(arg1, arg2);
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        /// <summary>
        /// \~english
        /// 
        /// \brief  Daten einlesen und im Recordset lesen, danach alle Daten einlesen wird im Buchungstask in Packages gesendet..
        ///\details Fügt die Routinen Task_ConvertToDatev und ConvertData zusammen und bereitet die Datenübergabe an den Buchungstask vor. \n 
        /// Es werden höchstens 500 Journaleinträge als Datenpaket an die Konvertierungsroutinen übergeben.
        ///
        /// \return void - 
        /// \~german
        /// 
        /// \brief  Daten einlesen und im Recordset lesen, danach alle Daten einlesen wird im Buchungstask in Packages gesendet.
        ///\details Fügt die Routinen Task_ConvertToDatev und ConvertData zusammen und bereitet die Datenübergabe an den Buchungsdaten vor. \n 
        /// Es werden höchstens 500 Journaleinträge als Datenpaket an die Konvertierungsroutinen übergeben.
        ///
        /// \return void - 
        /// </summary>
        internal override void GetData()
        {
            try
            {
                if (_Rec != null && _Rec.RecordCount > 0)
                {
            
                    ConvertData CData = new ConvertData(ref _Log, _SConf, _GUI_Values);
                    Task_ConvertToDatev CT = new Task_ConvertToDatev(CData);
                    CT.SendResult += new Action<List<string[]>, List<ProcessInformation>, bool>(Worker_SendResult);

                    _Rec.MoveFirst();
                    bool TheEnd = false;
                    int _Rec_Count = 0;
                    while (!_Rec.EoF)
                    {                        
                        List<string> SqlList = new List<string>();
                        
                        // Each batch gets its own list, and the list is kept in _AllLists, so
                        // batches stay referenced for the lifetime of this object.
                        _AllLists.Add(new List<Journal>());
                        List<Journal> AL = _AllLists[_AllLists.Count - 1];

                        // Collects at most 500 journal headers per batch. Their TransIds are
                        // joined into one comma-separated list so the lines can be loaded in a
                        // single query, for example "12,13,14".
                        while (_Rec_Count < 500)
                        {
                            if (_Rec.EoF) { break; }
                            
                            AL.Add(new Journal(_Rec.Fields));

                            SqlList.Add(AL[AL.Count-1].TransId.ToString());

                            _Rec_Count++;                            
                            _Rec.MoveNext();
                        }

                        // Fills the lines of every Journal in AL from the TransId list. This must
                        // happen before ConvertLine, which receives the completed headers.
                        _GData.GetJournalLines(AL, string.Join(",",SqlList));
                        // TheEnd is set only when the recordset is exhausted, so only the last
                        // batch is converted with the end flag that later flushes the final
                        // package.
                        if (_Rec.EoF) { TheEnd = true; }

                        // Resets the batch counter so the next outer pass starts a fresh batch of
                        // up to 500 entries.
                        _Rec_Count = 0;
                        CT.ConvertLine(_AllLists[_AllLists.Count - 1], TheEnd);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
        #endregion

        #region EventHandler

        void Worker_SendResult(List<string[]> Lines, List<ProcessInformation> ProcInfo, bool EndOfData)
        {
            try
            {
                // ActualPackageSize counts SendResult callbacks, not records. Each callback
                // carries the converted lines of one batch of up to 500 journal entries, so with
                // PackageSize 10 one package can hold up to 5000 entries.
                ActualPackageSize++;

                _Lines.AddRange(Lines);
                _ProcInfo.AddRange(ProcInfo);                

                // EndOfData forces the last partial package out. If the final callback never
                // reports EndOfData, any leftover results stay buffered and are never sent.
                if (ActualPackageSize == PackageSize || EndOfData)
                {
                    if (SendPackage != null)
                    {                    
                        // The same _Lines and _ProcInfo lists are handed out and then cleared, so
                        // subscribers must copy the contents before returning. With no SendPackage
                        // handler the lists are never cleared and accumulate every result.
                        SendPackage(_Lines, ActualPackageSize, EndOfData, _ProcInfo);
                        _Lines.Clear();
                        _ProcInfo.Clear();
                    }
                    ActualPackageSize = 0;
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }
                
        #endregion

        #region Misc
        #endregion
    }
}
