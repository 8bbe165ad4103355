/*
 * Declares the IMCE connector and its error codes. Most operations return an int, and the
 * IMCEErrCode values are negative (-600, -601), separate from the B1i and XSE code values in this
 * namespace. Models are addressed by a long modelAbsEntry for deploy, delete, redeploy, upgrade
 * and CheckModelStatus. Long-running work can be polled through CheckTaskStatus, whose documented
 * results are 0 for failed or timeout, 1 for success and 2 for waiting. The remaining members
 * return raw strings for search, report and session queries, so callers parse those results
 * themselves.
 */
namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// B1A error code
    /// </summary>
    enum IMCEErrCode
    {
        /// <summary>
        /// server is not accessable
        /// </summary>
        IMCEServerDown = -600,

        /// <summary>
        /// no permission to access
        /// </summary>
        IMCENoAuthentication = -601,
    }

    /// <summary>
    /// IMCE Connector
    /// </summary>
    interface IIMCEConnector
    {
        /// <summary>
        /// login IMCE server
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="language">-1:default;0:CHN;1:ENG</param>
        /// <returns></returns>
        string LoginB1A(string url, string database, string username, string password, int language);

        /// <summary>
        /// login IMCE HANA server
        /// </summary>
        /// <param name="url"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="locale"></param>
        /// <param name="jsessionId"></param>
        /// <returns></returns>
        int LoginB1AH(string url, string server, string database, string username, string password, int locale, string jsessionId);

        /// <summary>
        /// deploy a package with packageCode
        /// </summary>
        /// <param name="packageCode"></param>
        void DeployPackage(string packageCode);
        /// <summary>
        /// Call B1A IMCE to add or deploy a HANA View Model.
        /// </summary>
        /// <param name="modelAbsEntry"></param>
        /// <param name="langCode"></param>
        /// <returns></returns>
        int DeployHanaModel(long modelAbsEntry, string langCode);

        /// <summary>
        /// call B1A IMCE to delete a HANA View Model
        /// </summary>
        /// <param name="modelAbsEntry"></param>
        /// <returns></returns>
        int DeleteHanaModel(long modelAbsEntry);

        /// <summary>
        /// Redeploy a HANA view, mainly used to follow up language changes in enterprise search.
        /// </summary>
        /// <param name="modelAbsEntry"></param>
        /// <param name="langCode"></param>
        /// <returns></returns>
        int RedeployHanaModel(long modelAbsEntry, string langCode);

        /// <summary>
        /// call B1A IMCE to upgrade a HANA View Model
        /// </summary>
        /// <param name="modelAbsEntry"></param>
        /// <returns></returns>
        int UpgradeHanaModel(long modelAbsEntry);

        /// <summary>
        /// Determine whether B1A is activated
        /// </summary>
        /// <param name="companyName"></param>
        /// <returns></returns>
        bool CheckB1AMigrated(string companyName);

        /// <summary>
        /// Determine whether taskId is completed
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns>0:failed or timeout; 1:success; 2:waiting</returns>
        int CheckTaskStatus(long taskId);
        /// <summary>
        /// For Asynchron call status checking
        /// Determaine whether modelAbsEntry is completed.
        /// </summary>
        /// <param name="modelAbsEntry"></param>
        /// <returns></returns>
        int CheckModelStatus(long modelAbsEntry);

        /// <summary>
        /// change language for activated models.
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        int ChangeLanguage(int locale);

        /// <summary>
        /// Get enabled company name list to enterprise search
        /// </summary>
        /// <returns></returns>
        string GetEnabledCompanyList();

        /// <summary>
        /// Get target schema package for enterprise search
        /// </summary>
        /// <returns></returns>
        string GetTargetSchemaPackage(string strURL, string strServer, string strSchema);

        /// <summary>
        /// Precheck whether the models of business objects are activated for Enterprise Search
        /// </summary>
        /// <returns></returns>
        bool EnterpriseSearchPrecheckBO();
        /// <summary>
        /// Request IMCE Servlet.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        string Request(string url);

        /// <summary>
        /// Call B1A to apply models changes to HANA Server Permission.
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        int ApplyModelPermission(string xmlContent);

        /// <summary>
        /// To fix 7373, need to re-apply model changes after synchronizing permission from HANA server.
        /// </summary>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        int SynchronizePermission(string schemaName);
        /// <summary>
        /// Returns the enterprise search templates as one string, with any structure inside it left
        /// to the caller to parse.
        /// </summary>
        string GetEnterpriseSearchTemplates();
        /// <summary>
        /// Takes the service URLs as a single serviceUrlList string rather than a collection, so
        /// the way several URLs are separated inside it is agreed between caller and
        /// implementation.
        /// </summary>
        string TestEnabledServices(string serviceUrlList);
        /// <summary>
        /// C# compiles optional defaults into each call site: RunIAReport("R1") is emitted as
        /// RunIAReport("R1", "1", ""), so changing these defaults does not affect callers that are
        /// already compiled.
        /// </summary>
        string RunIAReport(string reportID, string type = "1", string paramsValue="");
        /// <summary>
        /// Uses the same reportID key as RunIAReport and returns its result as a string.
        /// </summary>
        string GetReportParameters(string reportID);
        /// <summary>
        /// Returns the length as a string rather than an int, so callers must parse it before using
        /// it as a number.
        /// </summary>
        string GetDBUserLength();
        /// <summary>
        /// asc defaults to true, so callers that omit it pass true; reportID, viewName and
        /// attributeName together select what is requested.
        /// </summary>
        string GetParameterBackupValues(string reportID, string viewName, string attributeName,bool asc=true);
        /// <summary>
        /// To Fix SB7664 -- Let B1A remember the schemaName because the WebBridge will forget it nbecause of idle time.
        /// </summary>
        /// <returns></returns>
        string GetSessionIDWithB1AServer();
    }
}
