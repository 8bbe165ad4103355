/*
 * Registers the COM components of a lightweight add-on synchronously, driven by its .ard XML file.
 * The constructor takes the .ard path and a Y flag that chooses the x64 or the x86 section. Do
 * collects the FileName of every File whose first action is the matching register action. It then
 * calls LightweightAddOnInstaller.RegisterCom for each name, resolved against the .ard file's
 * folder. Any exception, a malformed file included, becomes Result -1 with the exception text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Evbetix.ClientAgent
{
    public class RegisterLWAddonComponentsOperation : SynchronousUpdateOperation
    {
        private string ardPath;
        private bool x64;
        private const string FILETAG = "File" ;
        private const string Installation = "Installation";
        private const string x86 = "x86";
        private const string x64Str = "x64";
        private const string Register32bit = "Register32bit";
        private const string Register64bit = "Register64bit";
        
        public RegisterLWAddonComponentsOperation(List<string> parameters)
        {
            ardPath = parameters[0];
            // Anything other than Y or y selects the x86 section. A null second argument throws
            // here.
            x64 = parameters[1].Equals("Y", StringComparison.OrdinalIgnoreCase);
        }

        protected override void Do()
        {
            try
	        {	   
                List<string> registerFiles = new List<string>();

                XmlDocument doc = new XmlDocument();
                doc.Load(ardPath);
                string keyword = x64 ? x64Str : x86;
                string actionStr = x64 ? Register64bit : Register32bit;
                XmlNodeList nodeArch = doc.GetElementsByTagName(keyword);
                
                // GetElementsByTagName searches the whole document, so exactly one x64 or x86
                // element must exist anywhere in it.
                if (1 != nodeArch.Count)
                {
                    throw new Exception("Invalid ard file");
                }

                // The loop stops at the first child that is not named Installation, so later
                // Installation siblings are skipped. Only the first child of each Installation is
                // checked for Files.
                for (int i = 0; i < nodeArch[0].ChildNodes.Count && nodeArch[0].ChildNodes[i].Name.Equals(Installation, StringComparison.OrdinalIgnoreCase); ++i)
                {
                    XmlNodeList filesNode = nodeArch[0].ChildNodes[i].ChildNodes;

                    if (0 < filesNode.Count && filesNode[0].Name.Equals("Files", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNodeList fileNode = filesNode[0].ChildNodes;
                        // File elements are likewise read only up to the first non-File child, and
                        // only the first child of Actions counts, so a File whose register action
                        // comes second is not collected. A File with no child throws at
                        // FirstChild.Name.
                        for (int j = 0; j < fileNode.Count && fileNode[j].Name.Equals(FILETAG, StringComparison.OrdinalIgnoreCase); ++j)
                        {
                            if (fileNode[j].FirstChild.Name.Equals("Actions", StringComparison.OrdinalIgnoreCase))
                            {
                                var actionNode = fileNode[j].FirstChild.FirstChild;
                                if (actionNode != null && actionNode.Name.Equals(actionStr, StringComparison.OrdinalIgnoreCase))
                                {
                                    string fileName = fileNode[j].Attributes["FileName"].Value;
                                    registerFiles.Add(fileName);
                                }
                            }
                        }
                    }
                }


                // Names are resolved against the .ard file's folder. With no slash in the path,
                // idx is -1 and Substring throws, which is reported as Result -1.
                int idx = ardPath.LastIndexOfAny(new[] { '\\', '/' });
                string xml_path = ardPath.Substring(0, idx);

                foreach (string i in registerFiles)
                {
                    Evbetix.ClientAgent.LightweightAddOnInstaller.RegisterCom(Path.Combine(xml_path, i), x64);
               
                }
	        }
 	        catch (Exception ex)
	        {
                
 		        Result = -1;
                Description = ex.Message;

 	        }
            
        }
    }
}
