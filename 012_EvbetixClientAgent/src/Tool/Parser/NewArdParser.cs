using System.Collections.Generic;
using System.Xml;
using Tool.Model;

namespace Tool.Parser
{
    /// <summary>
    /// Reads a registration file of schema 3.0 and later: each platform has its own element, x86 and x64, with
    /// the attributes Executable and ExecutableDir (the add-on's folder in the package) and its own
    /// Installation (and Uninstallation) elements. The platform follows from the executables that are named.
    /// </summary>
    public class NewArdParser : ArdParser
    {
        public override Extension parse(string ardFile, bool ignoreDependencies)
        {
            XmlElement root = Load(ardFile);
            XmlElement x86 = root["x86"];
            XmlElement x64 = root["x64"];

            List<FileInfo> installationFiles = GetFiles(x86, "Installation");
            installationFiles.AddRange(GetFiles(x64, "Installation"));
            List<FileInfo> uninstallationFiles = GetFiles(x86, "Installation", "Uninstallation");
            uninstallationFiles.AddRange(GetFiles(x64, "Installation", "Uninstallation"));

            return new Extension(Attribute(root, "Name"), Attribute(root, "AddOnName"), Attribute(root, "Version"),
                Attribute(root, "Vendor"), Attribute(root, "Namespace"), Attribute(root, "ContactData"), Attribute(root, "Group"),
                Attribute(root, "Type"), Attribute(root, "SchemaVersion"), Mode.Default,
                Attribute(x86, "Executable"), null, Attribute(x86, "ExecutableDir"),
                Attribute(x64, "Executable"), null, Attribute(x64, "ExecutableDir"),
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                true, true, true, 0, 0, 0, false, true, false, false,
                new List<Validity>(), new List<Property>(), new List<Property>(), new List<Property>(),
                installationFiles, uninstallationFiles);
        }
    }
}
