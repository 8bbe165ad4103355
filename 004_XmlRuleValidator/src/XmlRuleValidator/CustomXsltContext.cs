/*
 * Supplies the XsltContext for XPath evaluation, answering every function and variable reference
 * in an expression with a validator object. Internals are exposed to the Tests assembly.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace XmlRuleValidator
{
    internal class CustomXsltContext : XsltContext
    {
        public CustomXsltContext()
        {
        }

        public CustomXsltContext( NameTable nameTable )
            : base( nameTable )
        {
        }

        public override int CompareDocument( string baseUri, string nextbaseUri )
        {
            return 0;
        }

        public override bool PreserveWhitespace( XPathNavigator node )
        {
            return true;
        }

        public override IXsltContextFunction ResolveFunction( string prefix, string name, System.Xml.XPath.XPathResultType[] argTypes )
        {
            // Every function, whatever its prefix or name, resolves to a
            // ValidationXsltContextFunction that allows 0 to int.MaxValue arguments and declares a
            // string result. The context itself therefore rejects no function name or argument
            // count.
            return new ValidationXsltContextFunction(prefix, name, 0, int.MaxValue, argTypes, System.Xml.XPath.XPathResultType.String);
        }

        public override IXsltContextVariable ResolveVariable( string prefix, string name )
        {
            // Each variable reference gets a new ValidationXsltContextVariable. The prefix and
            // name are not passed on.
            return new ValidationXsltContextVariable();
        }

        public override bool Whitespace
        {
            get { return true;}
        }
    }
}
