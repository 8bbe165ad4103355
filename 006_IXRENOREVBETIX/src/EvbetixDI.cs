/*
 * Wraps a Business One DI company and gives add-on code one entry point for database work:
 * creating and removing user tables and fields, running SQL, copying rows between .NET DataTables
 * and UI data tables, saving user-defined objects, formatting addresses and converting units of
 * measure. Nearly every query goes through the EVBETIXExecuteCommand family. Depending on
 * evbetixMain flags, that family either opens its own SqlClient or ODBC connection or falls back
 * to a DI Recordset, and it rewrites bracketed SQL Server syntax when bHana is set. ActualDataBase
 * must be assigned before any overload without a connection string, because those overloads read
 * its ConnectionString. A transaction opened by EVBETIXExecuteBeginTransaktion lives in a
 * connection field that EVBETIXExecuteCommand reuses until commit or rollback clears it. Failures
 * are mostly reported through return values and LastSQLErrorMessage rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SAPbobsCOM;
using System.Collections.Specialized;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Reflection;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Implements ISBODI on top of one DI company object. Helper lookups such as table names,
    /// config values and number or date formatting are delegated to an EvbetixHelp instance.
    /// </summary>
    public class EvbetixDI : ISBODI
    {
        //Members
        private SAPbobsCOM.Company m_evbetixCompany;
        /// <summary>
        /// Stored by the constructor together with the company; the methods here do all their work
        /// through m_evbetixCompany.
        /// </summary>
        private SAPbouiCOM.Application m_evbetixApplication;       
        /// <summary>
        /// Supplies table names for object and form types, config lookups, and the date and decimal
        /// text that is written into SQL literals.
        /// </summary>
        private EvbetixHelp m_evbetixHelp;

        /// <summary>
        /// Source of ConnectionString and CompanyDB. GetNextID tests it for null and then falls
        /// back to a DI Recordset, but every other overload that omits a connection string
        /// dereferences it without a check.
        /// </summary>
        private EVBETIXCompanys m_clsActualDataBase;

        /// <summary>
        /// Non-null only between a successful SQL Server begin and the matching commit or rollback.
        /// While it is set, EVBETIXExecuteCommand runs on this connection, so those commands fall
        /// inside the open BEGIN TRANSACTION.
        /// </summary>
        private System.Data.SqlClient.SqlConnection m_TransactionConnection;
        /// <summary>
        /// The ODBC counterpart of m_TransactionConnection, used when bHana is true; it is opened
        /// by the begin call and closed and cleared by commit or rollback.
        /// </summary>
        private System.Data.Odbc.OdbcConnection m_TransactionConnectionODBC;

        /// <summary>
        /// Chooses the SQL dialect throughout: quoted identifiers, the ConvertCommandToHana
        /// rewrite, ODBC instead of SqlClient, and no SET LANGUAGE prefix.
        /// </summary>
        public bool bHana = false;

        /// <summary>
        /// Write-only; it must be set before calling any method that reads
        /// m_clsActualDataBase.ConnectionString or CompanyDB.
        /// </summary>
        public EVBETIXCompanys ActualDataBase
        {
            set { this.m_clsActualDataBase = value; }
        }
        /// <summary>
        /// Holds the message of the most recent failure. Most methods only write it on error and
        /// never clear it, so a caller that wants to test it has to empty it first, as InsertBulk
        /// does.
        /// </summary>
        public string LastSQLErrorMessage { get; set; }
        /// <summary>
        /// When true, statements on SQL Server get "SET LANGUAGE GERMAN; " prepended, which fixes
        /// how the server reads date and number literals for that batch. Statements that start with
        /// set language, create or alter are left unprefixed.
        /// </summary>
        public bool bUseSetLanguage { get; set; }
        /// <summary>
        /// When true, every ADO.NET command gets CommandTimeout 0, which means it waits with no
        /// time limit.
        /// </summary>
        public bool OverwriteTimeout { get; set; }
        
            /// <summary>
            /// Konstruktor
            /// </summary>
            /// <param name="evbetixApplication"></param>
            /// <param name="evbetixCompany"></param>

        public EvbetixDI(ref SAPbouiCOM.Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany, bool Hana)
        {
            // The references are only copied into fields. Both flags start false, so SET LANGUAGE
            // and the unlimited timeout stay off until a caller opts in.
            m_evbetixCompany = evbetixCompany;
            m_evbetixApplication = evbetixApplication;
            this.bHana = Hana;
            //Klassen Instanzieren
            m_evbetixHelp = new EvbetixHelp();
            bUseSetLanguage = false;
            OverwriteTimeout = false;
        }

        /// <summary>
        /// A transaction connection still open when the object is finalized is rolled back. Because
        /// this goes through the parameterless overload, m_clsActualDataBase must still be set at
        /// that point.
        /// </summary>
        ~EvbetixDI()
        {
            if (m_TransactionConnection != null)
            {
                //es gibt immer noch eine Transaktion auf der SQL Datenbank
                //diese wird durch den Rollbackbefehl geschlossen
                EVBETIXExecuteRollbackTransaktion();
            }
        }
        /// <summary>
        /// Liefert die Versionsnummer
        /// </summary>
        public EVBETIXVersion Version
        {
            get
            {
                // Company versions below 680000 report EVBETIX2004; every higher value reports
                // EVBETIX2005.
                if (m_evbetixCompany.Version < 680000)
                {
                    return EVBETIXVersion.EVBETIX2004;
                }
                else
                {
                    return EVBETIXVersion.EVBETIX2005;
                }
            }
        }

        #region benutzerdefinierte Felds und Tabellen


        #region Tabellen und Felder hinzufügen

        /// <summary>
        /// Erstellung einer Benutzerdefinierten Tabelle
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sTableDescription"></param>
        /// <param name="oTType"></param>
        /// <returns>true = ok, false = error</returns>
        public bool CreateUserDefinedTable(string sTableName, string sTableDescription, SAPbobsCOM.BoUTBTableType oTType)
        {
            // Names longer than 19 characters are cut to their first 19, and descriptions to 30,
            // before Add. A 25-character name is therefore created under its 19-character prefix,
            // and later lookups must use that shorter name.
            if (sTableName.Length > 19) sTableName = sTableName.Substring(0, 19);
            if (sTableDescription.Length > 30) sTableDescription = sTableDescription.Substring(0, 30);
            long x = 0;
            try
            {
                SAPbobsCOM.UserTablesMD oTable;

                oTable = (SAPbobsCOM.UserTablesMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserTables);
                oTable.TableName = sTableName;
                oTable.TableDescription = sTableDescription;
                oTable.TableType = oTType;
                // Add returns 0 on success and any other value on failure. Both branches release
                // the COM metadata object before returning, because the DI API needs metadata
                // objects released before another one is created.
                x = oTable.Add();
                if (x != 0)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oTable)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oTable);
                    System.GC.Collect();
                    return false;
                }
                else
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oTable)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oTable);
                    GC.Collect();
                    return true;
                }
            }
            catch
            {
                // An exception, for example from Add or GetBusinessObject, turns into false
                // without touching LastSQLErrorMessage, so the caller cannot see why the creation
                // failed.
                return false;
            }
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="oValidValues">Gültigkeitswerte</param>
        /// <param name="oValidValueTable">Tabelle, aus der Gültigkeitswerte verwendet werden</param>
        /// <param name="iSize">Länge in Zeichen, kann auch nachträglich noch erhöht werden</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
            SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, System.Collections.Specialized.NameValueCollection oValidValues,
            string oValidValueTable, int iSize)
        {
            // Field names are cut to 18 characters and descriptions to 30. The name is given
            // without the "U_" prefix that the database column later carries.
            if (sFieldName.Length > 18) sFieldName = sFieldName.Substring(0, 18);
            if (sFieldDescription.Length > 30) sFieldDescription = sFieldDescription.Substring(0, 30);

            long x = 0;

            try
            {
                SAPbobsCOM.UserFieldsMD oField;
                oField = (SAPbobsCOM.UserFieldsMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserFields);
                oField.TableName = sTableName;
                oField.Name = sFieldName;
                oField.Description = sFieldDescription;
                oField.Type = oType;
                oField.SubType = oSubType;
                // EditSize is only set for a non-zero iSize, so passing 0 keeps the DI default
                // length.
                if (iSize != 0) oField.EditSize = iSize;
                // Each key of the collection becomes a valid value and its collection value
                // becomes the description. Add is called after each pair is written. A null or
                // empty collection adds no valid values.
                if (oValidValues != null)
                    if (oValidValues.Count > 0)
                    {
                        SAPbobsCOM.ValidValuesMD oValidVal;
                        oValidVal = oField.ValidValues;
                        foreach (string sName in oValidValues.AllKeys)
                        {
                            oValidVal.Value = sName;
                            oValidVal.Description = oValidValues.Get(sName);
                            oValidVal.Add();
                        }
                    }
                // A non-empty oValidValueTable turns the field into a link to that table and
                // forces Size to 8. The overloads below pass "" whenever no linked table is
                // wanted.
                if (oValidValueTable != "")
                {
                    oField.Size = 8;
                    oField.LinkedTable = oValidValueTable;
                }
                x = oField.Add();
                if (x != 0)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oField);
                    System.GC.Collect();
                    return false;
                }
                else
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oField)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oField);
                    System.GC.Collect();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="oValidValues">Gültigkeitswerte</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
            SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, System.Collections.Specialized.NameValueCollection oValidValues)
        {
            // This and the following overloads only fill in defaults for the full method: no valid
            // values (null), no linked table (""), and size 0, which keeps the DI default length.
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, oValidValues, "", 0);
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="oValidValues">Gültigkeitswerte</param>
        /// <param name="iSize">Länge in Zeichen, kann auch nachträglich noch erhöht werden</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
            SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, System.Collections.Specialized.NameValueCollection oValidValues, int iSize)
        {
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, oValidValues, "", iSize);
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
            SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType)
        {
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, null, "", 0);
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="iSize">Länge in Zeichen, kann auch nachträglich noch erhöht werden</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
            SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, int iSize)
        {
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, null, "", iSize);
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="oValidValueTable">Tabelle, aus der Gültigkeitswerte verwendet werden</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
           SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, string oValidValueTable)
        {
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, null, oValidValueTable, 0);
        }

        /// <summary>
        /// Erstellen eines Benutzerdefinierten Feldes in einer beliebigen Tabelle
        /// </summary>
        /// <param name="sTableName">z.B. OPOR für Bestellung</param>
        /// <param name="sFieldName">Name des Feldes ohne das U_</param>
        /// <param name="sFieldDescription">Beschreibung des Feldes</param>
        /// <param name="oType">Datentyp</param>
        /// <param name="oSubType">SubTyp</param>
        /// <param name="oValidValueTable">Tabelle, aus der Gültigkeitswerte verwendet werden</param>
        /// <param name="iSize">Länge in Zeichen, kann auch nachträglich noch erhöht werden</param>
        /// <returns>true = ok, false error</returns>
        public bool CreateUserDefinedField(string sTableName, string sFieldName, string sFieldDescription,
           SAPbobsCOM.BoFieldTypes oType, SAPbobsCOM.BoFldSubTypes oSubType, string oValidValueTable, int iSize)
        {
            return CreateUserDefinedField(sTableName, sFieldName, sFieldDescription, oType, oSubType, null, oValidValueTable, iSize);
        }
        #endregion

        #region Tabellen und Felder löschen

        /// <summary>
        /// Löschen eines Benutzerdefinierten Feldes gleich welcher Tabelle
        /// </summary>
        /// <param name="sTableName">Name der Tabelle</param>
        /// <param name="sFieldName">Name des Feldes mit U_</param>
        /// <returns>true = ok, false error</returns>
        public bool RemoveUserDefinedField(string sTableName, string sFieldName)
        {
            long x = 0;

            try
            {
                SAPbobsCOM.UserFieldsMD oUserField = (UserFieldsMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserFields);
                // The field's numeric FieldID is read from CUFD by table and alias; every "U_" in
                // the name is removed first, so "U_Price" is searched as "Price". If no row
                // matches, the result is null, the ToString call throws, and the catch returns
                // false.
                oUserField.GetByKey(
                    sTableName, int.Parse(EVBETIXExecuteCommandSingleValue(
                    string.Format(@"SELECT [FieldID] FROM dbo.[CUFD] WHERE [TableID] = '{1}' and [AliasID] = '{0}'", EscapeSqlValue(sFieldName.Replace("U_", "")), EscapeSqlValue(sTableName))).ToString()));

                // Remove returns 0 on success; any other value is reported as false.
                x = oUserField.Remove();

                if (x != 0)
                {
                    return false;
                }
                else
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oUserField)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oUserField);
                    System.GC.Collect();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Löschen einer benutzerdefinierten Tabelle
        /// </summary>
        /// <param name="sTableName">Name der Tabelle</param>
        /// <returns>true = ok, false error</returns>
        public bool RemoveUserDefinedTable(string sTableName)
        {
            long x = 0;

            try
            {
                SAPbobsCOM.UserTablesMD oTable = (SAPbobsCOM.UserTablesMD)m_evbetixCompany.GetBusinessObject(BoObjectTypes.oUserTables);
                // GetByKey loads the table definition by name, and Remove then deletes it. Neither
                // step checks first whether the table exists; a failure shows up as a non-zero
                // Remove result or as an exception.
                oTable.GetByKey(sTableName);
                x = oTable.Remove();

                if (x != 0)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oTable)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oTable);
                    System.GC.Collect();
                    return false;
                }

                else
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oTable)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oTable);
                    System.GC.Collect();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Prüfungen

        /// <summary>
        /// Prüft, ob die in sTableName angegebene Tabelle der Benutzerdefinierten Tabellen
        /// per SQL angefragt werden kann. Wenn ja, wird TRUE zurückgegeben. Falls ein
        /// Fehler auftritt, also die Tabelle nicht in der Datenbank, wird FALSE zurückgegeben.
        /// </summary>
        /// <param name="sTableName">Name der zu prüfenden Tabelle</param>
        /// <returns>TRUE, wenn die Tabelle abgefragt werden kann, ansonsten FALSE </returns>
        public bool CheckUserDefinedTable(string sTableName)
        {
            // Existence is probed by running a one-row query. Any exception, such as an unknown
            // table, is read as "not available". The recordset is released on both paths.
            SAPbobsCOM.Recordset oRecordset = (Recordset)m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            try
            {
                // HANA wraps the identifier in double quotes and SQL Server in square brackets;
                // the name is inserted exactly as passed.
                if (bHana)
                {
                    oRecordset.DoQuery("SELECT TOP 1 * FROM \"" + sTableName + "\"");
                }
                else
                {
                    oRecordset.DoQuery("SELECT TOP 1 * FROM [" + sTableName + "]");
                }

                if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordset)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordset);
                System.GC.Collect();
                return true;
            }
            catch
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordset)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordset);
                System.GC.Collect();
                return false;
            }
        }

        /// <summary>
        /// Prüft ob ein hinzugefügtes Feld in der Benutzerdefinierten Tabelle mit SQL verfügbar ist.
        /// </summary>
        /// <param name="sTableName">Name der Tabelle</param>
        /// <param name="sFieldName">Namen des Feldes ohne U_</param>
        /// <returns>TRUE wenn das Feld abgefragt werden kann</returns>
        public bool CheckUserDefinedField(string sTableName, string sFieldName)
        {
            SAPbobsCOM.Recordset oRecordset = (Recordset)m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            try
            {
                if (bHana)
                {
                    // The field name is quoted on HANA but left bare on SQL Server, so it must
                    // already be a valid column identifier such as "U_Qty".
                    oRecordset.DoQuery("SELECT TOP 1 \"" + sFieldName + "\" FROM \"" + sTableName + "\"");
                }
                else
                {
                    oRecordset.DoQuery("SELECT TOP 1 " + sFieldName + " FROM [" + sTableName + "]");
                }
                if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordset)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordset);
                System.GC.Collect();
                return true;
            }
            catch
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordset)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordset);
                System.GC.Collect();
                return false;
            }
        }

        /// <summary>
        /// Liefert die nächste Vergebene DocEntry eines Anhandes der sTableName bestimmte EVBETIX-Tabelle.
        /// </summary>
        /// <param name="sTableName">Name der Tabelle</param>
        /// <returns>DocEntry</returns>
        public int GetNextID(string sTableName)
        {
            // Uses the short numbering, so an empty table yields 1.
            return GetNextID(sTableName, false);
        }

        /// <summary>
        /// Liefert die nächste Vergebene DocEntry eines Anhandes der sTableName bestimmte EVBETIX-Tabelle.
        /// </summary>
        /// <param name="sTableName">Name der Tabelle</param>
        /// <param name="bLongNumber">Sonderfall: Bei True wird bei der Ermittlung wird die Mindetslänge auf 8 gesetzt.</param>
        /// <returns></returns>
        public int GetNextID(string sTableName, bool bLongNumber)
        {
            // The start value is returned when the table has no usable maximum. With bLongNumber
            // it is 10000001 instead of 1. The long start only applies when nothing is found: with
            // an existing maximum of 5 the result is 6 in both modes.
            int iTemp = 1;
            if (bLongNumber) iTemp = 10000001;
            // Without an ActualDataBase object the executor overloads cannot get a connection
            // string, so the query runs directly on a DI Recordset instead.
            if (m_clsActualDataBase == null)
            {
                var oRecordset = (SAPbobsCOM.Recordset)m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                if (bHana)
                {
                    // Code is cast to int before MAX, so every Code in the table must be numeric.
                    // On this recordset path a failing cast makes DoQuery throw out of the method.
                    oRecordset.DoQuery("select MAX(CAST( \"Code\" as int)) AS \"letzte\" from \"" + sTableName + "\"");
                }
                else
                {
                    oRecordset.DoQuery("select  MAX(CAST([Code] as int)) AS letzte from [" + sTableName + "]");
                }
                if (oRecordset.RecordCount > 0)
                {
                    string s = oRecordset.Fields.Item("letzte").Value.ToString();
                    // For example, a maximum of "41" gives 42. An empty string keeps the start
                    // value.
                    if (s.Length > 0)
                    {
                        iTemp = Convert.ToInt32(s) + 1;
                    }
                }
                if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordset)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordset);
                System.GC.Collect();
            }
            else
            {
                // On this path a NULL maximum from an empty table comes back as DBNull, whose
                // ToString is empty, so the start value is kept. A failed query returns null and
                // also keeps the start value.
                object result = this.EVBETIXExecuteCommandSingleValue("select MAX(CAST([Code] as int)) AS [letzte] from dbo.[" + sTableName + "]");
                if (result != null)
                {
                    string s = result.ToString();
                    if (s.Length > 0)
                    {
                        iTemp = Convert.ToInt32(s) + 1;
                    }
                }
            }
            return iTemp;
        }

        /// <summary>
        /// Liefert den Dateipfad des Benutzerkonto Ordners eines jeweiligen Plugin
        /// </summary>
        /// <param name="PluginCode"></param>
        /// <returns></returns>
        public string GetPluginAttachmentPath(string PluginCode)
        {
            // Returns null when the company has no attachment path, when that folder does not
            // exist, or when the plugin folder cannot be created.
            String AttachFolder = m_evbetixCompany.AttachMentPath;
            if (AttachFolder.Length > 0 && System.IO.Directory.Exists(AttachFolder))
            {
                // The suffix is appended without a separator, so the company attachment path must
                // already end in a backslash for this to form a subfolder. For example, "C:\Att\"
                // with plugin "P1" gives "C:\Att\B1Framework\P1\".
                AttachFolder += string.Format("B1Framework\\{0}\\", PluginCode);
                if (!System.IO.Directory.Exists(AttachFolder))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(AttachFolder);
                        return AttachFolder;
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                {
                    return AttachFolder;
                }
            }
            return null;
        }

        /// <summary>
        /// Liefert die UDFs einer bestimmten Tabelle und jeweiligen Bezüge
        /// </summary>
        /// <param name="TableName">Name der Tabelle</param>
        /// <returns></returns>
        public string GetUDFColNames(string TableName)
        {
            String result = "";

            DataTable dataTable = new DataTable();
            // Reads SQL Server system catalogs through its own SqlDataAdapter, outside the
            // executor methods. LIKE 'U[_]%' brackets the underscore so that it matches a literal
            // "_" instead of acting as a wildcard, which keeps only columns starting with "U_".
            SqlDataAdapter adapter =
                new SqlDataAdapter(@"SELECT [syscolumns].name FROM [syscolumns] INNER JOIN [sysobjects] ON [sysobjects].id = [syscolumns].id WHERE [sysobjects].name = '" + EscapeSqlValue(TableName) + @"' AND [syscolumns].name LIKE 'U[_]%'", m_clsActualDataBase.ConnectionString);
            adapter.Fill(dataTable);
            foreach (DataRow item in dataTable.Rows)
            {
                // Builds a list such as "U_A, U_B". The result is "" when the table has no user
                // fields.
                result += (result.Length > 0 ? ", " : "") + item[0].ToString();
            }
            return result;
        }

        /// <summary>
        /// Liefert die UDFs einer bestimmten Tabelle in Form von Key (Fieldname) / Value Type-Object.
        /// </summary>
        /// <param name="TableName">Name der Tabelle</param>
        /// <returns></returns>
        public Dictionary<String, Type> GetUDFColumns(string TableName)
        {
            Dictionary<String, Type> result = new Dictionary<string, Type>();

            // The comma-separated names are reused as the select list, so only user-defined
            // columns are typed.
            String Translate = GetUDFColNames(TableName);
            if (Translate.Length > 0)
            {

                DataTable dataTable = new DataTable();
                // TOP 0 returns no rows but still gives the column schema, and Fill turns that
                // into typed DataColumns. Those types become the dictionary values.
                SqlDataAdapter adapter =
                    new SqlDataAdapter(string.Format(@"SELECT TOP 0 {0} FROM [{1}]", Translate, TableName.Replace("]", "]]")), m_clsActualDataBase.ConnectionString);
                adapter.Fill(dataTable);
                foreach (DataColumn item in dataTable.Columns)
                {
                    result.Add(item.ColumnName, item.DataType);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Konvertiert ein Recordset in ein DataTable Object
        /// </summary>
        /// <param name="evbetixRS"></param>
        /// <returns></returns>
        public System.Data.DataTable ConvertRecordSetToDataTable(SAPbobsCOM.Recordset evbetixRS)
        {
            DataTable retVal = new DataTable();
            for (int i = 0; i < evbetixRS.Fields.Count; i++)
            {
                // Column types come from ConvertFieldType. This mapping turns float into double,
                // while GetRecordSetAsDataTable below maps float to decimal.
                retVal.Columns.Add(evbetixRS.Fields.Item(i).Name, ConvertFieldType(evbetixRS.Fields.Item(i).Type, evbetixRS.Fields.Item(i).SubType));
            }

            // Rows are read from the first record for RecordCount steps, which leaves the
            // recordset positioned after its last row.
            if (evbetixRS.RecordCount > 0) evbetixRS.MoveFirst();
            for (int i = 0; i < evbetixRS.RecordCount; i++)
            {
                Object[] oRow = new Object[evbetixRS.Fields.Count];
                for (int j = 0; j < evbetixRS.Fields.Count; j++)
                {
                    oRow[j] = evbetixRS.Fields.Item(j).Value;
                }
                retVal.Rows.Add(oRow);
                evbetixRS.MoveNext();
            }

            return retVal;
        }

        /// <summary>
        /// Konvertiert den EVBETIX interen Feldtypen in den entsprechenden .Net-Feldtypen
        /// </summary>
        /// <param name="FieldType"></param>
        /// <param name="SubType"></param>
        /// <returns></returns>
        private Type ConvertFieldType(BoFieldTypes FieldType, BoFldSubTypes SubType)
        {
            // Time values are stored as db_Date with the st_Time subtype and come back as string
            // rather than DateTime. Types not listed also fall back to string.
            switch (FieldType)
            {
                case BoFieldTypes.db_Numeric:
                    return typeof(Int32);

                case BoFieldTypes.db_Alpha:
                case BoFieldTypes.db_Memo:
                    return typeof(string);
                case BoFieldTypes.db_Date:
                    if (SubType == BoFldSubTypes.st_Time)
                    {
                        return typeof(string);
                    }
                    else
                    {
                        return typeof(DateTime);
                    }
                case BoFieldTypes.db_Float:
                    return typeof(double);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Liefert die DocEntry anhand der ObjectType und der DocNum des Dokuments.
        /// </summary>
        /// <param name="ObjectType"></param>
        /// <param name="DocNum"></param>
        /// <returns></returns>
        public int GetDocEntry(BoObjectTypes ObjectType, int DocNum)
        {
            // -1 is returned when the helper has no table for the object type or when no document
            // has that DocNum.
            int iTemp = -1;

            // Tabelle und NummernKreis aus der EVBETIX ermitteln
            String sTableName = m_evbetixHelp.GetTableName(ObjectType);

            if (!string.IsNullOrEmpty(sTableName))
            {
                // DocNum is written into the SQL as a quoted literal; only the first matching row
                // is used.
                System.Data.DataTable Result = this.EVBETIXExecuteCommandDataTable(
                                String.Format("SELECT TOP 1 [DocEntry] FROM dbo.[{0}] WHERE [DocNum] = '{1}'", sTableName, DocNum));

                if (Result.Rows.Count > 0)
                {
                    iTemp = Convert.ToInt32(Result.Rows[0]["DocEntry"]);
                }
            }
            return iTemp;
        }

        /// <summary>
        /// Liefert die letzte Vergebene DocEntry anhand der FormID des Dokumentes.
        /// </summary>
        /// <param name="FormType"></param>
        /// <returns></returns>
        public int GetLatestDocEntry(int FormType)
        {
            return this.GetLatestDocument(FormType, DocIdentifier.DocEntry);
        }
        /// <summary>
        /// Liefert die letzte Vergebene DocNum anhand der FormID des Dokumentes.
        /// </summary>
        /// <param name="FormType"></param>
        /// <returns></returns>
        public int GetLatestDocNum(int FormType)
        {
            return this.GetLatestDocument(FormType, DocIdentifier.DocNum);
        }

        /// <summary>
        /// Chooses which number GetLatestDocument returns for the newest document.
        /// </summary>
        private enum DocIdentifier
        {
            DocEntry,
            DocNum
        }

        /// <summary>
        /// Interne Methode für die Ermittlung des aktuellen DocEntry / DocNum
        /// </summary>
        /// <param name="FormType"></param>
        /// <param name="ReturnIdentifier"></param>
        /// <returns></returns>
        private int GetLatestDocument(int FormType, DocIdentifier ReturnIdentifier)
        {
            // Returns -1 when the form type has no table, when the query fails, or when the table
            // is empty (MAX gives DBNull).
            int iTemp = -1;

            // Tabelle und NummernKreis aus der EVBETIX ermitteln
            String sTableName = m_evbetixHelp.GetTableName(FormType);

            if (!string.IsNullOrEmpty(sTableName))
            {
                System.Data.DataTable Result = 
                    this.EVBETIXExecuteCommandDataTable("SELECT MAX([DocEntry]) AS [docentry] from dbo.[" + sTableName + "]");

                // The DBNull check must run before the cast, because unboxing DBNull to int would
                // throw.
                if (Result.Rows.Count > 0 && !(Result.Rows[0]["docentry"] is DBNull))
                {
                    iTemp = (int)Result.Rows[0]["docentry"];

                    if (ReturnIdentifier.Equals(DocIdentifier.DocNum))
                    {
                        // For DocNum, a second query reads the DocNum of the row holding the
                        // highest DocEntry, so "latest" always means highest DocEntry, not highest
                        // DocNum.
                        Result = this.EVBETIXExecuteCommandDataTable(@"SELECT [DocNum] from dbo.[" + sTableName + @"] WHERE [DocEntry] = " + iTemp);
                        if (Result.Rows.Count > 0)
                        {
                            iTemp = (int)Result.Rows[0]["docnum"];
                        }
                    }
                }
            }
            return iTemp;        
        }

        #region Infos der SAP

        /// <summary>
        /// Liefert den Objekttyp des Angegebenen Dokumententypes.
        /// </summary>
        /// <param name="sDescription">"Kurzbezeichnung"</param>
        /// <returns></returns>
        public BoObjectTypes GetObjectType(string sDescription)
        {
            // The description is inserted into the config filter expression without escaping. If
            // no entry supplies an ObjectType, an exception names the missing description.
            System.Collections.Specialized.NameValueCollection oColl = m_evbetixHelp.GetEVBETIXConfigValue("FormName = '" + sDescription + "'");
            string sObjectType = oColl["ObjectType"];
            if (string.IsNullOrEmpty(sObjectType)) { throw new Exception("ObjectType für '" + sDescription + "' nicht gefunden"); }
            // Enum.Parse ignores case and accepts either an enum member name or a numeric string.
            return (BoObjectTypes)Enum.Parse(typeof(BoObjectTypes), sObjectType, true);
        }

        /// <summary>
        /// Liefert den Objekttyp des Angegebenen Dokumententypes.
        /// </summary>
        /// <param name="FormType">Formtype</param>
        /// <returns></returns>
        public BoObjectTypes GetObjectType(int FormType)
        {
            // Same lookup as above, but keyed by the numeric form type.
            System.Collections.Specialized.NameValueCollection oColl = m_evbetixHelp.GetEVBETIXConfigValue("FormType=" + FormType.ToString());
            string sObjectType = oColl["ObjectType"];
            if (string.IsNullOrEmpty(sObjectType)) { throw new Exception("ObjectType für '" + FormType.ToString() + "' nicht gefunden"); }
            return (BoObjectTypes)Enum.Parse(typeof(BoObjectTypes), sObjectType, true);
        }


        #endregion

        #region Material
        /// <summary>
        ///Liefert eine ArrayList der Positionszeilen eines Dokumentes Anhand der Dokumententypes
        /// </summary>
        /// <param name="iFormtyp"></param>
        /// <param name="iDocEntry"></param>
        /// <returns></returns>
        public System.Collections.ArrayList GetLinesFromDocument(int iFormtyp, int iDocEntry)
        {
            System.Collections.ArrayList aryTemp = new System.Collections.ArrayList();
            // The line table is the first sub-table name the helper returns for the form type's
            // description. Line numbers come back in ascending order, and a document with no
            // lines, or a failed query, gives an empty list.
            System.Data.DataTable r = this.EVBETIXExecuteCommandDataTable(@"SELECT [LineNum] FROM dbo.[" + 
                m_evbetixHelp.GetSubTableNames(m_evbetixHelp.GetDescriptionFromType(iFormtyp))[0] + 
                @"] WHERE [DocEntry] = " + iDocEntry.ToString() + @" ORDER BY [LineNum] ASC");

            foreach (DataRow oRow in r.Rows)
            {
                aryTemp.Add(System.Convert.ToInt32(oRow[0]));
            }

            return aryTemp;
        }

        #endregion

        #region Parameter

        /// <summary>
        /// Liefert die Bezeichnung / Wert Kombinationen einer in der Wertetabelle angegeben Gruppe als NameValue-Collection.
        /// </summary>
        /// <param name="ValueName">Name des Wertebereiches</param>
        /// <returns>Bezeichnung / Wert Kombinationen als NameValue-Collection</returns>
        public System.Collections.Specialized.NameValueCollection GetParameterValues(string ValueName)
        {
            System.Collections.Specialized.NameValueCollection returnValue
                    = new System.Collections.Specialized.NameValueCollection();

            // Reads every U_VALUE/U_DESCRIPT pair of the group U_NAME from @COL_FINH, sorted by
            // value.
            System.Data.DataTable result = 
                this.EVBETIXExecuteCommandDataTable(string.Format(@"SELECT [U_VALUE], [U_DESCRIPT] FROM dbo.[@COL_FINH] WHERE [U_NAME] = '{0}' ORDER BY [U_VALUE]", EscapeSqlValue(ValueName)));

            foreach (System.Data.DataRow oRow in result.Rows)
            {
                // NameValueCollection.Add does not replace an existing key; it appends to it. Two
                // rows with the same U_VALUE therefore read back as one key with the descriptions
                // joined by a comma.
                returnValue.Add(oRow[0].ToString(), oRow[1].ToString());
            }
            return returnValue;

        }



        #endregion

        /// <summary>
        /// Liefert den aktuellen Verkaufspreis eines Artikels anhand Debitor, Artikelnummer, Menge und Datum
        /// </summary>
        /// <param name="sCardCode">Kundenkonto</param>
        /// <param name="sItemCode">Artikelnummer</param>
        /// <param name="sQuantity">Menge</param>
        /// <param name="oDate">Datum</param>
        /// <returns></returns>
        public decimal GetItemPrice(string sCardCode, string sItemCode, string sQuantity, DateTime oDate)
        {
            // -1 means "no price": it is returned when card, item or quantity is empty, and when
            // the price query yields no row.
            decimal dValue = new decimal(-1);

            if (!string.IsNullOrEmpty(sCardCode) && !string.IsNullOrEmpty(sItemCode) && !string.IsNullOrEmpty(sQuantity))
            {
                SAPbobsCOM.SBObob sb = (SAPbobsCOM.SBObob)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoBridge);
                SAPbobsCOM.Recordset oRS = sb.GetItemPrice(sCardCode, sItemCode, Convert.ToDouble(sQuantity), oDate);

                if (oRS.RecordCount > 0)
                {
                    dValue = Convert.ToDecimal(oRS.Fields.Item(0).Value.ToString());
                }
            }

            return dValue;
        }


        /// <summary>
        /// Liefert das Berechtigungslevel eines Benutzers auf eine angegebene Benutzerberechtigung.
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        public UserPermission GetSystemPermission(string sCode)
        {
            UserPermission perm = UserPermission.Undenfined;

            // Liefert das Permissionlevel eines Benutzers auf die übergebene UserPermission
            SAPbobsCOM.SBObob sb = (SAPbobsCOM.SBObob)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoBridge);
            SAPbobsCOM.Recordset oRS = sb.GetSystemPermission(m_evbetixCompany.UserName, sCode);

            string result = oRS.Fields.Item(0).Value.ToString();
            // The DI permission result "1" to "4" maps to Write, Read, Non and Various. Any other
            // result leaves Undenfined, which triggers the SQL check below.
            switch (result)
            {
                case "1":
                    perm = UserPermission.Write;
                    break;
                case "2":
                    perm = UserPermission.Read;
                    break;
                case "3":
                    perm = UserPermission.Non;
                    break;
                case "4":
                    perm = UserPermission.Various;
                    break;
                default:
                    break;
            }

            // The fallback reads the user's direct permission row from USR3 joined to OUSR by user
            // code.
            if (perm == UserPermission.Undenfined)
            {
                // Finale Ermittlung Prüfung auf Direktrecht über SQL

                object result2 = EVBETIXExecuteCommandSingleValue(
                    string.Format(@"select T0.Permission from usr3 T0
          inner join OUSR T1 on T0.UserLink = T1.USERID
          where T0.PermId = '{1}' and T1.USER_CODE = '{0}'
          ", EscapeSqlValue(m_evbetixCompany.UserName), EscapeSqlValue(sCode)));

                // Only "R" and "N" change the result. "W", an empty value or no row leave the
                // permission at Undenfined.
                if (result2 != null && !string.IsNullOrEmpty(result2.ToString()) && !result2.ToString().Equals("W"))
                {
                    switch (result2.ToString())
                    {
                        case "R":
                            perm = UserPermission.Read;
                            break;
                        case "N":
                            perm = UserPermission.Non;
                            break;
                        default:
                            break;
                    }
                }
            }

            return perm;
        }

        /// <summary>
        /// Erstellt auf einer SAP HANA Datenbank eine Procedure.
        /// Änderungen am Sqlskript werden automatisch konvertiert.
        /// </summary>
        /// <param name="sProcedureContent"></param>
        /// <returns></returns>
        public bool CreateHanaProcedure(string sProcedureContent, bool ConvertCommand = true)
        {
            bool bResult = true;
            // With ConvertCommand true, the statement goes through ConvertCommandToHana first,
            // which only changes it when bHana is set.
            if (ConvertCommand)
                sProcedureContent = this.ConvertCommandToHana(sProcedureContent);

            SAPbobsCOM.Recordset oRS = (Recordset)m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            try
            {
                // Runs the statement through a DI Recordset. Any exception becomes false plus
                // LastSQLErrorMessage, and the recordset is released in every case.
                oRS.DoQuery(sProcedureContent);
            }
            catch (Exception ex)
            {
                LastSQLErrorMessage = ex.Message;
                bResult = false;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
                System.GC.Collect();
            }
            return bResult;
        }

        public string ConvertCommandToHana(string sSQL)
        {
            // Without bHana the statement is returned unchanged. The replacements are plain,
            // case-sensitive text edits over the whole statement, string literals included; for
            // example "ISNULL(" is not rewritten, and " len(" only matches with a leading space.
            if (this.bHana)
            {
                // Brackets become double quotes before "dbo." is replaced. "dbo.[OITM]" first
                // turns into dbo."OITM" and then into  "CompanyDB"."OITM" with a leading space,
                // where CompanyDB comes from m_clsActualDataBase.
                sSQL = sSQL.Replace("[", "\"");
                sSQL = sSQL.Replace("]", "\"");
                sSQL = sSQL.Replace("dbo.", string.Format(" \"{0}\".", m_clsActualDataBase.CompanyDB));
                // Function and type names are swapped for their HANA forms. nvarchar(max) becomes
                // nvarchar(254000), datetime becomes timestamp, and getdate() becomes
                // current_date.
                sSQL = sSQL.Replace("isnull(", "ifnull(");
                sSQL = sSQL.Replace(" len(", " length(");
                sSQL = sSQL.Replace("nvarchar(max)", "nvarchar(254000)");
                sSQL = sSQL.Replace("datetime", "timestamp");
                sSQL = sSQL.Replace("getdate()", "current_date");
            }

            return sSQL;
        }

        /// <summary>
        /// Maskiert Hochkommas eines Wertes für die Verwendung in einem SQL-Literal.
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string sValue)
        {
            // Doubles every single quote so the value can sit inside '...': O'Neil becomes
            // O''Neil. Null is passed through unchanged.
            return (sValue == null) ? null : sValue.Replace("'", "''");
        }


        /// <summary>
        /// Ausführung eines SQL \"Non-Queries\".
        /// </summary>
        /// <param name="sSQLCommand"></param>
        /// <returns></returns>
        public bool EVBETIXExecuteCommand(string sSQLCommand)
        {
            // Targets the current company database through m_clsActualDataBase.ConnectionString.
            return this.EVBETIXExecuteCommand(this.m_clsActualDataBase.ConnectionString, sSQLCommand);
        }

        /// <summary>
        /// Ausführung eines SQL \"Non-Queries\" für Extrawunsch Lösungen.
        /// </summary>
        /// <param name="sConnectionString">ConnectionString für die Externe Datastore</param>
        /// <param name="sSQLCommand">SQL-Anfrage</param>
        /// <returns></returns>
        public bool EVBETIXExecuteCommand(string sConnectionString, string sSQLCommand)
        {            
            bool bResult = true;

            // This prefix check is repeated in every executor. HANA never gets the prefix, nor do
            // statements that must begin a batch (create, alter) or that already set the language.
            if(bUseSetLanguage &&
                !sSQLCommand.ToLower().StartsWith("set language") &&
                !sSQLCommand.ToLower().StartsWith("create") &&
                !sSQLCommand.ToLower().StartsWith("alter") &&
                !bHana)
            {
                sSQLCommand = "SET LANGUAGE GERMAN; " + sSQLCommand;
            }

            // With a confirmed database connection and DbUseRecordSet off, the command runs
            // through ADO.NET. Otherwise it runs on a DI Recordset.
            if (evbetixMain.IsDbConnectionConfirmed && !evbetixMain.DbUseRecordSet)
            {
                if (!bHana)
                {
                    // While a transaction is open, the command runs on its connection and takes
                    // part in that transaction; otherwise a connection is opened just for this
                    // command.
                    if (this.m_TransactionConnection != null)
                    {
                        try
                        {
                            System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand(sSQLCommand, m_TransactionConnection);                            
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            // On the ADO.NET paths the result is true only when at least one row
                            // was affected. DDL statements and updates that match no rows return
                            // false even when they succeed, so only LastSQLErrorMessage tells a
                            // real failure apart.
                            bResult = oCmd.ExecuteNonQuery() > 0;
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                            bResult = false;
                        }
                    }
                    else
                    {
                        using (System.Data.SqlClient.SqlConnection oConn = new System.Data.SqlClient.SqlConnection(sConnectionString))
                        {
                            try
                            {
                                System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand(sSQLCommand, oConn);
                                if (OverwriteTimeout)
                                {
                                    oCmd.CommandTimeout = 0;
                                }
                                oConn.Open();
                                bResult = oCmd.ExecuteNonQuery() > 0;
                                oConn.Close();
                            }
                            catch (Exception ex)
                            {
                                LastSQLErrorMessage = ex.Message;
                                bResult = false;
                            }
                        }
                    }
                }
                else
                {
                    // On HANA the statement is rewritten first and then run over ODBC, on the
                    // transaction connection if one is open.
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                    if (this.m_TransactionConnectionODBC != null)
                    {
                        try
                        {
                            System.Data.Odbc.OdbcCommand oCmd = new System.Data.Odbc.OdbcCommand(sSQLCommand, m_TransactionConnectionODBC);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            bResult = oCmd.ExecuteNonQuery() > 0;
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                            bResult = false;
                        }
                    }
                    else
                    {
                        using (System.Data.Odbc.OdbcConnection oConn = new System.Data.Odbc.OdbcConnection(sConnectionString))
                        {
                            try
                            {
                                System.Data.Odbc.OdbcCommand oCmd = new System.Data.Odbc.OdbcCommand(sSQLCommand, oConn);
                                if (OverwriteTimeout)
                                {
                                    oCmd.CommandTimeout = 0;
                                }
                                oConn.Open();
                                bResult = oCmd.ExecuteNonQuery() > 0;
                                oConn.Close();
                            }
                            catch (Exception ex)
                            {
                                LastSQLErrorMessage = ex.Message;
                                bResult = false;
                            }
                        }
                    }
                }
            }
            else
            {                
                // On the recordset path, success means only that DoQuery did not throw, so here
                // DDL and zero-row updates do return true.
                if (this.bHana)
                {
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                }

                SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)this.m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                try
                {
                    oRS.DoQuery(sSQLCommand);
                    bResult = true;
                }
                catch (Exception ex)
                {
                    LastSQLErrorMessage = ex.Message;
                    bResult = false;
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
                    oRS = null;
                    System.GC.Collect();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Ausführung eines sql befehles und ermittlung eines einzelnen Rückgabewertes.
        /// </summary>
        /// <param name="sSQLCommand"></param>
        /// <returns></returns>
        public object EVBETIXExecuteCommandSingleValue(string sSQLCommand)
        {
            // Targets the current company database through m_clsActualDataBase.ConnectionString.
            return this.EVBETIXExecuteCommandSingleValue(this.m_clsActualDataBase.ConnectionString, sSQLCommand);
        }

        /// <summary>
        /// Returns the first column of the first row, or null on failure. This executor never uses
        /// the transaction connection and always opens its own.
        /// </summary>
        public object EVBETIXExecuteCommandSingleValue(string sConnectionString, string sSQLCommand)
        {
            object oResult = null;

            if (bUseSetLanguage &&
                !sSQLCommand.ToLower().StartsWith("set language") &&
                !sSQLCommand.ToLower().StartsWith("create") &&
                !sSQLCommand.ToLower().StartsWith("alter") &&
                !bHana)
            {
                sSQLCommand = "SET LANGUAGE GERMAN; " + sSQLCommand;
            }

            if (evbetixMain.IsDbConnectionConfirmed && !evbetixMain.DbUseRecordSet)
            {
                if (!bHana)
                {
                    using (System.Data.SqlClient.SqlConnection oConn = new System.Data.SqlClient.SqlConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();

                            // ExecuteScalar gives null when there is no row and DBNull when the
                            // value is NULL, so callers test both cases, usually with ToString
                            // being empty.
                            oResult = oCmd.ExecuteScalar();

                            oConn.Close();
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                        }
                    }
                }
                else
                {
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                    using (System.Data.Odbc.OdbcConnection oConn = new System.Data.Odbc.OdbcConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.Odbc.OdbcCommand oCmd = new System.Data.Odbc.OdbcCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();

                            oResult = oCmd.ExecuteScalar();

                            oConn.Close();
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                        }
                    }
                }
            }
            else
            {
                if (this.bHana)
                {
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                }

                SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)this.m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                try
                {
                    oRS.DoQuery(sSQLCommand);
                    // On the recordset path an empty result leaves null, and a failure also sets
                    // null.
                    if (!oRS.RecordCount.Equals(0))
                    {
                        oRS.MoveFirst();
                        oResult = oRS.Fields.Item(0).Value;
                    }
                }
                catch (Exception ex)
                {
                    LastSQLErrorMessage = ex.Message;
                    oResult = null;
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
                    oRS = null;
                    System.GC.Collect();
                }
            }

            return oResult;
        }

        /// <summary>
        /// Ausführung eines sql befehles und ermittlung eines DataTable-Objektes.
        /// </summary>
        /// <param name="sSQLCommand"></param>
        /// <returns></returns>
        public System.Data.DataTable EVBETIXExecuteCommandDataTable(string sSQLCommand)
        {
            // Targets the current company database through m_clsActualDataBase.ConnectionString.
            return this.EVBETIXExecuteCommandDataTable(this.m_clsActualDataBase.ConnectionString, sSQLCommand);
        }

        /// <summary>
        /// Öffnet eine Datenbankverbindung zur angegebenen Datenbank (sConnectionString) und führt das SQL-Kommando aus.
        /// Die Ergebnismenge wird in einer DataTable zurückgegeben.
        /// </summary>
        /// <param name="sConnectionString">OleDB ConnectionString</param>
        /// <param name="sSQLCommand">SQL Command</param>
        /// <returns></returns>
        public System.Data.DataTable EVBETIXExecuteCommandDataTable(string sConnectionString, string sSQLCommand)
        {
            // On failure the table stays empty, or holds whatever Load had read, and
            // LastSQLErrorMessage is set; no exception reaches the caller.
            System.Data.DataTable oReturnTable = new System.Data.DataTable();
            if (bUseSetLanguage &&
                !sSQLCommand.ToLower().StartsWith("set language") && 
                !sSQLCommand.ToLower().StartsWith("create") &&
                !sSQLCommand.ToLower().StartsWith("alter") &&
                !bHana)
            {
                sSQLCommand = "SET LANGUAGE GERMAN; " + sSQLCommand;
            }

            if (evbetixMain.IsDbConnectionConfirmed && !evbetixMain.DbUseRecordSet)
            {
                if (!bHana)
                {
                    using (System.Data.SqlClient.SqlConnection oConn = new System.Data.SqlClient.SqlConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();
                            oReturnTable.Load(oCmd.ExecuteReader());
                            oConn.Close();
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                        }
                    }
                }
                else
                {
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                    using (System.Data.Odbc.OdbcConnection oConn = new System.Data.Odbc.OdbcConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.Odbc.OdbcCommand oCmd = new System.Data.Odbc.OdbcCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();
                            oReturnTable.Load(oCmd.ExecuteReader());
                            oConn.Close();
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = ex.Message;
                        }
                    }
                }
            }
            else
            {
                if (this.bHana)
                {
                    sSQLCommand = this.ConvertCommandToHana(sSQLCommand);
                }
                else
                {
                    // "[+]" is turned back into "+" only on the SQL Server recordset path, so
                    // callers can write that token when building such statements.
                    sSQLCommand = sSQLCommand.Replace("[+]", "+");
                }

                SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

                try
                {
                    oRS.DoQuery(sSQLCommand);
                    // The XML-based conversion is tried first. If it reports failure or throws,
                    // the recordset is read again value by value with the fallback overload.
                    bool bFailed = false;
                    try
                    {
                        oReturnTable = this.GetRecordSetAsDataTable(oRS, out bFailed);
                    }
                    catch
                    {
                        bFailed = true;
                    }

                    if (bFailed)
                    {
                        oReturnTable = this.GetRecordSetAsDataTable(oRS);
                    }

                }
                catch (Exception ex)
                {
                    // The message includes the full command text to help diagnose the failure; the
                    // table returned is then empty.
                    this.LastSQLErrorMessage = string.Format("Error: {0} (Command: {1})", ex.Message, sSQLCommand);
                    oReturnTable = new System.Data.DataTable();
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
                    oRS = null;
                    System.GC.Collect();
                }
            }

            return oReturnTable;
        }


        /// <summary>
        /// Konvertiert eine RecordSet in eine Datatable. Kompatibelität zur SAP HAnna, da dort die GetAsXml nicht funktioniert.
        /// </summary>
        /// <param name="oRS"></param>
        /// <returns>true wenn Konvertierung über GetAsXml nicht funktioniert hat.</returns>
        private System.Data.DataTable GetRecordSetAsDataTable(SAPbobsCOM.Recordset oRS, out bool bReadNotByXml)
        {
            // Returns the table and sets bReadNotByXml when the XML route did not produce the
            // rows, which tells the caller to use the value-by-value overload instead.
            System.Data.DataTable rTemp = new System.Data.DataTable();
            bReadNotByXml = false;

            System.Collections.Generic.Dictionary<String, Type> ColumnValues =
                new Dictionary<string, Type>();

            #region Ergebstabelle vorbereiten, basierend auf den RecordSetFeldern
            // Only alpha, memo, date, float and numeric fields become columns; fields of any other
            // type are left out of the result.
            for (int i = 0; i < oRS.Fields.Count; i++)
            {
                string FieldName = oRS.Fields.Item(i).Name;
                switch (oRS.Fields.Item(i).Type)
                {
                    case BoFieldTypes.db_Alpha:
                    case BoFieldTypes.db_Memo:
                        rTemp.Columns.Add(FieldName, typeof(string));
                        ColumnValues.Add(FieldName, typeof(string));
                        break;
                    case BoFieldTypes.db_Date:
                        rTemp.Columns.Add(FieldName, typeof(DateTime));
                        ColumnValues.Add(FieldName, typeof(DateTime));
                        break;
                    case BoFieldTypes.db_Float:
                        rTemp.Columns.Add(FieldName, typeof(decimal));
                        ColumnValues.Add(FieldName, typeof(decimal));
                        break;
                    case BoFieldTypes.db_Numeric:
                        rTemp.Columns.Add(FieldName, typeof(Int32));
                        ColumnValues.Add(FieldName, typeof(Int32));
                        break;
                }
            }
            #endregion
            #region Daten einfügen
            // An empty recordset gives a table with columns but no rows and leaves bReadNotByXml
            // false.
            if (!oRS.EoF)
            {
                try
                {
                    // SaveToFile writes the whole result as XML to a temporary file, which is then
                    // loaded and parsed; each row element becomes one DataRow.
                    string sFilePath = System.IO.Path.GetTempFileName();
                    oRS.SaveToFile(sFilePath);
                    System.Xml.XmlDocument XmlData = new System.Xml.XmlDocument();
                    XmlData.Load(sFilePath);

                    // No row elements despite a non-empty recordset counts as a failed XML export.
                    System.Xml.XmlNodeList DataLines = XmlData.SelectNodes("//row");
                    if (DataLines.Count > 0)
                    {
                        foreach (System.Xml.XmlNode DataItem in DataLines)
                        {
                            DataRow oRow = rTemp.NewRow();
                            foreach (string ColumnName in ColumnValues.Keys)
                            {
                                // Each column is looked up as a child element with the column's
                                // name. A missing element gives null, the InnerText access throws,
                                // and the outer catch marks the read as failed.
                                string DataSrc = DataItem.SelectSingleNode(ColumnName).InnerText;
                                // Empty text leaves the cell as DBNull. Otherwise the text is
                                // parsed to the column's type, and decimals go through the
                                // helper's data-source parser.
                                if (!string.IsNullOrEmpty(DataSrc))
                                {
                                    if (ColumnValues[ColumnName] == typeof(string))
                                    {
                                        oRow[ColumnName] = DataSrc;
                                    }
                                    else if (ColumnValues[ColumnName] == typeof(DateTime))
                                    {
                                        oRow[ColumnName] = DateTime.Parse(DataSrc);
                                    }
                                    else if (ColumnValues[ColumnName] == typeof(decimal))
                                    {
                                        oRow[ColumnName] = m_evbetixHelp.GetDecimalFromEVBETIXDataSource(DataSrc);
                                    }
                                    else if (ColumnValues[ColumnName] == typeof(Int32))
                                    {
                                        oRow[ColumnName] = Int32.Parse(DataSrc);
                                    }
                                }

                            }
                            rTemp.Rows.Add(oRow);
                        }                        
                    }
                    else
                    {
                        //Der Save to XML Befehl hat versagt
                        bReadNotByXml = true;
                    }

                    // Deleting the temporary file is best effort; an error here is ignored and
                    // does not count as a failed read.
                    try
                    {
                        System.IO.File.Delete(sFilePath);
                    }
                    catch { }
                }
                catch (Exception)
                {
                    bReadNotByXml = true;
                }
            }
            #endregion

            return rTemp;
        }
        /// <summary>
        /// Konvertiert eine RecordSet in eine Datatable. Kompatibelität zur SAP HAnna, da dort die GetAsXml nicht funktioniert.
        /// </summary>
        /// <param name="oRS"></param>
        /// <returns></returns>
        private System.Data.DataTable GetRecordSetAsDataTable(SAPbobsCOM.Recordset oRS)
        {
            // Reads the same column set as the XML overload, but walks the recordset with EoF and
            // MoveNext and reads each Value directly.
            System.Data.DataTable rTemp = new System.Data.DataTable();

            System.Collections.Generic.Dictionary<String, Type> ColumnValues =
                new Dictionary<string, Type>();

            #region Ergebstabelle vorbereiten, basierend auf den RecordSetFeldern
            for (int i = 0; i < oRS.Fields.Count; i++)
            {
                string FieldName = oRS.Fields.Item(i).Name;
                switch (oRS.Fields.Item(i).Type)
                {
                    case BoFieldTypes.db_Alpha:
                    case BoFieldTypes.db_Memo:
                        rTemp.Columns.Add(FieldName, typeof(string));
                        ColumnValues.Add(FieldName, typeof(string));
                        break;
                    case BoFieldTypes.db_Date:
                        rTemp.Columns.Add(FieldName, typeof(DateTime));
                        ColumnValues.Add(FieldName, typeof(DateTime));
                        break;
                    case BoFieldTypes.db_Float:
                        rTemp.Columns.Add(FieldName, typeof(decimal));
                        ColumnValues.Add(FieldName, typeof(decimal));
                        break;
                    case BoFieldTypes.db_Numeric:
                        rTemp.Columns.Add(FieldName, typeof(Int32));
                        ColumnValues.Add(FieldName, typeof(Int32));
                        break;
                }
            }
            #endregion

            #region Daten einfügen
            while (!oRS.EoF)
            {
                DataRow oRow = rTemp.NewRow();
                foreach (string ColumnName in ColumnValues.Keys)
                {                    
                    // Null or empty values leave DBNull. Dates, decimals and integers are
                    // re-parsed from their ToString text under the current culture.
                    if (!(oRS.Fields.Item(ColumnName).Value == null) && 
                        !string.IsNullOrEmpty(oRS.Fields.Item(ColumnName).Value.ToString()))
                    {
                        if (ColumnValues[ColumnName] == typeof(string))
                        {
                            oRow[ColumnName] = oRS.Fields.Item(ColumnName).Value.ToString();
                        }
                        else if (ColumnValues[ColumnName] == typeof(DateTime))
                        {
                            oRow[ColumnName] = DateTime.Parse(oRS.Fields.Item(ColumnName).Value.ToString());
                        }
                        else if (ColumnValues[ColumnName] == typeof(decimal))
                        {
                            oRow[ColumnName] = Decimal.Parse(oRS.Fields.Item(ColumnName).Value.ToString());
                        }
                        else if (ColumnValues[ColumnName] == typeof(Int32))
                        {
                            oRow[ColumnName] = Int32.Parse(oRS.Fields.Item(ColumnName).Value.ToString());
                        }
                    }
                }                
                rTemp.Rows.Add(oRow);
                oRS.MoveNext();
            }
            #endregion

            return rTemp;
        }

        /// <summary>
        /// Führt einen SQL-Befehl aus und erzeugt ein gültiges List<ComboBoxValidValues>, für das Befüllen von ComboBox-Feldern in Matrizen.
        /// </summary>
        /// <param name="sSQLCommand">SQL Statement (Key-Value ;-) )</param>
        /// <param name="bBlank">True wenn ein Leereintrag hinzugefügt werden soll.</param>
        /// <returns></returns>
        public List<ComboBoxValidValues> EVBETIXExecuteCommandValidValues(string sSQLCommand, bool bBlank, string sAddValString)
        {
            // Targets the current company database through m_clsActualDataBase.ConnectionString.
            return this.EVBETIXExecuteCommandValidValues(this.m_clsActualDataBase.ConnectionString, sSQLCommand, bBlank, sAddValString);
        }

        /// <summary>
        /// Führt einen SQL-Befehl aus und erzeugt ein gültiges List<ComboBoxValidValues>, für das Befüllen von ComboBox-Feldern in Matrizen.
        /// </summary>
        /// <param name="sConnectionString">OleDB Datenpfad</param>
        /// <param name="sSQLCommand">SQL Statement (Key-Value ;-) )</param>
        /// <param name="bBlank">True wenn ein Leereintrag hinzugefügt werden soll.</param>
        /// <returns></returns>
        public List<ComboBoxValidValues> EVBETIXExecuteCommandValidValues(string sConnectionString, string sSQLCommand, bool bBlank, string sAddValString)
        {
            // The HANA rewrite runs before the SET LANGUAGE check; it does nothing unless bHana is
            // set.
            sSQLCommand = this.ConvertCommandToHana(sSQLCommand);

            if (bUseSetLanguage &&
                !sSQLCommand.ToLower().StartsWith("set language") &&
                    !sSQLCommand.ToLower().StartsWith("create") &&
                        !sSQLCommand.ToLower().StartsWith("alter") &&
                            !bHana)
            {
                sSQLCommand = "SET LANGUAGE GERMAN; " + sSQLCommand;
            }

            List<ComboBoxValidValues> result = new List<ComboBoxValidValues>();

            // The optional blank entry comes first. Because later rows are de-duplicated by value,
            // it also suppresses any query row whose first column is empty.
            if (bBlank) result.Add(new ComboBoxValidValues("", ""));            

            if (evbetixMain.IsDbConnectionConfirmed && !evbetixMain.DbUseRecordSet)
            {
                if (!bHana)
                {
                    using (System.Data.SqlClient.SqlConnection oConn = new System.Data.SqlClient.SqlConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();
                            DataTable oTable = new DataTable();

                            oTable.Load(oCmd.ExecuteReader());
                            oConn.Close();

                            foreach (DataRow oRow in oTable.Rows)
                            {
                                // The first column is the value and the second the description, so
                                // the query must return at least two columns. Only the first row
                                // for each value is kept.
                                if (result.Find(delegate(ComboBoxValidValues p) { return p.Value == oRow[0].ToString(); }) == null)
                                {
                                    result.Add(new ComboBoxValidValues(oRow[0].ToString(), oRow[1].ToString()));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = string.Format("Error: {0} (Command: {1})", ex.Message, sSQLCommand);
                        }
                    }
                }
                else
                {
                    using (OdbcConnection oConn = new OdbcConnection(sConnectionString))
                    {
                        try
                        {
                            System.Data.Odbc.OdbcCommand oCmd = new System.Data.Odbc.OdbcCommand(sSQLCommand, oConn);
                            if (OverwriteTimeout)
                            {
                                oCmd.CommandTimeout = 0;
                            }
                            oConn.Open();
                            DataTable oTable = new DataTable();

                            oTable.Load(oCmd.ExecuteReader());
                            oConn.Close();

                            foreach (DataRow oRow in oTable.Rows)
                            {
                                if (result.Find(delegate(ComboBoxValidValues p) { return p.Value == oRow[0].ToString(); }) == null)
                                {
                                    result.Add(new ComboBoxValidValues(oRow[0].ToString(), oRow[1].ToString()));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LastSQLErrorMessage = string.Format("Error: {0} (Command: {1})", ex.Message, sSQLCommand);
                        }
                    }
                }
            }
            else
            {
                DataTable oTable = new DataTable();

                SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)this.m_evbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                try
                {
                    oRS.DoQuery(sSQLCommand);
                    bool bFailed = false;
                    try
                    {
                        oTable = this.GetRecordSetAsDataTable(oRS, out bFailed);
                    }
                    catch
                    {
                        bFailed = true;
                    }

                    if (bFailed)
                    {
                        oTable = this.GetRecordSetAsDataTable(oRS);
                    }

                    foreach (DataRow oRow in oTable.Rows)
                    {
                        if (result.Find(delegate(ComboBoxValidValues p) { return p.Value == oRow[0].ToString(); }) == null)
                        {
                            result.Add(new ComboBoxValidValues(oRow[0].ToString(), oRow[1].ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LastSQLErrorMessage = string.Format("Error: {0} (Command: {1})", ex.Message, sSQLCommand);
                    // Only a failure on the recordset path returns null. The ADO.NET paths return
                    // whatever list was built, so the blank entry may come back alone.
                    result = null;
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
                    oRS = null;
                    System.GC.Collect();
                }
            }

            // The extra entry with value "-1" is always appended last, after the query rows.
            if (result != null && sAddValString != "" && sAddValString != null) result.Add(new ComboBoxValidValues("-1", sAddValString));

            return result;
        }

        /// <summary>
        /// Opens the transaction on the current company database connection string.
        /// </summary>
        public bool EVBETIXExecuteBeginTransaktion()
        {
            return this.EVBETIXExecuteBeginTransaktion(this.m_clsActualDataBase.ConnectionString);
        }

        /// <summary>
        /// Öffnet für Extrawunsch Lösungen eine Transaktion auf der definierten Datenbank.
        /// </summary>
        /// <param name="sConnectionString">ConnectionString auf die Extra Datastore</param>
        /// <returns></returns>
        public bool EVBETIXExecuteBeginTransaktion(string sConnectionString)
        {
            bool bResult = true;
            // Calling begin while a SQL Server transaction connection is still open rolls that
            // transaction back, so work from an earlier unfinished transaction is discarded rather
            // than nested.
            if (this.m_TransactionConnection != null)
            {
                EVBETIXExecuteRollbackTransaktion();
            }
            // Without a database connection of its own the framework runs its commands through the
            // data API (EVBETIXExecuteCommand), and so it runs their transaction there too.
            if (!(evbetixMain.IsDbConnectionConfirmed && !evbetixMain.DbUseRecordSet))
            {
                m_evbetixCompany.StartTransaction();
                return true;
            }

            // The transaction connection stays open until commit or rollback. On failure the field
            // is cleared again so that EVBETIXExecuteCommand does not route to a broken
            // connection.
            if (!bHana)
            {
                m_TransactionConnection = new System.Data.SqlClient.SqlConnection(sConnectionString);
                try
                {
                    // The named transaction BONEFRAMEWORK is started as a T-SQL statement on this
                    // connection. Commit and rollback refer to the same name.
                    System.Data.SqlClient.SqlCommand OpenCMD = new System.Data.SqlClient.SqlCommand("BEGIN TRANSACTION BONEFRAMEWORK", m_TransactionConnection);
                    m_TransactionConnection.Open();
                    OpenCMD.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    m_TransactionConnection = null;
                    LastSQLErrorMessage = ex.Message;
                }
            }
            else
            {
                m_TransactionConnectionODBC = new System.Data.Odbc.OdbcConnection(sConnectionString);
                try
                {
                    // On HANA the ODBC connection is opened and its isolation level set; all later
                    // commands run on it until commit or rollback.
                    System.Data.Odbc.OdbcCommand OpenCMD = new System.Data.Odbc.OdbcCommand("SET TRANSACTION ISOLATION LEVEL READ COMMITTED", m_TransactionConnectionODBC);
                    m_TransactionConnectionODBC.Open();
                    OpenCMD.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    m_TransactionConnectionODBC = null;
                    LastSQLErrorMessage = ex.Message;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Commits on the current company database connection string.
        /// </summary>
        public bool EVBETIXExecuteCommitTransaktion()
        {
            return this.EVBETIXExecuteCommitTransaktion(this.m_clsActualDataBase.ConnectionString);
        }

        /// <summary>
        /// Schließt eine offene Transaktion auf einer Extra-Datenbank ab. 
        /// </summary>
        /// <param name="sConnectionString">OleDB-String zur Datenbank</param>
        /// <returns></returns>
        public bool EVBETIXExecuteCommitTransaktion(string sConnectionString)
        {
            bool bResult = true;
            // A DI transaction takes precedence: if the company is in one, it is committed and the
            // ADO.NET connections are not touched.
            if (m_evbetixCompany.InTransaction)
            {
                m_evbetixCompany.EndTransaction(SAPbobsCOM.BoWfTransOpt.wf_Commit);
                return true;
            }
            // Must follow a successful EVBETIXExecuteBeginTransaktion, because the finally block
            // closes and clears the connection field that the begin call set. After this the field
            // is null, so later commands open their own connections again.
            if (!bHana)
            {
                try
                {
                    System.Data.SqlClient.SqlCommand CommitCMD = new System.Data.SqlClient.SqlCommand(@"COMMIT TRANSACTION BONEFRAMEWORK", m_TransactionConnection);
                    CommitCMD.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    LastSQLErrorMessage = ex.Message;
                }
                finally
                {
                    m_TransactionConnection.Close();
                    m_TransactionConnection = null;
                }
            }
            else
            {
                try
                {
                    System.Data.Odbc.OdbcCommand CommitCMD = new System.Data.Odbc.OdbcCommand(@"COMMIT", m_TransactionConnectionODBC);
                    CommitCMD.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    LastSQLErrorMessage = ex.Message;
                }
                finally
                {
                    m_TransactionConnectionODBC.Close();
                    m_TransactionConnectionODBC = null;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Rolls back on the current company database connection string.
        /// </summary>
        public bool EVBETIXExecuteRollbackTransaktion()
        {
            return this.EVBETIXExecuteRollbackTransaktion(this.m_clsActualDataBase.ConnectionString);
        }

        /// <summary>
        /// "Bricht" eine offene Transaktion auf einer Extra-Datenbank ab. 
        /// </summary>
        /// <param name="sConnectionString">OleDB-String zur Datenbank</param>
        /// <returns></returns>
        public bool EVBETIXExecuteRollbackTransaktion(string sConnectionString)
        {
            bool bResult = true;
            // Same order as commit: a DI transaction is rolled back first and ends the call.
            // Otherwise ROLLBACK runs on the stored connection, which is then closed and cleared.
            if (m_evbetixCompany.InTransaction)
            {
                m_evbetixCompany.EndTransaction(SAPbobsCOM.BoWfTransOpt.wf_RollBack);
                return true;
            }
            if (!bHana)
            {
                try
                {
                    System.Data.SqlClient.SqlCommand RollbackCmd = new System.Data.SqlClient.SqlCommand(@"ROLLBACK TRANSACTION BONEFRAMEWORK", m_TransactionConnection);
                    RollbackCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    LastSQLErrorMessage = ex.Message;
                }
                finally
                {
                    m_TransactionConnection.Close();
                    m_TransactionConnection = null;
                }
            }
            else
            {
                try
                {
                    System.Data.Odbc.OdbcCommand RollbackCmd = new System.Data.Odbc.OdbcCommand(@"ROLLBACK ", m_TransactionConnectionODBC);
                    RollbackCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bResult = false;
                    LastSQLErrorMessage = ex.Message;
                }
                finally
                {
                    m_TransactionConnectionODBC.Close();
                    m_TransactionConnectionODBC = null;
                }
            }
            return bResult;
        }

        #region Datatable <> Datatable
        /// <summary>
        /// Versucht zu einer Datentabelle (Datenquelle) eine Tabelle mit den gleichen Spaltenstrukturen zu erstellen.
        /// Diese Tabelle wird mit den Werten der Datenquelle befüllt.
        /// </summary>
        /// <param name="oEVBETIXTable"></param>
        /// <param name="oSQLTable"></param>
        public void GetDataTableBySQL(ref SAPbouiCOM.DataTable oEVBETIXTable, ref System.Data.DataTable oSQLTable)
        {
            // Passes every row of the .NET table on to the DataRow[] overload.
            GetDataTableBySQL(ref oEVBETIXTable, oSQLTable.Select());            
        }

        /// <summary>
        /// Verwandelt einen Anfrageergebniss einer Datei in eine DataTable welche gesondert behandelt wird.
        /// Diese DataTable kann ohne im SAP Speicher liegen zu bleiben weiterverarbeitet werden.
        /// </summary>
        /// <param name="oEVBETIXTable">Rückgabeparameter der DataTable</param>
        /// <param name="oSQLLines">Eine Datarows ausgewählt an einer Datatable</param>
        public void GetDataTableBySQL(ref SAPbouiCOM.DataTable oEVBETIXTable, DataRow[] oSQLLines)
        {
            // The temporary table is named after the company user, so two runs under the same user
            // share one table name. It is dropped first; the result of that drop is ignored, which
            // covers the case where the table does not exist.
            string TempTableName = string.Format("SBZTemp_{0}", this.m_evbetixCompany.UserName);
            this.EVBETIXExecuteCommand(string.Format(@"DROP Table dbo.[{0}]", TempTableName));
            String sInsertLine = string.Format("CREATE TABLE dbo.[{0}] (", TempTableName);
            String sInsertFields = "";
            bool bFirst = true;

            #region Create Table
            System.Collections.Generic.Dictionary<String, String> dTypes = new System.Collections.Generic.Dictionary<string, string>();
            // Column types come from the UI DataTable, not from the rows. Each DataRow must
            // therefore have columns with exactly the same names. A UI type not listed below gets
            // an empty type string.
            for (int i = 0; i < oEVBETIXTable.Columns.Count; i++)
            {
                string sType = "";

                switch (oEVBETIXTable.Columns.Item(i).Type)
                {
                    case SAPbouiCOM.BoFieldsType.ft_AlphaNumeric:
                        sType = string.Format("nvarchar({0})", oEVBETIXTable.Columns.Item(i).MaxLength);
                        break;

                    case SAPbouiCOM.BoFieldsType.ft_Date:
                        sType = "datetime";
                        break;

                    case SAPbouiCOM.BoFieldsType.ft_Quantity:
                    case SAPbouiCOM.BoFieldsType.ft_Rate:
                    case SAPbouiCOM.BoFieldsType.ft_Percent:
                    case SAPbouiCOM.BoFieldsType.ft_Price:
                    case SAPbouiCOM.BoFieldsType.ft_Measure:
                    case SAPbouiCOM.BoFieldsType.ft_Sum:
                    case SAPbouiCOM.BoFieldsType.ft_Float:
                        sType = "decimal(19,6)";
                        break;

                    case SAPbouiCOM.BoFieldsType.ft_Integer:
                    case SAPbouiCOM.BoFieldsType.ft_ShortNumber:
                        sType = "int";
                        break;

                    case SAPbouiCOM.BoFieldsType.ft_Text:
                        sType = "nvarchar(max)";
                        break;
                }
                dTypes.Add(oEVBETIXTable.Columns.Item(i).Name, sType);
            }
            // Builds the column list for CREATE TABLE and the matching INSERT field list in the
            // same order, so values line up with columns.
            foreach (string sKey in dTypes.Keys)
            {
                if (!bFirst)
                {
                    sInsertLine += string.Format(", {0}", System.Environment.NewLine);
                    sInsertFields += ", ";
                }
                else
                {
                    bFirst = false;
                }
                sInsertLine += string.Format(" [{0}] {1}", sKey, dTypes[sKey]);
                sInsertFields += string.Format("[{0}]", sKey);
            }
            sInsertLine += string.Format(") {0}", System.Environment.NewLine);
            #endregion


            System.Collections.Generic.List<string> Values = new System.Collections.Generic.List<string>();            

            // Each row becomes one INSERT ... VALUES statement. All of them are concatenated after
            // the CREATE TABLE and sent as a single batch.
            foreach (DataRow oRow in oSQLLines)
            {
                Values.Add(string.Format("INSERT INTO dbo.[{0}] ({1}) VALUES ( ", TempTableName, sInsertFields));

                #region DataTable Object füllen
                bFirst = true;
                foreach (string sKey in dTypes.Keys)
                {
                    if (!bFirst)
                    {
                        Values.Add(", ");
                    }
                    else
                    {
                        bFirst = false;
                    }

                    // Empty cells become NULL. In int and decimal columns the text "-1" also
                    // becomes NULL, so a real -1 cannot be stored this way.
                    if (string.IsNullOrEmpty(oRow[sKey].ToString()))
                    {
                        Values.Add("NULL");
                    }
                    else
                    {
                        if ((dTypes[sKey].ToLower().Contains("int") || dTypes[sKey].ToLower().Contains("decimal")) && oRow[sKey].ToString() == "-1")
                        {
                            Values.Add("NULL");
                        }
                        else if (dTypes[sKey].ToLower().Contains("char"))
                        {
                            Values.Add(string.Format("'{0}'", oRow[sKey].ToString().Replace("'","''")));
                        }
                        else if (dTypes[sKey].ToLower().Contains("datetime"))
                        {
                            // DateTime.MinValue and MaxValue count as "no date" and are written as
                            // NULL. Other dates are formatted by the helper and quoted.
                            if (DateTime.Parse(oRow[sKey].ToString()) == DateTime.MinValue || DateTime.Parse(oRow[sKey].ToString()) == DateTime.MaxValue)
                            {
                                Values.Add("NULL");
                            }
                            else
                            {
                                Values.Add(string.Format("'{0}'",
                                    m_evbetixHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oRow[sKey].ToString()))));
                            }
                        }
                        else
                        {
                            // Numbers are written as raw text with commas turned into dots; for
                            // example "12,5" becomes 12.5.
                            Values.Add(string.Format("{0}", oRow[sKey].ToString().Replace(",", ".")));
                        }
                    }
                }               
                #endregion

                Values.Add(")" + System.Environment.NewLine);                
            }

            sInsertLine += string.Concat(Values.ToArray());
            
            // SQL Server runs the whole script as one command. On HANA it goes through
            // CreateHanaProcedure, which rewrites it and runs it on a DI Recordset.
            if (!bHana)
            {
                this.EVBETIXExecuteCommand(sInsertLine);
            }
            else
            {
                this.CreateHanaProcedure(sInsertLine, true);
            }
            // Runs the select once through the executor and discards the result; the UI table then
            // loads the same select itself.
            this.EVBETIXExecuteCommandDataTable(string.Format(@"SELECT * FROM dbo.[{0}]", TempTableName));
            oEVBETIXTable.ExecuteQuery(string.Format(@"SELECT * FROM dbo.[{0}]", TempTableName));                
            // The temporary table is dropped after the UI table has loaded its rows.
            this.EVBETIXExecuteCommand(string.Format(@"DROP Table dbo.[{0}]", TempTableName));
        }

        /// <summary>
        /// Zeichnet eine Abfrageergebniss als einUDOObj (Dataset)
        /// </summary>
        /// <param name="oTable">UDOObj anhand der SAP SDK</param>
        /// <param name="oShowTable">Datatable Ergebniss der Anfrageergebnisses</param>
        /// <param name="DefinitionBySQLTable">Information ob die DataTable gesondert von den NET-Datentypes untersucht werden soll - wird noch nicht verwendet.</param>
        public void GetDataTableBySQL(ref SAPbouiCOM.DataTable oTable, ref System.Data.DataTable oShowTable, bool DefinitionBySQLTable)
        {
            // Uses the per-user temporary table name, as the DataRow[] overload does.
            string TempTableName = string.Format("SBZTemp_{0}", this.m_evbetixCompany.UserName);
            GetDataTableBySQL(ref oTable, ref oShowTable, DefinitionBySQLTable, TempTableName);
        }

        /// <summary>
        /// Zeichnet eine Abfrageergebniss als einUDOObj (Dataset)
        /// </summary>
        /// <param name="oTable">UDOObj anhand der SAP SDK</param>
        /// <param name="oShowTable">Datatable Ergebniss der Anfrageergebnisses</param>
        /// <param name="DefinitionBySQLTable">Information ob die DataTable gesondert von den NET-Datentypes untersucht werden soll - wird noch nicht verwendet.</param>
        /// <param name="sTempTableName">Temporärer Tabellenname</param>
        public void GetDataTableBySQL(ref SAPbouiCOM.DataTable oTable, ref System.Data.DataTable oShowTable, bool DefinitionBySQLTable, string sTempTableName)
        {
            // Types here come from the .NET DataColumns, and the select that loads the UI table
            // casts each column to its SQL type. That way the UI table receives the declared
            // column types, not whatever the server would infer.
            string sInsertLine = string.Concat("CREATE TABLE dbo.[", sTempTableName, "] (");
            string sInsertValues = "";
            string sInsertFields = "";
            bool bFirst = true;

            #region Create Table
            System.Collections.Generic.Dictionary<String, String> dTypes = new System.Collections.Generic.Dictionary<string, string>();
            foreach (DataColumn oCol in oShowTable.Columns)
            {
                if (!string.IsNullOrEmpty(sInsertValues)) { sInsertValues += ", "; }
                string sType = "";

                Type oType = oCol.DataType;
                // Matches on the lowercased short type name, such as "string", "datetime",
                // "decimal", "double", "int32" or "boolean". Any other type, Int64 for example,
                // gets an empty SQL type.
                switch (oType.Name.ToString().ToLower())
                {
                    case "string":
                        // MaxLength -1 is the DataColumn default for no limit and maps to
                        // nvarchar(4000); any set limit is copied as the nvarchar length.
                        if (oCol.MaxLength == -1)
                        {
                            sType = "nvarchar(4000)";
                        }
                        else
                        {
                            sType = string.Format("nvarchar({0})", oCol.MaxLength);
                        }
                        break;

                    case "datetime":
                        sType = "datetime";
                        break;

                    case "decimal":
                    case "double":
                        sType = "decimal(19,6)";
                        break;

                    case "int":
                    case "int16":
                    case "int32":
                    case "bool":
                    case "boolean":
                        sType = "int";
                        break;

                }

                dTypes.Add(oCol.ColumnName, sType);
                // Collects "cast([c] as type) as [c]" for each column; this becomes the select
                // list used to fill the UI table.
                sInsertValues = string.Concat(sInsertValues, string.Format(@"cast([{0}] as {1}) as [{0}]", oCol.ColumnName, sType));
            }
            foreach (string oKey in dTypes.Keys)
            {
                if (!bFirst)
                {
                    sInsertLine += string.Format(", {0}", System.Environment.NewLine);
                    sInsertFields += ", ";
                }
                else
                {
                    bFirst = false;
                }
                sInsertLine += string.Format(" [{0}] {1}", oKey, dTypes[oKey]);
                sInsertFields += string.Format("[{0}]", oKey);
            }
            sInsertLine += string.Format(") {0}", System.Environment.NewLine);
            #endregion

            System.Collections.Generic.List<string> Values = new System.Collections.Generic.List<string>();

            #region DataTable Object füllen
            foreach (DataRow oRow in oShowTable.Rows)
            {
                Values.Add(string.Format("INSERT INTO dbo.[{0}] ({1}) VALUES ( ", sTempTableName, sInsertFields));

                bFirst = true;
                foreach (string oKey in dTypes.Keys)
                {
                    if (!bFirst)
                    {
                        Values.Add(", ");
                    }
                    else
                    {
                        bFirst = false;
                    }

                    // The NULL rules match the DataRow[] overload: empty text, "-1" in int or
                    // decimal columns, and the minimum or maximum date all become NULL.
                    if (string.IsNullOrEmpty(oRow[oKey].ToString()))
                    {
                        Values.Add("NULL");
                    }
                    else
                    {
                        if ((dTypes[oKey].ToLower().Contains("int") || dTypes[oKey].ToLower().Contains("decimal")) && oRow[oKey].ToString() == "-1")
                        {
                            Values.Add("NULL");
                        }
                        else if (dTypes[oKey].ToLower().Contains("char"))
                        {
                            Values.Add(string.Format("'{0}'", oRow[oKey].ToString().Replace("'", "''")));
                        }
                        else if (dTypes[oKey].ToLower().Contains("datetime"))
                        {
                            if (DateTime.Parse(oRow[oKey].ToString()) == DateTime.MinValue || DateTime.Parse(oRow[oKey].ToString()) == DateTime.MaxValue)
                            {
                                Values.Add("NULL");
                            }
                            else
                            {
                                Values.Add(string.Format("'{0}'",
                                    m_evbetixHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oRow[oKey].ToString()))));
                            }
                        }
                        else if (oRow[oKey] is bool)
                        {
                            // Boolean columns are declared int, so true and false are written as 1
                            // and 0. "True" and "False" do not contain "-1" and are not char or
                            // datetime types, so they reach this branch.
                            Values.Add((bool)oRow[oKey] ? "1" : "0");
                        }
                        else
                        {
                            Values.Add(string.Format("{0}", oRow[oKey].ToString().Replace(",", ".")));
                        }
                    }
                }

                Values.Add(") " + System.Environment.NewLine);
            }
            #endregion
            // SQL Server gets CREATE TABLE plus all INSERTs as one batch, and the UI table is
            // filled by the casting select.
            if (!this.bHana)
            {
                sInsertLine += string.Concat(Values.ToArray());
                this.EVBETIXExecuteCommand(sInsertLine);
                sInsertValues = string.Format(@"SELECT {1} FROM dbo.[{0}]", sTempTableName, sInsertValues);
                oTable.ExecuteQuery(sInsertValues);
            }
            else
            {
                this.EVBETIXExecuteCommand(sInsertLine);
                var Tmp = string.Concat(Values.ToArray());
                // On HANA, CREATE TABLE runs on its own and the INSERTs are split on the
                // line-break characters, each one run separately and rewritten for HANA. Text
                // values must not contain line breaks here, since the split would cut an INSERT in
                // two.
                foreach (string s in Tmp.Split(System.Environment.NewLine.ToArray<char>(), StringSplitOptions.RemoveEmptyEntries))
                {
                    this.EVBETIXExecuteCommand(s);
                }
                oTable.ExecuteQuery(ConvertCommandToHana(string.Format(@"SELECT {1} FROM [{0}]", sTempTableName, sInsertValues)));
            }
            // The temporary table is dropped after the UI table has been filled from it.
            this.EVBETIXExecuteCommand(string.Format(@"DROP Table dbo.[{0}]", sTempTableName));
        }

        #endregion

        #region Datatable <> SQL

        /// <summary>
        /// Bulk import in eine zu erstellende TempTable.
        /// </summary>
        /// <param name="oBaseData">Datenquelle</param>
        /// <param name="sTargetTableTable">Name der Zieltabelle</param>
        /// <remarks>Wird bspweise in der Contract-Bibliothek für die Analyse der Kommissionierungsliste.</remarks>
        public bool InsertBulk(System.Data.DataTable oBaseData, string sTargetTableTable)
        {
            bool bResult = true;
            // The caller's timeout setting is saved and restored in the finally block. The import
            // itself runs with no command timeout.
            bool bOldTimeout = this.OverwriteTimeout;

            this.OverwriteTimeout = true;
            // The message is cleared so that the checks after each batch can detect an error:
            // EVBETIXExecuteCommand's boolean result cannot be used for that.
            this.LastSQLErrorMessage = string.Empty;

            try
            {
                // An empty source table counts as success and sends no SQL.
                if (oBaseData.Rows.Count == 0)
                {
                    return true;
                }

                int iRows = 0;
                // A batch is sent once more than 4000 rows have been collected. With 9000 rows,
                // batches of 4001, 4001 and a final 998 are sent.
                int iMaxRows = 4000;

                if (this.bHana)
                {
                    
                    System.Text.StringBuilder sMain = new System.Text.StringBuilder();
                    System.Text.StringBuilder sValue = new System.Text.StringBuilder();
                    
                    // The HANA form is a single INSERT INTO table (columns) ( SELECT ... FROM
                    // DUMMY UNION SELECT ... ), rewritten for HANA by EVBETIXExecuteCommand.
                    sMain.AppendLine(string.Format("INSERT INTO dbo.[{0}] (", sTargetTableTable));

                    bool IsFirst = true;
                    foreach(System.Data.DataColumn oCol in oBaseData.Columns)
                    {
                        if (!IsFirst)
                        {
                            sMain.Append(", ");
                        }
                        else
                        {
                            IsFirst = false;
                        }
                        sMain.Append(string.Format("[{0}]", oCol.ColumnName));
                    }
                    sMain.Append(") ("); 
                    
                    IsFirst = true;
                    foreach (System.Data.DataRow oRow in oBaseData.Rows)
                    {
                        try
                        {
                            if (!IsFirst)
                            {
                                sValue.AppendLine(" UNION ");
                            }
                            else
                            {
                                IsFirst = false;
                            }
                            sValue.AppendLine("SELECT ");

                            bool bF = true;
                            foreach (System.Data.DataColumn oCol in oBaseData.Columns)
                            {
                                try
                                {
                                    if (!bF)
                                    {
                                        sValue.Append(", ");
                                    }
                                    else
                                    {
                                        bF = false;
                                    }

                                    // Null and empty values become NULL. Each column is formatted
                                    // in its own try, so an error in one value does not stop the
                                    // rest of the row.
                                    if ((object)oRow[oCol.ColumnName] != null && !string.IsNullOrEmpty(oRow[oCol.ColumnName].ToString()))
                                    {
                                        // The type test uses the full type name, such as
                                        // "system.datetime" or "system.int32". Dates and decimals
                                        // use the helper's data-source formats. Every type not
                                        // matched is written as an N'...' text literal with quotes
                                        // doubled.
                                        if (oCol.DataType.ToString().ToLower().Contains("datetime"))
                                        {
                                            sValue.Append(string.Format(@" '{1}' as [{0}]",
                                                oCol.ColumnName, m_evbetixHelp.GetEVBETIXDataSourceDate((System.DateTime)oRow[oCol.ColumnName])));
                                        }
                                        else if (oCol.DataType.ToString().ToLower().Contains("decimal"))
                                        {
                                            sValue.Append(string.Format(@" {1} as [{0}]",
                                                oCol.ColumnName, m_evbetixHelp.GetEVBETIXDataSourceDecimal((decimal)oRow[oCol.ColumnName])));
                                        }
                                        else if (oCol.DataType.ToString().ToLower().Contains("int"))
                                        {
                                            sValue.Append(string.Format(@" {1} as [{0}]",
                                                oCol.ColumnName, oRow[oCol.ColumnName].ToString()));
                                        }
                                        else //Default String
                                        {
                                            sValue.Append(string.Format(@" N'{1}' as [{0}]",
                                            oCol.ColumnName, oRow[oCol.ColumnName].ToString().Replace("'", "''")));
                                        }
                                    }
                                    else
                                    {
                                        sValue.Append(string.Format(@" NULL as [{0}]", oCol.ColumnName));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (this.bHana) sValue.Append(" FROM DUMMY");
                            iRows = iRows + 1;


                            // After sending a batch, any message set by the executor aborts the
                            // import with false. Rows already sent are not undone here.
                            if (iRows > iMaxRows)
                            {
                                this.LastSQLErrorMessage = string.Empty;
                                this.EVBETIXExecuteCommand(
                                    string.Format("{0} {1})", sMain.ToString(), sValue.ToString()));

                                if (!string.IsNullOrEmpty(this.LastSQLErrorMessage))
                                {
                                    return false;
                                }

                                iRows = 0;
                                // The flag is reset so that the next batch starts without a
                                // leading UNION.
                                IsFirst = true;
                                sValue = new System.Text.StringBuilder();
                            }
                        }
                        catch (Exception ex)
                        {
                            this.LastSQLErrorMessage = ex.Message;
                        }
                    }
                    this.EVBETIXExecuteCommand(
                                string.Format("{0} {1})", sMain.ToString(), sValue.ToString()));

                    if (!string.IsNullOrEmpty(this.LastSQLErrorMessage))
                    {
                        return false;
                    }
                }
                else
                {
                    System.Text.StringBuilder sMain = new System.Text.StringBuilder();
                    System.Text.StringBuilder sValue = new System.Text.StringBuilder();

                    sMain.AppendLine(string.Format(" INSERT INTO dbo.[{0}] (", sTargetTableTable));

                    bool IsFirst = true;
                    foreach (System.Data.DataColumn oCol in oBaseData.Columns)
                    {
                        if (!IsFirst)
                        {
                            sMain.Append(", ");
                        }
                        else
                        {
                            IsFirst = false;
                        }
                        sMain.Append(string.Format("[{0}]", oCol.ColumnName));
                    }
                    sMain.Append(") VALUES (");

                    

                    foreach (System.Data.DataRow oRow in oBaseData.Rows)
                    {
                        // On SQL Server each row becomes a complete INSERT ... VALUES statement on
                        // its own line. Many of them form one batch.
                        sValue.Append(sMain.ToString());

                        try
                        {
                            bool bF = true;
                            foreach (System.Data.DataColumn oCol in oBaseData.Columns)
                            {
                                try
                                {
                                    if (!bF)
                                    {
                                        sValue.Append(", ");
                                    }
                                    else
                                    {
                                        bF = false;
                                    }

                                    if ((object)oRow[oCol.ColumnName] != null && !string.IsNullOrEmpty(oRow[oCol.ColumnName].ToString()))
                                    {
                                        if (oCol.DataType.ToString().ToLower().Contains("datetime"))
                                        {
                                            sValue.Append(string.Format(" '{0}'",
                                                m_evbetixHelp.GetEVBETIXDataSourceDate((System.DateTime)oRow[oCol.ColumnName])));
                                        }
                                        else if (oCol.DataType.ToString().ToLower().Contains("decimal"))
                                        {
                                            sValue.Append(string.Format(" {0}",
                                                m_evbetixHelp.GetEVBETIXDataSourceDecimal((decimal)oRow[oCol.ColumnName])));
                                        }
                                        else if (oCol.DataType.ToString().ToLower().Contains("int"))
                                        {
                                            sValue.Append(string.Format(" {0}",
                                                oRow[oCol.ColumnName].ToString()));
                                        }
                                        else
                                        {
                                            sValue.Append(string.Format(" N'{0}'",
                                            oRow[oCol.ColumnName].ToString().Replace("'", "''")));
                                        }
                                    }
                                    else
                                    {
                                        sValue.Append(string.Format(" NULL"));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            sValue.AppendLine(")");
                            iRows = iRows + 1;

                            if (iRows > iMaxRows)
                            {
                                this.LastSQLErrorMessage = string.Empty;
                                this.EVBETIXExecuteCommand(
                                    string.Format("{0}", sValue.ToString()));

                                if (!string.IsNullOrEmpty(this.LastSQLErrorMessage))
                                {
                                    return false;
                                }

                                iRows = 0;
                                IsFirst = true;
                                sValue = new System.Text.StringBuilder();
                            }
                        }
                        catch (Exception ex)
                        {
                            this.LastSQLErrorMessage = ex.Message;
                        }
                    }

                    // The final call sends the remaining rows; the message check after it decides
                    // the result.
                    this.EVBETIXExecuteCommand(
                                string.Format("{0}", sValue.ToString()));


                    if (!string.IsNullOrEmpty(this.LastSQLErrorMessage))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastSQLErrorMessage = ex.Message;
                bResult = false;
            }
            finally
            {
                // Restored even when a batch failed or an exception occurred.
                this.OverwriteTimeout = bOldTimeout;
            }

            return bResult;
        }

        #endregion

        #endregion

        #region UDO und UOM Functions

        
        /// <summary>
        /// Update oder Erstellung eines UDO-Objektes. Änderungen oder Hinzufügung
        /// von Daten in UDO-Objekt in der gleichen Transaktion wird nicht unterstützt
        /// </summary>
        /// <param name="Definition">UDODefinition-Klasse über die Eigenschaften des Objektes</param>
        /// <returns>Im Fehlerfall wird die Fehlerbeschreibung zurückgegeben</returns>
        public string UpdateUDO(UDODefinition Definition)
        {
            // Goes through the header/slave overload, which removes lines not listed in the
            // definition.
            return this.UpdateUDO(Definition.HeaderTable, Definition.SlaveTables);
        }

        /// <summary>
        /// Update oder Erstellung eines UDO-Objektes. Änderungen oder Hinzufügung
        /// von Daten in UDO-Objekt in der gleichen Transaktion wird nicht unterstützt
        /// </summary>
        /// <param name="Definition">UDODefinition-Klasse über die Eigenschaften des Objektes</param>
        /// <param name="bWithRemoveLines">Entfernt Positionen die in UDODefinition-Klasse nicht unter SlaveTables angegeben werden</param>
        /// <returns>Im Fehlerfall wird die Fehlerbeschreibung zurückgegeben (Falls bei Abbruch DocEntry zurücksetzen 
        /// bzw. Datenbank wiederherstellen um laufende Nummernkreise nicht zu verfälschen)</returns>
        public string UpdateUDO(UDODefinition Definition, bool bWithRemoveLines)
        {
            return this.UpdateUDO(Definition.HeaderTable, Definition.SlaveTables, bWithRemoveLines);
        }

        /// <summary>
        /// Update oder Erstellung eines UDO-Objektes. Änderungen oder Hinzufügung
        /// von Daten in UDO-Objekt in der gleichen Transaktion wird nicht unterstützt
        /// </summary>
        /// <param name="oHeaderDefinition">UDOHeaderTableDefinition-Klasse über die Eigenschaften 
        /// des Hauptobjektes (selbe Bezeichnung wie Enum.GetName(bousertables) )</param>
        /// <param name="oSlaveDefinition">Liste von UDOSlaveTableDefinition-Klasse über die Eigenschaften
        /// der Childs (selbe Bezeichnung wie Enum.GetName(bousertables) )</param>
        /// <returns>Im Fehlerfall wird die Fehlerbeschreibung zurückgegeben</returns>
        public string UpdateUDO(UDOHeaderTableDefinition oHeaderDefinition, List<UDOSlaveTableDefinition> oSlaveDefinition)
        {
            // Defaults bWithRemoveLines to true: existing lines missing from oSlaveDefinition are
            // deleted.
            return UpdateUDO(oHeaderDefinition, oSlaveDefinition, true);
        }

        /// <summary>
        /// Update oder Erstellung eines UDO-Objektes. Änderungen oder Hinzufügung
        /// von Daten in UDO-Objekt in der gleichen Transaktion wird nicht unterstützt
        /// </summary>
        /// <param name="oHeaderDefinition">UDOHeaderTableDefinition-Klasse über die Eigenschaften 
        /// des Hauptobjektes (selbe Bezeichnung wie Enum.GetName(bousertables) )</param>
        /// <param name="oSlaveDefinition">Liste von UDOSlaveTableDefinition-Klasse über die Eigenschaften
        /// der Childs (selbe Bezeichnung wie Enum.GetName(bousertables) )</param>
        /// <param name="bWithRemoveLines">Entfernt Positionen die in ArrayList nicht unter SlaveTables angegeben werden</param>
        /// <returns>Im Fehlerfall wird die Fehlerbeschreibung zurückgegeben (Falls bei Abbruch DocEntry zurücksetzen 
        /// bzw. Datenbank wiederherstellen um laufende Nummernkreise nicht zu verfälschen)</returns>
        public string UpdateUDO(UDOHeaderTableDefinition oHeaderDefinition, List<UDOSlaveTableDefinition> oSlaveDefinition, bool bWithRemoveLines)
        {
            // Returns null on success and the exception message otherwise; all DI errors are
            // caught into that string.
            string sTemp = null;
            try
            {
                #region UDO Findung, Hinzufügung oder Aktualisierung
                    // The GeneralService is found by the UDO name. The params object selects the
                    // record to load, and the data object is used to build a new record.
                    SAPbobsCOM.GeneralService oGS = m_evbetixCompany.GetCompanyService().GetGeneralService(oHeaderDefinition.UDOName);
                    SAPbobsCOM.GeneralDataParams oGSClauses = (SAPbobsCOM.GeneralDataParams)oGS.GetDataInterface(SAPbobsCOM.GeneralServiceDataInterfaces.gsGeneralDataParams);

                    SAPbobsCOM.GeneralData oGeneralData = (SAPbobsCOM.GeneralData)oGS.GetDataInterface(SAPbobsCOM.GeneralServiceDataInterfaces.gsGeneralData);

                    // DocEntry des UDOObjektes ermitteln
                    object obj = this.EVBETIXExecuteCommandSingleValue(string.Format(@"SELECT Count(1) FROM dbo.[{0}] WHERE [{1}] = '{2}'",
                        oHeaderDefinition.HeaderTableName,
                        (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? "Code" : "DocNum",
                        (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? EscapeSqlValue(oHeaderDefinition.Code) : oHeaderDefinition.DocNum.ToString()));

                    // Existence is checked first by counting rows with the same Code for master
                    // data, or the same DocNum for other types. A count of 0, null or an empty
                    // result means the object is added.
                    int iEntry = -1;
                    bool bNewEntry = false;
                    if (obj == null || string.IsNullOrEmpty(obj.ToString()) || obj.ToString().Equals("0"))
                    {
                        #region UDO Hinzufügung
                            switch (oHeaderDefinition.UDOType)
                            {
                                case SAPbobsCOM.BoUDOObjType.boud_MasterData:
                                    oGeneralData.SetProperty("Code", oHeaderDefinition.Code);
                                    oGeneralData.SetProperty("Name", oHeaderDefinition.Name);
                                    break;
                                case SAPbobsCOM.BoUDOObjType.boud_Document:
                                    break;
                                case SAPbobsCOM.BoUDOObjType.boud_Customized:
                                    break;
                                default:
                                    break;
                            }
                            // Series is only set when the definition has one, so otherwise the
                            // default numbering applies.
                            if (oHeaderDefinition.Series.HasValue)
                            {
                                oGeneralData.SetProperty("Series", oHeaderDefinition.Series.Value);
                            }
                            bNewEntry = true;
                            // Header fields are written before Add, so a new entry is complete
                            // without the reload below overwriting anything.
                            FillUdoMainFields(oHeaderDefinition, oGeneralData);
                            oGS.Add(oGeneralData);

                            // The new DocEntry is taken as the table's highest DocEntry right
                            // after Add.
                            obj = this.EVBETIXExecuteCommandSingleValue(string.Format(@"SELECT Max([DocEntry]) FROM dbo.[{0}]",
                                    oHeaderDefinition.HeaderTableName));
                            if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                            {
                                iEntry = int.Parse(obj.ToString());
                            }
                        #endregion
                    }
                    else
                    {
                        #region UDO Findung und Aktualisierung
                            obj = this.EVBETIXExecuteCommandSingleValue(string.Format(@"SELECT [DocEntry] FROM dbo.[{0}] WHERE [{1}] = '{2}'",
                                    oHeaderDefinition.HeaderTableName,
                                    (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? "Code" : "DocNum",
                                    (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? EscapeSqlValue(oHeaderDefinition.Code) : oHeaderDefinition.DocNum.ToString()));
                            if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                            {
                                iEntry = int.Parse(obj.ToString());
                            }
                        #endregion
                    }

                    // The key for GetByParams: Code for master data and DocEntry for documents.
                    // Other UDO types set no key.
                    switch (oHeaderDefinition.UDOType)
                    {
                        case SAPbobsCOM.BoUDOObjType.boud_MasterData:
                            oGSClauses.SetProperty("Code", oHeaderDefinition.Code);
                            break;
                        case SAPbobsCOM.BoUDOObjType.boud_Document:
                            oGSClauses.SetProperty("DocEntry", iEntry);
                            break;
                        default:
                            break;
                    }

                    #region DefaultValues
                        // The record is reloaded through the service so that existing child lines
                        // are present. Header fields are only applied again for an entry that
                        // already existed.
                        oGeneralData = oGS.GetByParams(oGSClauses);
                        if (!bNewEntry)
                        {
                            FillUdoMainFields(oHeaderDefinition, oGeneralData);
                        }
                    #endregion
                #endregion

                #region Slaves Suchen, Aktualisieren und Hinzufügen
                
                // Records each slave table touched, once per name, so that line removal below only
                // runs over these tables.
                List<string> SlaveTablesDefintions = new List<string>();
                foreach (UDOSlaveTableDefinition oSlave in oSlaveDefinition)
                {
                    // Anpassung Update mode - in matrix sample additional lines 
                    // are duplicates in update mode
                    if (!SlaveTablesDefintions.Contains(oSlave.SlaveTableName))
                    {
                        SlaveTablesDefintions.Add(oSlave.SlaveTableName);
                    }

                    // Child collections are addressed by the table name without "@"; "@ABC_LINES"
                    // is read as "ABC_LINES".
                    SAPbobsCOM.GeneralDataCollection oGDC = oGeneralData.Child(oSlave.SlaveTableName.Replace("@", ""));

                    SAPbobsCOM.GeneralData GdItem = null;
                    int iElementPos = -1;

                    #region Ermittlung LineId
                    System.Data.DataTable r;
                    // All existing LineIds of this parent; the position of a LineId in this result
                    // is later used as the index into the child collection.
                    r = this.EVBETIXExecuteCommandDataTable(string.Format(@"SELECT [LineId] FROM dbo.[{0}] WHERE [{1}] = '{2}'",
                        oSlave.SlaveTableName,
                        (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? "Code" : "DocEntry",
                                (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? EscapeSqlValue(oHeaderDefinition.Code) : oGeneralData.GetProperty("DocEntry").ToString()));


                    // The CheckFields name the values that identify an existing line. Each one
                    // found in DataCollection adds an equality condition, formatted by its type.
                    if (oSlave.CheckFields.Count > 0)
                    {
                        String sWhere = "";
                        foreach (string sCheck in oSlave.CheckFields)
                        {
                            UDOData o = oSlave.DataCollection.FirstOrDefault<UDOData>(j => j.Name == sCheck);
                            if (o != null)
                            {
                                switch (o.DataType.Name.ToString().ToLower())
                                {
                                    case "double":
                                    case "decimal":
                                        sWhere = string.Format("{0} AND [{1}] = {2}", sWhere, sCheck, this.m_evbetixHelp.GetEVBETIXDataSourceDecimal(Convert.ToDecimal(o.Value)));
                                        break;
                                    case "datetime":
                                        sWhere = string.Format("{0} AND [{1}] = '{2}'", sWhere, sCheck, this.m_evbetixHelp.GetEVBETIXDataSourceDate(Convert.ToDateTime(o.Value)));
                                        break;
                                    case "int":
                                    case "int32":
                                        sWhere = string.Format("{0} AND [{1}] = {2}", sWhere, sCheck, Convert.ToInt32(o.Value).ToString());
                                        break;
                                    default:
                                        sWhere = string.Format("{0} AND [{1}] = '{2}'", sWhere, sCheck, EscapeSqlValue(o.Value.ToString()));
                                        break;
                                }
                                
                            }

                        }

                        sWhere = string.Format(@"SELECT [LineId] FROM dbo.[{0}] WHERE [{3}] = '{2}' {1}",
                            oSlave.SlaveTableName, sWhere, (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? EscapeSqlValue(oHeaderDefinition.Code) : oGeneralData.GetProperty("DocEntry").ToString(),
                            (oHeaderDefinition.UDOType == SAPbobsCOM.BoUDOObjType.boud_MasterData) ? "Code" : "DocEntry");

                        obj = this.EVBETIXExecuteCommandSingleValue(sWhere);
                        if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                        {
                            iElementPos = int.Parse(obj.ToString());
                        }
                    }

                    // A matching line is updated in place and its LineId stored on the definition.
                    // Otherwise a new child is added and LineId is set to -2, which matches no
                    // existing line in the removal pass.
                    if (iElementPos > -1)
                    {
                        oSlave.LineId = iElementPos;
                        int iCount = 0;
                        foreach (DataRow oRow in r.Rows)
                        {
                            if (int.Parse(oRow[0].ToString()).Equals(iElementPos))
                            {
                                break;
                            }
                            iCount++;
                        }
                        GdItem = oGDC.Item(iCount);
                        //Alte Zeile aktualisieren
                    }
                    else
                    {
                        oSlave.LineId = -2;
                        GdItem = oGDC.Add();
                    }

                    #endregion

                    #region Belegung der Klasse
                    foreach (UDOData oField in oSlave.DataCollection)
                    {
                        // Null values and the LineId entry are skipped, so a definition can never
                        // overwrite a line's own LineId.
                        if (oField.Value != null && !oField.Name.Equals("LineId"))
                        {
                            switch (oField.DataType.Name.ToString().ToLower())
                            {                                
                                case "double":
                                case "decimal":
                                    GdItem.SetProperty(oField.Name, Convert.ToDouble(oField.Value));
                                    break;
                                case "datetime":
                                    GdItem.SetProperty(oField.Name, Convert.ToDateTime(oField.Value));
                                    break;
                                case "int":
                                case "int32":
                                    GdItem.SetProperty(oField.Name, Convert.ToInt32(oField.Value));
                                    break;
                                default:
                                    GdItem.SetProperty(oField.Name, oField.Value.ToString());
                                    break;
                            }                            
                        }
                    }
                    #endregion
                }
                #endregion

                #region Überflüssige Positionen entfernen
                // Lines are walked backwards so that removing one does not shift the indexes still
                // to be visited. Lines with LineId "0" are kept.
                if(bWithRemoveLines)
                {
                    foreach(string sName in SlaveTablesDefintions)
                    {

                        SAPbobsCOM.GeneralDataCollection oGDC = oGeneralData.Child(sName.Replace("@", ""));

                        for (int i = oGDC.Count - 1; i >= 0; i--)
                        {
                            string sLineId = oGDC.Item(i).GetProperty("LineId").ToString();
                            if (!sLineId.Equals("0"))
                            {
                                if (!oSlaveDefinition.Any<UDOSlaveTableDefinition>(j => j.SlaveTableName == sName && j.LineId.ToString() == sLineId))
                                {
                                    oGDC.Remove(i);
                                }
                            }
                        }
                    }
                }
                #endregion

                // Master Object aktualsieren und Synchronisieren
                oGS.Update(oGeneralData);
            }
            catch (Exception ex)
            {
                sTemp = ex.Message;
            }

            return sTemp;
        }

        /// <summary>
        /// Liefert Informationen zu einem Bestimmten UDO-Objekt.
        /// </summary>
        /// <param name="ObjectName">Name des UDO-Objektes</param>
        /// <param name="CodeOrDocEntry">Der Eindeutige Bezeichner des gewählten Udo-Objektes (Code oder DocEntry - Master / Document).</param>
        /// <returns></returns>
        public UDODefinition GetUDODefinition(string ObjectName, string CodeOrDocEntry)
        {
            // Failures never throw. They leave SuccessfullLoaded false and put the reason in
            // ExceptionMessage.
            UDODefinition result = new UDODefinition();

            try
            {
                SAPbobsCOM.GeneralService oGS = m_evbetixCompany.GetCompanyService().GetGeneralService(ObjectName);
                SAPbobsCOM.GeneralDataParams oGSClauses = (SAPbobsCOM.GeneralDataParams)oGS.GetDataInterface(SAPbobsCOM.GeneralServiceDataInterfaces.gsGeneralDataParams);

                // First Object Definition nachlesen
                System.Data.DataTable dataTable =
                    this.EVBETIXExecuteCommandDataTable(string.Format(@"select [TableName], [TYPE] from dbo.[OUDO] where [Code] = '{0}'", EscapeSqlValue(ObjectName)));
                if (dataTable.Rows.Count > 0)
                {
                    // A TYPE of "3" is loaded by DocEntry and marked as a document; every other
                    // type is loaded by Code as master data.
                    bool bIs_DocOrCust = dataTable.Rows[0][1].ToString().Equals("3");
                    if (bIs_DocOrCust)
                    {
                        oGSClauses.SetProperty("DocEntry", int.Parse(CodeOrDocEntry));
                    }
                    else
                    {
                        oGSClauses.SetProperty("Code", CodeOrDocEntry);
                    }

                    SAPbobsCOM.GeneralData oGeneralData = oGS.GetByParams(oGSClauses);
                    string sTableName = dataTable.Rows[0][0].ToString();
                    result.HeaderTable.UDOName = ObjectName;
                    result.HeaderTable.UDOType = (bIs_DocOrCust) ? SAPbobsCOM.BoUDOObjType.boud_Document : SAPbobsCOM.BoUDOObjType.boud_MasterData;
                    // Table names in OUDO and UDO1 are stored without "@", so it is added here and
                    // again for slave table names.
                    result.HeaderTable.HeaderTableName = "@" + sTableName;
                    if (!bIs_DocOrCust)
                    {
                        result.HeaderTable.Code = oGeneralData.GetProperty("Code").ToString();
                        result.HeaderTable.Name = oGeneralData.GetProperty("Name").ToString();
                        result.HeaderTable.DocNum = -1;
                    }
                    else
                    {
                        // For documents, Code carries the DocEntry, and a missing DocNum becomes
                        // -1.
                        result.HeaderTable.Code = oGeneralData.GetProperty("DocEntry").ToString();
                        result.HeaderTable.Name = "";
                        result.HeaderTable.DocNum = (!string.IsNullOrEmpty(oGeneralData.GetProperty("DocNum").ToString())) ? int.Parse(oGeneralData.GetProperty("DocNum").ToString()) : -1;
                    };

                    System.Data.DataTable dataDetail =
                        this.EVBETIXExecuteCommandDataTable(string.Format(@"select [AliasID], [TypeID] from dbo.[CUFD] where [TableID] = '@{0}'", EscapeSqlValue(sTableName)));

                    if (dataDetail.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow oItem in dataDetail.Rows)
                        {
                            // Aliases ending in "_" are skipped. Each field is read under its "U_"
                            // name.
                            if (!oItem[0].ToString().EndsWith("_"))
                            {
                                UDOData oData = new UDOData();
                                oData.Name = "U_" + oItem[0].ToString();
                                // Type codes map as A/M to string (empty when blank), B to decimal
                                // (0), D to DateTime (null) and N to Int32 (0). Any other code
                                // still adds the field, with neither type nor value set.
                                switch (oItem[1].ToString())
                                {
                                    case "A":
                                    case "M":
                                        oData.DataType = typeof(System.String);
                                        if (!string.IsNullOrEmpty(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString()))
                                            oData.Value = oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString();
                                        else
                                            oData.Value = string.Empty;
                                        break;
                                    case "B":
                                        oData.DataType = typeof(System.Decimal);
                                        if (!string.IsNullOrEmpty(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString()))
                                            oData.Value = Decimal.Parse(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString());
                                        else
                                            oData.Value = 0;
                                        break;
                                    case "D":
                                        oData.DataType = typeof(System.DateTime);
                                        if (!string.IsNullOrEmpty(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString()))
                                            oData.Value = DateTime.Parse(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString());
                                        else
                                            oData.Value = null;
                                        break;
                                    case "N":
                                        oData.DataType = typeof(System.Int32);
                                        if (!string.IsNullOrEmpty(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString()))
                                            oData.Value = Int32.Parse(oGeneralData.GetProperty("U_" + oItem[0].ToString()).ToString());
                                        else
                                            oData.Value = 0;
                                        break;
                                    default:
                                        break;
                                }

                                result.HeaderTable.DataCollection.Add(oData);
                            }
                        }
                    }

                    System.Data.DataTable detailParam =
                            this.EVBETIXExecuteCommandDataTable(string.Format(@"select [TableName] from dbo.[UDO1] where [Code] = '{0}'", EscapeSqlValue(ObjectName)));

                    #region Childs Daten
                    foreach (System.Data.DataRow oRow in detailParam.Rows)
                    {
                        SAPbobsCOM.GeneralDataCollection oGDC = oGeneralData.Child(oRow[0].ToString());

                        dataDetail =
                            this.EVBETIXExecuteCommandDataTable(string.Format(@"select [AliasID], [TypeID] from dbo.[CUFD] where [TableID] = '@{0}'", EscapeSqlValue(oRow[0].ToString())));


                        // Child lines are read from last to first, so SlaveTables holds them in
                        // reverse collection order.
                        for (int i = oGDC.Count - 1; i >= 0; i--)
                        {
                            UDOSlaveTableDefinition oSlave = new UDOSlaveTableDefinition();
                            oSlave.SlaveTableName = "@" + oRow[0].ToString();
                            // Each loaded line carries its LineId and names LineId as its check
                            // field.
                            oSlave.CheckFields = new List<string>() { "LineId" };

                            oSlave.LineId = int.Parse(oGDC.Item(i).GetProperty("LineId").ToString());

                            #region SlaveTables
                            if (dataDetail.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow oItem in dataDetail.Rows)
                                {

                                    if (!oItem[0].ToString().EndsWith("_"))
                                    {
                                        UDOData oData = new UDOData();
                                        oData.Name = "U_" + oItem[0].ToString();
                                        switch (oItem[1].ToString())
                                        {
                                            case "A":
                                            case "M":
                                                oData.DataType = typeof(System.String);
                                                if (!string.IsNullOrEmpty(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString()))
                                                    oData.Value = oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString();
                                                else
                                                    oData.Value = string.Empty;
                                                break;
                                            case "B":
                                                oData.DataType = typeof(System.Decimal);
                                                if (!string.IsNullOrEmpty(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString()))
                                                    oData.Value = Decimal.Parse(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString());
                                                else
                                                    oData.Value = 0;
                                                break;
                                            case "D":
                                                oData.DataType = typeof(System.DateTime);
                                                if (!string.IsNullOrEmpty(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString()))
                                                    oData.Value = DateTime.Parse(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString());
                                                else
                                                    oData.Value = null;
                                                break;
                                            case "N":
                                                oData.DataType = typeof(System.Int32);
                                                if (!string.IsNullOrEmpty(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString()))
                                                    oData.Value = Int32.Parse(oGDC.Item(i).GetProperty("U_" + oItem[0].ToString()).ToString());
                                                else
                                                    oData.Value = 0;
                                                break;
                                            default:
                                                break;
                                        }

                                        oSlave.DataCollection.Add(oData);
                                    }
                                }
                            }
                            #endregion
                            result.SlaveTables.Add(oSlave);
                        }
                    }
                    #endregion

                    // Set only after header and all children were read without an exception.
                    result.SuccessfullLoaded = true;
                }
                else
                {
                    result.ExceptionMessage = string.Format("Object {0} could not be found in Database.", ObjectName);
                }
            }
            catch (Exception ex)
            {
                result.ExceptionMessage = string.Format("Exception while loading Data: {0}", ex.Message);
            }

            return result;
        }

        private static void FillUdoMainFields(UDOHeaderTableDefinition oHeaderDefinition, SAPbobsCOM.GeneralData oMain)
        {
            // Null values are skipped. Each other value is converted by its declared type's name
            // (decimal and double become double) before SetProperty.
            foreach (UDOData oField in oHeaderDefinition.DataCollection)
            {
                if (oField.Value != null)
                {
                    switch (oField.DataType.Name.ToString().ToLower())
                    {
                        case "double":
                        case "decimal":
                            oMain.SetProperty(oField.Name, Convert.ToDouble(oField.Value));
                            break;
                        case "datetime":
                            oMain.SetProperty(oField.Name, Convert.ToDateTime(oField.Value));
                            break;
                        case "int":
                        case "int32":
                            oMain.SetProperty(oField.Name, Convert.ToInt32(oField.Value));
                            break;
                        default:
                            oMain.SetProperty(oField.Name, oField.Value.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Liefert die Adresse eines Debitors (CardCode) bzw. der Adresse eines Kontakts (ContatId).
        /// </summary>
        /// <param name="sCardCode">Debitor</param>
        /// <param name="sAdressCode">Adresse</param>
        /// <param name="sContactId">Kontakt ID</param>
        /// <returns></returns>
        public string GetAdressFormated(string sCardCode, string sAdressCode, string sContactId, string AddressType = "B")
        {
            // Returns "" when the address has no format or no address row matches. The address
            // type defaults to "B".
            string sTemp = "";

            #region Formatanfrage
            // The format text comes from the address's country via OCRY.AddrFormat and OADF.
            string sFormatSQL = string.Format(@"select T2.[Format] from dbo.[CRD1] T0
                                    inner join dbo.[OCRY] T1 on T0.[Country] = T1.[Code]
                                    inner join dbo.[OADF] T2 on T1.[AddrFormat] = T2.[Code]
                                    where T0.[CardCode] = '{0}' and T0.[AdresType] = '{2}'
                                    and T0.[Address] = '{1}'", EscapeSqlValue(sCardCode), EscapeSqlValue(sAdressCode), EscapeSqlValue(AddressType));
            object oFormat = this.EVBETIXExecuteCommandSingleValue(sFormatSQL);
            #endregion

            if (oFormat != null && !string.IsNullOrEmpty(oFormat.ToString()))
            {
                #region FormatDaten anfragen
                System.Data.DataTable CRD_DETAILS = this.EVBETIXExecuteCommandDataTable(
                    string.Format(@"select [GlblLocNum], [Street], [City], [ZipCode], [County], [State]
                          , [Country], [Block], cast([Building] as nvarchar(max)) as [Building], [AdresType], [StreetNo]
                          , [Address2], [Address3]
                          from dbo.[CRD1] 
                          where [CardCode] = '{0}' and [AdresType] = '{2}'
                          and [Address] = '{1}'", EscapeSqlValue(sCardCode), EscapeSqlValue(sAdressCode), EscapeSqlValue(AddressType)));

                int iContactId;
                // A contact id that is not a number becomes -1, which finds no contact, so the
                // name placeholders are cleared.
                if (!int.TryParse(sContactId, out iContactId)) iContactId = -1;

                System.Data.DataTable CRD_CONTACT = this.EVBETIXExecuteCommandDataTable(
                    string.Format(@"select [Position], [Title], [LastName], [MiddleName], [FirstName]
                          from dbo.[OCPR] where [CntctCode] = {0}", iContactId));
                #endregion

                if (CRD_DETAILS.Rows.Count > 0)
                {
                    #region Vorbereitung
                    //Anfrage Adress Details ausführen
                    DataRow CDrow = CRD_DETAILS.Rows[0];

                    string sFormat = oFormat.ToString();
                    bool bIgnore = false;
                    string bTemp = "";
                    List<string> LinesArray = new List<string>();

                    #endregion

                    #region Zeilen aufteilen
                    #region foreach char in sFormat [Zeilen aufteilen mit doppeltem $$] // Anzeigezeilen Aufteilung erstellen mit $$-Detektierung
                    // The format is split into display lines at "$N": an 'N' directly after '$'
                    // ends the line. The '$' already copied is removed. "$1$N$3 $2" gives the
                    // lines "$1" and "$3 $2"; an 'N' anywhere else is kept as text.
                    foreach (char oChar in sFormat)
                    {
                        if (oChar.Equals('N') && bIgnore != false)
                        {
                            // \N bzw $$ - Zeilenumbruch - Eine zusätzliches $ wurde am Ende der Anzeigezeile zuvor geschrieben - Dieses muss entfernt werden.
                            bTemp = bTemp.Substring(0, bTemp.Length - 1);
                            LinesArray.Add(bTemp);
                            bTemp = "";
                        }
                        else
                        {
                            bTemp = string.Concat(bTemp, oChar);
                        }

                        // $$-Detektierung
                        if (oChar.Equals('$'))
                        {
                            bIgnore = true;
                        }
                        else
                        {
                            bIgnore = false;
                        }
                    }
                    // The text after the last "$N" becomes the final line.
                    LinesArray.Add(bTemp);
                    #endregion
                    #endregion

                    #region foreach LineArray // Bezeichnung der einzelnen Anzeigezeilen, erhalten durch $ - Trennung
                    bool bFirstLine = true;
                    foreach (string sLine in LinesArray)
                    {
                        string sSplitLine = sLine;
                        // Each line is split at '$'; every non-empty part is one field token, and
                        // its first character selects the field. "$3 $2" gives "3 " (zip code,
                        // then a space) and "2" (city).
                        string[] aryTemp = sSplitLine.Split(new char[] { '$' });
                        string sTemp2 = "";

                        #region foreach aryTemp // Pro Anzeigeteil - Alle Felder ersetzen - Abändern der Feldtexte nach Selektion - Case, %-Notation abändern
                        foreach (string oPart in aryTemp)
                        {
                            if (!string.IsNullOrEmpty(oPart))
                            {
                                #region Feldersetzung und Case-Änderung bzw. 
                                string sNewaryTemp = oPart;
                                // The GLN and contact placeholders are replaced in the part before
                                // the field code is tested.
                                sNewaryTemp = sNewaryTemp.Replace("{GLN}", CDrow["GlblLocNum"].ToString().Trim());

                                if (CRD_CONTACT.Rows.Count > 0)
                                {
                                    sNewaryTemp = sNewaryTemp.Replace("{POSITION}", CRD_CONTACT.Rows[0]["Position"].ToString().Trim());
                                    sNewaryTemp = sNewaryTemp.Replace("{TITLE}", CRD_CONTACT.Rows[0]["Title"].ToString().Trim());
                                    sNewaryTemp = sNewaryTemp.Replace("{LN}", CRD_CONTACT.Rows[0]["LastName"].ToString().Trim());
                                    sNewaryTemp = sNewaryTemp.Replace("{MN}", CRD_CONTACT.Rows[0]["MiddleName"].ToString().Trim());
                                    sNewaryTemp = sNewaryTemp.Replace("{FN}", CRD_CONTACT.Rows[0]["FirstName"].ToString().Trim());
                                }
                                else
                                {
                                    sNewaryTemp = sNewaryTemp.Replace("{POSITION}", "");
                                    sNewaryTemp = sNewaryTemp.Replace("{TITLE}", "");
                                    sNewaryTemp = sNewaryTemp.Replace("{LN}", "");
                                    sNewaryTemp = sNewaryTemp.Replace("{MN}", "");
                                    sNewaryTemp = sNewaryTemp.Replace("{FN}", "");
                                }


                                // Codes 1 to 9, B, A and T pick street, city, zip, county, state,
                                // country, block, Address2, Address3, building, address type and
                                // street number. The code character is replaced by the value and
                                // the rest of the part is kept.
                                if (sNewaryTemp.StartsWith("1"))
                                {
                                    string sResult = CDrow["Street"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("2"))
                                {
                                    string sResult = CDrow["City"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("3"))
                                {
                                    string sResult = CDrow["ZipCode"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("4"))
                                {
                                    string sResult = CDrow["County"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("5"))
                                {
                                    string sResult = CDrow["State"].ToString().Trim();
                                    // A 'D' anywhere in the part makes the state code be replaced
                                    // by its name from OCST for the address's country. If no name
                                    // is found, the code stays.
                                    if (oPart.Contains("D"))
                                    {
                                        //Ggf. DefinitionsWert
                                        object oDefRes = this.EVBETIXExecuteCommandSingleValue(
                                        string.Format(@"select [Name] from dbo.[OCST] WHERE [Code] = '{0}' 
                                  AND [Country] = '{1}'",
                                          EscapeSqlValue(sResult), EscapeSqlValue(CDrow["Country"].ToString().Trim())));
                                        if (oDefRes != null && !string.IsNullOrEmpty(oDefRes.ToString()))
                                        {
                                            sResult = oDefRes.ToString();
                                        }
                                    }
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("6"))
                                {
                                    string sResult = CDrow["Country"].ToString().Trim();
                                    // As with the state, a 'D' replaces the country code with its
                                    // name from OCRY when one exists.
                                    if (oPart.Contains("D"))
                                    {
                                        //Ggf. DefinitionsWert
                                        object oDefRes = this.EVBETIXExecuteCommandSingleValue(
                                        string.Format(@"SELECT [Name] FROM dbo.[OCRY] where [Code] = '{0}'", EscapeSqlValue(sResult)));
                                        if (oDefRes != null && !string.IsNullOrEmpty(oDefRes.ToString()))
                                        {
                                            sResult = oDefRes.ToString();
                                        }
                                    }
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("7"))
                                {
                                    string sResult = CDrow["Block"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("B"))
                                {
                                    string sResult = CDrow["Building"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("A"))
                                {
                                    string sResult = CDrow["AdresType"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("T"))
                                {
                                    string sResult = CDrow["StreetNo"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("8"))
                                {
                                    string sResult = CDrow["Address2"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                else if (sNewaryTemp.StartsWith("9"))
                                {
                                    string sResult = CDrow["Address3"].ToString().Trim();
                                    SetAdressCase(ref sResult, oPart);
                                    sNewaryTemp = sResult + sNewaryTemp.Substring(1, sNewaryTemp.Length - 1);
                                }
                                #endregion

                                sTemp2 += sNewaryTemp;
                            }
                        }
                        #endregion

                        int iLength = -1;
                        // A line starting with "$L[n]" sets a maximum length of n. A value that
                        // does not parse leaves the limit at -1, meaning no limit.
                        if (sLine.StartsWith(@"$L["))
                        {
                            string sLength = this.m_evbetixHelp.GetSubstringBetween(@"$L[", "]", sLine);
                            int.TryParse(sLength, out iLength);
                        }

                        // Every bracketed segment, such as the "[20]" of a length marker or case
                        // flags, is removed before the length check.
                        ClearAdressVariables(ref sTemp2);
                        // When the line is longer than the limit, its first character is dropped
                        // and the rest cut to n characters.
                        if (iLength > -1 && sTemp2.Length > iLength)
                        {
                            sTemp2 = sTemp2.Substring(1, sTemp2.Length - 1);
                            sTemp2 = sTemp2.Substring(0, iLength);
                        }
                        // Display lines are joined with Environment.NewLine.
                        sTemp = string.Format("{0}{1}{2}", sTemp, (bFirstLine) ? "" : System.Environment.NewLine, sTemp2);
                        bFirstLine = false;
                    }
                    #endregion
                }
            }

            return sTemp;
        }

        /// <summary>
        /// Interne Methode: Erweiterung der Adressformatierung
        /// </summary>
        /// <param name="sTemp">Feldersetzung auswerten um erweiterte Regeln (%-Notation)</param>
        private void ClearAdressVariables(ref string sTemp)
        {
            // Removes every "[...]" segment, brackets included, until the text has no '[' left.
            // The helper supplies the segment text.
            for (int i = sTemp.IndexOf("["); i > -1; i = sTemp.IndexOf("["))
            {
                string s = m_evbetixHelp.GetSubstringInclusive("[", "]", sTemp);
                sTemp = sTemp.Replace(s, "");
            }
        }

        /// <summary>
        /// Interne Methode: Erweiterung der Adressformatierung
        /// </summary>
        /// <param name="sVariable">Feldersetzung oder auch Adress-Bearbeitung</param>
        /// <param name="sLinePart">Einzelteil bei dem Gross-und Kleinschreibung geändert werden soll.</param>
        private void SetAdressCase(ref string sVariable, string sLinePart)
        {
            // Letters anywhere in the part act as flags: U makes the value upper case, O lower
            // case, and P capitalises only the first letter. They run in that order, so P wins
            // over U and O: "mAIN sTREET" with P becomes "Main street".
            if (sLinePart.Contains("U"))
            {
                sVariable = sVariable.ToUpper();
            }
            if (sLinePart.Contains("O"))
            {
                sVariable = sVariable.ToLower();
            }
            if (sLinePart.Contains("P") && sVariable.Length > 0)
            {
                sVariable = sVariable.Substring(0, 1).ToUpper() + sVariable.Substring(1, sVariable.Length - 1).ToLower();
            }
        }

        /// <summary>
        /// Liefert ein UOM-Quantity anhand des BaseUomEntry auf den TargetUomEntry.
        /// </summary>
        /// <param name="sItemCode">Artikelnummer</param>
        /// <param name="dQuantity">Menge</param>
        /// <param name="iBaseUomEntry">[optional] (wird gesondert übergeben, wenn Formschliessung oder Liste vorhanden die nicht bereits gespeichert wurde.)</param>
        /// <param name="iTargetUomEntry">[optional] (wird gesondert übergeben, wenn Formschliessung oder Liste vorhanden die nicht bereits gespeichert wurde.)</param>
        /// <returns></returns>
        public decimal GetUomQuantity(string sItemCode, decimal dQuantity, int? iBaseUomEntry, int? iTargetUomEntry)
        {
            decimal dResult = dQuantity;
            // A missing source or target unit defaults to the item's base unit. With both missing
            // the quantity comes back unchanged.
            if (!iBaseUomEntry.HasValue)
            {
                iBaseUomEntry = this.GetBaseUomEntry(sItemCode);
            }

            if (!iTargetUomEntry.HasValue)
            {
                iTargetUomEntry = this.GetBaseUomEntry(sItemCode);
            }            

            String sUOMTemplate = "";
            // An item without a unit group, or one not found, returns the quantity unconverted.
            object oCode = this.EVBETIXExecuteCommandSingleValue(
                string.Format(@"Select [UgpEntry] from dbo.[OITM] WHERE [ItemCode] = '{0}'", EscapeSqlValue(sItemCode)));

            if (oCode != null && !string.IsNullOrEmpty(oCode.ToString()))
            {
                sUOMTemplate = oCode.ToString();

                // Factors stay 1 when a unit is not found in the group, so that side of the
                // conversion has no effect.
                decimal dAltQ = 1, dBaseQ = 1, dAltQTarget = 1, dBaseQTarget = 1;

                if (iBaseUomEntry.HasValue && !string.IsNullOrEmpty(sUOMTemplate))
                {
                    System.Data.DataTable oResult = this.EVBETIXExecuteCommandDataTable(
                        string.Format(@"Select [AltQty], [BaseQty] from dbo.[UGP1] WHERE [UgpEntry] = {0} and [UomEntry] = {1}", sUOMTemplate, iBaseUomEntry));
                    if (oResult.Rows.Count > 0)
                    {
                        dAltQ = Decimal.Parse(oResult.Rows[0][0].ToString());
                        dBaseQ = Decimal.Parse(oResult.Rows[0][1].ToString());                        
                    }
                }

                if (iTargetUomEntry.HasValue && !string.IsNullOrEmpty(sUOMTemplate))
                {
                    System.Data.DataTable oResult = this.EVBETIXExecuteCommandDataTable(
                        string.Format(@"Select [AltQty], [BaseQty] from dbo.[UGP1] WHERE [UgpEntry] = {0} and [UomEntry] = {1}", sUOMTemplate, iTargetUomEntry.Value));
                    if (oResult.Rows.Count > 0)
                    {
                        dAltQTarget = Decimal.Parse(oResult.Rows[0][0].ToString());
                        dBaseQTarget = Decimal.Parse(oResult.Rows[0][1].ToString());
                    }
                }

                // The quantity is turned into base units with the source factors and then out of
                // them with the target factors. For 2 of a unit with AltQty 1 and BaseQty 12 going
                // to a unit with AltQty 1 and BaseQty 1: 2 / 1 * 12 / 1 * 1 = 24.
                dResult = dQuantity / dAltQ * dBaseQ / dBaseQTarget * dAltQTarget;
            }

            return dResult;
        }

        /// <summary>
        /// Liefert die BaseUomEntry basieren auf der Artikelnummer.
        /// </summary>
        /// <param name="sItemCode">Artikelnummer / Artikelcode</param>
        /// <returns></returns>
        public int? GetBaseUomEntry(string sItemCode)
        {
            int? iResult = null;
            object result = null;

            // The inventory unit (IUoMEntry) must belong to the item's unit group; otherwise the
            // join finds nothing and null is returned.
            result = this.EVBETIXExecuteCommandSingleValue(string.Format(
                @"select T1.[UomEntry] from dbo.[OITM] T0
            inner join dbo.[UGP1] T1 on T0.[UgpEntry] = T1.[UgpEntry] and T0.[IUoMEntry] = T1.[UomEntry]
            where T0.[ItemCode] = '{0}'", EscapeSqlValue(sItemCode)));
            
            if (result != null && !string.IsNullOrEmpty(result.ToString()))
            {
                iResult = int.Parse(result.ToString());
            }

            return iResult;
        }

        /// <summary>
        /// Liefert die UOM-Entry basierend auf der UOM-Code oder UomName.
        /// </summary>
        /// <param name="sUomCode"></param>
        /// <returns></returns>
        public int? GetUomEntryByCodeOrName(string sUomCode)
        {
            int? iResult = null;

            if (!string.IsNullOrEmpty(sUomCode))
            {
                // Matching ignores case and accepts the entry number, the code or the name; "pcs"
                // matches a unit coded "PCS". If several units match, only the first row's entry
                // is returned.
                object result = this.EVBETIXExecuteCommandSingleValue(string.Format(
                    @"Select [UomEntry] from dbo.[OUOM] WHERE lower(cast([UomEntry] as nvarchar(50))) = '{0}'
            or lower([UomCode]) = '{0}' or lower([UomName]) = '{0}'", EscapeSqlValue(sUomCode.ToLower())));

                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    iResult = int.Parse(result.ToString());
                }
            }

            return iResult;
        }

        /// <summary>
        /// Liefert das DefaultWhs nach Einstellung im Artikelstamm. Falls nicht wird das DefaultWhs aus dem Administration zurück gegeben.
        /// Wenn kein sItemCode übergeben wird, wird direkt das Defaultwhs aus dem Administration zurückgegeben.
        /// </summary>
        /// <param name="sItemCode"></param>
        /// <returns></returns>
        public string GetDefaultItemWarehouse(string sItemCode)
        {
            string sResult = "";

            // Without an item code, the company-wide default warehouse from OADM is returned, or
            // "" when none is set.
            if (string.IsNullOrEmpty(sItemCode))
            {
                object result = this.EVBETIXExecuteCommandSingleValue(
                    string.Format(@"Select [DfltWhs] from dbo.[OADM]"));
                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    sResult = result.ToString();
                }
                else
                {
                    sResult = "";
                }
            }
            else
            {
                object result = this.EVBETIXExecuteCommandSingleValue(
                    string.Format(@"Select [DfltWH] from dbo.[OITM] WHERE [ItemCode] = '{0}'", EscapeSqlValue(sItemCode)));
                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    sResult = result.ToString();
                }
                else
                {
                    // An item with no default warehouse falls back to the company default through
                    // one recursive call with null.
                    sResult = this.GetDefaultItemWarehouse(null);
                }
            }

            return sResult;
        }
        #endregion
    }
}
