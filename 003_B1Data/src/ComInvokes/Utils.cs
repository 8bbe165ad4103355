/*
 * Lists the interface names exposed by the SAPbobsCOM DI API in two ways. One loads the type
 * library of the registered Company COM server straight from its DLL and filters the type entries.
 * The other reads element names from an XML metadata file. Both are lazy iterators, so their
 * checks and loading run only when enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;


namespace B1.Data.ComInvokes
{
    public class Utils
    {

        /// <summary>
        /// These are values for LoadTypeLibEx's regKind flag. Only REGKIND_NONE, which loads the
        /// library without registering it, is used here.
        /// </summary>
        [Flags]
        public enum REGKIND
        {
            REGKIND_DEFAULT = 0,
            REGKIND_REGISTER = 1,
            REGKIND_NONE = 2,
            REGKIND_LOAD_TLB_AS_32BIT = 32,
            REGKIND_LOAD_TLB_AS_64BIT = 64
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a thrown exception instead of returning
        /// it.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void LoadTypeLibEx(
                string strTypeLibName,
                REGKIND regKind,
                out ITypeLib TypeLib);


       
        public static IEnumerable<string> GetAllInterfaceInSAPBobsCOM()
        {

            Type type = Type.GetTypeFromProgID("SAPbobsCOM.Company", true);
            if (type == null)
            {
                throw new Exception("No DI API found");
            }
            // The DLL path is the default value of the class's InprocServer32 registry key.
            string path = Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\{" + type.GUID + @"}\InprocServer32", "", "") as string;

            ITypeLib typeLib = null;
            LoadTypeLibEx(path, REGKIND.REGKIND_NONE, out typeLib);

            for (int i = 0; i < typeLib.GetTypeInfoCount(); i++)
            {
                ITypeInfo typeInfo;
                typeLib.GetTypeInfo(i, out typeInfo);

                string strName;
                string docString;
                int helpContext;
                string helpFile;
                // Member id -1 requests documentation for the type itself rather than for one of
                // its members.
                typeInfo.GetDocumentation(-1, out strName, out docString, out helpContext, out helpFile);

                // Keeps types whose doc string mentions Interface, excluding Params and Collection
                // types. The first character is dropped, so a type named IDocuments yields
                // Documents.
                if (docString != null && docString.Contains("Interface") && !strName.EndsWith("Params") && !strName.EndsWith("Collection"))
                {
                    yield return strName.Substring(1, strName.Length - 1);
                }

            }
        }

        public static IEnumerable<string> GetAllInterfaceInSAPbobsCOM(string path)
        {
            // Because this is an iterator, the check runs on the first MoveNext, not at the call.
            if (path == null || path.Length == 0)
            {
                throw new ArgumentNullException("Can not find file");
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched during Load.
            doc.XmlResolver = null;
            doc.Load(path);
            // Each root child must be an element with an ObjectMetadata child. The names of that
            // child's elements are yielded in document order.
            foreach (var item in doc.DocumentElement.ChildNodes)
            {
                XmlElement typeEleme = (XmlElement)item;
                foreach (var xmlMethod in typeEleme.SelectSingleNode("ObjectMetadata").ChildNodes)
                {
                    XmlElement ele = (XmlElement)xmlMethod;
					yield return ele.Name;
                }
            }
        }
    }
}
