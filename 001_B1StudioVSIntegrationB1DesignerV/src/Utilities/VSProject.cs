using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    /// <summary>
    /// Reads a Visual Studio project: its GUID and its form (.b1f) items.
    /// </summary>
    internal static class VSProject
    {
        public static Guid GetProjectGuid(IServiceProvider provider, IVsHierarchy hierarchy)
        {
            Guid guid;
            var solution = (IVsSolution)provider.GetService(typeof(SVsSolution));
            solution.GetGuidOfProject(hierarchy, out guid);
            return guid;
        }

        /// <summary>
        /// The .b1f items of a project, folders searched too.
        /// </summary>
        public static IEnumerable<ProjectItem> GetB1fProjectItems(ProjectItems items)
        {
            var found = new List<ProjectItem>();
            foreach (ProjectItem item in items)
            {
                if (item.Name.EndsWith(".b1f", StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(item);
                }
                else if (item.ProjectItems != null)
                {
                    found.AddRange(GetB1fProjectItems(item.ProjectItems));
                }
            }
            return found;
        }

        public static bool IsCodeFile(string name)
        {
            string extension = Path.GetExtension(name).ToLowerInvariant();
            return extension == ".cs" || extension == ".vb";
        }
    }

    /// <summary>
    /// Edits the code-behind of a form.
    /// </summary>
    internal static class FileCodeModelHelper
    {
        /// <summary>
        /// Sets the form resource of the FormAttribute in the code file to the form id.
        /// </summary>
        public static void ChangeFormResource(FileCodeModel codeModel, string formId)
        {
            string file = codeModel.Parent.FileNames[1];
            string code = File.ReadAllText(file);
            string changed = System.Text.RegularExpressions.Regex.Replace(code,
                @"(\[\s*(?:[\w.]+\.)?Form(?:Attribute)?\s*\(\s*)""[^""]*""", "${1}\"" + formId + "\"");
            if (changed != code)
            {
                File.WriteAllText(file, changed);
            }
        }
    }

    internal static class ProjectItemGenerator
    {
        /// <summary>
        /// True when no solution with a project is open.
        /// </summary>
        public static bool IsCurSolutionEmpty()
        {
            var dte = B1DesignerPackage.Instance?.GetService(typeof(DTE)) as DTE;
            return dte == null || dte.Solution == null || dte.Solution.Projects.Count == 0;
        }
    }
}

// B1NamepipeHelper.cs imports these namespaces and uses none of their types.
namespace B1Studio.Common.Logging { }
namespace B1Studio.Designer.Framework.ToolBox { }
namespace B1Studio.Designer.UI { }
