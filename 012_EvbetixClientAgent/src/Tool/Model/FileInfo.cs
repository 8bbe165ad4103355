using System.Collections.Generic;

namespace Tool.Model
{
    /// <summary>
    /// A file of an add-on as its registration file lists it: the path relative to the add-on folder, whether
    /// it is shared with the vendor's other add-ons, and the actions (Register32bit, Unregister64bit ...) taken on it.
    /// </summary>
    public class FileInfo
    {
        public string FileName { get; set; }

        public bool IsShared { get; set; }

        public List<string> Actions { get; set; }
    }
}
