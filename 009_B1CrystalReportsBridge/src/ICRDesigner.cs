using System;
using System.Runtime.InteropServices;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// What the client calls on CRDesigner: set the designer's environment, then edit a report file.
    /// </summary>
    [ComVisible(true)]
    public interface ICRDesigner
    {
        void EditReport(String reportFile, String DBServerName, String CompanyDBName, String DBUserName,
                        String DBPassword, String DBDriver, bool UseTrusted, bool tlsEnabled);
        void SetEnvironment(String var, String str);
    }
}
