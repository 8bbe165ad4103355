// Stand-in for the Nancy web framework (no registry serves it here): only the URL encoding that the web bridge calls, handed on to the framework.
namespace Nancy.Helpers
{
    internal static class HttpUtility
    {
        public static string UrlEncode(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }
}

namespace Nancy.Security
{
}
