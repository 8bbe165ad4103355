/*
 * Prepares a report file for editing and launches the Crystal Reports designer executable on it.
 * The executable path is resolved once, in the static constructor. ChangeConnectionInfo rewrites
 * the report's database login and saves the file back in place. CreateProcess starts the designer
 * with the file as its single quoted argument. Variables set through SetEnvironment go into the
 * same Process start info, so they only reach the designer if they are set before CreateProcess.
 */
using System;

namespace B1CrystalReportsBridge
{
    class B1CrystalReportsDesigner : IB1CrystalReportsDesigner
    {
        private System.Diagnostics.Process process = new System.Diagnostics.Process();
        /// <summary>
        /// Filled by the static constructor; if no designer is found, the exception surfaces on
        /// first use of the class as a TypeInitializationException.
        /// </summary>
        private static String designerPathName = String.Empty;

        static B1CrystalReportsDesigner()
        {
            designerPathName = GetDesignerPathName();
        }

        void IB1CrystalReportsDesigner.CreateProcess(String arguments)
        {
            Logger.LogInfo("B1CrystalReportsDesigner::CreateProcess()");

            process.StartInfo.FileName = designerPathName;
            // The quotes wrap the whole value, so a report path containing spaces arrives as one
            // argument.
            process.StartInfo.Arguments = "\"" + arguments +"\"";
            // Shell execution is turned off because the EnvironmentVariables set through
            // SetEnvironment only apply to a process started without the shell.
            process.StartInfo.UseShellExecute = false;

            // start process
            if (!process.Start())
            {
                Logger.LogError("Can not start the CRW Process");
                throw new System.Exception("@2");
            }
        }
        void IB1CrystalReportsDesigner.ChangeConnectionInfo(String reportFile,
                                                                String dbServerName,
                                                                String companyDBName,
                                                                String dbUserName,
                                                                String dbPassword,
                                                                String dbDriver,
                                                                bool useTrusted,
                                                                bool tlsEnabled)
        {
            Logger.LogInfo("B1CrystalReportsDesigner::ChangeConnectionInfo()");

            B1CrystalReportsDocument reportDoc = new B1CrystalReportsDocument();

           // Normalizes the driver name: ODBC Driver 13 is treated as Native Client 11.0, and any
           // name that is not one of the SQL Server clients, for example "HDBODBC", becomes
           // "B1CRHPROXY32".
           if (dbDriver == "ODBC Driver 13 for SQL Server")
            {
                dbDriver = "SQL Server Native Client 11.0";
            }

            if (String.Compare(dbDriver, "SQL Server Native Client 10.0") != 0 &&
                String.Compare(dbDriver, "SQL Server Native Client 11.0") != 0 &&
                String.Compare(dbDriver, "ODBC Driver 13 for SQL Server") != 0)
            {
                dbDriver = "B1CRHPROXY32";
            }

            reportDoc.Load(reportFile);

            reportDoc.SetLoginInfo(dbServerName, companyDBName,
                                   dbUserName, dbPassword, dbDriver, useTrusted, tlsEnabled);

            // The data source is re-applied only for single-connection reports; in every case the
            // file is then overwritten with the new login.
            if (!reportDoc.IsMultiConnection(true))
            {
                reportDoc.ApplyDataSource(false, false);
            }
            reportDoc.SaveAs(reportFile);
        }

        void IB1CrystalReportsDesigner.SetEnvironment(String var,
                                                      String str)
        {
            Logger.LogInfo("B1CrystalReportsDesigner::SetEnvironment()");
            process.StartInfo.EnvironmentVariables[var] = str;
        }

        private static String GetDesignerPathName()
        {
            Logger.LogInfo("B1CrystalReportsDesigner::GetDesignerPathName()");
            String path = Utilities.GetCRDesignerPath();
            if (String.IsNullOrEmpty(path))
            {
                Logger.LogError("Can not find the CR Designer");
                throw new System.Exception("@1");
            }
            // The folder is joined without a separator, so the path from Utilities must already
            // end with one.
            return path + "crw32.exe";
        }
    }
}
