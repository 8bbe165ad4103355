/*
 * Wraps XslCompiledTransform in a fluent helper: a BuildHelper factory fixes the stylesheet
 * source, one SetInput and one output call choose where the XML comes from and where it goes, and
 * DoTransform compiles the stylesheet on first use and runs it. Each setter and DoTransform
 * returns the same helper so the calls chain, and setting input or output twice throws. Stream
 * output is fetched with GetOutput, which hands ownership to the caller; Close releases the input,
 * any unfetched output and the stylesheet source, then resets every mode to NotSet.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace BELLERIA.Runtime
{
    public class XsltHelper
    {
        /// <summary>
        /// Records which SetInput overload was used, so DoTransform knows how to cast m_input.
        /// </summary>
        private enum InputType
        {
            NotSet,
            XmlStream ,
            IXPathNavigable ,
            File,
            TextReader,
        }
        private InputType m_inputType;

        /// <summary>
        /// MemoryStream and FileStream outputs are created by DoTransform itself; File writes to
        /// the path held in m_output.
        /// </summary>
        private enum OutputType
        {
            NotSet,
            MemoryStream,
            FileStream,
            File
        }

        private OutputType m_outputType;

        /// <summary>
        /// Tells DoTransform how to read m_xslSource when the transform is compiled.
        /// </summary>
        private enum XslSourceType
        {
            NotSet,
            XmlReader,
            TextReader,
            Stream,
            IXPathNavigable
        }

        /// <summary>
        /// Each BuildHelper overwrites this initial value, and Close sets it to NotSet.
        /// </summary>
        XslSourceType m_xslSourceType = XslSourceType.XmlReader;


        /// <summary>
        /// m_input holds a Stream, TextReader, IXPathNavigable or file name depending on
        /// m_inputType; m_output holds a file name or the stream DoTransform created.
        /// </summary>
        private Object m_input;
        private Object m_output;
        private Object m_xslSource;
        /// <summary>
        /// Compiled on the first DoTransform and reused by later calls, so settings changed after
        /// that point have no effect.
        /// </summary>
        private XslCompiledTransform m_transformer;

        /// <summary>
        /// XsltSettings.Default keeps the document() function and embedded script disabled;
        /// SetSettings has to come before the first DoTransform, since settings are read only while
        /// compiling.
        /// </summary>
        private XsltSettings m_settings = XsltSettings.Default;

        /// <summary>
        /// Passed to the XslCompiledTransform constructor, so the stylesheet is compiled without
        /// debug information.
        /// </summary>
        private const bool m_bEnableDebug = false;

        /// <summary>
        /// Private, so a helper can only be made through BuildHelper, which sets the stylesheet
        /// source.
        /// </summary>
        private XsltHelper()
        {
        }

        public XsltHelper SetSettings(XsltSettings settings)
        {
            m_settings = settings;
            return this;
        }

        /// <summary>
        /// Each SetInput overload throws if an input is already set; only Close clears the input
        /// type, CloseInput does not.
        /// </summary>
        public XsltHelper SetInput(Stream inputXmlStream)
        {
            if (m_inputType != InputType.NotSet)
            {
                throw new Exception("Already set input to this transformer");
            }
            m_inputType = InputType.XmlStream;
            m_input = inputXmlStream;
            return this;
        }

        public XsltHelper SetInput(IXPathNavigable xpathNavi)
        {
            if (m_inputType != InputType.NotSet)
            {
                throw new Exception("Already set input to this transformer");
            }
            m_inputType = InputType.IXPathNavigable;
            m_input = xpathNavi;
            return this;
        }

        public XsltHelper SetInput(TextReader inputTextReader)
        {
            if (m_inputType != InputType.NotSet)
            {
                throw new Exception("Already set input to this transformer");
            }
            m_inputType = InputType.TextReader;
            m_input = inputTextReader;
            return this;
        }
        public XsltHelper SetInput(String inputXmlFileName)
        {
            if (m_inputType != InputType.NotSet)
            {
                throw new Exception("Already set input to this transformer");
            }
            m_inputType = InputType.File;
            m_input = inputXmlFileName;
            return this;
        }


        /// <summary>
        /// Only picks the kind of stream; a new one is created on each DoTransform, a temporary
        /// file stream for true and a MemoryStream for false.
        /// </summary>
        public XsltHelper SetOutputToStream(bool bUseFile)
        {
            if (m_outputType != OutputType.NotSet)
            {
                throw new Exception("Already set output to this transformer");
            }
            if (bUseFile)
            {
                m_outputType = OutputType.FileStream;
            }
            else
            {
                m_outputType = OutputType.MemoryStream;
            }
            return this;
           
        }

        public XsltHelper SetOutputFile(String fileName)
        {
            if (m_outputType != OutputType.NotSet)
            {
                throw new Exception("Already set output to this transformer");
            }
            m_outputType = OutputType.File;
            m_output = fileName;
            return this;
        }

        /// <summary>
        /// Runs the transform with no stylesheet parameters.
        /// </summary>
        public XsltHelper DoTransform()
        {
            return DoTransform(null);
        }

        public XsltHelper DoTransform(XsltArgumentList args)
        {
            // Checked before compiling, so a helper without input or output throws before any
            // stylesheet work is done.
            if (m_inputType == InputType.NotSet || m_outputType == OutputType.NotSet )
            {
                throw new Exception("The input type or output Type is not set yet");
            }

            XmlReader xlReader;
            if (m_transformer == null)
            {
                m_transformer = new XslCompiledTransform(m_bEnableDebug);

                xlReader = null;
                // An XmlReader source is used as given, while Stream and TextReader sources are
                // wrapped in a new XmlReader.
                if (m_xslSourceType == XslSourceType.XmlReader)
                {
                    xlReader = m_xslSource as XmlReader;
                }
                else if (m_xslSourceType == XslSourceType.Stream)
                {
                    xlReader = XmlReader.Create(m_xslSource as Stream);
                }
                else if (m_xslSourceType == XslSourceType.TextReader)
                {
                    xlReader = XmlReader.Create(m_xslSource as TextReader);
                }

                if (xlReader != null)
                {
                    // With a null resolver, external resources such as xsl:import and xsl:include
                    // targets are not resolved.
                    m_transformer.Load(xlReader, m_settings, null);
                    // Only readers created here are closed; an XmlReader the caller supplied stays
                    // open until Close.
                    if (m_xslSourceType == XslSourceType.Stream || m_xslSourceType == XslSourceType.TextReader)
                    {
                        xlReader.Close();
                        xlReader = null;
                    }
                }
                else if (m_xslSourceType == XslSourceType.IXPathNavigable)
                {
                    m_transformer.Load(m_xslSource as IXPathNavigable, m_settings, null);
                }
                else
                {
                    // Reached when the source type is NotSet, as after Close, or when an XmlReader
                    // source was null.
                    throw new NotImplementedException();
                }
            }


            XmlReader reader = null;
            XmlWriter writer = null;

            try
            {
                // File, Stream and TextReader inputs are read through a new XmlReader, which the
                // finally block closes.
                switch (m_inputType)
                {
                    case InputType.File:
                        reader = XmlReader.Create(m_input as String);
                        break;
                    case InputType.XmlStream:
                        reader = XmlReader.Create(m_input as Stream);
                        break;
                    case InputType.TextReader:
                        reader = XmlReader.Create(m_input as TextReader);
                        break;
                    case InputType.IXPathNavigable:
                        // No need to create XmlReader: 
                        reader = null;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                switch (m_outputType)
                {
                    case OutputType.File:
                        // Writer settings come from the compiled stylesheet's xsl:output, so
                        // encoding and indentation follow the stylesheet.
                        writer = XmlWriter.Create(m_output as String, m_transformer.OutputSettings);
                        break;
                    case OutputType.FileStream:
                        // Creates a new temp file with a 32767-byte buffer (Int16.MaxValue);
                        // DeleteOnClose removes the file when the stream is closed, either by the
                        // caller after GetOutput or by CloseOutput.
                        m_output = File.Create(Path.GetTempFileName(), Int16.MaxValue, FileOptions.DeleteOnClose);
                        writer = XmlWriter.Create(m_output as Stream, m_transformer.OutputSettings);
                        break;
                    case OutputType.MemoryStream:
                        // Each run replaces m_output with a new stream, so the previous result has
                        // to be taken with GetOutput first.
                        m_output = new MemoryStream();
                        writer = XmlWriter.Create(m_output as Stream, m_transformer.OutputSettings);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // IXPathNavigable input goes straight to Transform; the last branch is reached
                // only if some other input type produced no reader.
                if (reader != null)
                {
                    m_transformer.Transform(reader, args, writer);
                }
                else if (m_inputType == InputType.IXPathNavigable)
                {
                    m_transformer.Transform(m_input as IXPathNavigable, args, writer);
                }
                else
                {
                    throw new NotImplementedException(); // because reader is null
                }

            }
            finally
            {
                // Closing the writer flushes the transform output into the stream before GetOutput
                // hands it out.
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }


            return this;
        }

        /// <summary>
        /// Only valid for stream output; file output throws. Clearing m_output passes ownership, so
        /// CloseOutput and Close no longer close the returned stream.
        /// </summary>
        public XsltHelper GetOutput(out Stream outputStream)
        {
            if (m_outputType != OutputType.FileStream && m_outputType != OutputType.MemoryStream)
            {
                throw new Exception("The transformer's output is not a stream");
            }
            outputStream = m_output as Stream;
            m_output = null;
            return this;
        }

        /// <summary>
        /// Closes Stream and TextReader inputs; a file name or IXPathNavigable is only dropped.
        /// m_inputType is kept, so SetInput still throws afterwards.
        /// </summary>
        public void CloseInput()
        {
            if (m_input != null)
            {
                if (m_input is Stream)
                {
                    (m_input as Stream).Close();
                }
                else if (m_input is TextReader)
                {
                    (m_input as TextReader).Close();
                }
                m_input = null;
            }
        }

        /// <summary>
        /// Closes an output stream that GetOutput has not taken, which for temp-file output also
        /// deletes the file; a file name is only dropped.
        /// </summary>
        public void CloseOutput()
        {
            if (m_output != null)
            {
                if (m_output is Stream)
                {
                    (m_output as Stream).Close();
                }
                m_output = null;
            }
        }

        /// <summary>
        /// Afterwards the helper has no stylesheet source, settings or compiled transform, so it
        /// cannot run another transform.
        /// </summary>
        public void Close()
        {
            CloseInput();
            CloseOutput();

            if (m_xslSource != null)
            {
                if (m_xslSource is TextReader)
                {
                    (m_xslSource as TextReader).Close();
                }
                else if (m_xslSource is XmlReader)
                {
                    (m_xslSource as XmlReader).Close();
                }
                else if (m_xslSource is Stream)
                {
                    (m_xslSource as Stream).Close();
                }
                m_xslSource = null;
            }

            m_transformer = null;
            m_settings = null;
            m_xslSourceType = XslSourceType.NotSet;

            m_inputType = InputType.NotSet;
            m_outputType = OutputType.NotSet;

        }


        /// <summary>
        /// Readers and streams passed to these factories belong to the helper from then on and are
        /// closed by Close.
        /// </summary>
        public static XsltHelper BuildHelper(TextReader txtReader)
        {
            return new XsltHelper()
            {
                m_xslSourceType = XslSourceType.TextReader,
                m_xslSource = txtReader
            };
        }
        public static XsltHelper BuildHelper(XmlReader xslReader)
        {
            return new XsltHelper()
            {
                m_xslSourceType = XslSourceType.XmlReader,
                m_xslSource = xslReader
            };
        }

        public static XsltHelper BuildHelper(Stream xslStream)
        {
            return new XsltHelper()
            {
                m_xslSourceType = XslSourceType.Stream,
                m_xslSource = xslStream
            };
        }

        /// <summary>
        /// Internal, so only this assembly can pass the stylesheet as an IXPathNavigable; Close
        /// drops it without closing anything.
        /// </summary>
        internal static XsltHelper BuildHelper(IXPathNavigable xPathNavi)
        {
            return new XsltHelper()
            {
                m_xslSourceType = XslSourceType.IXPathNavigable,
                m_xslSource = xPathNavi
            };
        }

    }
}
