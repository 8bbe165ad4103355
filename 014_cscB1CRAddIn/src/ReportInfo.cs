using System.Collections.Generic;

namespace cscB1CRAddIn
{
    /// <summary>
    /// A report layout as the add-in knows it: code (null until saved), name, report type and the GUID in the
    /// report's subject.
    /// </summary>
    public class ReportInfo
    {
        public string code;
        public string name;
        public string type = Utilities.STR_REPORT_TYPE;
        public string guid;
    }

    /// <summary>
    /// The layouts of this session, by the GUID that each report file carries in its subject.
    /// </summary>
    public class ReportManager
    {
        private readonly Dictionary<string, ReportInfo> reports = new Dictionary<string, ReportInfo>();

        public ReportInfo getReportInfo(string guid)
        {
            ReportInfo info;
            return guid != null && reports.TryGetValue(guid, out info) ? info : null;
        }

        public void add(string guid, ReportInfo info)
        {
            reports[guid] = info;
        }

        public void clear()
        {
            reports.Clear();
        }
    }

    /// <summary>
    /// Permission values as the data API reports them for a user and a permission.
    /// </summary>
    public enum enumB1PermissionValue
    {
        Full = 1,
        ReadOnly = 2,
        None = 3
    }

    /// <summary>
    /// The database kind a report is designed for.
    /// </summary>
    public enum enumCRKind
    {
        UNKNOWN,
        FOR_SQL_SERVER,
        FOR_SAP_HANA
    }
}
