/*
 * Declares the XSE connector: Login takes both database and B1 credentials and returns an int,
 * which fits the negative XSEngineCode values.
 */
namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// XSE connector
    /// </summary>
    interface IXSEngineConnector
    {
        /// <summary>
        /// Login XSE
        /// </summary>
        /// <param name="host"></param>
        /// <param name="tenant"></param>
        /// <param name="hdbuser"></param>
        /// <param name="hdbpwd"></param>
        /// <param name="b1user"></param>
        /// <param name="b1pwd"></param>
        /// <returns></returns>
        int Login(string host, string tenant, string hdbuser, string hdbpwd, string b1user, string b1pwd);

        /// <summary>
        /// Takes no arguments, unlike GetXAppList in IB1ExtensionConnector.
        /// </summary>
        string GetXAppList();
    }
}
