/*
 * Drives the runtime end to end: Load writes an unpacked format package (flow definition,
 * manifest, XSD and translations) into the paths PackageHelper names, and FlowManager turns it
 * into a FlowInstance whose mappings and trees the tests fill and run. Flow builds the flow XML
 * from a schema version, output type and XSLT template, so each test varies only what it checks.
 * Tests that load a package call flow.Clean at the end, which removes the package folder. The
 * signing tests also make a certificate with openssl and certmgr and reach it through the
 * certificate store in a separate application domain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using BELLERIA.Runtime;
using Xunit;

namespace Tests.Runtime
{
    public class RuntimeTests
    {
        /// <summary>
        /// The empty default namespace keeps literal result elements such as Total out of the
        /// format-definition namespace declared on the surrounding FormatDefinition.
        /// </summary>
        private const string Xsl = "<xsl:stylesheet version='1.0' xmlns='' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>";

        /// <summary>
        /// Builds a format definition with one mapping whose first input, id 1, is the Invoice tree
        /// and whose final output, id 2, is an XSLT 1.0 rule; input appends further inputs after it
        /// and parameters is inserted before the stylesheet content. The description property is
        /// stored base64-encoded, so the loader has to decode it.
        /// </summary>
        private static string Flow(string schemaVersion, string outputType, string template, string input = "", string parameters = "") =>
            "<FormatDefinition xmlns='urn:SAPBusinessOne:schemas:formatdefinition' name='Demo' version='1.2' schema_version='" + schemaVersion + "' category='Predefined'>" +
            "<property name='countries'>DE,AT</property>" +
            "<property name='description' encoding='base64'>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Demo format")) + "</property>" +
            "<property name='user_type'>Bank (BK1)</property>" +
            "<flow><mapping id='1' name='Invoices'><input id='1' name='Invoice' type='XML' />" + input +
            "<output id='2' type='" + outputType + "' final='true'><rule type='xslt' version='1.0'>" + parameters + "<content>" + Xsl + template +
            "</xsl:stylesheet></content></rule></output></mapping></flow></FormatDefinition>";

        /// <summary>
        /// Sums the amount attributes of every Line; for the Invoice bytes below that is 10.5 +
        /// 19.5 = 30.
        /// </summary>
        private const string TotalTemplate = "<xsl:template match='/'><Total><xsl:value-of select='sum(/Invoice/Line/@amount)' /></Total></xsl:template>";

        /// <summary>Lays out an unpacked package as PackageHelper names its parts, and loads it.</summary>
        private static FlowInstance Load(string flow)
        {
            // A new PackageHelper supplies the paths for the flow file, manifest, translation file
            // and format folder; each is written here before GetInstance reads them.
            PackageHelper helper = new PackageHelper();
            File.WriteAllText(helper.FlowFilePath, flow);
            // The manifest ties tree 1 of mapping 1 to Invoice.xsd, which is looked for in a
            // Mapping1 subfolder of the format folder, written next.
            File.WriteAllText(helper.FormatManifestPath, "<Project><Mapping id='1'><Tree id='1' file='Invoice.xsd' /></Mapping></Project>");
            Directory.CreateDirectory(Path.Combine(helper.PackageFormatFolder, "Mapping1"));
            // The schema requires a decimal amount on every Line, which is what turns amount='x'
            // into validation messages in the bad-input test.
            File.WriteAllText(Path.Combine(helper.PackageFormatFolder, "Mapping1", "Invoice.xsd"),
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Invoice'><xs:complexType><xs:sequence>" +
                "<xs:element name='Line' maxOccurs='unbounded'><xs:complexType><xs:attribute name='amount' type='xs:decimal' use='required' /></xs:complexType></xs:element>" +
                "</xs:sequence></xs:complexType></xs:element></xs:schema>");
            // A Menu item with four language values and an SCParam item keyed by sourceId and
            // parameter, read by the translation assertions.
            File.WriteAllText(helper.TranslationFilePath, "<Translation><Item type='Menu'><Value language='xxXX'>Demo</Value>" +
                "<Value language='enUS'>Demo export</Value><Value language='deDE'>Demo-Export</Value><Value language='frFR'> </Value></Item>" +
                "<Item type='SCParam' sourceId='S1' parameter='Account'><Value language='deDE'>Konto</Value></Item></Translation>");
            // GetInstance gets both the reader over the flow file and the helper, from which it
            // finds the other files; the reader is disposed once it returns.
            using (XmlReader xr = XmlReader.Create(helper.FlowFilePath))
            {
                return new FlowManager().GetInstance(xr, helper);
            }
        }

        /// <summary>
        /// Two Line elements, 10.5 and 19.5, shared as mapping input by several tests.
        /// </summary>
        private static readonly byte[] Invoice = Encoding.UTF8.GetBytes("<Invoice><Line amount='10.5' /><Line amount='19.5' /></Invoice>");

        [Fact]
        public void UnpackedFormatGivesItsPropertiesAndTranslations()
        {
            // Schema version 2.52 loads; 3.0 is refused in the next test.
            FlowInstance flow = Load(Flow("2.52", "XML", TotalTemplate));

            // Properties come from property elements, base64 ones decoded, and from the root's
            // attributes name, version, schema_version and category; user_type yields only the
            // code inside the parentheses, and an unknown name gives null rather than throwing.
            Assert.Equal("DE,AT", flow.GetProperty("countries"));
            Assert.Equal("Demo format", flow.GetProperty("description"));
            Assert.Equal("Demo", flow.GetProperty("name"));
            Assert.Equal("1.2", flow.GetProperty("version"));
            Assert.Equal("2.52", flow.GetProperty("schema_version"));
            Assert.Equal("Predefined", flow.GetProperty("category"));
            Assert.Equal("BK1", flow.GetProperty("user_type"));
            Assert.Null(flow.GetProperty("unknown"));

            MultipleLanguageInfo info = flow.GetMultiLanguageInfo();
            // Of the four menu values only two yield a code, and the order is not fixed, hence the
            // sort before comparing.
            Assert.Equal(new[] { 3, 9 }, info.GetTranslatedLanguagedCodeForMenu().OrderBy(x => x));
            Assert.Equal("Demo-Export", info.GetTranslatedTextForMenu(9));
            // Codes 22 and 14 get null rather than some fallback text.
            Assert.Null(info.GetTranslatedTextForMenu(22));
            Assert.Null(info.GetTranslatedTextForMenu(14));
            // Parameter text is looked up by language code, source id and parameter name; only a
            // deDE value exists, so code 3 gets null.
            Assert.Equal("Konto", info.GetTranslationTextForSCParameter(9, "S1", "Account"));
            Assert.Null(info.GetTranslationTextForSCParameter(3, "S1", "Account"));
            // The same code 9 that returned the deDE menu text sets DisplayLanguage to deDE.
            flow.SetDisplayLanguageUsingB1Language(9);
            Assert.Equal(BELLERIA.Data.Translation.Data.Languages.Code.deDE, flow.DisplayLanguage);

            // Clean removes the whole package folder, including the Mapping1 subfolder.
            flow.Clean();
            Assert.False(Directory.Exists(flow.Helper.PackageFolder));
        }

        [Fact]
        public void NewerSchemaEncryptedAndEmptyPackagesAreRefused()
        {
            // A flow with schema version 3.0 is refused while loading, with a message that is
            // exactly @11.
            Assert.Equal("@11", Assert.Throws<FlowRunTimeException>(() => Load(Flow("3.0", "XML", TotalTemplate))).Message);

            string file = Path.GetTempFileName();
            // Four arbitrary bytes are read as a package; the path overload reports them with a
            // message containing encrypted.
            File.WriteAllBytes(file, new byte[] { 0x12, 0x34, 0x56, 0x78 });
            Assert.Contains("encrypted", Assert.Throws<FlowRunTimeException>(() => new FlowManager().GetInstance(file)).Message);
            // The byte-array overload wraps that report: the text is in InnerException, not in the
            // outer message.
            FlowRunTimeException fromBytes = Assert.Throws<FlowRunTimeException>(() => new FlowManager().GetInstance(File.ReadAllBytes(file), false));
            Assert.Contains("encrypted", fromBytes.InnerException.Message);
            File.Delete(file);
            // An empty byte array is refused with FlowRunTimeException as well.
            Assert.Throws<FlowRunTimeException>(() => new FlowManager().GetInstance(new byte[0], false));
        }

        [Fact]
        public void MappingRunsOnItsInputAndWritesTheOutput()
        {
            FlowInstance flow = Load(Flow("2.52", "XML", TotalTemplate));
            MappingInstance mapping = flow.GetMappingInstances().Single();
            XMLTreeInstance tree = mapping.GetTreeInstances().Single();

            // SetContent returns the validation messages: none for well-formed, schema-valid
            // input, after which the state is Valid.
            Assert.Empty(tree.SetContent(Invoice, false));
            Assert.Equal(TreeInstanceState.Valid, tree.State);
            // With a null signer the mapping runs unsigned, and an empty message list means it
            // succeeded.
            Assert.Empty(mapping.ExecuteAndValidateEx(true, null));

            // XDoc reparses the written file so the declaration and layout do not matter; 10.5 +
            // 19.5 = 30.
            Assert.Equal("<Total>30</Total>", XDoc(File.ReadAllText(mapping.GetOutputTempFilePath())));
            Assert.Equal(FlowExecutionState.Finished, flow.State);
            flow.Clean();
        }

        [Fact]
        public void SecondTreeIsTheStylesheetsParameter()
        {
            // The stylesheet declares a parameter rates, and the parameters element binds it to
            // the extra input id 3, so the Rates tree's document arrives as $rates.
            FlowInstance flow = Load(Flow("2.52", "XML",
                "<xsl:param name='rates' /><xsl:template match='/'><Total><xsl:value-of select='sum(/Invoice/Line/@amount) * $rates/Rates/@factor' /></Total></xsl:template>",
                "<input id='3' name='Rates' type='XML' />", "<parameters><parameter name='rates' refID='3' /></parameters>"));
            MappingInstance mapping = flow.GetMappingInstances().Single();
            XMLTreeInstance[] trees = mapping.GetTreeInstances();
            // Trees come back in input order: index 0 is Invoice, index 1 is Rates.
            trees[0].SetContent(Invoice, false);
            trees[1].SetContent(Encoding.UTF8.GetBytes("<Rates factor='2' />"), false);

            Assert.Empty(mapping.ExecuteAndValidateEx(true, null));
            // 30 from the lines times factor 2 gives 60.
            Assert.Equal("<Total>60</Total>", XDoc(File.ReadAllText(mapping.GetOutputTempFilePath())));
            flow.Clean();
        }

        [Fact]
        public void CrystalLayoutIsExportedWithTheTextFilesRecords()
        {
            // An input of type crystal becomes the second tree, which hands out a temp path for a
            // report layout instead of taking XML content.
            FlowInstance flow = Load(Flow("2.52", "XML", TotalTemplate, "<input id='3' name='Payments' type='crystal' />"));
            string rpt = flow.GetMappingInstances().Single().GetTreeInstances()[1].GetRptTempFilePath();
            // The layout names one table, OVPM, on connection c0.
            File.WriteAllText(rpt, "<report title='Payments'><connection id='c0' /><table name='OVPM' connection='c0' /></report>");
            string text = Path.Combine(flow.Helper.PackageFolder, "payments.txt");
            // Tab-separated text with the header row first; each later row is expected as one
            // record of the table.
            File.WriteAllText(text, "DocNum\tCardCode\tDocTotal\n1\tC1\t10.50\n2\tC2\t19.50\n3\tC1\t5.00\n");

            XmlDocument export = new XmlDocument();
            // ExportCRToXML returns the layout as XML text with the records added under the table;
            // each record has one child element per header column.
            export.LoadXml(flow.ExportCRToXML(rpt, text));
            Assert.Equal("Payments", export.DocumentElement.GetAttribute("title"));
            Assert.Equal(new[] { "1 C1 10.50", "2 C2 19.50", "3 C1 5.00" }, export.SelectNodes("/report/table[@name='OVPM']/record").Cast<XmlElement>()
                .Select(r => r["DocNum"].InnerText + " " + r["CardCode"].InnerText + " " + r["DocTotal"].InnerText));
            flow.Clean();
        }

        private static string XDoc(string xml)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d.DocumentElement.OuterXml;
        }

        [Fact]
        public void BadInputAndFailingRulesComeBackAsMessages()
        {
            // xsl:message with terminate='yes' stops the transform with an error on any input.
            FlowInstance flow = Load(Flow("2.52", "XML", "<xsl:template match='/'><xsl:message terminate='yes'>stop</xsl:message></xsl:template>"));
            MappingInstance mapping = flow.GetMappingInstances().Single();
            XMLTreeInstance tree = mapping.GetTreeInstances().Single();

            // Even before content is set, running the mapping yields exactly one message, of Error
            // severity, compared as an int.
            Assert.Equal((int)ValidateMessageSeverity.Error, Assert.Single(mapping.ExecuteAndValidate()).GetSeverity());
            // Text that is not XML gives messages and state NotXML.
            Assert.NotEmpty(tree.SetContent(Encoding.UTF8.GetBytes("not xml"), false));
            Assert.Equal(TreeInstanceState.NotXML, tree.State);
            // Well-formed XML that breaks the schema, amount not being a decimal, gives messages
            // and state WellFormed, not Valid.
            Assert.NotEmpty(tree.SetContent(Encoding.UTF8.GetBytes("<Invoice><Line amount='x' /></Invoice>"), false));
            Assert.Equal(TreeInstanceState.WellFormed, tree.State);

            tree.SetContent(Invoice, false);
            // With valid input the terminating stylesheet still fails the run: one message
            // carrying the exception text, and the flow state Failed.
            ValidateMessage failed = Assert.Single(mapping.ExecuteAndValidate());
            Assert.NotNull(failed.GetExceptionMessage());
            Assert.Equal(FlowExecutionState.Failed, flow.State);
            flow.Clean();
        }

        /// <summary>
        /// A self-signed certificate made with openssl and put with its private key into Mono's
        /// CurrentUser/My store under the given settings folder, as README says.
        /// </summary>
        private static X509Certificate2 MakeCertificate(string config)
        {
            // Work folder for the key and certificate files, removed once the certificate is in
            // the store.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // A 2048-bit RSA key without passphrase and a self-signed certificate valid for two
            // days.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=Runtime-Test", dir, config);
            // Packs key and certificate into a PKCS#12 file protected by a password, using SHA1
            // and 3DES for the key, certificate and MAC.
            Run("openssl", "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg SHA1", dir, config);
            // certmgr adds the PKCS#12 file with its key to the current user's My store, which
            // lands under the config folder because Run sets XDG_CONFIG_HOME.
            Run("certmgr", "-add -c -p pw My c.pfx", dir, config);
            // Only the public certificate is read back; the private key stays in the store, where
            // the signer has to find it.
            X509Certificate2 cert = new X509Certificate2(File.ReadAllBytes(Path.Combine(dir, "c.pem")));
            Directory.Delete(dir, true);
            return cert;
        }

        private static void Run(string program, string args, string dir, string config)
        {
            // Standard output is redirected and read to the end before WaitForExit, so the child
            // cannot block on a full pipe.
            ProcessStartInfo start = new ProcessStartInfo(program, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            // Every tool runs with the same XDG_CONFIG_HOME, so the store certmgr writes sits
            // under the given folder.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            using (Process p = Process.Start(start))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Runs a mapping with a signer that takes its certificate from the store. Mono reads the
        /// store's folder once in an application domain, so this runs in a domain of its own.
        /// </summary>
        public class StoreSigner : MarshalByRefObject
        {
            /// <summary>
            /// Loads a new flow inside this domain, sets the Invoice content with the flag true,
            /// runs the mapping with a signer for the given method and returns the output path for
            /// the caller to read.
            /// </summary>
            public string Sign(SignatureMethod method, string outputType, string template, string thumbprint)
            {
                FlowInstance flow = Load(Flow("2.52", outputType, template));
                MappingInstance mapping = flow.GetMappingInstances().Single();
                mapping.GetTreeInstances().Single().SetContent(Invoice, true);
                SignatureInstance signer = new SignatureManager().GetInstance(method);
                // The certificate is looked up in the store by its thumbprint.
                signer.SetSignatureCertificate(thumbprint, true);
                // Signing is part of ExecuteAndValidateEx; an empty message list means the run and
                // the signature both succeeded.
                Assert.Empty(mapping.ExecuteAndValidateEx(true, signer));
                return mapping.GetOutputTempFilePath();
            }
        }

        [Fact]
        public void SignersSignTheOutputWithTheCertificatesKey()
        {
            // A fresh folder to serve as XDG_CONFIG_HOME, so the test store starts empty and is
            // removed in finally.
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            X509Certificate2 cert = MakeCertificate(config);
            RSA pub = cert.GetRSAPublicKey();
            // The previous value is kept for finally; the domain is created after the variable is
            // set, so its store reads the test folder.
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            AppDomain domain = AppDomain.CreateDomain("store", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // StoreSigner derives from MarshalByRefObject, so calls go through a proxy into
                // the new domain and only strings come back.
                StoreSigner store = (StoreSigner)domain.CreateInstanceAndUnwrap(typeof(StoreSigner).Assembly.FullName, typeof(StoreSigner).FullName);
                XmlDocument es = new XmlDocument { PreserveWhitespace = true };
                es.Load(store.Sign(SignatureMethod.SPANISH_ELECTRONIC_DOCUMENT, "XML",
                    "<xsl:template match='/'><fe:Facturae xmlns:fe='http://www.facturae.es/Facturae/2009/v3.2/Facturae'><Total>30</Total></fe:Facturae></xsl:template>", cert.Thumbprint));
                // SignedInfo canonicalized with the namespaces in scope where it sits, as a verifier does.
                XmlNode signedInfo = es.GetElementsByTagName("SignedInfo", "http://www.w3.org/2000/09/xmldsig#")[0];
                XmlDocument si = new XmlDocument { PreserveWhitespace = true };
                si.LoadXml(signedInfo.OuterXml);
                // The copied SignedInfo loses the namespaces declared on its ancestors, so the fe
                // and etsi prefixes are declared on it again before canonicalizing.
                si.DocumentElement.SetAttribute("xmlns:fe", "http://www.facturae.es/Facturae/2009/v3.2/Facturae");
                si.DocumentElement.SetAttribute("xmlns:etsi", "http://uri.etsi.org/01903/v1.3.2#");
                XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
                c14n.LoadInput(si);
                byte[] canonical = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
                byte[] value = Convert.FromBase64String(es.GetElementsByTagName("SignatureValue", "http://www.w3.org/2000/09/xmldsig#")[0].InnerText);
                // SignatureValue has to verify as an RSA PKCS#1 SHA1 signature over those
                // canonical bytes, using only the certificate's public key.
                Assert.True(pub.VerifyData(canonical, value, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

                XmlDocument cr = new XmlDocument();
                cr.Load(store.Sign(SignatureMethod.COSTA_RICA_ELECTRONIC_DOCUMENT, "XML",
                    "<xsl:template match='/'><Doc><FirmaDigital><firma>x</firma><x509Certificado>x</x509Certificado></FirmaDigital></Doc></xsl:template>", cert.Thumbprint));
                SignedCms cms = new SignedCms();
                // For COSTA_RICA_ELECTRONIC_DOCUMENT the firma placeholder is replaced by a base64
                // CMS signed message; CheckSignature with true verifies it against the test
                // certificate without building a trust chain.
                cms.Decode(Convert.FromBase64String(cr.SelectSingleNode("//firma").InnerText));
                cms.CheckSignature(new X509Certificate2Collection(cert), true);

                XmlDocument cz = new XmlDocument();
                cz.Load(store.Sign(SignatureMethod.CZECH_EET, "XML",
                    "<xsl:template match='/'><Trzba xmlns='http://fs.mfcr.cz/eet/schema/v3'><Data dic_popl='CZ1' id_provoz='1' id_pokl='P' porad_cis='7' dat_trzby='2024-01-01T10:00:00+01:00' celk_trzba='30.00' />" +
                    "<KontrolniKody><pkp /><bkp /></KontrolniKody></Trzba></xsl:template>", cert.Thumbprint));
                // For CZECH_EET the pkp element gets a SHA256 RSA signature over the Data
                // attribute values joined with |, in the order shown.
                byte[] pkp = Convert.FromBase64String(cz.GetElementsByTagName("pkp", "http://fs.mfcr.cz/eet/schema/v3")[0].InnerText);
                Assert.True(pub.VerifyData(Encoding.UTF8.GetBytes("CZ1|1|P|7|2024-01-01T10:00:00+01:00|30.00"), pkp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                // For MEXICO_CFDI with text output the file splits on CRLF into the transformed
                // line and a base64 SHA256 signature of that line.
                string[] mx = File.ReadAllText(store.Sign(SignatureMethod.MEXICO_CFDI, "txt",
                    "<xsl:output method='text' /><xsl:template match='/'>||3.3|<xsl:value-of select='sum(//@amount)' />||</xsl:template>", cert.Thumbprint)).Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Equal("||3.3|30||", mx[0]);
                Assert.True(pub.VerifyData(Encoding.UTF8.GetBytes(mx[0]), Convert.FromBase64String(mx[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            finally
            {
                // Runs even when an assertion fails: the domain is unloaded before the variable is
                // restored and the store folder deleted.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                Directory.Delete(config, true);
            }
        }

        [Fact]
        public void UnknownCertificateIsNotFound()
        {
            // The chain from GetInstance to SetSignatureCertificate must end in
            // CertificateNotFoundException for this thumbprint, with no certificate made by this
            // test.
            Assert.Throws<CertificateNotFoundException>(() =>
                new SignatureManager().GetInstance(SignatureMethod.MEXICO_CFDI).SetSignatureCertificate("0000000000000000000000000000000000000000", true));
        }
    }
}
