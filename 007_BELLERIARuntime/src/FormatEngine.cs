using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Linq;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace BELLERIA.Runtime {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class outputType {
        
        private complexPropertyType[] propertyField;
        
        private ruleType ruleField;
        
        private outputTypeType typeField;
        
        private string idField;

        private bool finalField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("property")]
        public complexPropertyType[] property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        /// <remarks/>
        public ruleType rule {
            get {
                return this.ruleField;
            }
            set {
                this.ruleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public outputTypeType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "positiveInteger")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool final {
            get {
                return this.finalField;
            }
            set {
                this.finalField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class ruleType {
        private parametersTypeParameter[] parametersField;
        
        private System.Xml.XmlElement contentField;
        
        private ruleTypePlaceHolderContent[] placeHolderContentsField;
        
        private ruleTypeType typeField;
        
        private decimal versionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("parameter", IsNullable=false)]
        public parametersTypeParameter[] parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        public System.Xml.XmlElement content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("placeHolderContent", IsNullable=false)]
        public ruleTypePlaceHolderContent[] placeHolderContents {
            get {
                return this.placeHolderContentsField;
            }
            set {
                this.placeHolderContentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ruleTypeType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:SAPBusinessOne:schemas:formatdefinition")]
    public class parametersTypeParameter {
        private System.Xml.XmlQualifiedName nameField;
        
        private string refIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
        public string refID {
            get {
                return this.refIDField;
            }
            set {
                this.refIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class ruleTypePlaceHolderContent {

        private System.Xml.XmlElement anyField;

        private string placeHolderIdField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string placeHolderId {
            get {
                return this.placeHolderIdField;
            }
            set {
                this.placeHolderIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    public class flowType {
        
        private mappingType[] mappingField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mapping")]
        public mappingType[] mapping {
            get {
                return this.mappingField;
            }
            set {
                this.mappingField = value;
            }
        }
    }
    
    public class StreamHelper {
        public static void SaveToFile(Stream s, string filePath) {
            using (FileStream wfs = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
                byte[] buffer = new byte[65536];
                s.Seek(0, SeekOrigin.Begin);
                int read = 0;
                while ((read = s.Read(buffer, 0, buffer.Length)) > 0) {
                    wfs.Write(buffer, 0, read);
                }
            }
        }
        public static void SaveToFile(Stream s, string filePath, Encoding encoding) {
            if (s == null || s.Length <= 0)
                return;
            using (TextWriter tw = new StreamWriter(filePath, false, encoding)) {
                byte[] bRead = new byte[s.Length];
                byte[] utf8_bom = new byte[3];
                if (s.Length >= 3) {
                    s.Read(utf8_bom, 0, 3);
                    if (utf8_bom[0] != 0xEF || utf8_bom[1] != 0xBB || utf8_bom[2] != 0xBF) {
                        // not UTF-8
                        s.Position = 0;
                    }
                }
                int read = 0;
                while ((read = s.Read(bRead, 0, bRead.Length)) > 0) {
                    String temp = Encoding.UTF8.GetString(bRead, 0, read);
                    tw.Write(temp.ToCharArray());
                }
            }
        }

        public static System.IO.Stream ReadString(string strContent) {
            System.IO.MemoryStream bufStream = new System.IO.MemoryStream();
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(strContent);
            bufStream.Write(buffer, 0, buffer.Length);
            bufStream.Seek(0, SeekOrigin.Begin);
            return bufStream;
        }

        public static System.IO.Stream ReadBytes(byte[] bytes) {
            System.IO.MemoryStream bufStream = new System.IO.MemoryStream();
            bufStream.Write(bytes, 0, bytes.Length);
            bufStream.Seek(0, SeekOrigin.Begin);
            return bufStream;
        }

        public static System.Text.Encoding GetEncoding(int encode) {
            System.Text.Encoding enc = null;
            if (encode < 60000) {
                if (encode == 1255) {
                    encode = 862;
                }
                enc = System.Text.Encoding.GetEncoding(encode);
            }
            else if (encode == 65001) {
                enc = new System.Text.UTF8Encoding(true);
            }
            else if (encode == 65002) {
                enc = new System.Text.UTF8Encoding(false);
            }
            else if (encode == 70000) {
                enc = new System.Text.UnicodeEncoding(false, true);
            }
            else if (encode == 70001) {
                enc = new System.Text.UnicodeEncoding(true, true);
            }
            else if (encode == 70002) {
                enc = new System.Text.UnicodeEncoding(false, true);
            }
            return enc;
        }
    }
    
    public class XmlSchemaSetSerializer {
        public static string Serialize(System.Xml.Schema.XmlSchemaSet xss) {
            System.Xml.Schema.XmlSchema xsItem = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = false;
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings)) {
                writer.WriteStartElement("XmlSchemaSet");
                System.Collections.Generic.LinkedList<System.Xml.Schema.XmlSchema> others = new System.Collections.Generic.LinkedList<System.Xml.Schema.XmlSchema>();
                System.Collections.Generic.List<System.Xml.Schema.XmlSchema> left = new System.Collections.Generic.List<System.Xml.Schema.XmlSchema>();
                foreach (System.Xml.Schema.XmlSchema xsTemp in xss.Schemas()) {
                    others.AddLast(xsTemp);
                    left.Add(xsTemp);
                }
                while (left.Count > 0) {
                    System.Xml.Schema.XmlSchema xsCurrent = left[0];
                    left.RemoveAt(0);
                    if (xsCurrent.Includes.Count > 0) {
                        foreach (System.Xml.Schema.XmlSchemaObject it in xsCurrent.Includes) {
                            if (it is System.Xml.Schema.XmlSchemaExternal) {
                                System.Xml.Schema.XmlSchema xs = (it as System.Xml.Schema.XmlSchemaExternal).Schema;
                                if (xs != null && !others.Contains(xs)) {
                                    others.AddLast(xs);
                                    left.Add(xs);
                                }
                            }
                            else
                            {
                                LoggerHelper.GetLogger().Warning("Unknown xml schema includes found:" + it.GetType());
                            }
                        }
                    }
                }
                foreach (System.Xml.Schema.XmlSchema xs in others) {
                    xsItem = xs;
                    writer.WriteStartElement("XmlSchema");
                    xsItem.Write(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
            }
            return sb.ToString();
        }

        internal class InternalResolver : System.Xml.XmlResolver {
            public override System.Net.ICredentials Credentials {
                set {
                    LoggerHelper.GetLogger().Info("In InternalResolver.Credentials");
                    return;
                }
            }
            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
                LoggerHelper.GetLogger().Info("In InternalResolver.GetEntity()");
                return null;
            }
        }

        public static System.Xml.Schema.XmlSchemaSet Deserialize(string strXss) {
            System.Xml.Schema.XmlSchemaSet xss = new System.Xml.Schema.XmlSchemaSet();
            xss.XmlResolver = null;
            using (System.IO.StringReader sreader = new System.IO.StringReader(strXss)) {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sreader)) {
                    reader.Read();
                    while (reader.NodeType != System.Xml.XmlNodeType.Element && reader.LocalName.Equals("XmlSchemaSet")) {
                        reader.Read();
                    }
                    reader.Read();
                    while (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("XmlSchema")) {
                        System.Xml.Schema.XmlSchema xs;
                        using (System.IO.StringReader schemaReader = new System.IO.StringReader(reader.ReadInnerXml())) {
                            xs = System.Xml.Schema.XmlSchema.Read(schemaReader, null);
                            xss.Add(xs);
                        }
                    }
                }
            }
            return xss;
        }
    }

    class SchemaVersionManager {
        public static int CompareToRuntime(string formatVer) {
            Version fv = new Version(formatVer);
            Version c = new Version(SchemaVersions.CurrentVersion);
            return fv.CompareTo(c);
        }
    }

    public class SchemaVersions {
        public static string VERSION_1_0 = "1.0";
        public static string VERSION_2_0 = "2.0";

        public static string VERSION_2_5 = "2.50";
        public static string VERSION_2_51 = "2.51";
        public static string VERSION_2_52 = "2.52";

        public static string CurrentVersion = VERSION_2_52;
    }
}
