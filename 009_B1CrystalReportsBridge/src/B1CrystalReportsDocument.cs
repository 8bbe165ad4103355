using System;
using System.Collections.Generic;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// A report file with the company login that its data sources are pointed at.
    /// </summary>
    public class B1CrystalReportsDocument
    {
        private ReportDocument rptDoc = new ReportDocument();
        private DBLogonInfo logOnInfo = new DBLogonInfo();

        public ReportDocument RptDoc
        {
            get { return rptDoc; }
        }

        public void Load(String reportFile)
        {
            Logger.LogInfo("B1CrystalReportsDocument::Load({0})", reportFile);
            rptDoc.Load(reportFile);
        }

        public void SaveAs(String reportFile)
        {
            Logger.LogInfo("B1CrystalReportsDocument::SaveAs({0})", reportFile);
            rptDoc.SaveAs(reportFile);
        }

        public void SetLoginInfo(String dbServerName, String companyDBName, String dbUserName, String dbPassword,
                                 String dbDriver, bool useTrusted, bool tlsEnabled)
        {
            logOnInfo = new DBLogonInfo
            {
                dbServerName = dbServerName,
                dbCompanyName = companyDBName,
                dbUserName = dbUserName,
                dbPassword = dbPassword,
                dbDriver = dbDriver,
                bUseTrusted = useTrusted,
                tlsEnabled = tlsEnabled
            };
        }

        /// <summary>
        /// True when the database connections of the report (and, if asked, its subreports) are on more than one
        /// server and database; connections that take no login (XML, unknown) do not count.
        /// </summary>
        public bool IsMultiConnection(bool withSubreports)
        {
            IEnumerable<ReportDocument> docs = new[] { rptDoc };
            if (withSubreports)
            {
                docs = docs.Concat(rptDoc.Subreports);
            }
            int count = docs.SelectMany(d => d.DataSourceConnections)
                            .Where(c => Utilities.IsSupportedDBDataBase(B1CrystalReportsSource.GetTypeFromAttribute(c.Attributes)))
                            .Select(c => c.ServerName + "\n" + c.DatabaseName)
                            .Distinct().Count();
            Logger.LogInfo("B1CrystalReportsDocument::IsMultiConnection(), connections={0}", count);
            return count > 1;
        }

        /// <summary>
        /// Points the connections and tables of the report and, unless mainReportOnly, its subreports at the
        /// login given by SetLoginInfo.
        /// </summary>
        public void ApplyDataSource(bool runTime, bool mainReportOnly)
        {
            RptLoadTime loadTime = runTime ? RptLoadTime.RunTime : RptLoadTime.DesignTime;
            ApplyDataSource(rptDoc, loadTime);
            if (!mainReportOnly)
            {
                foreach (ReportDocument subreport in rptDoc.Subreports)
                {
                    ApplyDataSource(subreport, loadTime);
                }
            }
        }

        private void ApplyDataSource(ReportDocument doc, RptLoadTime loadTime)
        {
            if (doc.DataSourceConnections.Count == 0)
            {
                return;
            }
            IB1CrystalReportsSource source = new CRDBCrystalReportsSource();
            source.RptDoc = doc;
            source.OriginalConnInfo = doc.DataSourceConnections[0];
            for (int i = 0; i < doc.DataSourceConnections.Count; i++)
            {
                // The source only rewrites connections of its own kind; the tables are all rewritten below.
                if (B1CrystalReportsSource.GetTypeFromAttribute(doc.DataSourceConnections[i].Attributes) ==
                    source.GetSourceType())
                {
                    source.ConnectionIndex = i;
                    source.UpdateConnectionInfo(logOnInfo);
                }
            }
            source.UpdateTableLogonInfo(logOnInfo, loadTime);
        }
    }
}
