using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;

namespace BELLERIA.Runtime
{
    /// <summary>
    /// One tree of a mapping: an input whose content the caller sets, or the output that the
    /// mapping's rules make. Content is held as a stream of XML (for an output, of its text).
    /// </summary>
    [Guid("6C1B7A2E-4F0D-4B8C-9E1A-2D3F4A5B6C71")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class XMLTreeInstance : IXMLTreeInstance
    {
        private readonly MappingInstance mapping;
        private readonly inputType input;
        private readonly outputType output;
        private TreeInstanceState state = TreeInstanceState.NoData;

        internal XMLTreeInstance(MappingInstance mapping, inputType input)
        {
            this.mapping = mapping;
            this.input = input;
            switch (input.type)
            {
                case inputTypeType.crystal: Type = TreeType.RPT; break;
                case inputTypeType.txt: Type = TreeType.TXT; break;
                case inputTypeType.csv: Type = TreeType.CSV; break;
                case inputTypeType.bnk: Type = TreeType.BNK; break;
                default: Type = TreeType.XML; break;
            }
        }

        internal XMLTreeInstance(MappingInstance mapping, outputType output, Stream content)
        {
            this.mapping = mapping;
            this.output = output;
            switch (output.type)
            {
                case outputTypeType.txt: Type = TreeType.TXT; break;
                case outputTypeType.csv: Type = TreeType.CSV; break;
                case outputTypeType.XBRL: Type = TreeType.XBRL; break;
                case outputTypeType.json: Type = TreeType.JSON; break;
                default: Type = TreeType.XML; break;
            }
            XmlContent = content;
            state = TreeInstanceState.WellFormed;
        }

        /// <summary>
        /// Raised before a mapping runs while this tree has no data; the handler may set the content,
        /// or cancel the run.
        /// </summary>
        public event ProvideDataEventHandler ProvideData;

        public TreeType Type { get; private set; }

        public Stream XmlContent { get; set; }

        /// <summary>
        /// Set once a signer has replaced the content with the bytes to be written as they are.
        /// </summary>
        public bool BinaryOutput { get; set; }

        public TreeInstanceState State
        {
            get { return state; }
        }

        public bool IsHeavyData
        {
            get { return UseHeavyData(); }
        }

        public string Name
        {
            get { return input != null ? input.name : "output"; }
        }

        public int GetTreeType()
        {
            return (int)Type;
        }

        public string GetRptTempFilePath()
        {
            PackageHelper helper = mapping.Flow.Helper;
            return helper == null ? null : helper.GetFilePathForRPT(mapping.Id, Name, GetId());
        }

        public ValidateMessage[] SetContent(byte[] XMLfile, bool skipInputValidation)
        {
            LoggerHelper.GetLogger().Info("+ XMLTreeInstance.SetContent(id = {0})", GetId());
            if (XmlContent != null)
            {
                XmlContent.Close();
            }
            XmlContent = XMLfile == null ? null : new MemoryStream(XMLfile, false);
            return Check(skipInputValidation).ToArray();
        }

        public ValidateMessage[] SetContentFromFilePath(string XMLfilePath, bool skipInputValidation)
        {
            if (!File.Exists(XMLfilePath))
            {
                state = TreeInstanceState.NotFound;
                return new[] { Message("The file " + XMLfilePath + " does not exist", null) };
            }
            return SetContent(File.ReadAllBytes(XMLfilePath), skipInputValidation);
        }

        public ValidateMessage[] SetContentFilePath(string file)
        {
            return SetContentFromFilePath(file, false);
        }

        /// <summary>
        /// Heavy data comes as an index file that is taken as the content as it is, unvalidated.
        /// </summary>
        public ValidateMessage[] SetContentWithPlaceHolder(string indexFile)
        {
            return SetContentFromFilePath(indexFile, true);
        }

        public string GetId()
        {
            return input != null ? input.id : output.id;
        }

        /// <summary>
        /// A property of the tree's definition; "name" falls back to the tree's name.
        /// </summary>
        public string GetProperty(string name)
        {
            string value = complexPropertyType.Find(input != null ? input.property : output.property, name);
            return value == null && name == "name" ? Name : value;
        }

        public bool UseHeavyData()
        {
            return input != null && input.heavyData;
        }

        /// <summary>
        /// Asks the ProvideData handlers for data; false when the run is to stop.
        /// </summary>
        internal bool RequestData()
        {
            ProvideDataEventArgs e = new ProvideDataEventArgs();
            if (ProvideData != null)
            {
                ProvideData(this, e);
            }
            return !e.Cancel && state >= TreeInstanceState.WellFormed;
        }

        /// <summary>
        /// Checks the content is XML and, unless skipped, valid against the tree's schema when the
        /// package holds one; the state tells how far it got.
        /// </summary>
        internal List<ValidateMessage> Check(bool skipValidation)
        {
            List<ValidateMessage> messages = new List<ValidateMessage>();
            if (XmlContent == null || XmlContent.Length == 0)
            {
                state = TreeInstanceState.NoData;
                messages.Add(Message("The tree has no data", null));
                return messages;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                XmlContent.Position = 0;
                doc.Load(XmlContent);
            }
            catch (XmlException ex)
            {
                state = TreeInstanceState.NotXML;
                messages.Add(Message("The content is not XML", ex.Message));
                return messages;
            }
            finally
            {
                XmlContent.Position = 0;
            }
            state = TreeInstanceState.WellFormed;
            string xsd = SchemaPath();
            if (skipValidation || xsd == null)
            {
                return messages;
            }
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add(null, xsd);
            doc.Schemas = schemas;
            doc.Validate((sender, e) =>
            {
                ValidateMessage m = new ValidateMessage(e.Message, (int)(e.Severity == XmlSeverityType.Error ? ValidateMessageSeverity.Error : ValidateMessageSeverity.Warning),
                    Name, null, GetId(), mapping.MappingUID);
                XmlNode node = sender as XmlNode;
                if (node != null)
                {
                    m.XmlLocalName = node.LocalName;
                    m.XmlNamespaceURI = node.NamespaceURI;
                }
                messages.Add(m);
            });
            if (!messages.Exists(m => m.GetSeverity() == (int)ValidateMessageSeverity.Error))
            {
                state = TreeInstanceState.Valid;
            }
            return messages;
        }

        /// <summary>
        /// The tree's schema file, or null when the package has none for it.
        /// </summary>
        private string SchemaPath()
        {
            PackageHelper helper = mapping.Flow.Helper;
            if (helper == null || !File.Exists(helper.FormatManifestPath))
            {
                return null;
            }
            string path = helper.GetFilePathForXSD(mapping.Id, Name, GetId());
            return File.Exists(path) ? path : null;
        }

        private ValidateMessage Message(string text, string exception)
        {
            return new ValidateMessage(text, (int)ValidateMessageSeverity.Error, Name, null, GetId(), mapping.MappingUID, exception);
        }
    }
}
