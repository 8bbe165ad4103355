/*
 * Rewrites one data source connection of a report that uses the B1 CRDB database driver.
 * UpdateConnectionInfo builds logon properties from DBLogonInfo.dbDriver and applies them. It then
 * sets server, company database and credentials on the connection at ConnectionIndex of the shared
 * rptDoc, so rptDoc and ConnectionIndex must be set first. SQL Server drivers and the other
 * drivers take separate branches.
 */
using System;
using CrystalDecisions.Shared;

namespace B1CrystalReportsBridge
{
    class CRDBCrystalReportsSource : B1CrystalReportsSource
    {
        override public B1CrystalReportsSourceType GetSourceType()
        {
            return B1CrystalReportsSourceType.B1CR_CRDB;
        }

        override public void UpdateConnectionInfo(DBLogonInfo logOnInfo)
        {
            // SQL Server branch: provider and server type are chosen by client version, and a
            // driver name not listed leaves both unset.
            bool strcmpOK = Utilities.IsMSSQLDriver(logOnInfo.dbDriver);
            if (strcmpOK == true)
            {
                NameValuePairs2 nvPairs = new NameValuePairs2();
                nvPairs.Set("RUNTIME", "1");
                switch (logOnInfo.dbDriver)
                {
                    case "SQL Server Native Client 10.0":
                        nvPairs.Set("Provider", "sqlncli10");
                        nvPairs.Set("Server Type", "MSSQL2008");
                        break;
                    case "SQL Server Native Client 11.0":
                    // ODBC Driver 13 is configured the same as Native Client 11.0.
                    case "ODBC Driver 13 for SQL Server":
                        nvPairs.Set("Provider", "sqlncli11");
                        nvPairs.Set("Server Type", "MSSQL2012");
                        break;
                }
                nvPairs.Set("Locale Identifier", "1033");

                if (logOnInfo.bUseTrusted == true)
                {
                    nvPairs.Set("Security", true);
                }
                rptDoc.DataSourceConnections[ConnectionIndex].
                    SetLogonProperties(nvPairs);

                // Trusted logins use the integrated-security overload, so the user name and
                // password are not passed.
                if (logOnInfo.bUseTrusted == true)
                {
                    rptDoc.DataSourceConnections[ConnectionIndex].SetConnection(
                        logOnInfo.dbServerName,
                        logOnInfo.dbCompanyName, true);
                }
                else
                {
                    rptDoc.DataSourceConnections[ConnectionIndex].SetConnection(
                        logOnInfo.dbServerName,
                        logOnInfo.dbCompanyName,
                        logOnInfo.dbUserName,
                        logOnInfo.dbPassword);
                }
            }
            else
            {
                NameValuePairs2 nvPairs = new NameValuePairs2();
                nvPairs.Set("RUNTIME", "1");

                // Each HDBODBC name maps to the B1CRHPROXY provider of the same bitness, with
                // 32-bit names going to B1CRHPROXY32. Any other driver leaves provider and server
                // type unset.
                switch (logOnInfo.dbDriver)
                {
                    case "HDBODBC32":
                    case "B1CRHPROXY32":
                        nvPairs.Set("Provider", "B1CRHPROXY32");
                        nvPairs.Set("Server Type", "B1CRHPROXY32");
                        break;
                    case "HDBODBC":
                    case "B1CRHPROXY":
                        nvPairs.Set("Provider", "B1CRHPROXY");
                        nvPairs.Set("Server Type", "B1CRHPROXY");
                        break;
                }
                // TLS is set only in this branch. bUseTrusted is not checked here, so user name
                // and password are always passed.
                if (logOnInfo.tlsEnabled)
                {
                    nvPairs.Set("TLSEnable", "1");
                }
                
                rptDoc.DataSourceConnections[ConnectionIndex].
                    SetLogonProperties(nvPairs);

               rptDoc.DataSourceConnections[ConnectionIndex].SetConnection(
                    logOnInfo.dbServerName,
                    logOnInfo.dbCompanyName,
                    logOnInfo.dbUserName,
                    logOnInfo.dbPassword); 
            }
        }
    }
}
