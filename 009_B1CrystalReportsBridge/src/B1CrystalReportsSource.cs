/*
 * Base for report data sources, plus static helpers that classify a Crystal Reports connection
 * from its attribute bag. Subclasses supply the source type and how one connection, chosen by
 * ConnectionIndex in the shared ReportDocument, is rewritten from a DBLogonInfo. Classification
 * reads QE_DatabaseType and, for ODBC, extracts the driver name from the logon connection string
 * to tell the HDBODBC and B1CRHPROXY drivers apart from plain ODBC. UpdateTableLogonInfo walks
 * every table of the document and re-applies logon info to those whose type Utilities reports as
 * supported, so RptDoc and OriginalConnInfo must be set before it runs.
 */
using System;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace B1CrystalReportsBridge
{
    abstract class B1CrystalReportsSource : IB1CrystalReportsSource
    {
        /// <summary>
        /// Shared report document, set by the owner through RptDoc before any update call.
        /// </summary>
        protected ReportDocument rptDoc;
        /// <summary>
        /// Position in rptDoc.DataSourceConnections that subclasses rewrite.
        /// </summary>
        protected int connectionIndex;
        /// <summary>
        /// Connection as it was before any change; UpdateTableLogonInfo dereferences it, so it must
        /// be set first.
        /// </summary>
        protected IConnectionInfo origConnInfo = null;

        abstract public B1CrystalReportsSourceType GetSourceType();
        abstract public void UpdateConnectionInfo(DBLogonInfo logOnInfo);

        public ReportDocument RptDoc
        {
            get
            {
                Logger.LogInfo("B1CrystalReportsSource::GetRptDoc");
                return rptDoc;
            }
            set
            {
                Logger.LogInfo("B1CrystalReportsSource::SetRptDoc");
                rptDoc = value;
            }
        }

        public int ConnectionIndex
        {
            get
            {
                Logger.LogInfo("B1CrystalReportsSource::GetConnectionIndex");
                return connectionIndex;
            }
            set
            {
                Logger.LogInfo("B1CrystalReportsSource::SetConnectionIndex");
                connectionIndex = value;
            }
        }

        public IConnectionInfo OriginalConnInfo
        {
            get
            {
                return origConnInfo;
            }
            set
            {
                origConnInfo = value;
            }
        }

        protected B1CrystalReportsSource() 
        {
            Logger.LogInfo("+/-B1CrystalReportsSource::B1CrystalReportsSource()");
        }

        /// <summary>
        /// Returns the driver name inside DRIVER={...} of the QE_LogonProperties connection string.
        /// The result is empty when attributes are null, a key is missing or there is no match.
        /// </summary>
        private static String GetDriverTypeConnection(DbConnectionAttributes attributes)
        {
            Logger.LogInfo("+B1CrystalReportsSource::GetDriverTypeConnection()");
            try
            {
                if (attributes == null)
                {
                    return String.Empty;
                }

                System.String driver_id = System.String.Empty;

                if (attributes.Collection.ContainsKey("QE_LogonProperties"))
                {
                    NameValuePair2 pair = attributes.Collection.LookupNameValuePair(
                        (System.Object)"QE_LogonProperties");
                    DbConnectionAttributes logon_properties = (DbConnectionAttributes)pair.Value;

                    if (logon_properties != null)
                    {
                        if (logon_properties.Collection.ContainsKey("Connection String"))
                        {
                            System.String conn_string = logon_properties.Collection.Lookup(
                                (System.String)"Connection String").ToString();
                            // Matches only letters followed by digits inside braces, so
                            // "DRIVER={HDBODBC32}" yields "HDBODBC32". Names with spaces or dots,
                            // such as the SQL Server client names, do not match and give an empty
                            // result.
                            System.Text.RegularExpressions.Regex drivertype =
                              new System.Text.RegularExpressions.Regex("DRIVER=\\{[B]?[1]?[a-zA-Z]*[0-9]*\\}");
                            System.Boolean bisMatch = drivertype.IsMatch(conn_string);

                            if (bisMatch)
                            {
                                System.Text.RegularExpressions.Match ma = drivertype.Match(conn_string);
                                if (ma != null)
                                {
                                    System.String regex_result = ma.Value;
                                    int open_brace = regex_result.IndexOf("{");
                                    int close_index = regex_result.IndexOf("}");

                                    // Takes the text strictly between the braces: for
                                    // "DRIVER={B1CRHPROXY}", open_brace is 7 and close_index is
                                    // 18, giving "B1CRHPROXY".
                                    if (close_index > open_brace && open_brace >= 0)
                                    {
                                        driver_id = regex_result.Substring(open_brace + 1,
                                            (close_index - open_brace - 1));
                                    }
                                }
                            }
                        }
                    }
                }
                return driver_id;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsSource::GetDriverTypeConnection()");
            }
        }

        /// <summary>
        /// Maps a connection's attributes to a source type; anything not recognized stays
        /// B1CR_Others and is logged as an error.
        /// </summary>
        public static B1CrystalReportsSourceType GetTypeFromAttribute(DbConnectionAttributes attributes)
        {
            Logger.LogInfo("+B1CrystalReportsSource::GetTypeFromAttribute()");
            B1CrystalReportsSourceType type = B1CrystalReportsSourceType.B1CR_Others;

            try
            {
                String db_type = attributes.Collection.Lookup("QE_DatabaseType").ToString();
                // An empty database type falls back to the database DLL name, and only
                // crdb_b1.dll, compared case-insensitively, is classified as CRDB.
                if (db_type.Trim().Length == 0)
                {
                    if (attributes.Collection.Lookup("Database DLL").ToString().ToLower() == "crdb_b1.dll")
                    {
                        type = B1CrystalReportsSourceType.B1CR_CRDB;
                    }
                }
                else if (db_type.Contains("OLE DB (ADO)"))
                {
                    type = B1CrystalReportsSourceType.B1CR_OLEDB;
                }
                else if (db_type.Contains("ODBC (RDO)"))
                {
                    // ODBC connections are split by driver name: the HDBODBC and B1CRHPROXY names
                    // make the source IMCE, and every other driver makes it plain ODBC.
                    if (IsIMCEDriverTypeConnection(attributes))
                    {
                        type = B1CrystalReportsSourceType.B1CR_IMCE;
                    }
                    else
                    {
                        type = B1CrystalReportsSourceType.B1CR_ODBC;
                    }
                }
                else if (db_type.Contains("SAP Business One"))
                {
                    type = B1CrystalReportsSourceType.B1CR_CRDB;
                }
                else if (db_type.Contains("ADO.NET"))
                {
                    // ADO.NET sources are classified as XML.
                    type = B1CrystalReportsSourceType.B1CR_XML;
                }

                if (type == B1CrystalReportsSourceType.B1CR_Others)
                {
                    Logger.LogError("Can not create report source");
                }

                return type;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsSource::GetTypeFromAttribute(), result={0}", type);
            }
        }

        /// <summary>
        /// True only for the exact, case-sensitive names HDBODBC32, HDBODBC, B1CRHPROXY32 and
        /// B1CRHPROXY; an empty driver name gives false.
        /// </summary>
        public static bool IsIMCEDriverTypeConnection(DbConnectionAttributes attributes)
        {
            Logger.LogInfo("+B1CrystalReportsSource::IsIMCEDriverTypeConnection()");
            bool bIsIMCE = false;
            try
            {
                String driver_id = GetDriverTypeConnection(attributes);

                bIsIMCE =
                   (String.Compare(driver_id, "HDBODBC32") == 0) ||
                   (String.Compare(driver_id, "HDBODBC") == 0) ||
                     (String.Compare(driver_id, "B1CRHPROXY32") == 0) ||
                     (String.Compare(driver_id, "B1CRHPROXY") == 0);
                return bIsIMCE;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsSource::IsIMCEDriverTypeConnection(), result={0}", bIsIMCE);
            }
        }

        /// <summary>
        /// Narrower than IsIMCEDriverTypeConnection, since the proxy driver names give false here.
        /// </summary>
        public static bool IsHDBODBCDriverTypeConnection(DbConnectionAttributes attributes)
        {
            Logger.LogInfo("+B1CrystalReportsSource::IsHANAODBCDriverTypeConnection()");

            String driver_id = GetDriverTypeConnection(attributes);

            bool result =
                  (String.Compare(driver_id, "HDBODBC32") == 0) ||
                  (String.Compare(driver_id, "HDBODBC") == 0);

            Logger.LogInfo("-B1CrystalReportsSource::IsHANAODBCDriverTypeConnection(), result={0}", result);
            return result;
        }

        /// <summary>
        /// Unlike the subclass UpdateConnectionInfo, this works table by table, so tables of
        /// different types within one report are each handled according to their own type.
        /// </summary>
        public virtual void UpdateTableLogonInfo(DBLogonInfo logOnInfo, RptLoadTime loadTime)
        {
            Logger.LogInfo("+B1CrystalReportsSource:UpdateTableLogonInfo(loadTime={0}, logOnInfo={1})",
                loadTime, logOnInfo);
            try
            {
                String serverName = OriginalConnInfo.ServerName;
                String databaseName = OriginalConnInfo.DatabaseName;

                Logger.LogInfo("Original Servername={0}, DBName={1}",
                    serverName, databaseName);

                // Starts at -1 so the first increment yields 0, keeping tableIndex aligned with
                // the foreach position used to index Tables.
                int tableIndex = -1;
                foreach (Table table in rptDoc.Database.Tables)
                {
                    tableIndex++;
                    B1CrystalReportsSourceType type = GetTypeFromAttribute(table.LogOnInfo.ConnectionInfo.Attributes);
                    if (Utilities.IsSupportedDBDataBase(type))
                    {
                        IConnectionInfo targetConnInfo = table.LogOnInfo.ConnectionInfo;
                        // Changes are made on a clone of the table's logon info. Utilities fills
                        // the clone from logOnInfo, and it is then applied back to the same table.
                        TableLogOnInfo srcLogonInfo =
                            (TableLogOnInfo)table.LogOnInfo.Clone();
                        Logger.LogInfo("Updating table {0} connection info ", table.Name);
                        Utilities.ApplyDatabaseDatasource(
                            srcLogonInfo,
                            type,
                            loadTime,
                            logOnInfo);
                        rptDoc.Database.Tables[tableIndex].ApplyLogOnInfo(srcLogonInfo);
                        rptDoc.Database.Tables[tableIndex].ApplyLogOnInfo(srcLogonInfo);
                    }
                    else
                    {
                        Logger.LogInfo("Table {0} is not supported DB:{1} ", table.Name, type);
                    }
                }
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsSource:UpdateTableLogonInfo()");
            }
        }

        /// <summary>
        /// Copies server, database and user from the given connection; a null connection sets all
        /// three outputs to empty strings.
        /// </summary>
        public virtual void GetReportConnectionInfo(IConnectionInfo targetConnInfo, ref String serverName, ref String database, ref String userName)
        {
            Logger.LogInfo("+B1CrystalReportsSource:GetReportConnectionInfo()");
            try
            {
                if (targetConnInfo != null)
                {
                    serverName = targetConnInfo.ServerName;
                    database = targetConnInfo.DatabaseName;
                    userName = targetConnInfo.UserID;
                }
                else
                {
                    serverName = database = userName = String.Empty;
                }
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsSource:GetReportConnectionInfo()");
            }
        }
    }
}
