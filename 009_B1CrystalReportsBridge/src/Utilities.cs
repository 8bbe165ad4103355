using System;
using System.IO;
using System.Text.RegularExpressions;
using CrystalDecisions.Shared;

namespace B1CrystalReportsBridge
{
    static class Utilities
    {
        /// <summary>
        /// Folder of the report designer (crw32.exe), ending with a separator: the setting CR_DESIGNER_PATH,
        /// else the folder of this assembly. Empty when no designer is there.
        /// </summary>
        public static String GetCRDesignerPath()
        {
            String path = Environment.GetEnvironmentVariable("CR_DESIGNER_PATH");
            if (String.IsNullOrEmpty(path))
            {
                path = Path.GetDirectoryName(new Uri(typeof(Utilities).Assembly.CodeBase).LocalPath);
            }
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }
            return File.Exists(path + "crw32.exe") ? path : String.Empty;
        }

        public static bool IsMSSQLDriver(String driver)
        {
            return driver != null && driver.Contains("SQL Server");
        }

        /// <summary>Connections that log on to a database; ADO.NET (XML) and unknown ones do not.</summary>
        public static bool IsSupportedDBDataBase(B1CrystalReportsSourceType type)
        {
            return type == B1CrystalReportsSourceType.B1CR_CRDB ||
                   type == B1CrystalReportsSourceType.B1CR_OLEDB ||
                   type == B1CrystalReportsSourceType.B1CR_ODBC ||
                   type == B1CrystalReportsSourceType.B1CR_IMCE;
        }

        /// <summary>
        /// Points a table's logon info at the company database. An IMCE (HANA ODBC) table also gets the
        /// given driver in its connection string.
        /// </summary>
        public static void ApplyDatabaseDatasource(TableLogOnInfo logonInfo, B1CrystalReportsSourceType type,
                                                   RptLoadTime loadTime, DBLogonInfo logOnInfo)
        {
            Logger.LogInfo("Utilities::ApplyDatabaseDatasource(type={0}, loadTime={1})", type, loadTime);
            ConnectionInfo connInfo = logonInfo.ConnectionInfo;
            if (logOnInfo.bUseTrusted)
            {
                connInfo.SetConnection(logOnInfo.dbServerName, logOnInfo.dbCompanyName, true);
            }
            else
            {
                connInfo.SetConnection(logOnInfo.dbServerName, logOnInfo.dbCompanyName,
                                       logOnInfo.dbUserName, logOnInfo.dbPassword);
            }

            if (type == B1CrystalReportsSourceType.B1CR_IMCE)
            {
                DbConnectionAttributes logonProperties =
                    (DbConnectionAttributes)connInfo.Attributes.Collection.Lookup("QE_LogonProperties");
                String connString = logonProperties.Collection.Lookup("Connection String").ToString();
                logonProperties.Collection.Set("Connection String",
                    Regex.Replace(connString, "DRIVER=\\{[^}]*\\}", "DRIVER={" + logOnInfo.dbDriver + "}"));
            }
        }
    }
}
