/*
 * Post builds one HttpWebRequest from its arguments, sends the body as UTF-8 and hands the
 * response to Read, which copies the status, cookies, headers and body into an HttpResult. Error
 * statuses reach callers as results, not exceptions: a WebException that carries a response is
 * read like a success, and one without a response becomes status 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SAP.BusinessOne.WebBridge.Utils
{
    /// <summary>
    /// answer of an HTTP request: status, cookies and headers (name to value) and body
    /// </summary>
    class HttpResult
    {
        public HttpStatusCode Status { get; set; }
        /// <summary>
        /// Created as a Dictionary&lt;string, object&gt;; Read casts it to IDictionary to fill it,
        /// so a value set from outside must implement that interface.
        /// </summary>
        public object Cookies { get; set; } = new Dictionary<string, object>();
        public object Headers { get; set; } = new Dictionary<string, object>();
        public string Body { get; set; }

        public override string ToString()
        {
            // A 404 with body "x" prints "404 (NotFound) x"; status 0 has no HttpStatusCode name,
            // so it prints "0 (0)" followed by the error message.
            return string.Format("{0} ({1}) {2}", (int)Status, Status, Body);
        }
    }

    /// <summary>
    /// plain HTTP client of the connectors
    /// </summary>
    static class HttpBot
    {
        /// <summary>
        /// POST body to url with the given headers and cookies; userName/password, when given, are sent as credentials.
        /// timeout in seconds. A request that reaches no server gets status 0 with the error as body.
        /// </summary>
        public static HttpResult Post(string url, string body, string contentType, IDictionary<string, object> headers, IDictionary<string, object> cookies,
            string userName, string password, string accept, int timeout, bool allowAutoRedirect)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            if (accept != null) request.Accept = accept;
            // Seconds to milliseconds, so 100 becomes 100000; a timeout raises a WebException with
            // no response, which ends as status 0.
            request.Timeout = timeout * 1000;
            request.AllowAutoRedirect = allowAutoRedirect;
            // password is used only together with userName, and a null userName sends no
            // credentials.
            if (userName != null) request.Credentials = new NetworkCredential(userName, password);
            if (headers != null)
                foreach (var h in headers)
                    request.Headers[h.Key] = Convert.ToString(h.Value);
            // A container is always attached, even when no cookies are given, so that
            // response.Cookies gets filled for Read.
            request.CookieContainer = new CookieContainer();
            if (cookies != null)
                foreach (var c in cookies)
                    request.CookieContainer.Add(request.RequestUri, new Cookie(c.Key, Convert.ToString(c.Value)));
            try
            {
                // A null body still sends ContentLength 0, and no request stream is opened.
                var data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                if (data.Length > 0)
                    using (var s = request.GetRequestStream())
                        s.Write(data, 0, data.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                    return Read(response);
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)e.Response)
                    return Read(response);
            }
            catch (WebException e)
            {
                // Only WebExceptions are caught, and an invalid URL already throws in
                // WebRequest.Create before the try.
                return new HttpResult { Status = 0, Body = e.Message };
            }
        }

        private static HttpResult Read(HttpWebResponse response)
        {
            var result = new HttpResult { Status = response.StatusCode };
            var cookies = (IDictionary<string, object>)result.Cookies;
            foreach (Cookie c in response.Cookies)
                cookies[c.Name] = c.Value;
            var headers = (IDictionary<string, object>)result.Headers;
            foreach (string name in response.Headers.AllKeys)
                headers[name] = response.Headers[name];
            // The body is always decoded as UTF-8, whatever charset the response declares.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                result.Body = reader.ReadToEnd();
            return result;
        }
    }
}
