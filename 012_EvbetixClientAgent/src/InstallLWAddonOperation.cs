/*
 * Installs an add-on package from a zip archive into an installation directory and reports the
 * outcome through Result and Description. The constructor takes an installation path, a combined
 * archive-path-plus-directory-name string and a process id. Do splits the combined string, writes
 * every entry under the named archive directory into the installation path, then extracts either
 * the whole archive or only its .ard entries, depending on whether that directory had any entries.
 * Each target path first passes through GetLocalPath, which throws for entries that resolve
 * outside the installation path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ionic.Zip;

namespace Evbetix.ClientAgent
{
    public class InstallLWAddonOperation : SynchronousUpdateOperation
    {
        private string installationPath;
        private string addonbinaryDirPath;
        private int m_B1ClientProcessID;

        public InstallLWAddonOperation(List<string> parameters)
        {
            installationPath = parameters[0];
            addonbinaryDirPath = parameters[1];
            // Parsed as base 10, so a non-numeric third parameter throws FormatException from the
            // constructor.
            m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
        }

        protected override void Do()
        {
            // Splits at the last slash or backslash, e.g. C:\tmp\pkg.zip\AddonExe gives archive
            // C:\tmp\pkg.zip and directory AddonExe; with no separator the index is -1 and
            // Substring throws before the try is entered.
            string dataFilePath = addonbinaryDirPath.Substring(0, addonbinaryDirPath.LastIndexOfAny(new[] { '\\', '/' }));
            string exeDirName = addonbinaryDirPath.Substring(addonbinaryDirPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            ZipFile zip = null;
            try
            {
                // compare directory
                string dirPath = exeDirName + "/";

                zip = ZipFile.Read(dataFilePath);
                HashSet<string> sdkFiles = new HashSet<string>();
                
                foreach (ZipEntry i in zip)
                {
                    // The trailing slash keeps a sibling such as AddonExe2/ from matching;
                    // matching entries are written one by one, with FileMode.Create overwriting
                    // existing files.
                    if (i.FileName.StartsWith(dirPath))
                    {
                        // compare directory
                        sdkFiles.Add(i.FileName);

                        // build local path : installationPath + entry name
                        string localFile = GetLocalPath(installationPath, i.FileName);
                        if (i.IsDirectory)
                        {
                            Directory.CreateDirectory(localFile);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(localFile));
                            using (FileStream fileStream = new FileStream(localFile, FileMode.Create))
                            {
                                i.Extract(fileStream);
                            }
                        }
                    }
                }

                // case 1 : non-sdk data file
                if (sdkFiles.Count == 0)
                {
                    // Every entry is checked before ExtractAll, so one entry outside the
                    // installation path throws before anything is written in this branch.
                    foreach (ZipEntry e in zip)
                    {
                        GetLocalPath(installationPath, e.FileName);
                    }
                    zip.ExtractAll(installationPath, ExtractExistingFileAction.OverwriteSilently);
                }
                // case 2: sdk data file
                else
                {
                    // extract ard file
                    foreach (ZipEntry e in zip.SelectEntries("name=*.ard"))
                    {
                        GetLocalPath(installationPath, e.FileName);
                    }
                    zip.ExtractSelectedEntries("name=*.ard",null, installationPath, ExtractExistingFileAction.OverwriteSilently);
                }
                
                Result = 0;
                Description = "B1 Light weight addon installed successfully";
            }
            catch (Exception e)
            {
                // Any failure, including a path rejected by GetLocalPath, sets 600 and the
                // exception message; the extra log line is written only when the archive path has
                // no extension.
                Result = 600;
                Description = e.Message;
                //detect the wrong tempfile extension name
                if (Path.GetExtension(dataFilePath) == string.Empty)
                {
                    LogManager.Instance.GetLogger().Error(string.Format("Incorrect temperary extension zip file path : {0},executable directory name:{1}.", dataFilePath, exeDirName));
                }

                return;
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }

        private static string GetLocalPath(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(Path.Combine(baseDir ?? string.Empty, "."));
            // The trailing separator stops C:\inst from accepting C:\install2\a, while a path
            // equal to the root itself is still allowed; case is ignored, and entry ../x.dll under
            // C:\inst resolves to C:\x.dll and throws.
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir ?? string.Empty, entryName));
            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase)
                && !fullPath.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Zip entry '{0}' is outside the installation path.", entryName));
            }
            return fullPath;
        }
    }
}
