using System.IO;

namespace Evbetix.ClientAgent
{
    static class DirectoryUtils
    {
        /// <summary>
        /// Copies the folder with all its files and subfolders; existing files are overwritten.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            Directory.CreateDirectory(destFolder);
            foreach (string file in Directory.GetFiles(sourceFolder))
            {
                File.Copy(file, Path.Combine(destFolder, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(sourceFolder))
            {
                CopyFolder(folder, Path.Combine(destFolder, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Copies the file into the folder, which is created when missing.
        /// </summary>
        public static void CopyFile(string sourceFile, string destFolder)
        {
            Directory.CreateDirectory(destFolder);
            File.Copy(sourceFile, Path.Combine(destFolder, Path.GetFileName(sourceFile)), true);
        }

        /// <summary>
        /// Deletes the folder as a whole or not at all: it is first moved aside, and moved back when deleting fails.
        /// </summary>
        public static void DeleteDirectoryTransacted(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            string aside = folder.TrimEnd(Path.DirectorySeparatorChar) + "." + Path.GetRandomFileName();
            Directory.Move(folder, aside);
            try
            {
                Directory.Delete(aside, true);
            }
            catch
            {
                Directory.Move(aside, folder);
                throw;
            }
        }
    }
}
