/*
 * Declares the B1i pack-and-deploy contract: Login takes a timeout and returns an int status,
 * while PackageInformation and PackageProperties take a url and return raw strings.
 */
namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// B1i pack and deploy connector
    /// </summary>
    interface IB1iPacConnector
    {
        /// <summary>
        /// login B1i server
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="locale"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        int Login(string url, string database, string username, string password, int locale, int timeout);

        /// <summary>
        /// get PackageInformation
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        string PackageInformation(string url);

        /// <summary>
        /// Unlike PackageInformation, it also takes a body string, so it is the only member here
        /// that carries request content.
        /// </summary>
        string PackageProperties(string url, string body);
    }
}
