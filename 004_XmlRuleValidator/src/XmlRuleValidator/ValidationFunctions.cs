using System;
using System.Globalization;
using System.Linq;

namespace XmlRuleValidator
{
    /// <summary>
    /// The validator's extension functions that ValidationFunctionHelper declares; the prefix
    /// configuration (Configuration/AssemblyConfig.XML) binds them to the "sap" prefix. Member names
    /// are the signatures' FunctionName; the optional third operand is a second overload.
    /// </summary>
    public class ValidationFunctions
    {
        public double add(double a, double b) { return a + b; }
        public double add(double a, double b, double c) { return a + b + c; }
        public double subtract(double a, double b) { return a - b; }
        public double subtract(double a, double b, double c) { return a - b - c; }
        public double multiply(double a, double b) { return a * b; }
        public double multiply(double a, double b, double c) { return a * b * c; }
        public double divide(double a, double b) { return a / b; }
        public double divide(double a, double b, double c) { return a / b / c; }
        public double modulus(double a, double b) { return a % b; }
        public double modulus(double a, double b, double c) { return a % b % c; }

        /// <summary>
        /// Two values that both read as numbers compare as numbers, others by their exact text.
        /// </summary>
        public bool equal(object a, object b)
        {
            string sa = (string)new ChangeTypeConvertor<string>().Convert(a);
            string sb = (string)new ChangeTypeConvertor<string>().Convert(b);
            double da, db;
            if (double.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out da)
                && double.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out db))
            {
                return da == db;
            }
            return string.Equals(sa, sb, StringComparison.Ordinal);
        }

        public bool notequal(object a, object b) { return !equal(a, b); }
        public bool equalOrGreater(double a, double b) { return a >= b; }
        public bool equalOrLess(double a, double b) { return a <= b; }
        public bool greater(double a, double b) { return a > b; }
        public bool less(double a, double b) { return a < b; }
        public bool logicalAnd(bool a, bool b) { return a && b; }
        public bool logicalOr(bool a, params bool[] others) { return a || others.Any(x => x); }
        public bool not(bool a) { return !a; }
    }
}
