using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.XPath;

namespace XmlRuleValidator
{
    /// <summary>
    /// Key of a registered conversion: the XPath value's type and the parameter type it is turned into.
    /// </summary>
    public class TypeConvertor
    {
        public TypeConvertor(Type source, Type target)
        {
            Source = source;
            Target = target;
        }

        public Type Source { get; private set; }
        public Type Target { get; private set; }

        public override bool Equals(object obj)
        {
            TypeConvertor other = obj as TypeConvertor;
            return other != null && other.Source == Source && other.Target == Target;
        }

        public override int GetHashCode()
        {
            return Source.GetHashCode() ^ (Target.GetHashCode() * 31);
        }
    }

    public static class TypeConvertorCreator
    {
        /// <summary>
        /// A node-set arrives as one of several iterator classes; all are keyed as XPathNodeIterator.
        /// </summary>
        public static TypeConvertor Create(object value, Type target)
        {
            Type source = value is XPathNodeIterator ? typeof(XPathNodeIterator)
                : value is XPathNavigator ? typeof(XPathNavigator) : value.GetType();
            return new TypeConvertor(source, target);
        }
    }

    public interface IConvertor
    {
        object Convert(object value);
    }

    /// <summary>
    /// Converts an XPath value to T with the invariant culture; a node-set or node gives the string
    /// value of its first node, as XPath's string() does.
    /// </summary>
    public class ChangeTypeConvertor<T> : IConvertor
    {
        public object Convert(object value)
        {
            XPathNodeIterator nodes = value as XPathNodeIterator;
            if (nodes != null)
            {
                XPathNodeIterator clone = nodes.Clone();
                value = clone.MoveNext() ? clone.Current.Value : string.Empty;
            }
            else if (value is XPathNavigator)
            {
                value = ((XPathNavigator)value).Value;
            }
            return System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The conversions FunctionInvoker may apply: XPath strings, numbers, booleans and node-sets
    /// to the simple parameter types.
    /// </summary>
    public class ConvertorsDictionary
    {
        private static readonly ConvertorsDictionary instance = new ConvertorsDictionary();
        private readonly Dictionary<TypeConvertor, Type> dictionary = new Dictionary<TypeConvertor, Type>();

        private ConvertorsDictionary()
        {
            Type[] sources = { typeof(string), typeof(double), typeof(bool), typeof(XPathNodeIterator), typeof(XPathNavigator) };
            foreach (Type source in sources)
            {
                Add(source, typeof(string), typeof(ChangeTypeConvertor<string>));
                Add(source, typeof(double), typeof(ChangeTypeConvertor<double>));
                Add(source, typeof(decimal), typeof(ChangeTypeConvertor<decimal>));
                Add(source, typeof(int), typeof(ChangeTypeConvertor<int>));
                Add(source, typeof(long), typeof(ChangeTypeConvertor<long>));
                Add(source, typeof(bool), typeof(ChangeTypeConvertor<bool>));
            }
        }

        private void Add(Type source, Type target, Type convertor)
        {
            if (source != target)
            {
                dictionary[new TypeConvertor(source, target)] = convertor;
            }
        }

        public static ConvertorsDictionary Instance
        {
            get { return instance; }
        }

        public Dictionary<TypeConvertor, Type> Dictionary
        {
            get { return dictionary; }
        }
    }
}
