/*
 * Stores key/value settings per plugin in the user-defined table @B1FCONFIG, either globally with
 * an empty user or for the logged-in user, and creates that table and @B1FPLUGIN on request.
 * Writes go through the DI UserTable object: an existing row is located by plugin, user and key
 * and then updated, or a new row is added with the next ID from EvbetixDI. Reads mostly run SQL
 * through EvbetixDI, accept the current user's row or a global one, and prefer the user row by
 * sorting on U_USER in descending order. GetByRecordSet and GetEntryCode can query through a DI
 * Recordset instead, using quoted identifiers when the Hana flag is set.
 */
using System;
using System.Collections.Generic;
using SAPbobsCOM;
using SAPbouiCOM;
using System.Collections.Specialized;
using IXRENOR.EVBETIX;
using System.Runtime.InteropServices;

namespace IXRENOR.EVBETIX
{
    public class Configuration : IConfig
    {
        #region Private variables

        private SAPbobsCOM.Company m_evbetixCompany = null;
        private Application m_evbetixApplication = null;
        /// <summary>
        /// Query and schema helper built in the constructor; the SQL in this class runs through it
        /// except on the Recordset paths.
        /// </summary>
        private EvbetixDI m_evbetixDI = null;
        /// <summary>
        /// Chooses quoted, HANA-style identifiers in the Recordset queries instead of bracketed
        /// names.
        /// </summary>
        private bool bHana = false;
        /// <summary>
        /// While this is null, GetEntryCode looks up row codes through a DI Recordset rather than
        /// through EvbetixDI.
        /// </summary>
        private EVBETIXCompanys m_clsActualDataBase = null;

        #endregion

        #region Public Properties

        public string GlobalCode
        {
            get
            {
                return "E000";
            }
        }

        /// <summary>
        /// Also passed to EvbetixDI. When it is set, GetEntryCode queries through EvbetixDI instead of a DI
        /// Recordset.
        /// </summary>
        public EVBETIXCompanys ActualDataBase
        {
            set
            {
                m_clsActualDataBase = value;
                // The setter needs m_evbetixDI, which the constructor creates, and keeps both
                // objects pointing at the same value.
                m_evbetixDI.ActualDataBase = value;
            }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Builds EvbetixDI on the same application and company pair, so the SQL path and the DI
        /// object path work on the same company.
        /// </summary>
        public Configuration(ref Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany, bool Hana)
        {
            m_evbetixCompany = evbetixCompany;

            m_evbetixApplication = evbetixApplication;

            bHana = Hana;

            m_evbetixDI = new EvbetixDI(ref evbetixApplication, ref evbetixCompany, Hana);
        }

        #endregion

        #region Settings

        /// <summary>
        /// Update/Insert settings entry
        /// </summary>
        /// <param name="sKey">Settings key</param>
        /// <param name="sValue">Value for settings key</param>
        /// <param name="eType">Global or User setting</param>
        public void Set(string PluginCode, string Key, string Value, UserType Type)
        {
            // A single UserTable handle is either positioned on the existing row or filled as a
            // new row before U_VALUE is written.
            UserTable oTable = m_evbetixCompany.UserTables.Item("B1FCONFIG");

            string sCode = "";

            //Get configuration
            if (Type == UserType.All)
            {
                // Global entries are stored with an empty U_USER, so the lookup passes "" as the
                // user.
                sCode = GetEntryCode(PluginCode, Key, "");
                if (sCode == "")
                {
                    // A new row gets the same value for Code and Name, taken from EvbetixDI's next
                    // ID for the table.
                    oTable.Code = oTable.Name = m_evbetixDI.GetNextID("@B1FCONFIG").ToString();
                    oTable.UserFields.Fields.Item("U_ID").Value = PluginCode;
                    oTable.UserFields.Fields.Item("U_USER").Value = "";
                    oTable.UserFields.Fields.Item("U_KEY").Value = Key;
                }
                else
                {
                    oTable.GetByKey(sCode);
                }
            }
            else
            {
                // Any type other than All is stored for the logged-in user of the UI application.
                sCode = GetEntryCode(PluginCode, Key, m_evbetixApplication.Company.UserName);
                if (sCode == "")
                {
                    oTable.Code = oTable.Name = m_evbetixDI.GetNextID("@B1FCONFIG").ToString();
                    oTable.UserFields.Fields.Item("U_ID").Value = PluginCode;
                    oTable.UserFields.Fields.Item("U_USER").Value = m_evbetixApplication.Company.UserName;
                    oTable.UserFields.Fields.Item("U_KEY").Value = Key;
                }
                else
                {
                    oTable.GetByKey(sCode);
                }
            }

            //Set values
            oTable.UserFields.Fields.Item("U_VALUE").Value = Value;
            // An empty code means no matching row was found, so a new row is added instead of an
            // existing one being updated.
            if (sCode != "")
            {
                oTable.Update();
            }
            else
            {
                oTable.Add();
            }

            // The UserTable COM object is released explicitly, then a garbage collection is
            // forced.
            if (Marshal.IsComObject(oTable)) Marshal.ReleaseComObject(oTable);
            GC.Collect();
        }


        /// <summary>
        /// Update/Insert settings entry with a diferent set values
        /// </summary>
        /// <param name="KeyPairs">Settings collection</param>
        /// <param name="eType">Global or User setting</param>
        public void Set(string PluginCode, NameValueCollection KeyPairs, UserType Type)
        {
            // Each key becomes its own Set call with its own lookup and write. A key that holds
            // several values in the collection is stored as the comma-joined string that
            // NameValueCollection.Get returns.
            string[] keys = KeyPairs.AllKeys;
            foreach (string key in keys)
            {
                string value = KeyPairs.Get(key);
                Set(PluginCode, key, value, Type);
            }
        }

        /// <summary>
        /// Get settings entry
        /// </summary>
        /// <param name="sKey">Settings key</param>
        /// <returns>Value for settings key</returns>
        public string Get(string PluginCode, string Key)
        {
            string sReturn = "";

            // Accepts a row for the current user or a global one. Sorting U_USER in descending
            // order puts the user's own value ahead of an empty or null global value, and the
            // first row wins. Example: global "10" and user "20" for the same key return "20". No
            // row returns "".
            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(String.Format(@"SELECT [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '{2}' AND [U_KEY] = '{0}' 
                        AND ([U_USER] = '{1}' OR [U_USER] = '' OR [U_USER] IS NULL) ORDER BY [U_USER] DESC", EscapeSqlValue(Key), EscapeSqlValue(m_evbetixApplication.Company.UserName), EscapeSqlValue(PluginCode)));
            if (dtResult.Rows.Count > 0)
            {
                sReturn = dtResult.Rows[0][0].ToString();
            }
            return sReturn;
        }

        /// <summary>
        /// Get all settings entry for a plugin
        /// </summary>
        /// <param name="PluginID">Plugin-ID</param>
        /// <returns></returns>
        public NameValueCollection Get(string PluginID)
        {
            NameValueCollection oNV = new NameValueCollection();

            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(String.Format(@"SELECT [U_KEY], [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginID) + @"' AND ([U_USER] = '{0}' OR [U_USER] = '' OR [U_USER] IS NULL) ORDER BY [U_USER] DESC",
                EscapeSqlValue(m_evbetixApplication.Company.UserName)));
            foreach (System.Data.DataRow oRow in dtResult.Rows)
            {
                // Rows arrive user-first, so the first value seen for each key is kept and a later
                // global row for the same key is skipped.
                if (oNV[oRow["U_KEY"].ToString()] == null)
                {
                    oNV.Add(oRow["U_KEY"].ToString(), oRow["U_VALUE"].ToString());
                }
            }
            return oNV;
        }

        /// <summary>
        /// Same result as Get(PluginID), but uses a DI Recordset with quoted identifiers for HANA
        /// or bracketed names otherwise. This avoids EvbetixDI.
        /// </summary>
        internal NameValueCollection GetByRecordSet(string PluginID)
        {
            NameValueCollection oNV = new NameValueCollection();

            // Same result and first-wins rule as Get(PluginID), but the query runs through a
            // Recordset on the DI company; its COM object is released before returning.
            Recordset oRST = (Recordset)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            if (bHana == true)
            {
                oRST.DoQuery(String.Format(@"SELECT ""U_KEY"", ""U_VALUE"" FROM ""@B1FCONFIG"" WHERE ""U_ID""='" + EscapeSqlValue(PluginID) + @"' AND (""U_USER""='{0}' OR ""U_USER""='' OR ""U_USER"" IS NULL) ORDER BY ""U_USER"" DESC",
                    EscapeSqlValue(m_evbetixApplication.Company.UserName)));
            }
            else
            {
                oRST.DoQuery(String.Format(@"SELECT U_KEY, U_VALUE FROM [@B1FCONFIG] WHERE U_ID='" + EscapeSqlValue(PluginID) + @"' AND (U_USER='{0}' OR U_USER='' OR U_USER IS NULL) ORDER BY U_USER DESC", EscapeSqlValue(m_evbetixApplication.Company.UserName)));
            }
            // An empty result skips the walk and returns an empty collection.
            if (oRST.RecordCount > 0)
            {
                oRST.MoveFirst();

                while (!oRST.EoF)
                {
                    if (oNV[oRST.Fields.Item("U_KEY").Value.ToString()] == null)
                    {
                        oNV.Add(oRST.Fields.Item("U_KEY").Value.ToString(), oRST.Fields.Item("U_VALUE").Value.ToString());
                    }
                    oRST.MoveNext();
                }
            }

            if (Marshal.IsComObject(oRST)) Marshal.ReleaseComObject(oRST);
            GC.Collect();

            return oNV;
        }

        /// <summary>
        /// Check if entry exist
        /// </summary>
        /// <param name="PluginCode">Plugin code</param>
        /// <param name="Key">Settingskey</param>
        /// <returns>true if key exist</returns>
        public bool Exist(string PluginCode, string Key)
        {
            bool blnReturn = false;

            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(String.Format(@"SELECT [U_VALUE] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginCode) + @"' AND [U_KEY] = '{0}' AND ([U_USER] = '{1}' OR [U_USER] ='' OR [U_USER] IS NULL) ORDER BY [U_USER] DESC", EscapeSqlValue(Key), EscapeSqlValue(m_evbetixApplication.Company.UserName)));

            // True when either a user row or a global row exists for the key.
            if (dtResult.Rows.Count > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Remove all settings of a plugin
        /// </summary>
        /// <param name="PluginCode">Plugin code</param>
        public void Remove(string PluginCode)
        {
            // Deletes every row of the plugin regardless of user, with one UserTable Remove for
            // each Code the query returns.
            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(@"SELECT * FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginCode) + @"'");

            UserTable oTable = m_evbetixCompany.UserTables.Item("B1FCONFIG");
            foreach (System.Data.DataRow oRow in dtResult.Rows)
            {
                oTable.GetByKey(oRow["Code"].ToString());
                oTable.Remove();
            }

            Marshal.ReleaseComObject(oTable);
            GC.Collect();
        }

        public void Remove(string PluginCode, UserType Type)
        {
            // Current removes only the logged-in user's rows; any other type removes rows whose
            // U_USER equals "". Rows with a NULL user don't satisfy that comparison.
            string sUser = (Type == UserType.Current ? m_evbetixApplication.Company.UserName : "");
            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(@"SELECT * FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginCode) + @"' AND [U_USER] = '" + EscapeSqlValue(sUser) + "'");

            UserTable oTable = m_evbetixCompany.UserTables.Item("B1FCONFIG");

            foreach (System.Data.DataRow oRow in dtResult.Rows)
            {
                oTable.GetByKey(oRow["Code"].ToString());
                oTable.Remove();
            }

            Marshal.ReleaseComObject(oTable);
            GC.Collect();
        }

        public void Remove(string PluginCode, string Key, UserType Type)
        {
            string sUser = (Type == UserType.Current ? m_evbetixApplication.Company.UserName : "");
            // Same user rule as the plugin-wide removal, limited to one key.
            System.Data.DataTable dtResult = m_evbetixDI.EVBETIXExecuteCommandDataTable(@"SELECT * FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginCode) + @"' AND [U_KEY] = '" + EscapeSqlValue(Key) + @"' AND [U_USER] = '" + EscapeSqlValue(sUser) + "'");

            UserTable oTable = m_evbetixCompany.UserTables.Item("B1FCONFIG");

            foreach (System.Data.DataRow oRow in dtResult.Rows)
            {
                oTable.GetByKey(oRow["Code"].ToString());
                oTable.Remove();
            }

            Marshal.ReleaseComObject(oTable);
            GC.Collect();
        }

        #endregion

        #region Misc methods

        internal bool CheckConfigTable(ref string CurrentLog)
        {
            // Appends a timestamped line to the caller's log, then the check result, and reports
            // whether @B1FCONFIG exists.
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Check configuration table");
            if (m_evbetixDI.CheckUserDefinedTable("@B1FCONFIG"))
            {
                CurrentLog += " -- OK";
                return true;
            }
            else
            {
                CurrentLog += "-- not found";
                return false;
            }
        }

        /// <summary>
        /// Creates the table and then its four fields in order, stopping at the first failed step.
        /// A failure throws with the DI company's last error description, so the method only ever
        /// returns true.
        /// </summary>
        internal bool CreateConfigTable(ref string CurrentLog)
        {
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Create configuration table");
            bool creationStatus = true;
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedTable("B1FCONFIG", string.Format("Configuration {0}", Settings.AddonName), BoUTBTableType.bott_NoObject);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FCONFIG", "ID", "Plugin-Code", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 50);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FCONFIG", "KEY", "Key", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 100);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FCONFIG", "VALUE", "Value", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 254);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FCONFIG", "USER", "User", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 25);
            if (!creationStatus)
            {
                //Something went wrong...
                throw new Exception(m_evbetixCompany.GetLastErrorDescription());
            }
            else
                CurrentLog += " -- OK";
            return creationStatus;
        }

        internal bool CheckPluginTable(ref string CurrentLog)
        {
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Check plugin table");
            if (m_evbetixDI.CheckUserDefinedTable("@B1FPLUGIN"))
            {
                CurrentLog += " -- OK";
                return true;
            }
            else
            {
                CurrentLog += "-- not found";
                return false;
            }
        }

        internal bool CreatePluginTable(ref string CurrentLog)
        {
            // Same pattern for @B1FPLUGIN, with a user field, a plugin code field and a
            // one-character load field.
            CurrentLog += string.Format("{0} - {1}\r\n", DateTime.Now, "Create plugin table");
            bool creationStatus = true;
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedTable("B1FPLUGIN", string.Format("Plugins {0}", Settings.AddonName), BoUTBTableType.bott_NoObject);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FPLUGIN", "USER", "User", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 25);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FPLUGIN", "PLUGIN", "Plugin-Code", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 50);
            if (creationStatus)
                creationStatus = m_evbetixDI.CreateUserDefinedField("@B1FPLUGIN", "USE", "Load", BoFieldTypes.db_Alpha, BoFldSubTypes.st_None, 1);

            if (!creationStatus)
            {
                //Something went wrong...
                throw new Exception(m_evbetixCompany.GetLastErrorDescription());
            }
            else
                CurrentLog += " -- OK";
            return creationStatus;
        }

        /// <summary>
        /// Finds the Code of the row that matches plugin, user and key exactly, with no fallback
        /// between user and global rows. Without ActualDataBase it runs a DI Recordset on the
        /// company, using quoted identifiers when Hana is set; otherwise it sends the bracketed
        /// query through EvbetixDI. Returns "" when nothing matches.
        /// </summary>
        private string GetEntryCode(string PluginCode, string sKey, string sUser)
        {
            string sCode = "";
            string sSecond = "";

            sSecond = "SELECT [Code] FROM dbo.[@B1FCONFIG] WHERE [U_ID] = '" + EscapeSqlValue(PluginCode) + "' AND [U_USER] = '" + EscapeSqlValue(sUser) + "' AND [U_KEY] = '" + EscapeSqlValue(sKey) + "'";
            if (m_clsActualDataBase == null)
            {
                if (bHana)
                    sSecond = "SELECT \"Code\" FROM \"@B1FCONFIG\" WHERE \"U_ID\" = '" + EscapeSqlValue(PluginCode) + "' AND \"U_USER\" = '" + EscapeSqlValue(sUser) + "' AND \"U_KEY\" = '" + EscapeSqlValue(sKey) + "'";

                Recordset oRST = (Recordset)m_evbetixCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
                oRST.DoQuery(sSecond);
                if (oRST.RecordCount > 0)
                {
                    sCode = oRST.Fields.Item(0).Value.ToString();
                }

                if (Marshal.IsComObject(oRST)) Marshal.ReleaseComObject(oRST);
                GC.Collect();
            }
            else
            {
                // A null result leaves the code empty, which makes Set add a new row.
                object oResult = m_evbetixDI.EVBETIXExecuteCommandSingleValue(sSecond);
                if (oResult != null)
                {
                    sCode = oResult.ToString();
                }
            }
            return sCode;
        }

        private static string EscapeSqlValue(string sValue)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL string literal; null is
            // returned unchanged.
            return (sValue == null ? sValue : sValue.Replace("'", "''"));
        }

        #endregion
    }
}
