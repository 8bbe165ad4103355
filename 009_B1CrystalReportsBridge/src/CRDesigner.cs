/*
 * COM-visible entry point, with ProgId B1CrystalReportsBridge.Designer, for opening a report in
 * the Crystal Reports designer. Each instance owns its own designer helper. Environment variables
 * set through SetEnvironment therefore apply to the process that the same instance later starts in
 * EditReport.
 */
using System;
using System.Runtime.InteropServices;

namespace B1CrystalReportsBridge
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("B1CrystalReportsBridge.Designer")]
    [Guid("2C3B5D03-7717-4F09-A491-297DC81371B9")]
    public class CRDesigner : ICRDesigner
    {
        IB1CrystalReportsDesigner crDesigner = 
            new B1CrystalReportsDesigner();

        public CRDesigner()
        {
            Logger.LogInfo("CRDesigner::CRDesigner()");
        }

        void ICRDesigner.EditReport(String reportFile,
                                    String DBServerName,
                                    String CompanyDBName,
                                    String DBUserName,
                                    String DBPassword,
                                    String DBDriver,
                                    bool UseTrusted,
                                    bool tlsEnabled)
        {
            Logger.LogInfo("CRDesigner::EditReport()");

            // With TLS enabled, the report file is opened as it is, without rewriting its
            // connection; in both cases the designer is then started on the file.
            if (!tlsEnabled)
            {
                crDesigner.
                    ChangeConnectionInfo(reportFile,
                                         DBServerName,
                                         CompanyDBName,
                                         DBUserName,
                                         DBPassword,
                                         DBDriver,
                                         UseTrusted,
                                         tlsEnabled);
            }
            crDesigner.CreateProcess(reportFile);
        }

        void ICRDesigner.SetEnvironment(String var,
                                        String str)
        {
            Logger.LogInfo("CRDesigner::SetEnvironment()");
            crDesigner.SetEnvironment(var, str);
        }
    }
}
