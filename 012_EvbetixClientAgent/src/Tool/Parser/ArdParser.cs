using System;
using System.Collections.Generic;
using System.Xml;
using Tool.Model;

namespace Tool.Parser
{
    /// <summary>
    /// Reads an add-on registration file (.ard), an XML document. The root element carries the add-on's
    /// attributes (Name, Version, Vendor, Namespace, Type, SchemaVersion, Platform, Executable); the files are
    /// listed in Installation elements, each holding
    /// Files/File[@FileName, @Shared = Y|N]/Actions/(Register32bit|Register64bit|Unregister32bit|Unregister64bit).
    /// The installation takes the files of the Installation elements; the uninstallation those and the files of
    /// Uninstallation elements, which are written alike. This parser takes such elements anywhere in the document.
    /// </summary>
    public class ArdParser
    {
        /// <summary>
        /// Parses the file. With ignoreDependencies the add-on's validities (the versions it depends on) are
        /// not read.
        /// </summary>
        public virtual Extension parse(string ardFile, bool ignoreDependencies)
        {
            XmlElement root = Load(ardFile);
            return new Extension(Attribute(root, "Name"), Attribute(root, "Version"), Attribute(root, "Vendor"),
                Attribute(root, "Namespace"), Attribute(root, "ContactData"), Attribute(root, "Group"), Attribute(root, "Type"),
                Attribute(root, "SchemaVersion"), Mode.Default, Attribute(root, "Executable"), null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                true, true, true, 0, 0, 0, false, true, false, false,
                new List<Validity>(), new List<Property>(), new List<Property>(), new List<Property>(),
                GetFiles(root, "Installation"), GetFiles(root, "Installation", "Uninstallation"), Attribute(root, "Platform"));
        }

        protected static XmlElement Load(string ardFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ardFile);
            return doc.DocumentElement;
        }

        protected static string Attribute(XmlElement element, string name)
        {
            return element != null && element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        /// <summary>
        /// The files of every element of those names below the given one.
        /// </summary>
        protected static List<FileInfo> GetFiles(XmlElement element, params string[] sectionNames)
        {
            List<FileInfo> files = new List<FileInfo>();
            if (element == null)
            {
                return files;
            }

            foreach (string sectionName in sectionNames)
            {
                foreach (XmlElement section in element.GetElementsByTagName(sectionName))
                {
                    foreach (XmlNode node in section.SelectNodes("Files/File"))
                    {
                        FileInfo file = new FileInfo();
                        file.FileName = node.Attributes["FileName"].Value;
                        XmlAttribute shared = node.Attributes["Shared"];
                        file.IsShared = shared != null && (shared.Value == "Y" || string.Equals(shared.Value, "true", StringComparison.OrdinalIgnoreCase));
                        file.Actions = new List<string>();
                        foreach (XmlNode action in node.SelectNodes("Actions/*"))
                        {
                            file.Actions.Add(action.Name);
                        }
                        files.Add(file);
                    }
                }
            }
            return files;
        }
    }
}
