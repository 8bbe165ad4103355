using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using BELLERIA.Runtime.Formula;

namespace XmlRuleValidator
{
    /// <summary>
    /// A prefixed function of a rule expression: the name is mapped to its member name through
    /// ValidationFunctionHelper, then the class configured for the prefix is invoked.
    /// </summary>
    internal class ValidationXsltContextFunction : IXsltContextFunction
    {
        private readonly string prefix;
        private readonly string name;
        private readonly int minArgs;
        private readonly int maxArgs;
        private readonly XPathResultType[] argTypes;
        private readonly XPathResultType returnType;

        public ValidationXsltContextFunction(string prefix, string name, int minArgs, int maxArgs, XPathResultType[] argTypes, XPathResultType returnType)
        {
            this.prefix = prefix;
            this.name = name;
            this.minArgs = minArgs;
            this.maxArgs = maxArgs;
            this.argTypes = argTypes;
            this.returnType = returnType;
        }

        public int Minargs { get { return minArgs; } }
        public int Maxargs { get { return maxArgs; } }
        public XPathResultType[] ArgTypes { get { return argTypes; } }
        public XPathResultType ReturnType { get { return returnType; } }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            FunctionSignature signature = ValidationFunctionHelper.GetBuiltInFunctionSignature(name);
            string functionName = signature != null ? signature.FunctionName : name;
            object result = FunctionCreator.Create(functionName, prefix).Invoke(args);
            // XPath knows only string, number, boolean and node-set values.
            if (result is int || result is long || result is decimal || result is float)
            {
                return Convert.ToDouble(result, System.Globalization.CultureInfo.InvariantCulture);
            }
            return result;
        }
    }

    /// <summary>
    /// Rule expressions bind no variables; any variable reads as the empty string.
    /// </summary>
    internal class ValidationXsltContextVariable : IXsltContextVariable
    {
        public bool IsLocal { get { return false; } }
        public bool IsParam { get { return false; } }
        public XPathResultType VariableType { get { return XPathResultType.String; } }

        public object Evaluate(XsltContext xsltContext)
        {
            return string.Empty;
        }
    }
}
