// Stand-in for the Nancy web framework (no registry serves it here): only the URL encoding that the web bridge calls, handed on to the framework.
namespace Nancy.Helpers
{
    public static class HttpUtility
    {
        public static string UrlEncode(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }
}

// The web bridge imports this namespace and uses none of its types; in an assembly of its own a namespace
// exists only through a type.
namespace Nancy.Security
{
    internal static class NamespaceAnchor { }
}
