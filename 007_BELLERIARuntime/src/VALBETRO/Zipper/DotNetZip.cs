using System.IO;
using Ionic.Zip;

namespace VALBETRO.Zipper
{
    /// <summary>
    /// Zip packing of a package folder, handed on to the DotNetZip package.
    /// </summary>
    public static class DotNetZip
    {
        /// <summary>
        /// Packs the named files and folders of the folder into the zip file, each under its own name.
        /// </summary>
        public static void Compress(string folder, string[] names, string zipFilePath)
        {
            using (ZipFile zip = new ZipFile())
            {
                foreach (string name in names)
                {
                    string path = Path.Combine(folder, name);
                    if (Directory.Exists(path))
                    {
                        zip.AddDirectory(path, name);
                    }
                    else
                    {
                        zip.AddFile(path, "");
                    }
                }
                zip.Save(zipFilePath);
            }
        }

        /// <summary>
        /// Unpacks the zip file into the folder, overwriting; 0 on success, -1 when it is no zip.
        /// </summary>
        public static int Extract(string zipFilePath, string folder)
        {
            if (!ZipFile.IsZipFile(zipFilePath))
            {
                return -1;
            }
            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
            return 0;
        }
    }
}
