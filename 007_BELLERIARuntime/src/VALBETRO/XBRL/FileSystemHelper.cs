using System;
using System.Globalization;
using System.IO;

namespace VALBETRO.XBRL
{
    /// <summary>
    /// File and folder operations the runtime uses on package and temp folders.
    /// </summary>
    public static class FileSystemHelper
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the folder with all it holds; read-only files are made writable first.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string ConcatToPath(string folder, string name)
        {
            return Path.Combine(folder, name);
        }

        public static void CopyFile(string source, string target)
        {
            File.Copy(source, target, true);
        }
    }

    /// <summary>
    /// A point in time read from an ISO 8601 text, with its offset.
    /// </summary>
    public class XbrlDateTime
    {
        public XbrlDateTime(DateTimeOffset value)
        {
            DateTimeOffset = value;
        }

        public DateTimeOffset DateTimeOffset { get; private set; }

        public override string ToString()
        {
            return DateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
        }
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// Reads "2024-05-01", "2024-05-01T10:00:00" or the same with an offset; without an offset
        /// the local one applies.
        /// </summary>
        public static XbrlDateTime DateTimeFromISOString(string text)
        {
            return new XbrlDateTime(DateTimeOffset.Parse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal));
        }

        /// <summary>
        /// A timestamp fit for a file name, such as 20240501_100000_123.
        /// </summary>
        public static string ToDateTimeString(DateTime value)
        {
            return value.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
        }
    }
}
