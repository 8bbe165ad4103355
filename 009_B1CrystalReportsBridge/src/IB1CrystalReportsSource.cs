using System;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// One data-source connection of a report (see B1CrystalReportsSource).
    /// </summary>
    interface IB1CrystalReportsSource
    {
        ReportDocument RptDoc { get; set; }
        int ConnectionIndex { get; set; }
        IConnectionInfo OriginalConnInfo { get; set; }
        B1CrystalReportsSourceType GetSourceType();
        void UpdateConnectionInfo(DBLogonInfo logOnInfo);
        void UpdateTableLogonInfo(DBLogonInfo logOnInfo, RptLoadTime loadTime);
    }
}
