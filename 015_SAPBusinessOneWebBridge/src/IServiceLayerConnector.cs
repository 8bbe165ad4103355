namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// B1 Service Layer connector
    /// </summary>
    interface IServiceLayerConnector
    {
        /// <summary>
        /// login B1 Service Layer via SAML
        /// </summary>
        /// <param name="url"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="locale"></param>
        /// <param name="jsessionId"></param>
        /// <returns>cookie string of the session, empty on failure</returns>
        string Login(string url, string server, string database, string username, int locale, string jsessionId);
    }
}
