/*
 * Keeps a mapping's definition and one XMLTreeInstance per input, built in the constructor, and
 * runs the mapping through ExecuteAndValidateEx. That run fills a dictionary of XPath documents
 * keyed by tree id from the inputs, asking ProvideData handlers for any tree not yet well formed.
 * It then passes that dictionary to each output's XSLT rule in order and adds XML results back
 * into it for later rules. The final result becomes a new output tree, which is checked, signed
 * when a signer is given, and saved. The run reports its progress through the parent flow's State,
 * CurrentExecutedMapping and CurrentExecutedInput. Clean closes the streams the run leaves open
 * and deletes its temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace BELLERIA.Runtime
{
    /// <summary>
    /// One mapping of a loaded format: its input trees, and the run of its output rules (XSLT) over
    /// them. The output marked final (else the last) is the mapping's result: validated, signed
    /// when asked, and written to the output path or a temp file.
    /// </summary>
    [Guid("0E3D5C7B-91A4-4E62-B8F0-6A2C4D1E9F53")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MappingInstance : IMappingInstance
    {
        /// <summary>
        /// Rule parameter names in this namespace are passed to XSLT with an empty namespace.
        /// </summary>
        private const string FormatNamespace = "urn:SAPBusinessOne:schemas:formatdefinition";
        private readonly FlowInstance flow;
        private readonly mappingType definition;
        private readonly List<XMLTreeInstance> trees = new List<XMLTreeInstance>();
        /// <summary>
        /// Replaced on every run; the previous output's stream is closed at that point.
        /// </summary>
        private XMLTreeInstance output;
        private string outputPath;
        /// <summary>
        /// Set only by a run with useTempFile; Clean deletes the file and clears the path.
        /// </summary>
        private string outputTempFilePath;

        internal MappingInstance(FlowInstance flow, mappingType definition)
        {
            this.flow = flow;
            this.definition = definition;
            // A definition without inputs yields no trees, and a run then fails with "The mapping
            // has no input".
            foreach (inputType it in definition.input ?? new inputType[0])
            {
                trees.Add(new XMLTreeInstance(this, it));
            }
        }

        public FlowInstance Flow
        {
            get { return flow; }
        }

        public string Id
        {
            get { return definition.id; }
        }

        internal int MappingUID
        {
            // A missing or non-numeric id gives 0: "3" gives 3, "x" gives 0.
            get { int id; return int.TryParse(definition.id, out id) ? id : 0; }
        }

        /// <summary>
        /// The result of the last run; null before.
        /// </summary>
        public XMLTreeInstance Output
        {
            get { return output; }
        }

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(XMLTreeInstance))]
        public XMLTreeInstance[] GetTreeInstances()
        {
            return trees.ToArray();
        }

        public XMLTreeInstanceStatus[] GetTreeStatus()
        {
            return trees.Select(t => new XMLTreeInstanceStatus(t.GetId(), t.State)).ToArray();
        }

        public string GetOutputTempFilePath()
        {
            return outputTempFilePath;
        }

        public void SetOutputPath(string path)
        {
            outputPath = path;
        }

        public string GetOutputProperty(string name)
        {
            // Throws FlowRunTimeException through FinalOutput when the mapping has no outputs.
            return complexPropertyType.Find(FinalOutput().property, name);
        }

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        public ValidateMessage[] ExecuteAndValidate()
        {
            return ExecuteAndValidateEx(false, null);
        }

        /// <summary>
        /// Runs the outputs' rules in order. Each gets the first input as its source and, as XSLT
        /// parameters, the trees its rule names by refID (inputs, or outputs made before it).
        /// Errors come back as messages; nothing is written when a rule fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(ValidateMessage))]
        public ValidateMessage[] ExecuteAndValidateEx(bool useTempFile, SignatureInstance signInstance)
        {
            LoggerHelper.GetLogger().Info("+ MappingInstance.ExecuteAndValidateEx(id = {0})", Id);
            List<ValidateMessage> messages = new List<ValidateMessage>();
            // The state is set before the try, so any later exception leaves the flow Failed
            // rather than Started.
            flow.State = FlowExecutionState.Started;
            flow.CurrentExecutedMapping = definition;
            try
            {
                Dictionary<string, IXPathNavigable> docs = new Dictionary<string, IXPathNavigable>();
                foreach (XMLTreeInstance tree in trees)
                {
                    // RequestData is asked only for trees in a state below WellFormed; a tree
                    // already WellFormed or Valid is used as it stands.
                    if (tree.State < TreeInstanceState.WellFormed && !tree.RequestData())
                    {
                        messages.Add(Error("The tree has no XML data", tree.GetId(), null));
                        // Continuing lets every tree without data add its own message before the
                        // run fails.
                        continue;
                    }
                    // Outputs later add their results to the same dictionary by output id, so an
                    // equal id replaces the earlier entry.
                    docs[tree.GetId()] = Read(tree.XmlContent);
                }
                // Fails before any rule runs, so nothing is transformed or written.
                if (messages.Count > 0 || trees.Count == 0)
                {
                    if (trees.Count == 0) messages.Add(Error("The mapping has no input", Id, null));
                    flow.State = FlowExecutionState.Failed;
                    return messages.ToArray();
                }
                // A non-empty tree list guarantees definition.input has a first element here.
                flow.CurrentExecutedInput = definition.input[0];
                IXPathNavigable source = docs[trees[0].GetId()];
                outputType final = FinalOutput();
                Stream result = null;
                // FinalOutput has already thrown if there are no outputs. Outputs listed after the
                // final one are never run.
                foreach (outputType ot in definition.output)
                {
                    result = Transform(ot, source, docs);
                    // Only XML results are parsed and become available to later rules as
                    // parameters; text or csv results are not.
                    if (ot.type == outputTypeType.XML)
                    {
                        docs[ot.id] = Read(result);
                    }
                    // Compared by reference: on the break, result holds the final output's stream.
                    if (ot == final)
                    {
                        break;
                    }
                }
                // A caller still holding the previous Output finds its content closed.
                if (output != null && output.XmlContent != null)
                {
                    output.XmlContent.Close();
                }
                output = new XMLTreeInstance(this, final, result);
                if (output.Type == TreeType.XML)
                {
                    // A schema error in the output ends the run as Failed, yet the file is still
                    // saved below.
                    messages.AddRange(output.Check(false));
                }
                if (signInstance != null)
                {
                    // Rewound so the signer reads the output from its start.
                    output.XmlContent.Position = 0;
                    signInstance.Sign(this);
                }
                // With useTempFile a fresh path is made, with an extension from the output type.
                // Otherwise the path given to SetOutputPath is used, and when that is empty
                // nothing is saved.
                string target = useTempFile ? TempFilePath(final) : outputPath;
                if (useTempFile)
                {
                    outputTempFilePath = target;
                }
                if (!string.IsNullOrEmpty(target))
                {
                    StreamHelper.SaveToFile(output.XmlContent, target);
                    // Rewound so a caller reading Output starts at the first byte.
                    output.XmlContent.Position = 0;
                }
                // Warnings alone still give Finished; only an Error-severity message fails the
                // flow.
                flow.State = messages.Any(m => m.GetSeverity() == (int)ValidateMessageSeverity.Error) ? FlowExecutionState.Failed : FlowExecutionState.Finished;
            }
            catch (Exception ex)
            {
                // Any exception, including FlowRunTimeException from FinalOutput or Transform,
                // becomes one error message. If signing or saving fails, Output has already been
                // replaced.
                LoggerHelper.GetLogger().Error("MappingInstance.ExecuteAndValidateEx failed: {0}", LoggerHelper.GetInnerExceptionMessage(ex));
                messages.Add(Error("The mapping failed: " + ex.Message, Id, LoggerHelper.ExceptionToString(ex)));
                flow.State = FlowExecutionState.Failed;
            }
            LoggerHelper.GetLogger().Info("- MappingInstance.ExecuteAndValidateEx()");
            return messages.ToArray();
        }

        /// <summary>
        /// Closes the trees' content and the last output, and deletes the output's temp file.
        /// </summary>
        public void Clean()
        {
            // The output's stream is closed too, but Output stays set with null content.
            foreach (XMLTreeInstance tree in trees.Concat(output == null ? new XMLTreeInstance[0] : new[] { output }))
            {
                if (tree.XmlContent != null)
                {
                    tree.XmlContent.Close();
                    tree.XmlContent = null;
                }
            }
            // Only the temp file is deleted; a file written to the path from SetOutputPath is
            // kept.
            if (!string.IsNullOrEmpty(outputTempFilePath) && File.Exists(outputTempFilePath))
            {
                File.Delete(outputTempFilePath);
            }
            outputTempFilePath = null;
        }

        private outputType FinalOutput()
        {
            if (definition.output == null || definition.output.Length == 0)
            {
                throw new FlowRunTimeException("The mapping " + Id + " has no output");
            }
            // For outputs A, B (final), C this gives B, and C never runs; with no final flag it
            // gives C.
            return definition.output.FirstOrDefault(o => o.final) ?? definition.output.Last();
        }

        private Stream Transform(outputType ot, IXPathNavigable source, Dictionary<string, IXPathNavigable> docs)
        {
            // Only rules of type xslt with content can run; any other rule stops the mapping.
            if (ot.rule == null || ot.rule.type != ruleTypeType.xslt || ot.rule.content == null)
            {
                throw new FlowRunTimeException("The output " + ot.id + " has no XSLT rule");
            }
            // The stylesheet is the element inside the rule's content; serializers differ in whether
            // they hand over the content element or that element.
            XmlElement sheet = ot.rule.content.LocalName == "content" ? ot.rule.content.ChildNodes.OfType<XmlElement>().First() : ot.rule.content;
            XmlDocument xsl = new XmlDocument();
            // The deep import puts the stylesheet at the root of a document of its own, for
            // XsltHelper to compile.
            xsl.AppendChild(xsl.ImportNode(sheet, true));
            XsltArgumentList args = new XsltArgumentList();
            foreach (parametersTypeParameter p in ot.rule.parameters ?? new parametersTypeParameter[0])
            {
                IXPathNavigable doc;
                // refID must name an input tree or an XML output that ran earlier; a later or
                // non-XML output is unknown here and throws.
                if (!docs.TryGetValue(p.refID, out doc))
                {
                    throw new FlowRunTimeException("The rule parameter " + p.name + " refers to the unknown tree " + p.refID);
                }
                // An unprefixed name reads in the format's default namespace; as an XSLT name it has none.
                args.AddParam(p.name.Name, p.name.Namespace == FormatNamespace ? "" : p.name.Namespace, doc.CreateNavigator());
            }
            // The helper is closed in the finally block, whether the transform succeeds or fails.
            XsltHelper helper = XsltHelper.BuildHelper(xsl).SetInput(source).SetOutputToStream(false);
            try
            {
                Stream result;
                helper.DoTransform(args).GetOutput(out result);
                // The writer may close the stream with itself (it does under Mono); the bytes stay readable.
                return new MemoryStream(((MemoryStream)result).ToArray());
            }
            finally
            {
                helper.Close();
            }
        }

        /// <summary>
        /// Reads the stream from its start and leaves it open, rewound.
        /// </summary>
        private static XPathDocument Read(Stream s)
        {
            // Rewound because the stream may have been read before, for example by Check or by an
            // earlier save.
            s.Position = 0;
            using (XmlReader reader = XmlReader.Create(s))
            {
                // XPathDocument reads the whole content up front. Disposing a reader made by
                // XmlReader.Create(Stream) leaves the stream open, so it can be rewound here.
                XPathDocument doc = new XPathDocument(reader);
                s.Position = 0;
                return doc;
            }
        }

        private string TempFilePath(outputType ot)
        {
            // For example, the XML type gives ".xml" and csv gives ".csv".
            string ext = "." + ot.type.ToString().ToLowerInvariant();
            // Without a package helper, Path.GetTempFileName creates an empty .tmp file, and the
            // output overwrites it.
            return flow.Helper != null ? flow.Helper.GetTempFilePath(ext) : Path.GetTempFileName();
        }

        private ValidateMessage Error(string text, string treeUID, string exception)
        {
            // Messages carry the mapping's name and numeric id, so a caller can tell which mapping
            // failed.
            return new ValidateMessage(text, (int)ValidateMessageSeverity.Error, definition.name, null, treeUID, MappingUID, exception);
        }
    }
}
