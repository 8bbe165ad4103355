/*
 * Turns a rule stream into a Rule after checking it against an XML schema chosen by the rule's
 * version. CreateSchema reads the rule's root and version, then looks the version up in a
 * configuration stream to get an embedded schema resource name and a loader type name. It
 * validates the rule with PreValidateSchema, then creates that loader by reflection and has it
 * parse the same rule stream. The rule stream is read three times, so it must be seekable;
 * PreValidateSchema rewinds it before and after validation.
 */
using System;
using System.Xml.Schema;
using System.Xml;
using System.IO;
using System.Reflection;

namespace XmlRuleValidator
{
	public abstract class XmlSchemaLoader : ISchemaLoader
	{
        public abstract Rule CreateSchema(Stream rule, Stream ruleSchema);

        /// <summary>
        /// Both streams are rewound before use and again afterwards, so the next reader starts at
        /// the beginning. When called from CreateSchema, the second stream is the embedded schema,
        /// not the configuration stream.
        /// </summary>
        protected void PreValidateSchema(Stream rule, Stream ruleSchema)
        {
            //To prevent stream has been read/seek
            rule.Seek(0, SeekOrigin.Begin);
            ruleSchema.Seek(0, SeekOrigin.Begin);
            XmlSchema xschema = XmlSchema.Read(ruleSchema, new ValidationEventHandler(SchemaValidationEventHandler));

            XmlReaderSettings xreader = new XmlReaderSettings();
            xreader.Schemas.Add(xschema);
            xreader.ValidationType = ValidationType.Schema;

            using (XmlReader rdr = XmlReader.Create(rule, xreader))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(rdr);
                doc.Validate(new ValidationEventHandler(SchemaValidationEventHandler));
                //Reset for final parsing
                rule.Seek(0, SeekOrigin.Begin);
                ruleSchema.Seek(0, SeekOrigin.Begin);
            }
        }

        private void SchemaValidationEventHandler( object sender, ValidationEventArgs e )
        {
            // Validation stops at the first reported event by throwing InvalidRuleException.
            throw new InvalidRuleException("rule schema validation failed.");
        }
    }

    public class DOMSchemaLoader : XmlSchemaLoader
    {
        public override Rule CreateSchema(Stream rule, Stream ruleSchema)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(rule);
                XmlElement root = GetRuleRoot(doc);
                string version = GetRuleVersion(root);
                string schemaFile = string.Empty;
                string domLoader = string.Empty;
                // Here ruleSchema is the version configuration document, not a schema. The schema
                // itself comes from the assembly's embedded resources.
                GetSchemaFileAndLoader(version, ruleSchema, out schemaFile, out domLoader);

                Assembly ass = Assembly.GetExecutingAssembly();
                // If no resource has that name, the stream is null and the Seek inside
                // PreValidateSchema fails. The last catch wraps that failure in
                // ValidatorException.
                using (Stream schemaStream = ass.GetManifestResourceStream(schemaFile))
                {
                    PreValidateSchema(rule, schemaStream);
                }

                // dom_loader must name a type in this assembly that implements IRuleLoader and has
                // a public parameterless constructor. The rule stream is at position 0 here
                // because PreValidateSchema rewound it.
                IRuleLoader loader = (IRuleLoader)Activator.CreateInstance(ass.GetType(domLoader));
                return loader.LoadRule(rule);
            }
            catch (ValidatorException)
            {
                throw;
            }
            catch (InnerException)
            {
                throw;
            }
            catch (Exception e1)
            {
                throw new ValidatorException("system exception occurred, see inner exception.", e1);
            }
        }

        private XmlElement GetRuleRoot(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            // Compares the qualified name, so a root written with a prefix, such as x:validation,
            // is rejected.
            if (root.Name != "validation")
            {
                throw new InvalidContentException("Can not find root node <validation> in rule file");
            }
            return root;
        }

        private string GetRuleVersion(XmlElement root)
        {
            // GetAttribute returns an empty string for a missing attribute, so a missing version
            // and an empty one are rejected alike.
            string version = root.GetAttribute("version");
            if (version == string.Empty)
            {
                throw new InvalidContentException("Can not get version number from rule file. version attribute not exist or no value set for it");
            }
            return version;
        }

        private void GetSchemaFileAndLoader(string version, Stream ruleSchema, out string schemaFile, out string domLoader)
        {
            schemaFile = string.Empty;
            domLoader = string.Empty;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(ruleSchema);

            XmlNodeList xns = doc.SelectNodes("/configuration/versions/version");
            // Entries are scanned in document order, and the first whose ver equals the version
            // wins. Every entry scanned must have a ver attribute, and the matching entry needs
            // both schema_file and dom_loader.
            foreach (XmlNode xn in xns)
            {
                if (version == xn.Attributes["ver"].Value)
                {
                    schemaFile = xn.Attributes["schema_file"].Value;
                    domLoader = xn.Attributes["dom_loader"].Value;
                    break;
                }
            }

            if (schemaFile == string.Empty || domLoader == string.Empty)
            {
                throw new InvalidContentException("Read schema file attribute in version configuration file failed. not exist or no value set for it");
            }
        }
    }
}
