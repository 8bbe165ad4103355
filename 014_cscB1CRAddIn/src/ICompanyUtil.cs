using System.Collections.Generic;
using cscB1CRAddIn.CrystalReport;

namespace cscB1CRAddIn
{
    /// <summary>
    /// The company's report layouts, their language versions and the translations of their texts.
    /// </summary>
    public interface ICompanyUtil
    {
        void SetCompany(SAPbobsCOM.Company company);
        List<ReportInfo> GetReportList();
        string ExportReport(string reportCode);
        string ExportLangReport(string reportCode, string language);
        void RemoveLangReport(string reportCode, string language);
        LangReportStatus GetLangReportStatus(string reportCode, string language, out string updateTime);
        void UpdateLangReport(string reportCode, string language, string rptFilePath, bool bCreated, string reportName);
        void AddExtendedTranslation(string reportCode, ReportModel model, bool bNeedAdded);
        List<string> GetExtendedTranslation(string reportCode, ReportModel model);
    }

    /// <summary>
    /// The languages of the company, by full name.
    /// </summary>
    public interface ILanguageUtil
    {
        List<string> GetLanguageList();
        string FullNameToShortName(string fullName);
    }

    /// <summary>
    /// State of a language version: none, generated and untouched, or edited since.
    /// </summary>
    public enum LangReportStatus
    {
        NotGenerated,
        Generated,
        Edited
    }
}
