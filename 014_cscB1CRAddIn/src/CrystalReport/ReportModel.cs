using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;

namespace cscB1CRAddIn.CrystalReport
{
    /// <summary>
    /// The translatable texts of a report as a tree: the report, then its title; a node's full path is the
    /// names from the root down, joined by "/".
    /// </summary>
    public class ReportModel
    {
        public ReportNode Root { get; private set; }

        public ReportModel(string rptFile)
        {
            ReportDocument doc = new ReportDocument();
            doc.Load(rptFile);
            Root = new ReportNode("Report", string.Empty, null);
            Root.ChildNodes.Add(new ReportNode("Title", doc.SummaryInfo.ReportTitle, Root));
            doc.Close();
        }

        public ReportNode GetNodeByFullPath(string fullPath)
        {
            return Find(Root, fullPath);
        }

        private static ReportNode Find(ReportNode node, string fullPath)
        {
            if (node.FullPath == fullPath) return node;
            foreach (ReportNode child in node.ChildNodes)
            {
                ReportNode found = Find(child, fullPath);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Writes the translated texts of the language into the report file.</summary>
        public void Apply(string rptFile, string language)
        {
            ReportDocument doc = new ReportDocument();
            doc.Load(rptFile);
            ReportNode title = GetNodeByFullPath("Report/Title");
            if (title.GetTranslation(language) != null) doc.SummaryInfo.ReportTitle = title.GetTranslation(language);
            doc.SaveAs(rptFile, doc.HasSavedData);
            doc.Close();
        }
    }

    /// <summary>
    /// A text of a report with its translations by language (full name); a locked text is not translated.
    /// </summary>
    public class ReportNode
    {
        private readonly string name;
        private readonly ReportNode parent;

        public ReportNode(string name, string text, ReportNode parent)
        {
            this.name = name;
            this.parent = parent;
            Text = text;
            ChildNodes = new List<ReportNode>();
            Translation = new Dictionary<string, string>();
        }

        public string Text { get; private set; }
        public bool IsLocked { get; set; }
        public List<ReportNode> ChildNodes { get; private set; }
        public Dictionary<string, string> Translation { get; private set; }
        /// <summary>Translations read from the company (AddTranslation with fromDatabase) rather than typed.</summary>
        public bool FromDatabase { get; private set; }

        public bool Leaf
        {
            get { return parent != null && ChildNodes.Count == 0; }
        }

        public string FullPath
        {
            get { return parent == null ? name : parent.FullPath + "/" + name; }
        }

        public bool HasChild()
        {
            return ChildNodes.Count > 0;
        }

        public bool HasTranslation()
        {
            return Translation.Count > 0;
        }

        public void AddTranslation(string language, string text, bool fromDatabase)
        {
            Translation[language] = text;
            FromDatabase = fromDatabase;
        }

        public string GetTranslation(string language)
        {
            string text;
            return Translation.TryGetValue(language, out text) ? text : null;
        }
    }
}
