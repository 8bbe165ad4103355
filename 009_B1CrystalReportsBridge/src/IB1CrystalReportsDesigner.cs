using System;

namespace B1CrystalReportsBridge
{
    interface IB1CrystalReportsDesigner
    {
        void CreateProcess(String arguments);
        void ChangeConnectionInfo(String reportFile, String dbServerName, String companyDBName, String dbUserName,
                                  String dbPassword, String dbDriver, bool useTrusted, bool tlsEnabled);
        void SetEnvironment(String var, String str);
    }
}
