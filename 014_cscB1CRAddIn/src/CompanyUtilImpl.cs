/*
 * Wraps a connected SAPbobsCOM Company in a single shared object. It lists report layouts, exports
 * and stores Crystal Report templates per language, and reads and writes a report's extended
 * translations. Callers get the object through Instance and must pass a connected Company to
 * SetCompany first, because every public operation except FullNameToShortName begins with
 * VerifyCompany, which throws NotLoggedOnException otherwise. Languages are passed around by full
 * name, and a lazily built table of the company's user languages maps them to the numeric codes
 * and short names that the services and file names need. Templates move as Base64 blobs between
 * temp .rpt files and tables keyed by DocCode and LangCode, while the metadata for each language
 * line goes through the report layouts service.
 */
namespace cscB1CRAddIn
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using SAPbobsCOM;
    using cscB1CRAddIn.CrystalReport;

    // Implementation class of ICompanyUtil
    public class CompanyUtilImpl : ICompanyUtil, ILanguageUtil
    {
        /// <summary>
        /// Created eagerly when the type is first used. Instance hands out only this object, so
        /// every caller shares the Company set by SetCompany and the cached language table.
        /// </summary>
        private static ICompanyUtil _instance = new CompanyUtilImpl();

        /// <summary>
        /// Written into an item line's ItemType for locked nodes and compared against it when
        /// reading back, so both directions must use this exact string; any other ItemType read
        /// back counts as unlocked.
        /// </summary>
        private const string ITEMTYPELOCKED = "Locked";
        private const string ITEMTYPENORMAL = "Normal";

        /// <summary>
        /// Stays null until SetCompany is called; VerifyCompany rejects a null or disconnected
        /// company.
        /// </summary>
        private Company _company;

        // list of supported languages used to convert between short and full names
        // Note: this list does not contain all the languages supported by SAP, but ones supported by B1
        private struct LanuageItem
        {
            /// <summary>
            /// Numeric language code used by the translation services and as the LangCode blob key;
            /// taken from the BoSuppLangs value that GetByKey found.
            /// </summary>
            public Int32 langCode;
            public string shortName;
            public string fullName;
        }

        /// <summary>
        /// Starts empty and is filled on the first read of SupportedLanguages. Once non-empty it is
        /// reused and not refreshed, even if SetCompany later switches to another company.
        /// </summary>
        private List<LanuageItem> _supportedLangList = new List<LanuageItem>();

        #region constructor

        // private cstor of the singleton class
        private CompanyUtilImpl()
        {
        }
        #endregion

        // implementation of the interface method 'SetCompany'
        #region ICompanyUtil methods

        public void SetCompany(Company company)
        {
            // Only stores the reference; no connection check happens here, so a disconnected
            // company is caught later by VerifyCompany.
            _company = company;
        }

        #endregion

        // implementation of the interface method 'GetLanguageList'
        public List<string> GetLanguageList()
        {
            // Checked before the lookup because building the language table on first use needs the
            // live company.
            VerifyCompany();

            List<string> fullNameList = new List<string>();

            // Order follows the BoSuppLangs values that the company actually defines.
            foreach (LanuageItem item in SupportedLanguages)
            {
                fullNameList.Add(item.fullName);
            }

            return fullNameList;
        }

        // implementation of the interface method 'GetReportList'
        public List<ReportInfo> GetReportList()
        {
            VerifyCompany();

            List<ReportInfo> reportList = new List<ReportInfo>();

            // Any failure in the service calls is swallowed, so the caller may get an empty or
            // partly filled list and cannot tell it apart from a company with no layouts.
            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ReportLayoutsService reportLayoutSrv = (ReportLayoutsService)companySrv.GetBusinessService(ServiceTypes.ReportLayoutsService);
                ReportParams reportLayoutParams = (ReportParams)reportLayoutSrv.GetDataInterface(ReportLayoutsServiceDataInterfaces.rlsdiReportParams);

                // Asks only for the layouts of report code "RCRI".
                reportLayoutParams.ReportCode = "RCRI";
                ReportLayoutsParams layouts = reportLayoutSrv.GetReportLayoutList(reportLayoutParams);

                int count = layouts.Count;
                for (int i = 0; i < count; i++)
                {
                    // Layouts in the legal-list category are left out; every other layout becomes
                    // a ReportInfo carrying its layout code and name.
                    if (layouts.Item(i).Category != ReportLayoutCategoryEnum.rlcLegalList)
                    {
                        ReportInfo report = new ReportInfo();

                        report.code = layouts.Item(i).LayoutCode;
                        report.name = layouts.Item(i).LayoutName;
                        reportList.Add(report);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return reportList;
        }

        // implementation of the interface method 'ExportReport'
        public string ExportReport(string reportCode)
        {
            VerifyCompany();

            // Path is temp folder + code + "{" + new GUID + "}.rpt", e.g. code ABC gives
            // ...ABC{guid}.rpt, so repeated exports of one code never overwrite each other.
            string tempFile = Utilities.GetTempFolder() + reportCode + "{" + System.Guid.NewGuid() + "}.rpt";
            // Errors are swallowed and the path is still returned, so the file may be missing or
            // incomplete when the caller receives it.
            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ReportLayoutsService reportLayoutSrv = (ReportLayoutsService)companySrv.GetBusinessService(ServiceTypes.ReportLayoutsService);
                ReportLayoutParams reportLayoutParams = (ReportLayoutParams)reportLayoutSrv.GetDataInterface(ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);

                reportLayoutParams.LayoutCode = reportCode;
                reportLayoutSrv.GetReportLayout(reportLayoutParams);

                // The template is read from field Template of table "RDOC", keyed on DocCode =
                // reportCode.
                BlobParams blobParam = (BlobParams)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlobParams);
                blobParam.Table = "RDOC";
                blobParam.Field = "Template";
                BlobTableKeySegment keySegment = blobParam.BlobTableKeySegments.Add();
                keySegment.Name = "DocCode";
                keySegment.Value = reportCode;

                Blob blob = (Blob)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlob);
                blob = companySrv.GetBlob(blobParam);

                // Blob content arrives as Base64 text; the decoded bytes become the .rpt file, and
                // FileMode.Create replaces any existing file of that name.
                byte[] buffer = Convert.FromBase64String(blob.Content);
                FileStream fs = new FileStream(tempFile, FileMode.Create);
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
            }
            catch (System.Exception)
            {
            }

            return tempFile;
        }

        /// <summary>
        /// Exports the template of one language variant of a layout to a new temp .rpt file and
        /// returns its path; like ExportReport, it swallows errors and returns the path anyway.
        /// </summary>
        public string ExportLangReport(string reportCode, string language)
        {
            VerifyCompany();

            // Same naming as ExportReport, plus "_" and the language's short name before .rpt; an
            // unknown language gives an empty short name, leaving only "_".
            string tempFile = Utilities.GetTempFolder() + reportCode + "{" + System.Guid.NewGuid() + "}_" + this.FullNameToShortName(language) + ".rpt";
            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                // Table "RDC1" holds one template per report and language, so the blob key needs
                // both a DocCode and a LangCode segment.
                BlobParams blobParam = (BlobParams)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlobParams);
                blobParam.Table = "RDC1";
                blobParam.Field = "Template";
                BlobTableKeySegment keySegment = blobParam.BlobTableKeySegments.Add();
                keySegment.Name = "DocCode";
                keySegment.Value = reportCode;

                // An unknown full name maps to 0, which then becomes the LangCode key value "0".
                Int32 langCode = this.FullNameToLangCode(language);
                keySegment = blobParam.BlobTableKeySegments.Add();
                keySegment.Name = "LangCode";
                keySegment.Value = langCode.ToString();

                Blob blob = (Blob)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlob);
                blob = companySrv.GetBlob(blobParam);

                byte[] buffer = Convert.FromBase64String(blob.Content);
                FileStream fs = new FileStream(tempFile, FileMode.Create);
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
            }
            catch (System.Exception)
            {
            }

            return tempFile;
        }

        /// <summary>
        /// Deletes one language's translation line from a layout and saves the layout through
        /// UpdateLanguageReport; failures are swallowed.
        /// </summary>
        public void RemoveLangReport(string reportCode, string language)
        {
            VerifyCompany();

            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ReportLayoutsService reportLayoutSrv = (ReportLayoutsService)companySrv.GetBusinessService(ServiceTypes.ReportLayoutsService);
                ReportLayoutParams reportLayoutParams = (ReportLayoutParams)reportLayoutSrv.GetDataInterface(ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);

                reportLayoutParams.LayoutCode = reportCode;

                Int32 langCode = FullNameToLangCode(language);

                ReportLayout reportLayout = reportLayoutSrv.GetReportLayout(reportLayoutParams);

                // Count is read once. The loop stops right after Remove because the removal shifts
                // the later lines and leaves count stale, so only the first matching line is
                // removed.
                int count = reportLayout.TranslationLines.Count;
                for (int i = 0; i < count; i++)
                {
                    if (reportLayout.TranslationLines.Item(i).LanguageCode == langCode)
                    {
                        reportLayout.TranslationLines.Remove(i);
                        break;
                    }
                }

                // Runs even when no line matched, saving the layout unchanged.
                reportLayoutSrv.UpdateLanguageReport(reportLayout);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reports whether a language variant exists and whether it changed after creation.
        /// updateTime receives date and time text only when a matching line is found; otherwise it
        /// is empty.
        /// </summary>
        public LangReportStatus GetLangReportStatus(string reportCode, string language, out string updateTime)
        {
            VerifyCompany();

            // Returned when no line matches or any call fails.
            LangReportStatus reportStatus = LangReportStatus.NotGenerated;

            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ReportLayoutsService reportLayoutSrv = (ReportLayoutsService)companySrv.GetBusinessService(ServiceTypes.ReportLayoutsService);
                ReportLayoutParams reportLayoutParams = (ReportLayoutParams)reportLayoutSrv.GetDataInterface(ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);

                reportLayoutParams.LayoutCode = reportCode;

                Int32 langCode = FullNameToLangCode(language);

                ReportLayout reportLayout = reportLayoutSrv.GetReportLayout(reportLayoutParams);

                int count = reportLayout.TranslationLines.Count;
                ReportLayout_TranslationLine translationLine = null;
                for (int i = 0; i < count; i++)
                {
                    if (reportLayout.TranslationLines.Item(i).LanguageCode == langCode)
                    {
                        translationLine = reportLayout.TranslationLines.Item(i);
                        break;
                    }
                }

                if (translationLine != null)
                {
                    System.DateTime dateUpdate = translationLine.UpdateDate;

                    String lastUpdateDate = dateUpdate.ToShortDateString();
                    Int32 lastUpdateTime = translationLine.UpdateTime;

                    // UpdateTime holds the time as an HHmmss integer. For 143507: hour =
                    // 143507/10000 = 14, minute = (143507-140000)/100 = 35, second =
                    // 143507-140000-3500 = 7.
                    Int32 hour = lastUpdateTime / 10000;
                    Int32 minute = (lastUpdateTime - hour * 10000) / 100;
                    Int32 second = lastUpdateTime - hour * 10000 - minute * 100;

                    // The date part uses the current culture's short date format, and the time
                    // parts are zero-padded, e.g. 14:35:07.
                    updateTime = string.Format("{0} {1:D2}:{2:D2}:{3:D2}", lastUpdateDate, hour, minute, second);

                    // to decide if the report has been modified
                    if (translationLine.UpdateDate == translationLine.CreateDate &&
                            Math.Abs(translationLine.UpdateTime - translationLine.CreateTime) < 10)
                    {
                        // Counts as untouched when the dates are equal and the two HHmmss integers
                        // are less than 10 apart, e.g. created 143507 and updated 143512
                        // (difference 5). UpdateLangReport with bCreated writes both stamps in the
                        // same call.
                        return LangReportStatus.Generated;
                    }
                    else
                    {
                        // Any later save moves UpdateDate or UpdateTime away from the creation
                        // stamps and is reported as Edited.
                        return LangReportStatus.Edited;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            updateTime = string.Empty;
            return reportStatus;
        }

        /// <summary>
        /// Saves the translation-line metadata for one language, then stores the .rpt file as its
        /// template. Unlike most methods here, errors reach the caller.
        /// </summary>
        public void UpdateLangReport(string reportCode, string language, string rptFilePath, bool bCreated, string reportName)
        {
            VerifyCompany();

            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ReportLayoutsService reportLayoutSrv = (ReportLayoutsService)companySrv.GetBusinessService(ServiceTypes.ReportLayoutsService);
                ReportLayoutParams reportLayoutParams = (ReportLayoutParams)reportLayoutSrv.GetDataInterface(ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);

                reportLayoutParams.LayoutCode = reportCode;

                Int32 langCode = FullNameToLangCode(language);

                ReportLayout reportLayout = reportLayoutSrv.GetReportLayout(reportLayoutParams);

                int count = reportLayout.TranslationLines.Count;
                ReportLayout_TranslationLine translationLine = null;
                for (int i = 0; i < count; i++)
                {
                    if (reportLayout.TranslationLines.Item(i).LanguageCode == langCode)
                    {
                        translationLine = reportLayout.TranslationLines.Item(i);
                        break;
                    }
                }

                // With bCreated, the language line is added when missing or reused when present,
                // and its name, create date and create time are set; an existing line gets its
                // creation stamps reset.
                if (bCreated)
                {
                    if (translationLine == null)
                    {
                        translationLine = reportLayout.TranslationLines.Add();
                        translationLine.LanguageCode = langCode;
                    }

                    translationLine.DocName = reportName;
                    translationLine.CreateDate = DateTime.Now;
                    // CreateTime uses the same HHmmss integer form that GetLangReportStatus
                    // splits, e.g. 14:35:07 becomes 143507.
                    translationLine.CreateTime = Convert.ToInt32(DateTime.Now.ToString("HHmmss"));
                }
                else // to avoid exception in the underlying C++ layer
                {
                    // Without bCreated, a missing line ends the call early, so neither the layout
                    // nor the template is written.
                    if (translationLine == null)
                    {
                        return;
                    }
                }

                // Update stamps are set on every save; with bCreated they come right after the
                // creation stamps taken above.
                translationLine.UpdateDate = DateTime.Now;
                translationLine.UpdateTime = Convert.ToInt32(DateTime.Now.ToString("HHmmss"));

                // The layout is saved before the template blob, so if the template write fails,
                // the metadata has already been updated.
                reportLayoutSrv.UpdateLanguageReport(reportLayout);

                // update report template in the table "RDC1"
                // Note: system doesn't support update it with reportLayoutSrv.UpdateReportLayout
                //       so we need file the blob by ourselves
                this.UpdateLangReportTemplate(reportCode, langCode, rptFilePath);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces a report's extended translation. Nothing happens without a model root;
        /// otherwise the stored translation is deleted first, and a new one built from the model's
        /// tree is added only when bNeedAdded is true, so false just clears it.
        /// </summary>
        public void AddExtendedTranslation(string reportCode, ReportModel model, bool bNeedAdded)
        {
            if (model == null || model.Root == null)
            {
                return;
            }

            VerifyCompany();

            try
            {
                CompanyService companySrv = _company.GetCompanyService();
                ExtendedTranslationsService extendTranSrv = (ExtendedTranslationsService)companySrv.GetBusinessService(ServiceTypes.ExtendedTranslationsService);

                // DeleteExtendedTranslation will rasie an exception if no item is found,
                // but this is harmless, just ignore the exception
                DeleteExtendedTranslation(extendTranSrv, reportCode);

                if (bNeedAdded)
                {
                    // CreateExtendedTranslation returns null on failure, in which case
                    // UpdateExtendTransaltionItems returns at once without adding item lines.
                    ExtendedTranslation iTran = CreateExtendedTranslation(extendTranSrv, reportCode);
                    this.UpdateExtendTransaltionItems(iTran, model.Root);

                    extendTranSrv.AddExtendedTranslation(iTran);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Loads the stored extended translation onto the model's nodes and returns the distinct
        /// full language names found. Returns null when there is no model or root, and an empty
        /// list when nothing is stored or a call fails.
        /// </summary>
        public List<string> GetExtendedTranslation(string reportCode, ReportModel model)
        {
            if (model == null || model.Root == null)
            {
                return null;
            }

            VerifyCompany();

            List<string> languageList = new List<string>();

            try
            {
                CompanyService companySrv = _company.GetCompanyService();

                ExtendedTranslationsService extendTranSrv = (ExtendedTranslationsService)companySrv.GetBusinessService(ServiceTypes.ExtendedTranslationsService);
                ExtendedTranslationParams extendTranParams = (ExtendedTranslationParams)extendTranSrv.GetDataInterface(ExtendedTranslationsServiceDataInterfaces.etsExtendedTranslationParams);

                extendTranParams.Category = TranslationCategoryEnum.asCRReport;
                extendTranParams.ID = reportCode;

                ExtendedTranslation iTran = extendTranSrv.GetExtendedTranslation(extendTranParams);

                int count = iTran.ExtendedTranslation_ItemLines.Count;
                for (int i = 0; i < count; i++)
                {
                    ExtendedTranslation_ItemLine item = iTran.ExtendedTranslation_ItemLines.Item(i);

                    // Items are matched back to nodes by the FullPath that
                    // UpdateExtendTransaltionItems wrote; paths with no node in the current model
                    // are skipped.
                    ReportNode node = model.GetNodeByFullPath(item.ItemCode);
                    if (node != null)
                    {
                        // A Locked item was written without result lines, so it only sets the
                        // flag; for any other item, every result line is added to the node.
                        if (item.ItemType == ITEMTYPELOCKED)
                        {
                            node.IsLocked = true;
                        }
                        else
                        {
                            node.IsLocked = false;

                            int trsnCount = item.ExtendedTranslation_ResultLines.Count;
                            for (int j = 0; j < trsnCount; j++)
                            {
                                ExtendedTranslation_ResultLine transItem = item.ExtendedTranslation_ResultLines.Item(j);

                                // A code missing from the supported table yields an empty name,
                                // which is then used as a language key and listed like any other.
                                string fullName = this.LangCodeToFullName(transItem.LanguageCode);
                                if (!languageList.Contains(fullName))
                                {
                                    languageList.Add(fullName);
                                }

                                node.AddTranslation(fullName, transItem.TranslatedText, true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return languageList;
        }

        #region Private methods
        /// <summary>
        /// Linear, case-sensitive search of the supported table; returns an empty string when no
        /// full name matches.
        /// </summary>
        public string FullNameToShortName(string fullName)
        {
            foreach (LanuageItem item in SupportedLanguages)
            {
                if (item.fullName == fullName)
                {
                    return item.shortName;
                }
            }

            return string.Empty;
        }

        // public member
        public static ICompanyUtil Instance
        {
            // Only access point to the shared object, typed as the interface.
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// First read, or any read while the list is empty, queries the company; if the company
        /// defines none of the languages, the query runs again on every read.
        /// </summary>
        private List<LanuageItem> SupportedLanguages
        {
            get
            {
                if (_supportedLangList == null ||
                    _supportedLangList.Count <= 0)
                {
                    this.GetSupportedLanguages();
                }

                return _supportedLangList;
            }
        }

        private void VerifyCompany()
        {
            // Connected is checked on every call, so a company that logged off after SetCompany
            // also fails.
            if (_company == null || !_company.Connected)
            {
                throw (new NotLoggedOnException());
            }
        }

        /// <summary>
        /// Reverse of FullNameToLangCode; returns an empty string for an unknown code.
        /// </summary>
        private string LangCodeToFullName(Int32 langCode)
        {
            foreach (LanuageItem item in SupportedLanguages)
            {
                if (item.langCode == langCode)
                {
                    return item.fullName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when the name is not in the table, and callers pass that 0 on as a language
        /// code.
        /// </summary>
        private Int32 FullNameToLangCode(string fullName)
        {
            foreach (LanuageItem item in SupportedLanguages)
            {
                if (item.fullName == fullName)
                {
                    return item.langCode;
                }
            }

            return 0;
        }

        /// <summary>
        /// Rebuilds the table from scratch: for each BoSuppLangs value, a UserLanguages object is
        /// fetched by that numeric key, and when found its full and short names are kept under that
        /// code.
        /// </summary>
        private void GetSupportedLanguages()
        {
            VerifyCompany();

            if (_supportedLangList == null)
            {
                _supportedLangList = new List<LanuageItem>();
            }
            else
            {
                _supportedLangList.Clear();
            }

            // Note: this enumeration is not equivalent to the system supported languages, 
            // but languages which B1 metadata supports
            Array supLangs = Enum.GetValues(typeof(BoSuppLangs));

            // Each enum value is unboxed to its Int32 code, which is the key that GetByKey takes.
            foreach (Int32 c in supLangs)
            {
                // A fresh business object is requested on each pass; values the company does not
                // define make GetByKey return false and are skipped.
                UserLanguages langObj = _company.GetBusinessObject(BoObjectTypes.oUserLanguages) as UserLanguages;

                bool bFound = langObj.GetByKey(c);

                if (bFound)
                {
                    LanuageItem item = new LanuageItem();
                    item.fullName = langObj.LanguageFullName;
                    item.shortName = langObj.LanguageShortName;
                    item.langCode = c;

                    _supportedLangList.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the stored translation for the report. Its own catch absorbs any error,
        /// including the one raised when nothing is stored, so callers can run it unconditionally.
        /// </summary>
        private void DeleteExtendedTranslation(ExtendedTranslationsService extendTranService, string reportCode)
        {
            try
            {
                ExtendedTranslationParams param = (ExtendedTranslationParams)extendTranService.GetDataInterface(ExtendedTranslationsServiceDataInterfaces.etsExtendedTranslationParams);

                param.Category = TranslationCategoryEnum.asCRReport;
                param.ID = reportCode;

                extendTranService.DeleteExtendedTranslation(param);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds an unsaved, empty translation with category asCRReport, ID reportCode and an
        /// empty SecondaryID; returns null if any of these steps throws.
        /// </summary>
        private ExtendedTranslation CreateExtendedTranslation(ExtendedTranslationsService extendTranService, string reportCode)
        {
            try
            {
                ExtendedTranslation iTran = (ExtendedTranslation)extendTranService.GetDataInterface(ExtendedTranslationsServiceDataInterfaces.etsExtendedTranslation);

                iTran.Category = TranslationCategoryEnum.asCRReport;
                iTran.ID = reportCode;
                iTran.SecondaryID = "";

                return iTran;
            }
            catch (System.Exception e)
            {
                string errMsg = e.Message;
            }

            return null;
        }

        private string GetItemTypeOfNode(ReportNode node)
        {
            if (node.IsLocked)
            {
                return ITEMTYPELOCKED;
            }
            else
            {
                return ITEMTYPENORMAL;
            }
        }

        /// <summary>
        /// Depth-first walk: inner nodes only recurse into their children, and each leaf with a
        /// translation adds one item line keyed by its FullPath, so GetExtendedTranslation can find
        /// it again.
        /// </summary>
        private void UpdateExtendTransaltionItems(ExtendedTranslation iTran, ReportNode node)
        {
            if (iTran == null)
            {
                return;
            }

            if (!node.Leaf)
            {
                if (node.HasChild())
                {
                    foreach (ReportNode child in node.ChildNodes)
                    {
                        UpdateExtendTransaltionItems(iTran, child);
                    }
                }

                return;
            }

            if (!node.HasTranslation())
            {
                return;
            }

            ExtendedTranslation_ResultLine resLine;
            ExtendedTranslation_ItemLine itemLine;
            // A failure while adding this leaf's lines is absorbed, so the walk continues with the
            // next node, and lines added before the failure stay in iTran.
            try
            {
                itemLine = iTran.ExtendedTranslation_ItemLines.Add();

                itemLine.ItemCode = node.FullPath;
                itemLine.ItemType = this.GetItemTypeOfNode(node);
                itemLine.SourceText = node.Text;

                // Locked leaves keep an item line with type Locked and their source text but get
                // no result lines; other leaves get one result line per language key.
                if (!node.IsLocked)
                {
                    foreach (string key in node.Translation.Keys)
                    {
                        resLine = itemLine.ExtendedTranslation_ResultLines.Add();
                        // Keys are full language names; a name missing from the table is stored
                        // with code 0.
                        resLine.LanguageCode = this.FullNameToLangCode(key);
                        resLine.TranslatedText = node.GetTranslation(key);
                    }
                }
            }
            catch (Exception e)
            {
                string errMsg = e.Message;
            }
        }

        /// <summary>
        /// Writes the file's bytes as Base64 into field Template of "RDC1" for the DocCode and
        /// LangCode pair; every error, including a missing file, is passed to the caller.
        /// </summary>
        private void UpdateLangReportTemplate(string reportCode, int langCode, string rptFilePath)
        {
            VerifyCompany();

            try
            {
                CompanyService companySrv = (CompanyService)_company.GetCompanyService();

                BlobParams blobParam = (BlobParams)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlobParams);
                blobParam.Table = "RDC1";
                blobParam.Field = "Template";
                BlobTableKeySegment keySegment = blobParam.BlobTableKeySegments.Add();
                keySegment.Name = "DocCode";
                keySegment.Value = reportCode;

                keySegment = blobParam.BlobTableKeySegments.Add();
                keySegment.Name = "LangCode";
                keySegment.Value = langCode.ToString();

                Blob blob = (Blob)companySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlob);

                FileStream fs = new FileStream(rptFilePath, FileMode.Open, FileAccess.Read);
                // The whole file is read into one buffer sized by its length.
                int iLen = (int)fs.Length;
                byte[] buffer = new byte[iLen];   //iLen is 'int' type
                fs.Read(buffer, 0, iLen);
                fs.Close();

                // SetBlob takes the content as Base64 text, the same form that ExportLangReport
                // decodes.
                string strBase64 = Convert.ToBase64String(buffer, 0, iLen);
                blob.Content = strBase64;

                try
                {
                    // Any SetBlob failure is passed on, so the caller learns that the template
                    // was not stored.
                    companySrv.SetBlob(blobParam, blob);
                }
                catch (System.Exception e)
                {
                    string errMsg = e.Message;
                    throw;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
