/*
 * Turns format content into a FlowInstance. Raw bytes, optionally Base64 text, are copied to a
 * temporary file and loaded as a package: decrypted by TripleDESCryptoHelper, unzipped through a
 * PackageHelper, and the package's flow XML deserialized into a FormatDefinition. If that path
 * fails, the same bytes are retried as a legacy BFP, which yields flow XML but no package, so that
 * instance gets a null helper. Each definition that deserializes passes a schema version check
 * before an instance is returned.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.CodeDom.Compiler;

namespace BELLERIA.Runtime
{
    [GuidAttribute("A2301DF7-7621-41f9-AAEE-57CB1F8C8488")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class FlowManager : IFlowManager
    {
        /// <summary>
        /// A null result passes up to GetInstance(XmlReader, PackageHelper), which then returns
        /// null instead of an instance.
        /// </summary>
        [ComVisible(false)]
        private static FormatDefinition Deserialize(XmlReader xr)
        {
            XmlSerializer xs = new XmlSerializer(typeof(FormatDefinition));
            FormatDefinition fd = xs.Deserialize(xr) as FormatDefinition;
            return fd;
        }
        

        /// <summary>
        /// Entry point for in-memory content. Null or empty input throws before anything is decoded
        /// or saved.
        /// </summary>
        [ComVisible(true)]
        public FlowInstance GetInstance(byte[] szFormatContent, bool isBase64)
        {
            RuntimeDiagnotor.InitStaticMembers();
            LogEnv("isBase64={0}", isBase64.ToString());
            if (szFormatContent == null || szFormatContent.Length == 0)
            {
                LoggerHelper.GetLogger().Error("Error in FlowManager.GetInstance(), the input stream is empty");
                LoggerHelper.GetLogger().Info("- FlowManager.GetInstance()");
                throw new FlowRunTimeException("Error in FlowManager.GetInstance(), the input stream is empty");
            }

            LoggerHelper.GetLogger().Info("FlowManager.GetInstance(size={0})", szFormatContent.Length);
            FlowInstance instance = null;
            Byte[] decodedByteArray;
            Stream stream = null;
            try
            {
                // With isBase64 set, the bytes are read as UTF-8 text of a Base64 string and
                // decoded. Invalid Base64 throws FormatException straight out of this method,
                // because the decode sits outside the inner catch.
                if (isBase64)
                {
                    RuntimeDiagnotor.OutputBytesToTempFolder(szFormatContent, "FlowManager_GetInstance_Base64Binary", "", "data");
                    string b64string = System.Text.Encoding.UTF8.GetString(szFormatContent);
                    RuntimeDiagnotor.OutputStringToTempFolder(b64string, "FlowManager_GetInstance_Base64ToUTF8", "", "txt");
                    decodedByteArray = Convert.FromBase64String(b64string);
                    stream = new MemoryStream(decodedByteArray);
                }
                else
                {
                    stream = new MemoryStream(szFormatContent);
                }

                if (stream != null)
                {
                    RuntimeDiagnotor.OutputStreamToTempFolder(stream, "FlowManager_GetInstance_MemStream", "", "project");
                }
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.CloseInput = true;

                PackageHelper helper = new PackageHelper();

                string tempFile = "";
                // If saving fails, tempFile stays empty, so GetInstance(tempFile) throws on the
                // empty path and control passes to the legacy BFP attempt.
                try
                {
                    tempFile = System.IO.Path.GetTempFileName();
                    StreamHelper.SaveToFile(stream, tempFile);
                }
                catch (Exception ex)
                {
                    LoggerHelper.GetLogger().Info("Not able to save the file {0}", ex.Message);
                }

                Stream streamBFP = null;
                XmlReader xrBFP = null;

                try
                {
                    // First attempt: the content as a package read back from the temporary file.
                    instance = GetInstance(tempFile);
                }
                catch (Exception ex)
                {
                    // Second attempt: the same content as a legacy BFP. The emulator returns an
                    // XML reader and sets streamBFP, and both are closed in the finally below.
                    try
                    {
                        LoggerHelper.GetLogger().Info("Try to parse it as legacy BFP");
                        // Rewinds so that the emulator reads from the start, whatever position the
                        // earlier save left.
                        stream.Seek(0, SeekOrigin.Begin);
                        xrBFP = LegacyBFP.BFPFlowEmulator.GetFlowInstance(stream, out streamBFP);
                        // A legacy BFP has no package folder, so the instance gets a null helper.
                        // Its constructor's translation load then fails inside its own catch, and
                        // Clean skips folder removal.
                        helper = null;
                        LoggerHelper.GetLogger().Info("In FlowManager.GetInstance(), this is a legacy BFP");
                        instance = GetInstance(xrBFP, helper);
                        LoggerHelper.GetLogger().Info("- FlowManager.GetInstance()");
                    }
                    catch (Exception ex2)
                    {
                        LoggerHelper.GetLogger().Error("Error in egacyBFP.BFPFlowEmulator.GetFlowInstance(), not a valid BFP, technical details: {0}", ex2.Message);
                        LoggerHelper.GetLogger().Error(LoggerHelper.GetInnerExceptionMessage(ex2));
                        LoggerHelper.GetLogger().Info("- FlowManager.GetInstance()");
                        // If both attempts fail, the thrown exception wraps the first,
                        // package-path failure; the legacy failure is only logged.
                        throw new FlowRunTimeException(string.Format("error happens in Executing"), ex);
                    }
                }
                finally
                {
                    // Closes the legacy reader and stream when they were opened and deletes the
                    // temporary file, whichever attempt succeeded.
                    if (xrBFP != null)
                    {
                        xrBFP.Close();
                        xrBFP = null;
                    }
                    if (streamBFP != null)
                    {
                        streamBFP.Close();
                        streamBFP = null;
                    }
                    File.Delete(tempFile);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }

            return instance;
        }

        /// <summary>
        /// Logs the entry line shared by both public GetInstance overloads, then at debug level
        /// where the runtime assembly was loaded from and the process bitness.
        /// </summary>
        [ComVisible(false)]
        private void LogEnv(string strFormat, string value)
        {
            LoggerHelper.GetLogger().Info("+ FlowManager.GetInstance():Calling EFM Run-time FlowManager, " + strFormat, value);
            System.Reflection.Assembly t = typeof(FlowManager).Assembly;
            LoggerHelper.GetLogger().Debug("EFM Runtime Codebase={0}", t.CodeBase);
            LoggerHelper.GetLogger().Debug("EFM Runtime EscapedCodeBase={0}", t.EscapedCodeBase);
            LoggerHelper.GetLogger().Debug("EFM Runtime FullName={0}", t.FullName);
            LoggerHelper.GetLogger().Debug("EFM Runtime Location={0}", t.Location);
            if (t.ManifestModule != null)
            {
                LoggerHelper.GetLogger().Debug("EFM Runtime ManifestModule.FullyQualifiedName={0}", t.ManifestModule.FullyQualifiedName);
            }

            if (Environment.Is64BitProcess)
                LoggerHelper.GetLogger().Debug("64bit environment detected!");
            else
                LoggerHelper.GetLogger().Debug("32bit environment detected!");
        }


        /// <summary>
        /// Loads a package file. The decrypted bytes are unzipped through the helper, which then
        /// supplies FlowFilePath for the XML reader. The helper goes into the FlowInstance, whose
        /// Clean later deletes the helper's PackageFolder.
        /// </summary>
        [ComVisible(true)]
        public FlowInstance GetInstance(string filePath)
        {
            RuntimeDiagnotor.InitStaticMembers();
            LogEnv("load from file{0}", filePath.ToString());

            // An empty path is rejected here; a null path has already thrown at
            // filePath.ToString().
            if (filePath.Length == 0)
            {
                LoggerHelper.GetLogger().Error("Error in FlowManager.GetInstance(), the input stream is empty");
                LoggerHelper.GetLogger().Info("- FlowManager.GetInstance()");
                throw new FlowRunTimeException("Error in FlowManager.GetInstance(), the input stream is empty");
            }

            PackageHelper helper = new PackageHelper();

            FlowInstance instance = null;
            XmlReader xr = null;
            try
            {

                try
                {
                    byte[] fileContent = TripleDESCryptoHelper.DecryptFromFile(filePath);
                    helper.UnZip(fileContent);
                    // Drops the decrypted bytes and forces a collection once they are unzipped.
                    fileContent = null;
                    System.GC.Collect();

                    xr = XmlReader.Create(helper.FlowFilePath);
                }
                catch (Exception ex)
                {
                    LoggerHelper.GetLogger().Info("In FlowManager.GetInstance(), not able to unzip the format file, technical details: {0}", ex.Message);
                    // Decryption, unzip or open failures are logged and rethrown, which lets the
                    // byte-array overload fall back to the legacy BFP path.
                    throw ex;
                }

                instance = GetInstance(xr, helper);
            }
            finally
            {
                // The reader is closed whether or not deserialization succeeded.
                if (xr != null)
                {
                    xr.Close();
                    xr = null;
                }
            }
          
            LoggerHelper.GetLogger().Info("- FlowManager.GetInstance()");
            return instance;
        }

        /// <summary>
        /// Shared final step. The FlowInstance, including its translation load and mappings, is
        /// built before the schema check and is discarded when CompareToRuntime returns a positive
        /// value. FlowRunTimeException passes through unchanged, and any other exception is wrapped
        /// in a new FlowRunTimeException.
        /// </summary>
        [ComVisible(false)]
        public FlowInstance GetInstance(XmlReader xr, PackageHelper helper)
        {
            try
            {
                FormatDefinition fd = Deserialize(xr);
                if (fd != null)
                {
                    FlowInstance flow = new FlowInstance(fd, helper);
                    int nRes = SchemaVersionManager.CompareToRuntime(fd.schema_version);
                    if (nRes > 0)
                    {
                        throw new FlowRunTimeException("@11");
                    }

                    return flow;
                }
                return null;
            }
            catch (FlowRunTimeException ex)
            {
                LoggerHelper.GetLogger().Error("Error in FlowManager.GetInstance(), technical details: {0}", ex.Message);
                throw;
            }
            catch (System.Exception ex)
            {
                LoggerHelper.GetLogger().Error("Error in FlowManager.GetInstance(), technical details: {0}", ex.Message);
                throw new FlowRunTimeException("@1", ex);
            }
        }

    }
}
