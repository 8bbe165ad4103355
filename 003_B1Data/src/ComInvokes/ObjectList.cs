/*
 * Builds a .NET interop assembly for the registered SAPbobsCOM.Company COM server. It finds the
 * server's DLL path in the registry, removes any earlier output in the temp folder, then runs
 * TlbImp.exe on that DLL. The output path is fixed, so each run replaces the previous result.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

namespace B1.Data.ComInvokes
{
    public static class ObjectList
    {
        static string targetPath = Path.Combine(Path.GetTempPath(), "tempForSAPbobsCOM.dll");


        private static void CreateInteropFile(string targetFile, string outputFile)
        {
            // The tool is looked up relative to the process's current directory, not the
            // assembly's location.
            string consolePath = Path.Combine(Environment.CurrentDirectory, @"DesignerPackage\WorkflowPackage\TlbImp.exe");
            Process process = new Process();
            process.StartInfo.FileName = consolePath;
            process.StartInfo.Arguments = string.Format("\"{0}\" /out:\"{1}\"", targetFile, outputFile);
            process.Start();
            // Blocks here, so the caller resumes only after the import tool exits.
            process.WaitForExit();
        }

        private static void MakeFile()
        {
            Type sapCompany = Type.GetTypeFromProgID("SAPbobsCOM.Company", true);
            if (sapCompany == null)
            {
                throw new Exception("No DI API found");
            }
            // Registry.GetValue returns null when the key is missing, which sends the lookup on to
            // the 32-bit Wow6432Node view.
            var container = Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\{" + sapCompany.GUID + @"}\InprocServer32", "", "") as string;
            if (container == null)
            {
                container = Registry.GetValue(@"HKEY_CLASSES_ROOT\Wow6432Node\CLSID\{" + sapCompany.GUID + @"}\InprocServer32", "", "") as string;
            }
            if (File.Exists(targetPath))
            {
                // Clearing the attributes first lets Delete remove a read-only file.
                File.SetAttributes(targetPath, FileAttributes.Normal);
                File.Delete(targetPath);
            }
            CreateInteropFile(container, targetPath);
         
        }

    }
}
