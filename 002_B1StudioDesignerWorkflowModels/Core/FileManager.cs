using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace B1Studio.Designer.FileManager
{
    /// <summary>
    /// A .b1s package: an XML file of projects (id, type), each holding files (id, type, content):
    /// &lt;b1s&gt;&lt;project id=".." type=".."&gt;&lt;file id=".." type=".."&gt;content&lt;/file&gt;&lt;/project&gt;&lt;/b1s&gt;
    /// </summary>
    public class B1SFileManager
    {
        protected XElement m_root = new XElement("b1s");

        public string B1sPackageName { get; set; }

        /// <summary>
        /// Loads the package file; a file that does not exist yet, or an empty one, gives an empty package.
        /// </summary>
        public void Initialize()
        {
            m_root = File.Exists(B1sPackageName) && new FileInfo(B1sPackageName).Length > 0 ? XElement.Load(B1sPackageName) : new XElement("b1s");
        }

        public void SaveAllFiles()
        {
            Save(B1sPackageName);
        }

        /// <summary>
        /// Writes a copy of the whole package to path; an existing file is kept unless overwrite is set.
        /// </summary>
        public void Duplicate(string path, bool overwrite)
        {
            if (File.Exists(path) && !overwrite)
            {
                return;
            }
            Save(path);
        }

        /// <summary>
        /// Drops a project of the given type and saves the package.
        /// </summary>
        public void DeleteProject(string projectId, string projectType)
        {
            var project = FindProject(projectId);
            if (project != null && (string)project.Attribute("type") == projectType)
            {
                project.Remove();
                SaveAllFiles();
            }
        }

        public bool GetFileContent(string projectId, string fileId, ref string content)
        {
            var file = FindFile(projectId, fileId);
            if (file == null)
            {
                return false;
            }
            content = file.Value;
            return true;
        }

        protected XElement FindProject(string projectId)
        {
            return m_root.Elements("project").FirstOrDefault(p => (string)p.Attribute("id") == projectId);
        }

        protected XElement FindFile(string projectId, string fileId)
        {
            var project = FindProject(projectId);
            return project?.Elements("file").FirstOrDefault(f => (string)f.Attribute("id") == fileId);
        }

        private void Save(string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            m_root.Save(path);
        }
    }

    /// <summary>
    /// A package that projects and files are added to.
    /// </summary>
    public class B1SFileManagerEx : B1SFileManager
    {
        public void CreateNewProject(string projectId, string projectType)
        {
            if (FindProject(projectId) == null)
            {
                m_root.Add(new XElement("project", new XAttribute("id", projectId), new XAttribute("type", projectType)));
            }
        }

        /// <summary>
        /// Adds an empty file to a project, replacing one with the same id.
        /// </summary>
        public void CreateNewFile(string projectId, string fileId, string fileType)
        {
            FindFile(projectId, fileId)?.Remove();
            FindProject(projectId).Add(new XElement("file", new XAttribute("id", fileId), new XAttribute("type", fileType)));
        }

        public void SetFileContent(string projectId, string fileId, string content)
        {
            FindFile(projectId, fileId).Value = content;
        }
    }
}
