using System.IO;
using System.Linq;
using System.Xml;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace B1Studio.VSIntegration.B1DesignerVSPackage.Utilities
{
    /// <summary>
    /// Moves forms between the solution's projects (.b1f items: a &lt;form uid=".." FormType=".."
    /// type="UserForm|SystemForm|UDOForm"&gt; document) and the solution's package (.b1s), where each
    /// project is kept under its GUID as an "Add-on".
    /// </summary>
    internal static class B1sFileHelper
    {
        private static readonly string[] FormTypes = { "UserForm", "SystemForm", "UDOForm" };

        /// <summary>
        /// Writes the forms that are kept only in the package into their empty .b1f files.
        /// </summary>
        public static void ConvertIntoNoB1sVersion(B1DesignerPackage package)
        {
            var manager = package.B1sFileManager;
            if (manager == null)
            {
                return;
            }
            foreach (Project project in Projects(package))
            {
                string guid = ProjectGuid(package, project);
                foreach (ProjectItem item in VSProject.GetB1fProjectItems(project.ProjectItems))
                {
                    string file = item.FileNames[1];
                    string formType, formid, content = null;
                    GetProjectInfo(item, out formType, out formid);
                    if ((!File.Exists(file) || new FileInfo(file).Length == 0) && manager.GetFileContent(guid, formid, ref content))
                    {
                        File.WriteAllText(file, content);
                    }
                }
            }
        }

        /// <summary>
        /// Puts every form of every project into the package, so that it is complete.
        /// </summary>
        public static void GenerateCompleteB1S(B1DesignerPackage package)
        {
            var manager = package.B1sFileManager;
            foreach (Project project in Projects(package))
            {
                string guid = ProjectGuid(package, project);
                manager.CreateNewProject(guid, "Add-on");
                foreach (ProjectItem item in VSProject.GetB1fProjectItems(project.ProjectItems))
                {
                    string formType, formid;
                    GetProjectInfo(item, out formType, out formid);
                    string content = GetFileContent(package, item);
                    string kind = GetFormType(package, item);
                    if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(kind))
                    {
                        manager.CreateNewFile(guid, formid, kind);
                        manager.SetFileContent(guid, formid, content);
                    }
                }
            }
        }

        /// <summary>
        /// The form's FormType and uid; the uid defaults to the file name.
        /// </summary>
        public static void GetProjectInfo(ProjectItem item, out string formType, out string formid)
        {
            XmlElement form = Form(item);
            formType = form?.GetAttribute("FormType") ?? string.Empty;
            formid = form != null && form.HasAttribute("uid") ? form.GetAttribute("uid") : Path.GetFileNameWithoutExtension(item.Name);
        }

        public static string GetFileContent(B1DesignerPackage package, ProjectItem item)
        {
            string file = item.FileNames[1];
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// UserForm, SystemForm or UDOForm; empty for anything else.
        /// </summary>
        public static string GetFormType(B1DesignerPackage package, ProjectItem item)
        {
            string type = Form(item)?.GetAttribute("type");
            return FormTypes.Contains(type) ? type : string.Empty;
        }

        private static XmlElement Form(ProjectItem item)
        {
            string content = GetFileContent(null, item);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(content);
            return doc.SelectSingleNode("form") as XmlElement;
        }

        private static System.Collections.Generic.IEnumerable<Project> Projects(B1DesignerPackage package)
        {
            var dte = (DTE)package.GetService(typeof(DTE));
            return dte.Solution.Projects.Cast<Project>().Where(p => p.ConfigurationManager != null);
        }

        private static string ProjectGuid(B1DesignerPackage package, Project project)
        {
            IVsHierarchy hierarchy;
            ((IVsSolution)package.GetService(typeof(SVsSolution))).GetProjectOfUniqueName(project.UniqueName, out hierarchy);
            return VSProject.GetProjectGuid(package, hierarchy).ToString("B");
        }
    }
}
