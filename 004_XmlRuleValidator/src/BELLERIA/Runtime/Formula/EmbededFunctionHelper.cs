/*
 * Registers the signatures of the built-in XPath 1.0 and XSLT functions once, in a static list,
 * and answers lookups by exact name. The static constructor passes each function through Add. Add
 * turns a compact parameter code string into FunctionSignature parameters of FunctionType.XPATH.
 * GetBuiltInFunctionSignature then scans that list.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace BELLERIA.Runtime.Formula
{
    /// <summary>
    /// How a function is reached: a function of XPath/XSLT itself, or a member of an extension object.
    /// </summary>
    public enum FunctionType
    {
        XPATH,
        /// <summary>
        /// Add always registers XPATH, so no entry of this list carries EXTOBJ.
        /// </summary>
        EXTOBJ,
    }

    /// <summary>
    /// Signatures of the functions XPath 1.0 and XSLT bring with them, the second place
    /// ValidationFunctionHelper looks a name up in.
    /// </summary>
    public static class EmbededFunctionHelper
    {
        /// <summary>
        /// Only the static constructor fills this list. Lookups scan it in insertion order, so a
        /// duplicate name would resolve to its first entry.
        /// </summary>
        private static readonly List<FunctionSignature> functions = new List<FunctionSignature>();

        /// <summary>
        /// Runs once before the first member access, so the list is complete before any lookup.
        /// </summary>
        static EmbededFunctionHelper()
        {
            // Parameter codes: S string, N number, B boolean, X node-set, A any; "?" optional,
            // "*" optional and repeating.
            Add(FunctionNames.last, XPathResultType.Number, "");
            Add(FunctionNames.position, XPathResultType.Number, "");
            Add(FunctionNames.count, XPathResultType.Number, "X");
            Add(FunctionNames.id, XPathResultType.NodeSet, "A");
            Add(FunctionNames.localName, XPathResultType.String, "X?");
            Add(FunctionNames.namespaceUri, XPathResultType.String, "X?");
            Add(FunctionNames.name, XPathResultType.String, "X?");
            Add(FunctionNames.String, XPathResultType.String, "A?");
            // Two required strings and a third that is optional and may repeat, so concat takes
            // two or more arguments.
            Add(FunctionNames.concat, XPathResultType.String, "S S S*");
            Add(FunctionNames.startsWith, XPathResultType.Boolean, "S S");
            Add(FunctionNames.contains, XPathResultType.Boolean, "S S");
            Add(FunctionNames.substringBefore, XPathResultType.String, "S S");
            Add(FunctionNames.substringAfter, XPathResultType.String, "S S");
            Add(FunctionNames.substring, XPathResultType.String, "S N N?");
            Add(FunctionNames.stringLength, XPathResultType.Number, "S?");
            Add(FunctionNames.normalizeSpace, XPathResultType.String, "S?");
            Add(FunctionNames.translate, XPathResultType.String, "S S S");
            Add(FunctionNames.boolean, XPathResultType.Boolean, "A");
            Add(FunctionNames.not, XPathResultType.Boolean, "B");
            Add(FunctionNames.True, XPathResultType.Boolean, "");
            Add(FunctionNames.False, XPathResultType.Boolean, "");
            Add(FunctionNames.lang, XPathResultType.Boolean, "S");
            Add(FunctionNames.number, XPathResultType.Number, "A?");
            Add(FunctionNames.sum, XPathResultType.Number, "X");
            Add(FunctionNames.floor, XPathResultType.Number, "N");
            Add(FunctionNames.ceiling, XPathResultType.Number, "N");
            Add(FunctionNames.round, XPathResultType.Number, "N");
            Add(FunctionNames.formatNumber, XPathResultType.String, "N S S?");
        }

        private static void Add(string name, XPathResultType returnType, string parameters)
        {
            FunctionSignature fs = new FunctionSignature(name, returnType, FunctionType.XPATH, string.Empty);
            // Splitting with RemoveEmptyEntries makes an empty code string yield no parameters, as
            // for last, position, true and false.
            foreach (string p in parameters.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first letter picks the type; A, or any unknown letter, falls through to
                // Any.
                XPathResultType t = p[0] == 'S' ? XPathResultType.String : p[0] == 'N' ? XPathResultType.Number
                    : p[0] == 'B' ? XPathResultType.Boolean : p[0] == 'X' ? XPathResultType.NodeSet : XPathResultType.Any;
                // Any suffix makes the parameter optional, but only * also makes it repeating:
                // "X?" gives an optional, non-repeating NodeSet, and "S*" an optional, repeating
                // String.
                fs.Parameters.Add(new FunctionParameter(t, p.Length > 1, p.EndsWith("*")));
            }
            functions.Add(fs);
        }

        /// <summary>
        /// Exact, case-sensitive match; null when the name is unknown.
        /// </summary>
        public static FunctionSignature GetBuiltInFunctionSignature(string name)
        {
            return functions.Find(fs => fs.Name == name);
        }
    }
}
