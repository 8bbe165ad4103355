namespace SAP.BusinessOne.WebBridge
{
    /// <summary>
    /// Http helper
    /// </summary>
    interface IHttpHelper
    {
        /// <summary>
        /// Encode a global server request parameter list
        /// </summary>
        /// <param name="str">parameter list</param>
        /// <returns>encoded string</returns>
        string UrlEncode(string str);

        /// <summary>
        /// Decode a global server request parameter list
        /// </summary>
        /// <param name="str">encoded parameter list</param>
        /// <returns>original string</returns>
        string UrlDecode(string str);
    }
}
