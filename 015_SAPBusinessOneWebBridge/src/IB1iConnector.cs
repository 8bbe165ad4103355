namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// B1i error code
    /// </summary>
    enum B1iErrCode
    {
        /// <summary>
        /// server is not accessable
        /// </summary>
        B1iServerDown = -500,

        /// <summary>
        /// no permission to access
        /// </summary>
        B1iNoAuthentication = -401,

        /// <summary>
        /// password is wrong
        /// </summary>
        B1iPasswordWrong = -402,
    }

    /// <summary>
    /// B1i connector
    /// </summary>
    interface IB1iConnector
    {
        /// <summary>
        /// login B1i server
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="locale"></param>
        /// <param name="jsessionId"></param>
        /// <returns></returns>
        int Login(string url, string database, string username, string password, int locale, string jsessionId, int timeout);

        /// <summary>
        /// deploy an Integration App
        /// </summary>
        /// <param name="packageCode"></param>
        void DeployPackage(string packageCode);
    }
}
