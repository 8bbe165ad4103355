using System;

namespace B1CrystalReportsBridge
{
    /// <summary>Kind of a report connection, from its attributes.</summary>
    enum B1CrystalReportsSourceType
    {
        B1CR_CRDB,
        B1CR_OLEDB,
        B1CR_ODBC,
        B1CR_IMCE,
        B1CR_XML,
        B1CR_Others
    }

    /// <summary>Whether a report is loaded to be edited in the designer or to be run.</summary>
    enum RptLoadTime
    {
        DesignTime,
        RunTime
    }

    public enum ViewerStyle
    {
        Standard,
        ReportViewer
    }

    /// <summary>The company database login that a report's connections are pointed at.</summary>
    class DBLogonInfo
    {
        public String dbServerName;
        public String dbCompanyName;
        public String dbUserName;
        public String dbPassword;
        public String dbDriver;
        public bool bUseTrusted;
        public bool tlsEnabled;
    }
}
