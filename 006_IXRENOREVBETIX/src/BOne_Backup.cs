/*
 * Keeps an in-memory list of translation rows mirrored from the user-defined table @B1FTRANS and
 * uses it to swap original texts for texts in the configured or company language. Each row's
 * Property is a key "plugin|type|code", and its Language is either "_ORIG_" for the original text
 * or a language code. CheckTable and CheckPredefinedFiles create the table if needed, load it and
 * import ".keys" files found beside the assembly, then rewrite the whole table through
 * SaveTranslations. GetText, GetForm and GetDataDefinition find a key from the original text, and
 * GetValue looks up the translation or queues new rows. A 30-second UI timer inserts the queued
 * rows, and the Saved and SaveStarted flags keep queuing, flushing and full saves from
 * overlapping.
 */
using log4net;
using log4net.Config;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// The license class to save and read license informations from files
    /// </summary>
    public class License
    {
        /// <summary>
        /// The license code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// The amount of licenses generated
        /// </summary>
        public int Licenses { get; set; }
        /// <summary>
        /// The valid to date
        /// </summary>
        public DateTime ValidTo { get; set; }
    }
}

//**********************************************************************************************************************************************************************
// clsERWTRANS
//**********************************************************************************************************************************************************************
namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// A single translation entry
    /// </summary>
    public class TranslationLine
    {
        /// <summary>
        /// The code os the translation line
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// The property from which the translation is read
        /// </summary>
        public string Property { get; set; }
        /// <summary>
        /// The two letter language code of the translation
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// The translation value
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// The internal code of the list
        /// </summary>
        public int InternalCode { get; set; }
        /// <summary>
        /// The original code value (applies only for dropdown lists)
        /// </summary>
        public string OriginalValueCode { get; set; }
    }
    /// <summary>
    /// The ERWTRANS class. 
    /// </summary>
    public class Translations: ITranslation
    {
        #region Variables

        #region externe Objekte

        /// <summary>
        /// The company's language value is the fallback language code whenever no language is
        /// configured, and the second lookup key in GetValue.
        /// </summary>
        private SAPbobsCOM.Company m_evbetixCompany;
        /// <summary>
        /// Used only to show progress and error messages on the status bar while saving.
        /// </summary>
        private SAPbouiCOM.Application m_evbetixApplication;
        /// <summary>
        /// Every table check, query, bulk insert and id lookup goes through this helper; its
        /// LastSQLErrorMessage is reset before queries and read afterwards to detect failures.
        /// </summary>
        private EvbetixDI m_evbetixDI;
        private Configuration m_Config;
        /// <summary>
        /// Set once in the constructor; when false, every lookup returns its input text unchanged
        /// and nothing is loaded or written.
        /// </summary>
        private bool DataBaseConnected;
        /// <summary>
        /// True while SaveTranslations or the timer is writing; LoadTranslations and
        /// CheckPredefinedFiles wait in 100 ms steps until it clears.
        /// </summary>
        internal bool SaveStarted;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread that owns the message loop.
        /// </summary>
        private System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The in-memory copy that all lookups read; a successful load replaces the whole list, and
        /// SaveTranslations writes every row whose Code is above -1.
        /// </summary>
        public List<TranslationLine> oERWTRANSDataTable { get; set; }
        #endregion

        #region interne Objekte

        /// <summary>
        /// False while a save or flush runs; CreateEntryFromRequest records nothing unless this is
        /// true and SaveStarted is false.
        /// </summary>
        internal bool Saved = true;
        /// <summary>
        /// An empty value means the company's language is used instead.
        /// </summary>
        private string sDefiniedTranslationLanguage = "";
        /// <summary>
        /// Codes of rows added by CreateEntryFromRequest that are not yet written; the timer
        /// inserts them and then empties the list.
        /// </summary>
        private List<int> lSavedTranslationsCycled = new List<int>();
        // Makes the check and the set of Saved/SaveStarted one step, also against the rows that
        // CreateEntryFromRequest records, so no save starts in between.
        private readonly object oSaveLock = new object();

        #endregion
        #endregion

        #region AddonFunktionen
        /// <summary>
        /// Stores the collaborators, reads the configured language once and starts the flush timer;
        /// the list starts empty, so the first GetText, GetForm or GetDataDefinition call runs
        /// CheckTable to fill it.
        /// </summary>
        public Translations(ref SAPbouiCOM.Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany, ref EvbetixDI oDI, bool Connected, Configuration oConf)
        {
            m_evbetixCompany = evbetixCompany;
            m_evbetixApplication = evbetixApplication;
            m_evbetixDI = oDI;
            m_Config = oConf;

            DataBaseConnected = Connected;

            oERWTRANSDataTable = new List<TranslationLine>();

            // Read only here, so the language choice stays fixed for the life of this instance.
            sDefiniedTranslationLanguage = m_Config.Get("E000", "Language");

            // 30 * 1000 ms, so queued rows are written at most every 30 seconds.
            oTimer.Interval = 30*1000;
            oTimer.Tick += OTimer_Tick;
            oTimer.Start();
        }
        /// <summary>
        /// The function that checks if the translation table is defined or has to be created
        /// </summary>
        /// <param name="Created">True if the table was created for the first time</param>
        /// <returns>True if it check was ok and false if not</returns>
        public bool CheckTable(out bool Created)
        {
            Created = false;
            bool Success = true;

            // The check uses the name with its "@" prefix, while creation takes the bare name; the
            // fields are added under the "@" name and read back in SQL as U_PROP, U_LANGUAGE and
            // U_VALUE.
            if (!m_evbetixDI.CheckUserDefinedTable("@B1FTRANS"))
            {
                //Functions to create a User Defined Table with three fields
                if (Success)
                    Success = m_evbetixDI.CreateUserDefinedTable("B1FTRANS", String.Format("Translations {0}", Settings.AddonName), SAPbobsCOM.BoUTBTableType.bott_NoObject);
                // Each creation step runs only if the previous one succeeded, so the first failure
                // stops the chain and CheckTable returns false with Created still false.
                if (Success)
                    Success = m_evbetixDI.CreateUserDefinedField("@B1FTRANS", "PROP", "Property", SAPbobsCOM.BoFieldTypes.db_Alpha, SAPbobsCOM.BoFldSubTypes.st_None, 100);
                if (Success)
                    Success = m_evbetixDI.CreateUserDefinedField("@B1FTRANS", "LANGUAGE", "Language", SAPbobsCOM.BoFieldTypes.db_Alpha, SAPbobsCOM.BoFldSubTypes.st_None, 20);
                if (Success)
                    Success = m_evbetixDI.CreateUserDefinedField("@B1FTRANS", "VALUE", "Value", SAPbobsCOM.BoFieldTypes.db_Alpha, SAPbobsCOM.BoFldSubTypes.st_None, 254);
                
                if (!Success)
                    return false;
                // Created is true only when the table did not exist and all four creation steps
                // succeeded.
                Created = true;
            }
            
            //Check if the company is connected before starting to load the Translations
            if (DataBaseConnected)
            {
                //Load the Translations
                try
                {
                    // A failed load returns false and leaves the current list untouched.
                    List<TranslationLine> oLoaded = LoadTranslations();
                    if (oLoaded == null)
                        return false;
                    oERWTRANSDataTable = oLoaded;
                    bool bModify = false;
                    int iCode = -1;

                    // A missing setting is created as "True", so the first run on a company
                    // imports the files.
                    if(!m_Config.Exist("E000", "ImportTranslation"))
                    {
                        m_Config.Set("E000", "ImportTranslation", "True", UserType.All);
                    }

                    // Boolean.Parse throws for any value other than true or false, ignoring case;
                    // the outer catch then makes CheckTable return false.
                    bool bITProp = Boolean.Parse(m_Config.Get("E000", "ImportTranslation"));

                    // The import runs when the flag is set, or when no loaded row belongs to E000,
                    // that is, no Property starts with "E000|".
                    if (bITProp || !oERWTRANSDataTable.Any(j=>j.Property.StartsWith("E000|")))
                    {
                        // Only the exact file "E000.ln_default.keys" in the assembly's folder is
                        // read in this pass; the language files follow in the next loop.
                        foreach (string sFileProp in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                        {
                            string sFileNameProp = Path.GetFileName(sFileProp);

                            if (sFileNameProp.Equals("E000.ln_default.keys"))
                            {
                                string sPluginCode = sFileNameProp.Split('.')[0];

                                string sTextProp = File.ReadAllText(sFileProp, Encoding.UTF8);

                                foreach (string sLineProp in File.ReadAllLines(sFileProp, Encoding.UTF8))
                                {
                                    string[] sParts = sLineProp.Split('|');
                                    // Each line has the form "type|text": 1 maps to FormItem, 2 to
                                    // Value, 3 to Message and any other value to DataDefinition.
                                    // For example, "1|Save" gives a FormItem original "Save"; a
                                    // line without '|' throws at sParts[1], and the outer catch
                                    // returns false.
                                    string sType = sParts[0] == "1" ? "FormItem" : sParts[0] == "2" ? "Value" : sParts[0] == "3" ? "Message" : "DataDefinition";
                                    {
                                        // An original row is added only if no "_ORIG_" row of the
                                        // same plugin and type already holds the trimmed text, so
                                        // a repeated import adds nothing.
                                        if (!oERWTRANSDataTable.Any(j => j.Language.Equals("_ORIG_") && j.Value.Equals(sParts[1].Trim()) && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, sType))))
                                        {
                                            // Next code is the current maximum plus one; if the
                                            // maximum is 56, the new row gets Code 57 and Property
                                            // "E000|FormItem|57".
                                            iCode = GetNextTableCode();

                                            string sProp = String.Format("{0}|{1}|{2}", sPluginCode, sType, iCode);
                                            oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = "_ORIG_", Property = sProp, Value = sParts[1] });
                                            bModify = true;
                                        }
                                    }
                                }
                            }
                        }

                        // The second pass reads the per-language files "E000.<language>.keys",
                        // which are XML and not the pipe format used by the default file.
                        foreach (string sFile in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                        {
                            string sFileName = Path.GetFileName(sFile);

                            if (sFileName.EndsWith(".keys") && !sFileName.EndsWith(".ln_default.keys") && sFileName.StartsWith("E000."))
                            {
                                string sPluginCode = sFileName.Split('.')[0];
                                // For "E000.de.keys", the plugin code is "E000" and the language
                                // is "de"; the language also names the table expected in the XML.
                                string sLanguage = sFileName.Split('.')[1];
                                DataSet oRC = new DataSet(sPluginCode);

                                StreamReader sr = new StreamReader(sFile, Encoding.UTF8);
                                // DTDs are ignored and no resolver is set, so reading loads
                                // nothing beyond the file itself.
                                oRC.ReadXml(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                                // A file without a table named after its language adds nothing.
                                if (oRC.Tables.Contains(sLanguage))
                                {
                                    DataTable oDT = oRC.Tables[sLanguage];
                                    foreach (DataRow oRow in oDT.Rows)
                                    {
                                        // The row's Type column must hold the type name as text,
                                        // such as "FormItem", because it is matched against the
                                        // Property prefix; rows with no matching original are
                                        // skipped.
                                        TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals("_ORIG_") && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, oRow["Type"].ToString()))
                                                && j.Value.Equals(oRow["Original"].ToString().Trim()));
                                        if (oBase != null)
                                        {
                                            // A translation is added only if no row for this
                                            // language and Property holds the same trimmed text,
                                            // so a different text adds a second row, and GetValue
                                            // returns whichever it finds first.
                                            if (!oERWTRANSDataTable.Any(j => j.Language.Equals(sLanguage) && j.Property.Equals(oBase.Property)
                                                 && j.Value.Equals(oRow["Translated"].ToString().Trim())))
                                            {
                                                iCode = GetNextTableCode();

                                                oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = sLanguage, Property = oBase.Property, Value = oRow["Translated"].ToString() });
                                                bModify = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The table is rewritten only when this import added rows.
                        if (bModify)
                        {
                            SaveTranslations();
                        }

                        // Reset after the import, so later runs import again only when no E000 row
                        // exists.
                        m_Config.Set("E000", "ImportTranslation", "False", UserType.All);
                    }

                }
                catch
                {
                    // Any exception returns false; rows already added to the list stay in memory
                    // but are not saved.
                    return false;
                }
            }
            return Success;
        }
        /// <summary>
        /// Function to load the translations from the database
        /// </summary>
        /// <returns>the loaded translations or null if the database is not connected or reading fails</returns>
        public List<TranslationLine> LoadTranslations()
        {
            if (!DataBaseConnected)
                return null;
            // Waiting here keeps a load from reading the table between SaveTranslations' delete
            // and its bulk insert.
            while (SaveStarted)
                Thread.Sleep(100);
            List<TranslationLine> oRetVal = new List<TranslationLine>();
            // Any error while reading returns null, so the caller never gets a partial list. A
            // failed query leaves no exception but its error message.
            m_evbetixDI.LastSQLErrorMessage = "";
            try
            {
                // Code is cast to int in SQL and parsed again here, so each row's Code is numeric.
                foreach (DataRow oRow in m_evbetixDI.EVBETIXExecuteCommandDataTable(@"SELECT cast([Code] as int) as [Code]
                ,[Name]
                ,[U_PROP]
                ,[U_LANGUAGE]
                ,[U_VALUE]
            FROM dbo.[@B1FTRANS]").Rows)
                {
                    oRetVal.Add(new TranslationLine
                    {
                        Code = int.Parse(oRow["Code"].ToString()),
                        Language = oRow["U_LANGUAGE"].ToString(),
                        Property = oRow["U_PROP"].ToString(),
                        Value = oRow["U_VALUE"].ToString()
                    });
                }
            }
            catch { return null; }
            // A query error leaves only a message in LastSQLErrorMessage, so a non-empty message
            // turns the result into null.
            return m_evbetixDI.LastSQLErrorMessage == "" ? oRetVal : null;
        }
        /// <summary>
        /// Function to save the translations
        /// </summary>
        public void SaveTranslations()
        {
            if (!DataBaseConnected)
            {
                // Without a connection, the flags are reset and nothing is written.
                Saved = true;
                SaveStarted = false;
                return;
            }

            try
            {
                // Blocks the calling thread in 100 ms steps until another save has cleared
                // SaveStarted; the check and the set are one step under the lock.
                while (true)
                {
                    lock (oSaveLock)
                        if (!SaveStarted) { Saved = false; SaveStarted = true; break; }
                    Thread.Sleep(100);
                }
                {
                    // Renumbers every row with Code above -1 from 1 in list order, so codes 3, 7
                    // and 8 become 1, 2 and 3 and the written table has no gaps.
                    int iCode = 1;
                    // A deferred query over the list, evaluated again by the OrderBy below, which
                    // therefore sees the renumbered codes.
                    var oRet = from j in oERWTRANSDataTable where j.Code > -1 select j;
                    foreach (TranslationLine oBase in oRet)
                    {
                        oBase.Code = iCode;
                        iCode++;
                    }

                    m_evbetixDI.LastSQLErrorMessage = "";
                    m_evbetixApplication.StatusBar.SetText("Creating new Translation Entries. Please wait ...", SAPbouiCOM.BoMessageTime.bmt_Medium, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);

                    {
                        string sSQL = "";

                        // The table is emptied and then refilled from the list, so the list alone
                        // decides which rows are written.
                        sSQL = "DELETE FROM dbo.[@B1FTRANS]";
                        m_evbetixDI.EVBETIXExecuteCommand(sSQL);
                        {
                            // Column names match the table columns, and every value is passed as a
                            // string, including the numeric Code.
                            DataTable oTAdd = new DataTable();
                            oTAdd.Columns.Add("Code", typeof(string));
                            oTAdd.Columns.Add("Name", typeof(string));
                            oTAdd.Columns.Add("U_PROP", typeof(string));
                            oTAdd.Columns.Add("U_LANGUAGE", typeof(string));
                            oTAdd.Columns.Add("U_VALUE", typeof(string));

                            foreach (TranslationLine oLine in oRet.OrderBy(j=> j.Code))
                            {
                                DataRow oAdd = oTAdd.NewRow();
                                oAdd["Code"] = oLine.Code.ToString();
                                // Name gets the same value as Code.
                                oAdd["Name"] = oLine.Code.ToString();
                                oAdd["U_PROP"] = oLine.Property;
                                oAdd["U_LANGUAGE"] = oLine.Language;
                                oAdd["U_VALUE"] = oLine.Value;
                                oTAdd.Rows.Add(oAdd);
                            }

                            // A failed bulk insert is turned into an exception, so the catch below
                            // shows the error on the status bar.
                            if (!m_evbetixDI.InsertBulk(oTAdd, "@B1FTRANS"))
                                throw new Exception();
                            m_evbetixApplication.StatusBar.SetText("New Translation Entries created.", SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The message includes LastSQLErrorMessage, which was reset before the delete.
                m_evbetixApplication.StatusBar.SetText("Error creating new Translation Entries: " + m_evbetixDI.LastSQLErrorMessage, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
            finally
            {
                // The flags are cleared before reloading, because LoadTranslations waits while
                // SaveStarted is true; if the reload fails, the in-memory list is kept.
                Saved = true;
                SaveStarted = false;
                oERWTRANSDataTable = LoadTranslations() ?? oERWTRANSDataTable;
            }
        }
        /// <summary>
        /// Function to read a translation
        /// </summary>
        /// <param name="sCode"></param>
        /// <param name="sText"></param>
        /// <returns>the translated text for the current or spcified language (by its property 'ln_Language')</returns>
        private string GetValue(string sCode, string sText)
        {
            if (!DataBaseConnected)
                return sText;
            string sRetVal = sText;

            try
            {
                // The first search uses the configured language, or the company language when none
                // is configured; the next lookup retries with the company language.
                TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Property.Equals(sCode) && j.Language.Equals(String.IsNullOrEmpty(sDefiniedTranslationLanguage) ? m_evbetixCompany.language.ToString() : sDefiniedTranslationLanguage));

                if (oBase == null)
                    oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Property.Equals(sCode) && j.Language.Equals(m_evbetixCompany.language.ToString()));

                if (oBase != null)
                {
                    try
                    {
                        // The found value is returned only if the key also has an "_ORIG_" row;
                        // otherwise the original text is returned and the entries are recorded.
                        if (oERWTRANSDataTable.Any(j => j.Property.Equals(sCode) && j.Language.Equals("_ORIG_")))
                            sRetVal = oBase.Value;
                        else
                        {
                            sRetVal = sText;

                            lock (oSaveLock) CreateEntryFromRequest(sCode, sText);
                        }
                    }
                    catch
                    {
                        return sText;
                    }
                }
                else
                {
                    //falls keine Übersetzung vorhanden, dann Original wieder zurückgeben
                    // Eintrag anlegen
                    sRetVal = sText;

                    // No row in either language means the original text is returned and queued as
                    // a new entry under this key.
                    lock (oSaveLock) CreateEntryFromRequest(sCode, sText);
                }
            }
            catch { }
            return sRetVal;
        }
        /// <summary>
        /// Adds an "_ORIG_" row for the key if it has none, then always adds a row in the current
        /// language holding the original text, and queues both codes. With a maximum code of 40,
        /// the original gets 41 and the language row 42. Nothing is added while a save is running.
        /// </summary>
        private void CreateEntryFromRequest(string sCode, string sText)
        {
            if (!Saved || this.SaveStarted)
                return;
            if (!oERWTRANSDataTable.Any(j => j.Language.Equals("_ORIG_") && j.Property.Equals(sCode)))
            {
                int iCode = GetNextTableCode();

                oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = "_ORIG_", Property = sCode, Value = sText });
                lSavedTranslationsCycled.Add(iCode);
            }

            {
                int iCode = GetNextTableCode();

                oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = String.IsNullOrEmpty(sDefiniedTranslationLanguage) ? m_evbetixCompany.language.ToString() : sDefiniedTranslationLanguage, Property = sCode, Value = sText });

                lSavedTranslationsCycled.Add(iCode);
            }
        }

        /// <summary>
        /// Runs every 30 seconds on the UI thread; it does nothing when the queue is empty or a
        /// save is running.
        /// </summary>
        private void OTimer_Tick(object sender, EventArgs e)
        {
            if (lSavedTranslationsCycled.Count > 0)
            {
                lock (oSaveLock)
                {
                    if (!Saved || SaveStarted)
                        return;
                    Saved = false;
                    SaveStarted = true;
                }
                try
                {

                    // Task.WaitAll blocks the UI thread until the background insert loop has
                    // finished.
                    Task.WaitAll(new Task[] {Task.Factory.StartNew(() =>
                    {
                        // Table codes for the inserts count up from GetNextID, independent of the
                        // codes the rows carry in memory.
                        int iCode = m_evbetixDI.GetNextID("@B1FTRANS");

                        foreach(int iCodeC in lSavedTranslationsCycled)
                        {
                            var oRetVal = oERWTRANSDataTable.FirstOrDefault(j => j.Code == iCodeC);

                            if (oRetVal != null)
                            {
                                try
                                {
                                    // Placeholders map as {0} code (used for Code and Name), {1}
                                    // property, {2} value and {3} language. Single quotes are
                                    // doubled, and the value uses N'' so Unicode text is kept.
                                    m_evbetixDI.EVBETIXExecuteCommand(String.Format(@"INSERT INTO dbo.[@B1FTRANS] ([Code], [Name], [U_PROP], [U_LANGUAGE], [U_VALUE]) VALUES ('{0}', '{0}','{1}', '{3}', N'{2}')",
                                    iCode, oRetVal.Property.Replace("'", "''"), oRetVal.Value.Replace("'", "''"), oRetVal.Language.Replace("'", "''")));
                                }
                                catch { }
                                // The code advances for every queued row that is found, even when
                                // its insert failed and was skipped.
                                iCode++;
                            }
                        }
                    })});
                }
                finally
                {
                    Saved = true;
                    SaveStarted = false;
                    // The queue is emptied whether or not the inserts succeeded.
                    lSavedTranslationsCycled.Clear();
                    LoadTranslations();
                }
            }
        }
        /// <summary>
        /// returns the translation of the refered text and type for the given plugin
        /// </summary>
        /// <param name="sPluginCode">the code of the plugin the text belongs to</param>
        /// <param name="oType">the translation code's type</param>
        /// <param name="sOriginalText">the original content is used when there is no translations value provided</param>
        /// <returns></returns>
        public string GetText(string sPluginCode, TranslationFieldTyp oType, string sOriginalText)
        {
            if (!DataBaseConnected)
                return sOriginalText;
            // An empty list makes CheckTable load the table and possibly import files; if that
            // fails, the original text is returned.
            if (oERWTRANSDataTable.Count == 0)
            {
                bool bTemp = false;
                if (!CheckTable(out bTemp))
                {
                    return sOriginalText;
                }
            }
            string sCode = "";
            string sRetVal = sOriginalText;
            try
            {
                // The key is found by matching the trimmed original text among the "_ORIG_" rows
                // of this plugin and type.
                TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals("_ORIG_") && j.Value.Equals(sOriginalText.Trim()) && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, oType)));
                
                if (oBase != null)
                    sCode = oBase.Property;
                
                if(sCode == "")
                    sCode = String.Format("{0}|{1}|{2}", sPluginCode, oType, GetNextTableCode().ToString());

                sRetVal = GetValue(sCode, sOriginalText);
            }
            catch { }
            return sRetVal;
        }

        /// <summary>
        /// Replaces every "{text}" in the form XML with its FormItem translation; without a
        /// connection, only the braces are removed.
        /// </summary>
        public void GetForm(string sPluginCode, ref string sXML)
        {
            if (!DataBaseConnected)
            {
                sXML = sXML.Replace("{", "").Replace("}", "");
                return;
            }
            if (oERWTRANSDataTable.Count == 0 && DataBaseConnected)
            {
                bool bTemp = false;
                if (!CheckTable(out bTemp))
                {
                    // If CheckTable fails, the XML is returned unchanged, braces included.
                    return;
                }
            }

            int iPos = sXML.IndexOf('{');
            int iPosE = 0;
            while (iPos > -1)
            {
                // Each '{' needs a later '}'; otherwise iPosE is -1, Substring throws, and because
                // this is outside the try, the exception reaches the caller.
                iPosE = sXML.IndexOf('}', iPos);
                string sText = sXML.Substring(iPos, iPosE - iPos + 1);
                // Strips the braces, so "{Save}" gives "Save".
                string sNewValue = sText.Substring(1, sText.Length - 2);

                string sCode = "";

                try
                {
                    TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals("_ORIG_") && j.Value.Equals(sNewValue.Trim()) && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, TranslationFieldTyp.FormItem)));

                    if (oBase != null)
                        sCode = oBase.Property;
                    if (string.IsNullOrEmpty(sCode))
                    {
                        sCode = String.Format("{0}|{1}|{2}", sPluginCode, TranslationFieldTyp.FormItem, GetNextTableCode().ToString());
                    }

                    // Replace changes every copy of the same placeholder at once, so a repeated
                    // text is looked up only once.
                    sXML = sXML.Replace(sText, GetValue(sCode, sNewValue));
                }
                catch
                {
                    // On any lookup error, the braces are removed and the original text stays.
                    sXML = sXML.Replace(sText, sNewValue);
                }

                // The search restarts at iPos because the replacement changes the string length.
                // Text before iPos has no braces left, so nothing is skipped.
                iPos = sXML.IndexOf('{', iPos);

            }
        }

        /// <summary>
        /// Works like GetForm, but looks up and creates keys of type DataDefinition.
        /// </summary>
        public void GetDataDefinition(string sPluginCode, ref string sXML)
        {
            if (!DataBaseConnected)
            {
                sXML = sXML.Replace("{", "").Replace("}", "");
                return;
            }
            if (oERWTRANSDataTable.Count == 0)
            {
                bool bTemp = false;
                if (!CheckTable(out bTemp))
                {
                    return;
                }
            }
            int iPos = sXML.IndexOf('{');
            int iPosE = 0;
            while (iPos > -1)
            {
                iPosE = sXML.IndexOf('}', iPos);
                string sText = sXML.Substring(iPos, iPosE - iPos + 1);
                string sNewValue = sText.Substring(1, sText.Length - 2);

                string sCode = "";

                try
                {
                    TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals("_ORIG_") && j.Value.Equals(sNewValue.Trim()) && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, TranslationFieldTyp.DataDefinition)));

                    if (oBase != null)
                        sCode = oBase.Property;
                    if (sCode == "")
                    {
                        sCode = String.Format("{0}|{1}|{2}", sPluginCode, TranslationFieldTyp.DataDefinition, GetNextTableCode().ToString());
                    }
                    sXML = sXML.Replace(sText, GetValue(sCode, sNewValue));
                }
                catch
                {
                    sXML = sXML.Replace(sText, sNewValue);
                }

                // Restarts at iPos because the replacement changed the string's length; everything
                // before it has no braces left.
                iPos = sXML.IndexOf('{', iPos);
            }
        }

        /// <summary>
        /// Imports the default and language ".keys" files of every plugin except E000, which
        /// CheckTable handles, then saves in the background if anything was added.
        /// </summary>
        internal void CheckPredefinedFiles()
        {
            while (SaveStarted)
            {
                Thread.Sleep(100);
            }

            // The table is loaded only when the list is empty; a failed load ends the method
            // without importing.
            if (oERWTRANSDataTable == null || oERWTRANSDataTable.Count == 0)
            {
                List<TranslationLine> oLoaded = LoadTranslations();
                if (oLoaded == null)
                    return;
                oERWTRANSDataTable = oLoaded;
            }

            bool bModify = false;
            int iCode = -1;

            foreach (string sFile in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
            {
                string sFileName = Path.GetFileName(sFile);

                // Picks up files named "<plugin>.ln_default.keys", using the part before the first
                // dot as the plugin code.
                if (sFileName.EndsWith(".ln_default.keys") && !sFileName.StartsWith("E000."))
                {
                    string sPluginCode = sFileName.Split('.')[0];

                    string sText = File.ReadAllText(sFile, Encoding.UTF8);

                    foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
                    {
                        string[] sParts = sLine.Split('|');
                        string sType = sParts[0] == "1" ? "FormItem" : sParts[0] == "2" ? "Value" : sParts[0] == "3" ? "Message" : "DataDefinition";
                        {
                            // Each line has its own try, so a bad line is skipped and the rest of
                            // the file is still read.
                            try
                            {
                                if (!oERWTRANSDataTable.Any(j => j.Language.Equals("_ORIG_") && j.Value.Equals(sParts[1].Trim()) && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, sType))))
                                {
                                    iCode = GetNextTableCode();

                                    string sProp = String.Format("{0}|{1}|{2}", sPluginCode, sType, iCode);
                                    oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = "_ORIG_", Property = sProp, Value = sParts[1] });
                                    bModify = true;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            foreach (string sFile in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
            {
                string sFileName = Path.GetFileName(sFile);
                
                // Per-language files of the other plugins, in the same XML layout as E000's
                // language files.
                if (sFileName.EndsWith(".keys") && !sFileName.EndsWith(".ln_default.keys") && !sFileName.StartsWith("E000."))
                {
                    string sPluginCode = sFileName.Split('.')[0];
                    string sLanguage = sFileName.Split('.')[1];
                    DataSet oRC = new DataSet(sPluginCode);

                    StreamReader sr = new StreamReader(sFile, Encoding.UTF8);
                    oRC.ReadXml(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                    if (oRC.Tables.Contains(sLanguage))
                    {
                        DataTable oDT = oRC.Tables[sLanguage];
                        foreach (DataRow oRow in oDT.Rows)
                        {
                            // A bad row is skipped without stopping the file.
                            try
                            {
                                TranslationLine oBase = oERWTRANSDataTable.FirstOrDefault(j => j.Language.Equals("_ORIG_") && j.Property.StartsWith(String.Format("{0}|{1}|", sPluginCode, oRow["Type"].ToString()))
                                        && j.Value.Equals(oRow["Original"].ToString().Trim()));
                                if (oBase != null)
                                {
                                    if (!oERWTRANSDataTable.Any(j => j.Language.Equals(sLanguage) && j.Property.Equals(oBase.Property)
                                         && j.Value.Equals(oRow["Translated"].ToString().Trim())))
                                    {
                                        iCode = GetNextTableCode();

                                        oERWTRANSDataTable.Add(new TranslationLine { Code = iCode, Language = sLanguage, Property = oBase.Property, Value = oRow["Translated"].ToString() });
                                        bModify = true;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            if (bModify)
            {
                // Waits for a running save to end before starting a new one.
                while (SaveStarted)
                {
                    Thread.Sleep(100);
                }

                // The save runs on a thread-pool task, and this method returns without waiting for
                // it.
                Task.Factory.StartNew(() =>
                {
                    SaveTranslations();
                });
            }
        }

        /// <summary>
        /// Returns the highest Code in the list plus one, so codes 1, 5 and 9 give 10. An empty
        /// list makes Max throw, and the catch leaves the result at 1.
        /// </summary>
        private int GetNextTableCode()
        {
            int iRetVal = 1;

            try
            {
                int iRet = oERWTRANSDataTable.Max(j => j.Code);
                iRetVal = iRet + 1;
            }
            catch { }

            return iRetVal;
        }

        #endregion

    }
}
//**********************************************************************************************************************************************************************
// clsERWTRANS End
//**********************************************************************************************************************************************************************
