namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// connector for B1 extension
    /// </summary>
    interface IB1ExtensionConnector
    {
        /// <summary>
        /// Pass in the SLD address to get the Xapps which needs fioriId.
        /// </summary>
        /// <param name="sldAddr"></param>
        /// <param name="database"></param>
        /// <param name="jsessionId"></param>
        /// <returns></returns>
        string GetXAppList(string sldAddr, string database, string jsessionId);
    }
}
