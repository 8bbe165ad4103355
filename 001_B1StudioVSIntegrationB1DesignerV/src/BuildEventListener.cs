/*
 * After a solution build finishes, writes a .b1s package beside each project's build output and
 * fills it with converted forms. Each project that has a configuration manager first regenerates
 * the package's complete B1S content, which is duplicated to the output path. That copy is then
 * opened with a fresh B1SFileManagerEx and gets a VSIcreated project. Each form item with content
 * and a usable type is transformed by B1S2SRF; system forms are reduced to a delta against a
 * stored original. The item's code files are pointed at the form id before the result is stored.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using EnvDTE;
using B1Studio.VSIntegration.B1DesignerVSPackage.Utilities;
using B1Studio.Designer.FileManager;
using B1Studio.Designer.FormPackage;
using B1Studio.Designer.FormPackage.Model;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    class BuildEventListener : UpdateSolutionEventsListener
    {
        /// <summary>
        /// Name of the project created inside each output package to hold the converted forms.
        /// </summary>
        public const string DEFAULT_PROJECT = "VSIcreated";
        private B1DesignerPackage _package = null;
        public BuildEventListener(B1DesignerPackage package) : base(package)
        {
            _package = package;
            if (_package == null)
            {
                throw new InvalidOperationException();
            }

        }

        public override int UpdateSolution_Done(int succeeded, int modified, int cancelCommand)
        {
            DTE dte = ServiceProvider.GetService(typeof(DTE)) as DTE;
            Solution solution = dte.Solution;
            // With no file manager there is nothing to copy, so the build result is accepted as
            // is.
            if (_package.B1sFileManager == null)
            {
                return VSConstants.S_OK;
            }
            foreach (Project project in solution.Projects)
            {
                // Projects without a configuration manager get no output package.
                if (project.ConfigurationManager == null)
                {
                    continue;
                }
                string projectPath = Path.GetDirectoryName(project.FullName);
                string outpath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value.ToString();
                string assemblyName = project.Properties.Item("AssemblyName").Value.ToString();
                
                // A project in C:\Proj with OutputPath bin\Debug\ and AssemblyName AddOn gives
                // C:\Proj\bin\Debug\AddOn.b1s. OutputPath is joined to the name directly, so it
                // needs its trailing separator.
                string path = projectPath + Path.DirectorySeparatorChar + outpath + assemblyName + ".b1s";
                // Regenerated before each duplicate, so every output copy comes from current
                // content.
                B1sFileHelper.GenerateCompleteB1S(_package);
                _package.B1sFileManager.Duplicate(path, true);

                //cs and xml copy process
                B1SFileManagerEx manager = new B1SFileManagerEx();
                manager.B1sPackageName = path;
                manager.Initialize();
                manager.CreateNewProject(DEFAULT_PROJECT, "VSIBuilt");

                var projItems = VSProject.GetB1fProjectItems(project.ProjectItems);
                foreach (ProjectItem item in projItems)
                {
                    string formid, formType;

                    B1sFileHelper.GetProjectInfo(item, out formType, out formid);

                    string srfsrting = B1sFileHelper.GetFileContent(_package, item);
                    if (string.IsNullOrEmpty(srfsrting))
                        continue;

                    string formType2 = B1sFileHelper.GetFormType(_package, item);

                    if (string.IsNullOrEmpty(formType2))
                        continue;
                    // UDO forms are never written to the output package; only items with content
                    // and a form type reach the transform.
                    if (formType2 == "UDOForm")
                        continue;

                    B1S2SRF t = new B1S2SRF();
                    t.XmlInputString = srfsrting;
                    if (t.Transform())
                    {
                        string xmlString = t.XmlOutputString;
                        if (formType2 == "SystemForm")
                        {
                            string sysFormType = string.Empty;
                            XmlDocument doc=new XmlDocument();
                            // With a null resolver, external DTDs and entities in the form XML are
                            // not fetched.
                            doc.XmlResolver = null;
                            doc.LoadXml(srfsrting);
                            // Only a root element named form is matched; without one, sysFormType
                            // stays empty and the item is skipped.
                            XmlElement formNode = doc.SelectSingleNode("form") as XmlElement;
                            if (formNode != null)
                            {
                                sysFormType = formNode.GetAttribute("FormType");
                            }
                            
                            string origxml = string.Empty;
                            // The original system form is looked up under a fixed project key by
                            // its FormType; if it is not found, the item is left out.
                            if (string.IsNullOrEmpty(sysFormType) || !_package.B1sFileManager.GetFileContent("{50CF7EFA-1C26-431D-8A65-B043E3CC0271}", sysFormType, ref origxml))
                            {
                                continue;
                            }
                            Designer.FormPackage.Model.XmlDeltaCaculator caculator = new Designer.FormPackage.Model.XmlDeltaCaculator();
                            caculator.OrigXmlString = origxml;
                            caculator.NewXmlString = xmlString;
                            if (!caculator.Caculate())
                            {
                                continue;
                            }
                            // System forms store only their differences from the original.
                            xmlString = caculator.DeltaXmlString;
                        }

                        foreach (ProjectItem item1 in item.ProjectItems)
                        {
                            if (VSProject.IsCodeFile(item1.Name))
                            {
                                // Each code file under the form item has its form resource
                                // reference changed to formid.
                                FileCodeModelHelper.ChangeFormResource(item1.FileCodeModel, formid);
                            }

                        }

                        manager.CreateNewFile(DEFAULT_PROJECT, formid, formType2);
                        manager.SetFileContent(DEFAULT_PROJECT, formid, xmlString);

                    }



                }
                // The forms collected for this project are saved to its output package in one
                // call.
                manager.SaveAllFiles();


            }

            return VSConstants.S_OK;
        }



    }
}
