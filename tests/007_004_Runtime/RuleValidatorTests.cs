/*
 * Checks the rule validator at three levels: loading a rule file through DOMSchemaLoader into a
 * Rule of patterns, matches and asserts; evaluating XPath expressions whose sap-prefixed functions
 * resolve through a CustomXsltContext; and calling FunctionCreator and ValidationFunctionHelper
 * directly. Every load pairs the rule text with the VersionConfig resource embedded in the
 * validator's assembly, which decides the versions accepted. Each test builds its own inputs, so
 * the tests share no state.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BELLERIA.Runtime.Formula;
using XmlRuleValidator;
using Assert = Xunit.Assert;
using Match = XmlRuleValidator.Match;
using Xunit;

namespace Tests.Runtime
{
    public class RuleValidatorTests
    {
        /// <summary>
        /// A minimal rule file: one group, one constraints element with context /Invoice, one
        /// namespace binding sap to urn:rules and one constraint. The refusal test makes its bad
        /// inputs from this text by string replacement, so the fragments severity='1',
        /// name='positive' and version='1.0' must stay spelled exactly as here.
        /// </summary>
        private const string RuleFile =
            "<validation version='1.0'>" +
            "<group name='Totals'><constraints context='/Invoice'>" +
            "<namespace prefix='sap' value='urn:rules' />" +
            "<constraint expression='sap:greater(Total, 0)' name='positive' message='Total must be positive' severity='1' uid='U1' />" +
            "</constraints></group></validation>";

        private static Stream Text(string s)
        {
            // UTF-8 bytes in a new MemoryStream, positioned at its start, so the loader reads the
            // text as a stream.
            return new MemoryStream(Encoding.UTF8.GetBytes(s));
        }

        private static Rule Load(string rule)
        {
            // The version configuration is a manifest resource of the assembly that defines
            // DOMSchemaLoader; the using disposes that stream as soon as CreateSchema returns, so
            // the loader has to read it before returning.
            using (Stream versions = typeof(DOMSchemaLoader).Assembly.GetManifestResourceStream("XmlRuleValidator.Configuration.VersionConfig.XML"))
            {
                return new DOMSchemaLoader().CreateSchema(Text(rule), versions);
            }
        }

        [Fact]
        public void RuleFileLoadsIntoPatternsMatchesAndAsserts()
        {
            Rule rule = Load(RuleFile);

            Assert.Equal("1.0", rule.Version);
            // The group becomes a pattern and the constraints element a Match; the nested
            // Assert.Single calls require exactly one of each.
            Match match = Assert.Single(Assert.Single(rule.Patterns).Rules);
            Assert.Equal("/Invoice", match.Context);
            Assert.Equal("urn:rules", Assert.Single(match.Namespaces).Value);
            // Fully qualified because Assert is aliased to the xUnit class; the expression
            // attribute lands in Test and severity is parsed to the int 1.
            XmlRuleValidator.Assert constraint = Assert.Single(match.Asserts);
            Assert.Equal("sap:greater(Total, 0)", constraint.Test);
            Assert.Equal(1, constraint.Severity);
            Assert.Equal("U1", constraint.Uid);
            // No translation key attribute is given, so TranslationKey stays null rather than
            // empty.
            Assert.Null(constraint.TranslationKey);
        }

        [Fact]
        public void RuleFileThatFailsItsSchemaOrVersionIsRefused()
        {
            // A non-numeric severity and a constraint without its name attribute both fail;
            // ThrowsAny accepts any ValidatorException subtype, so the exact type is not pinned
            // for these two.
            Assert.ThrowsAny<ValidatorException>(() => Load(RuleFile.Replace("severity='1'", "severity='high'")));
            Assert.ThrowsAny<ValidatorException>(() => Load(RuleFile.Replace(" name='positive'", "")));
            // An unknown version value and a root element other than validation are refused with
            // exactly InvalidContentException.
            Assert.Throws<InvalidContentException>(() => Load(RuleFile.Replace("version='1.0'", "version='9.9'")));
            Assert.Throws<InvalidContentException>(() => Load("<rules version='1.0' />"));
        }

        [Fact]
        public void AssertExpressionCallsExtensionFunctionsThroughTheContext()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Invoice><Total>12.5</Total><Tax>2.5</Tax></Invoice>");
            // The navigator sits on the Invoice element, so relative paths such as Total and Tax
            // resolve against its children.
            XPathNavigator nav = doc.CreateNavigator().SelectSingleNode("/Invoice");
            // The expressions reach the extension functions only through this context, with sap
            // bound to urn:rules as in the rule file.
            CustomXsltContext context = new CustomXsltContext(new NameTable());
            context.AddNamespace("sap", "urn:rules");

            // Results come back as XPath booleans or numbers and are turned into strings, hence
            // True and 15.
            Assert.Equal("True", Evaluate(nav, "sap:greater(Total, 0)", context));
            // add sums its node-set arguments, 12.5 + 2.5 = 15; the optional third argument is
            // added too, 15 + 1 = 16.
            Assert.Equal("15", Evaluate(nav, "sap:add(Total, Tax)", context));
            Assert.Equal("16", Evaluate(nav, "sap:add(Total, Tax, 1)", context));
            Assert.Equal("True", Evaluate(nav, "sap:equal-or-greater(Total, 12.5)", context));
            // logical-or takes more than two arguments; only the third, Tax = 2.5, is true.
            Assert.Equal("True", Evaluate(nav, "sap:logical-or(false(), false(), Tax = 2.5)", context));
            // Comparing the number 12.5 with the string 'x' gives False rather than an error.
            Assert.Equal("False", Evaluate(nav, "sap:equal(Total, 'x')", context));
        }

        private static string Evaluate(XPathNavigator nav, string expression, CustomXsltContext context)
        {
            // The context has to be attached to the compiled expression before Evaluate, since
            // that is where the sap prefix and its functions are resolved.
            XPathExpression expr = XPathExpression.Compile(expression);
            expr.SetContext(context);
            // The invariant culture keeps numbers such as 12.5 written with a decimal point on any
            // machine.
            return System.Convert.ToString(nav.Evaluate(expr), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void InvokeReportsUnknownPrefixWrongArityAndUnknownFunction()
        {
            // Create takes the function name and the prefix; Invoke converts the string "2" to a
            // number, so 1.0 + 2 = 3.0.
            Assert.Equal(3.0, FunctionCreator.Create("add", "sap").Invoke(new object[] { 1.0, "2" }));
            // An unknown prefix is refused already at Create, before any call.
            Assert.Throws<InvalidContentException>(() => FunctionCreator.Create("add", "nope"));
            // A wrong argument count is only found on Invoke, and the message names the counts add
            // accepts.
            InvalidRuleException arity = Assert.Throws<InvalidRuleException>(() => FunctionCreator.Create("add", "sap").Invoke(new object[] { 1.0 }));
            Assert.Contains("try 2 or 3 parameters", arity.Message);
            // An unknown function name passes Create and fails only on Invoke.
            Assert.Throws<InvalidRuleException>(() => FunctionCreator.Create("nothing", "sap").Invoke(new object[0]));
            // A string that does not parse as a number also fails on Invoke with
            // InvalidRuleException.
            Assert.Throws<InvalidRuleException>(() => FunctionCreator.Create("add", "sap").Invoke(new object[] { 1.0, "abc" }));
        }

        [Fact]
        public void SignaturesResolveValidatorThenXPathFunctions()
        {
            // A name starting with ~ looks up the validator's own function; add has three
            // parameters, the third optional, matching the two-or-three message above.
            FunctionSignature add = ValidationFunctionHelper.GetBuiltInFunctionSignature("~add");
            Assert.Equal(3, add.Parameters.Count);
            Assert.True(add.Parameters[2].IsOptional);
            // Hyphenated rule names map to a camel-cased FunctionName.
            Assert.Equal("equalOrGreater", ValidationFunctionHelper.GetBuiltInFunctionSignature("equal-or-greater").FunctionName);
            // A name the validator does not define falls back to the XPath built-ins, typed XPATH,
            // with concat's third parameter marked variant.
            FunctionSignature concat = ValidationFunctionHelper.GetBuiltInFunctionSignature("concat");
            Assert.Equal(FunctionType.XPATH, concat.Type);
            Assert.True(concat.Parameters[2].IsVariant);
            // Lookup is case-sensitive: Add with a capital letter returns null rather than
            // throwing.
            Assert.Null(ValidationFunctionHelper.GetBuiltInFunctionSignature("Add"));
        }
    }
}
