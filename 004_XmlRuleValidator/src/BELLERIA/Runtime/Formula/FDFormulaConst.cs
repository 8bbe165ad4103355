/*
 * Declares the catalogue of rule-expression function names and the model used to describe a
 * function's signature. FunctionNames holds the name strings. FunctionParameter and
 * FunctionSignature describe a function's typed parameters, its return type and the name emitted
 * for it. ValidationFunctionHelper builds one static list of signatures for the validator's own
 * arithmetic, comparison and logical functions, answers lookups against it, and falls back to
 * EmbededFunctionHelper for names not in that list. XSLTNamespaces collects namespace URIs and
 * prefixes as constants. The signature list is filled once by the static constructor before the
 * first lookup and is shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace BELLERIA.Runtime.Formula
{
    /// <summary>
    /// These are static fields, not constants, so each value is read at run time and can be
    /// reassigned. Signature lookup compares against the strings, not the field names: the field
    /// equalOrGreater holds "equal-or-greater", because hyphens are not allowed in C# identifiers.
    /// </summary>
    public static class FunctionNames
    {
        #region function names
        /// <summary>
        /// These are the XPath core function names. String, True and False are capitalised only to
        /// avoid clashing with the C# keywords.
        /// </summary>
        public static string last = "last";
        public static string position = "position";
        public static string count = "count";
        public static string id = "id";
        public static string localName = "local-name";
        public static string namespaceUri = "namespace-uri";
        public static string name = "name";
        #region string functions names
        public static string String = "string";
        public static string concat = "concat";
        public static string startsWith = "starts-with";
        public static string contains = "contains";
        public static string substringBefore = "substring-before";
        public static string substringAfter = "substring-after";
        public static string substring = "substring";
        public static string stringLength = "string-length";
        public static string normalizeSpace = "normalize-space";
        public static string translate = "translate";
        #endregion
        #region boolean functions names
        public static string boolean = "boolean";
        public static string not = "not";
        public static string True = "true";
        public static string False = "false";
        public static string lang = "lang";
        #endregion
        #region number functions names
        public static string number = "number";
        public static string sum = "sum";
        public static string floor = "floor";
        public static string ceiling = "ceiling";
        public static string round = "round";
        public static string formatNumber = "format-number";
        #endregion

        /// <summary>
        /// Neither this name nor the XPath core names above, except not, get a signature in
        /// ValidationFunctionHelper's own list.
        /// </summary>
        public static string nodeConcat = "node-concat";

        #region validator extension functions names
        /// <summary>
        /// Each validator function named in this region gets a signature in
        /// ValidationFunctionHelper's static constructor, and so does not.
        /// </summary>
        public static string add = "add";
        public static string subtract = "subtract";
        public static string multiply = "multiply";
        public static string divide = "divide";
        public static string modulus = "modulus";
        public static string equal = "equal";
        public static string notEqual = "notequal";
        public static string equalOrGreater = "equal-or-greater";
        public static string equalOrLess = "equal-or-less";
        public static string greater = "greater";
        public static string less = "less";
        public static string logicalAnd = "logical-and";
        public static string logicalOr = "logical-or";
        #endregion

        /// <summary>
        /// The names from here on get no signature in the local list. GetBuiltInFunctionSignature
        /// can resolve them only through its EmbededFunctionHelper fallback.
        /// </summary>
        public static string sumIf = "sum-if";
        public static string countIf = "count-if";

        public static string replace = "replace";
        public static string int2ASCIIChar = "int2ASCIIChar";

        public static string padding = "padding";
        public static string align = "align";
        public static string paddingAlign = "padding-align";

        public static string formatDate = "format-date";
        public static string now = "now";
        public static string today = "today";
        public static string dateDiff = "date-diff";
        public static string dateAdd = "date-add";

        public static string isNumber = "is-number";
        public static string roundup = "roundup";
        public static string splitByLength = "split-by-length";
        public static string split = "split";
        public static string find = "find";

        public static string left = "left";
        public static string right = "right";

        public static string repeat = "repeat";

        public static string lower = "lower";
        public static string upper = "upper";
        public static string regexFind = "regex-find";
        public static string regexMatch = "regex-match";
        public static string regexReplace = "regex-replace";
        public static string regexSplit = "regex-split";
        public static string format = "format";

        #endregion
    }

    /// <summary>
    /// Describes one declared parameter: its XPath result type, whether it may be omitted, and
    /// whether it is flagged as a params-style parameter (IsVariant). Being a struct, it is copied
    /// by value into a signature's list.
    /// </summary>
    public struct FunctionParameter
    {
        private XPathResultType type;
        private bool bOptional;
        private bool bParams;
        /// <summary>
        /// When a constructor without a name is used, this defaults to the enum name of the type;
        /// for example, XPathResultType.Boolean gives "Boolean". This is the only member with a
        /// setter.
        /// </summary>
        string name;

        public XPathResultType Type
        {
            get { return type; }
        }

        public bool IsOptional
        {
            get { return bOptional; }
        }

        public bool IsVariant
        {
            get { return bParams; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The empty marker is a parameter whose type is Error. IsEmpty tests only the type, so any
        /// parameter built with XPathResultType.Error also reports empty.
        /// default(FunctionParameter) does not report empty, because Error is not the enum's zero
        /// value.
        /// </summary>
        public static FunctionParameter Empty
        {
            get
            {
                return new FunctionParameter( XPathResultType.Error );
            }
        }

        public bool IsEmpty
        {
            get { return type == XPathResultType.Error; }
        }

        /// <summary>
        /// Every constructor chains into the four-argument one. Optional and variadic default to
        /// false.
        /// </summary>
        public FunctionParameter( string n, XPathResultType t ) : this( n, t, false, false )
        { }

        public FunctionParameter( XPathResultType t ) : this( t, false, false )
        { }

        public FunctionParameter( XPathResultType t, bool _bOptional) : this( t, _bOptional, false)
        {}

        public FunctionParameter( XPathResultType t, bool _bOptional, bool _bParams) :this( Enum.GetName(typeof(XPathResultType), t), t, _bOptional, _bParams)
        {
           
        }

        public FunctionParameter(string n, XPathResultType t, bool _bOptional, bool _bParams)
        {
            name = n;
            type = t;
            bOptional = _bOptional;
            bParams = _bParams;
        }
    }

    /// <summary>
    /// Describes one function: its lookup name, return type, ordered parameter list, function kind,
    /// and the name to emit (FunctionName). FunctionName equals the lookup name unless the
    /// five-argument constructor supplies another, as when "equal-or-greater" is emitted as
    /// "equalOrGreater".
    /// </summary>
    public class FunctionSignature
    {
        private string name;
        private XPathResultType retType;
        /// <summary>
        /// Parameters returns this live list, so a signature is filled by adding to it after
        /// construction, as the static constructor does. The initial capacity of 3 covers the
        /// longest list registered here.
        /// </summary>
        private List<FunctionParameter> paras;
        /// <summary>
        /// This stays at the enum's default value when only the two-argument constructor is used.
        /// </summary>
        private FunctionType type;
        private string strExsltTargetNs;

        private string outputName;

        public FunctionType Type
        {
            get
            {
                return this.type;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public List<FunctionParameter> Parameters
        {
            get
            {
                return paras;
            }
        }

        public XPathResultType ReturnType
        {
            get
            {
                return retType;
            }
        }

        public string FunctionName
        {
            get
            {
                return outputName;
            }
        }

        public FunctionSignature( string strName, XPathResultType rt )
        {
            name = strName;
            outputName = strName; //dft
            retType = rt;
            paras = new List<FunctionParameter>( 3 );
        }

        public FunctionSignature( string strName, XPathResultType rt, FunctionType ft, string strNamespace ) : this( strName, rt )
        {
            this.type = ft;
            this.strExsltTargetNs = strNamespace;
        }

        public FunctionSignature(string strName, string strOutputName, XPathResultType rt, FunctionType ft, string strNamespace) : this( strName, rt, ft, strNamespace)
        {
            outputName = strOutputName;
        }
    }


    public class ValidationFunctionHelper
    {
        /// <summary>
        /// This list is filled once in the static constructor. Every lookup scans it linearly in
        /// registration order, so if two entries shared a name, the first would win.
        /// </summary>
        private static List<FunctionSignature> functions;

        static ValidationFunctionHelper()
        {
            functions = new List<FunctionSignature>();
            FunctionSignature fsi = null;

            // Each arithmetic function takes two required numbers plus an optional third, so both
            // add(1, 2) and add(1, 2, 3) fit the signature. Subtract, multiply, divide and modulus
            // repeat this shape.
            fsi = new FunctionSignature( FunctionNames.add , XPathResultType.Number, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number, true, false ) );
            functions.Add( fsi );


            fsi = new FunctionSignature( FunctionNames.subtract, XPathResultType.Number, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number, true, false ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.multiply, XPathResultType.Number, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number, true, false ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.divide, XPathResultType.Number, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number, true, false ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.modulus, XPathResultType.Number, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number, true, false ) );
            functions.Add( fsi );

            // equal and notequal accept arguments of any XPath type. The ordered comparisons below
            // declare number arguments only.
            fsi = new FunctionSignature( FunctionNames.equal, XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( System.Xml.XPath.XPathResultType.Any) );
            fsi.Parameters.Add( new FunctionParameter( System.Xml.XPath.XPathResultType.Any ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.notEqual, XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( System.Xml.XPath.XPathResultType.Any) );
            fsi.Parameters.Add( new FunctionParameter( System.Xml.XPath.XPathResultType.Any) );
            functions.Add( fsi );

            // Hyphenated names get an explicit camel-case output name. Names without hyphens keep
            // their lookup name as the output name.
            fsi = new FunctionSignature( FunctionNames.equalOrGreater, "equalOrGreater", XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.equalOrLess, "equalOrLess", XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.greater, XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.less, XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Number ) );
            functions.Add( fsi );

            fsi = new FunctionSignature( FunctionNames.logicalAnd, "logicalAnd", XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Boolean) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Boolean) );
            functions.Add( fsi );

            // logical-or declares one required boolean followed by one optional parameter flagged
            // variadic. logical-and declares exactly two booleans.
            fsi = new FunctionSignature( FunctionNames.logicalOr, "logicalOr", XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Boolean) );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Boolean, true, true) );
            functions.Add( fsi );


            fsi = new FunctionSignature( FunctionNames.not, XPathResultType.Boolean, FunctionType.EXTOBJ, String.Empty );
            fsi.Parameters.Add( new FunctionParameter( XPathResultType.Boolean ) );
            functions.Add( fsi );
        }

        /// <summary>
        /// Resolves a name in three steps: with a leading ~ stripped, then the name as given in the
        /// local list, then EmbededFunctionHelper. A null from the last step is returned as is. The
        /// name must not be null, because StartsWith is called on it first.
        /// </summary>
        public static FunctionSignature GetBuiltInFunctionSignature(string name)
        {
            FunctionSignature fi = null;

            //Validtor内置函数加了前缀 ~ , 此处先去掉~再查找真正的函数
            if (name.StartsWith("~"))
            {
                // The stripping recurses, so "~~add" ends at "add". If the stripped name is
                // unknown, the search continues with the original name, ~ included.
                fi = GetBuiltInFunctionSignature(name.Substring(1));
                if (fi != null)
                {
                    return fi;
                }
            }

            fi = functions.Find( delegate( FunctionSignature fs ) { return fs.Name == name; } );
            if( fi != null )
            {
                return fi;
            }

            fi = EmbededFunctionHelper.GetBuiltInFunctionSignature( name ); 

            return fi;
        }

        /// <summary>
        /// Performs a case-insensitive substring search over the local list only, not
        /// EmbededFunctionHelper. For example, "GREAT" returns the equal-or-greater and greater
        /// signatures, and an empty string returns all fourteen. The result is a new list holding
        /// the shared signature objects.
        /// </summary>
        public static List<FunctionSignature> SuggestFunctions(string name)
        {
            return functions.FindAll( delegate( FunctionSignature fs ) { return fs.Name.ToUpper().Contains( name.ToUpper() ); } );
        }
    }


    /// <summary>
    /// Namespace URIs and prefixes are kept together as constants. XSI and SchemaLocation are
    /// qualified attribute names rather than URIs.
    /// </summary>
    public class XSLTNamespaces
    {
        public const string XSLT1 = "http://www.w3.org/1999/XSL/Transform";

        public const string USER_PREFIX = "user";
        public const string USER = "urn:vendor-b1-efm-scripts";

        public const string MSXSL_PREFIX = "msxsl";
        public const string MSXSL = "urn:schemas-microsoft-com:xslt";

        public const string XALAN_PREFIX = "xalan";
        public const string XALAN = "http://xml.apache.org/xalan";

        public const string FDEXT_PREFIX = "sap";

        public const string XSI = "xmlns:xsi";
        public const string XSI_URL = "http://www.w3.org/2001/XMLSchema-instance";
        public const string SchemaLocation = "xsi:schemaLocation";
    }
}
