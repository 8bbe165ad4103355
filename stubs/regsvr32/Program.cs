// Stand-in for the Windows COM registration program (regsvr32): keeps the registered files in a list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RegSvr32
{
    /// <summary>
    /// regsvr32.exe [/s] [/u] FILE. A file registers when it is a PE image; its full path is then kept in
    /// registered.txt beside this program, one a line, and /u takes it out again. Exit code 0 on success,
    /// 3 when the file is missing or no PE image.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string[] switches = { "/s", "/u" };
            bool unregister = args.Any(a => string.Equals(a, "/u", StringComparison.OrdinalIgnoreCase));
            string file = args.LastOrDefault(a => !switches.Contains(a.ToLowerInvariant()));
            if (file == null)
            {
                Console.Error.WriteLine("usage: regsvr32.exe [/s] [/u] FILE");
                return 1;
            }

            file = Path.GetFullPath(file);
            if (!IsPeImage(file))
            {
                Console.Error.WriteLine("Cannot load " + file);
                return 3;
            }

            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registered.txt");
            List<string> registered = File.Exists(list) ? File.ReadAllLines(list).ToList() : new List<string>();
            registered.Remove(file);
            if (!unregister)
            {
                registered.Add(file);
            }
            File.WriteAllLines(list, registered);
            return 0;
        }

        private static bool IsPeImage(string file)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    if (reader.ReadUInt16() != 0x5A4D)
                    {
                        return false;
                    }
                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32();
                    return reader.ReadUInt32() == 0x00004550;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
