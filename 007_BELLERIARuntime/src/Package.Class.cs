/*
 * Manages a private working directory for one package. The constructor builds a unique folder
 * under the system temp path with an "EFM" format subfolder and a "tmp" subfolder, and the path
 * properties append fixed part names to them. Parts are written into the format folder: manifest
 * and flow XML through lazily created XmlWriters, and RPT and XSD files into "Mapping"+id
 * subfolders. Zip then compresses the format folder's immediate children into EFM.zip one level
 * up, and UnZip restores them from bytes. The RPT and XSD path lookups load the manifest file from
 * disk, so they only see what the manifest writer has already written out; assigning
 * ManifestWriter flushes and closes the current writer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Diagnostics;
using VALBETRO.XBRL;
using VALBETRO.Zipper;
using System.Collections.Generic;
using BELLERIA.Data.Adapter;
using VALBETRO.Addon;
namespace BELLERIA.Runtime
{
	#region PackageHelper
	/// <summary>
	/// 用于对数据包（EFMFD文件）的访问，包含按录入顺序写入和读取xml文件、对子文件的快速访问等功能。
	/// </summary>
	public class PackageHelper
	{
		#region 包部件名称
		/// <summary>
		/// flow.xml文件部件名。
		/// </summary>
		public static string FlowFileName = "Flow.xml";
		/// <summary>
		/// format.manifest文件部件名。
		/// </summary>
		public static string FormatManifest = "Format.Manifest";
		/// <summary>
		/// ui.xml文件部件名。
		/// </summary>
		public static string UIFileName = "UI.xml";
		/// <summary>
		/// 数据文件部件名。
		/// </summary>
		public static string DataFileName = "Data.txt";
        /// <summary>
        /// 翻译部件名。
        /// </summary>
        public static string TranslationFileName = "Translation.xml";
		/// <summary>
		/// zip文件部件名。
		/// </summary>
		public static string ZipFileName = "EFM.zip";
		#endregion

		#region Project结点属性

		/// <summary>
		/// Project名称。
		/// </summary>
		public static string Project = "Project";

		#endregion

		#region Flow结点属性

		/// <summary>
		/// Flow名称。
		/// </summary>
		public static string Flow = "Flow";

		#endregion

		#region UI结点属性

		/// <summary>
		/// UI名称。
		/// </summary>
		public static string UI = "UI";

		#endregion

		#region Data结点属性

		/// <summary>
		/// Data名称。
		/// </summary>
		public static string Data = "Data";

		#endregion

		#region Mapping结点属性

		/// <summary>
		/// Mapping名称。
		/// </summary>
		public static string Mapping = "Mapping";

		#endregion

		#region Tree结点属性

		/// <summary>
		/// Tree名称。
		/// </summary>
		public static string Tree = "Tree";

        #endregion

        #region 包路径
        /// <summary>
        /// flow.xml文件路径。
        /// </summary>
        public string FlowFilePath
        {
            get
            {
                // Manifest, UI, data and translation paths are also built on the format folder;
                // only ZipFilePath uses the package folder.
                return m_packageFormatFolder + Path.DirectorySeparatorChar + FlowFileName;
            }
        }
        /// <summary>
        /// 包（EFM）目录。
        /// </summary>
        public string PackageFolder
        {
            get
            {
                return m_packageFolder;
            }
        }
        /// <summary>
        /// 包格式目录。
        /// </summary>
        public string PackageFormatFolder
        {
            get
            {
                return m_packageFormatFolder;
            }
        }
        /// <summary>
        /// 临时按存储目录。
        /// </summary>
        public string PackageTempFolder
        {
            get
            {
                return m_packageTempFolder;
            }
        }
        /// <summary>
        /// Manifest文件路径。
        /// </summary>
        public string FormatManifestPath
        {
            get
            {
                return m_packageFormatFolder + Path.DirectorySeparatorChar + FormatManifest;
            }
        }
        /// <summary>
        /// UI文件目录路径。
        /// </summary>
        public string UIFilePath
        {
            get
            {
                return m_packageFormatFolder + Path.DirectorySeparatorChar + UIFileName;
            }
        }
        /// <summary>
        /// 数据文件目录路径。
        /// </summary>
        public string DataFilePath
        {
            get
            {
                return m_packageFormatFolder + Path.DirectorySeparatorChar + DataFileName;
            }
        }
        /// <summary>
        /// 翻译文件目录路径。
        /// </summary>
        public string TranslationFilePath
        {
            get
            {
                return m_packageFormatFolder + Path.DirectorySeparatorChar + TranslationFileName;
            }
        }
		/// <summary>
		/// Zip文件路径。
		/// </summary>
		public string ZipFilePath
		{
			get
			{
				// The archive is a sibling of the EFM folder rather than inside it, so Zip's
				// listing of the format folder never picks up the archive itself.
				return m_packageFolder + Path.DirectorySeparatorChar + ZipFileName;
			}
		}
		#endregion
        #region 包路径

        /// <summary>
        /// 文件目录。
        /// </summary>
        private string m_packageFolder = string.Empty;
        /// <summary>
        /// 包格式目录。
        /// </summary>
        private string m_packageFormatFolder = string.Empty;
        /// <summary>
        /// 临时包存储目录。
        /// </summary>
        private string m_packageTempFolder = string.Empty;

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数。
        /// </summary>
        public PackageHelper()
        {
            //准备包文件夹
            DateTime now = DateTime.Now;
            //包目录 [系统Temp目录]\EFM\{Guid}_yyyyMMddHHmmss
            m_packageFolder = string.Format("{0}" + Path.DirectorySeparatorChar + "EFM" + Path.DirectorySeparatorChar + "{1}_{2:D4}{3:D2}{4:D2}{5:D2}{6:D2}{7:D2}",
                Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar),
                Guid.NewGuid().ToString(),
                now.Year,
                now.Month,
                now.Day,
                now.Hour,
                now.Minute,
                now.Second);

            // The folder name combines a new GUID with the creation time to the second, so
            // instances created in the same second still get distinct folders. Parts go into the
            // "EFM" child and scratch files into the sibling "tmp" child.
            m_packageFormatFolder = m_packageFolder + Path.DirectorySeparatorChar + "EFM";
            m_packageTempFolder = m_packageFolder + Path.DirectorySeparatorChar + "tmp";

            // The folders are created at construction time; MakeDir logs failures instead of
            // throwing, so a constructed instance can lack its folders.
            MakeDir();
        }

        /// <summary>
        /// 析构函数。
        /// </summary>
        ~PackageHelper()
        {
            // Closes writers still open; a writer that was replaced or set to null was already
            // closed by its setter. Their streams may already be finalized, so errors are ignored.
            try
            {
                if (manifestWriter != null)
                {
                    manifestWriter.Close();
                    manifestWriter = null;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (flowWriter != null)
                {
                    flowWriter.Close();
                    flowWriter = null;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Writer实例
        /// <summary>
        /// manifest.xml的Writer实例。
        /// </summary>
        private XmlWriter manifestWriter;
        /// <summary>
        /// flow.xml的Writer实例。
        /// </summary>
        private XmlWriter flowWriter;
		/// <summary>
		/// manifest.xml的Writer实例。
		/// </summary>
		public XmlWriter ManifestWriter
		{
			get
			{
                // Created on first read and then reused; XmlWriter.Create truncates any existing
                // manifest file at this path.
                if (manifestWriter == null)
                {
                    manifestWriter = XmlWriter.Create(FormatManifestPath);
                }
				return manifestWriter;
			}
			set
			{
                // Assigning a different writer, or null, flushes and closes the current one first;
                // this is how callers finish the manifest. Assigning the same instance does
                // nothing. Reading the property after assigning null creates a fresh writer, which
                // truncates the file again.
                if (manifestWriter != value)
                {
                    if (manifestWriter != null)
                    {
                        manifestWriter.Flush();
                        manifestWriter.Close();
                    }
                    manifestWriter = value;
                }
			}
		}
		/// <summary>
		/// flow.xml的Writer实例。
		/// </summary>
		public XmlWriter FlowWriter
		{
			get
			{
				// Follows the same lazy-creation and replace-closes rules as ManifestWriter,
				// applied to Flow.xml.
				if (flowWriter == null)
					flowWriter = XmlWriter.Create(FlowFilePath);
				return flowWriter;
			}
			set
			{
				if (flowWriter != value)
				{
					if (flowWriter != null)
					{
						flowWriter.Flush();
						flowWriter.Close();
					}
					flowWriter = value;
				}
			}
		}
		#endregion

		#region 包准备
		/// <summary>
		/// 建立所有目录。
		/// </summary>
		/// <returns>格式目录的物理路径。</returns>
		public string MakeDir()
		{
			// The format folder is created first; if that throws, the temp folder is not
			// attempted. The format folder path is returned either way.
			try
			{
                FileSystemHelper.CreateDirectory(m_packageFormatFolder);
                FileSystemHelper.CreateDirectory(m_packageTempFolder);
			}
            catch (System.Threading.ThreadAbortException ex)
            {
                // A ThreadAbortException is logged like any other error, and the runtime raises it
                // again at the end of this catch block unless the abort is reset.
                LoggerHelper.GetLogger().Write( "PackageHelper.MakeDir:" + ex.Message, TraceLevel.Error);
            }catch (Exception ex){
                LoggerHelper.GetLogger().Write("PackageHelper.MakeDir:" + ex.Message, TraceLevel.Error);
            }
			return m_packageFormatFolder;
		}

		/// <summary>
		/// 打包。
		/// </summary>
		/// <returns>Zip文件的路径。</returns>
		public string Zip()
		{
			LoggerHelper.GetLogger().Write("PackageHelper.Zip", System.Diagnostics.TraceLevel.Info);

			// Only the names of immediate files and subfolders are gathered, and they are passed
			// to DotNetZip.Compress together with the format folder.
			List<string> fileNames = new List<string>();
			DirectoryInfo di = new DirectoryInfo(m_packageFormatFolder);
			FileInfo[] fis = di.GetFiles();
			foreach (FileInfo fi in fis)
			{
				fileNames.Add(fi.Name);
			}
			DirectoryInfo[] dis = di.GetDirectories();
			foreach (DirectoryInfo sdi in dis)
			{
				fileNames.Add(sdi.Name);
			}
            DotNetZip.Compress(m_packageFormatFolder, fileNames.ToArray(), ZipFilePath);

			return ZipFilePath;
		}
		/// <summary>
		/// 解压。
		/// </summary>
		/// <param name="bytes">压缩文件的字节内容。</param>
		/// <returns>解压是否成功。</returns>
		public bool UnZip(byte[] bytes)
		{
			LoggerHelper.GetLogger().Write("PackageHelper.UnZip", System.Diagnostics.TraceLevel.Info);
			// FileMode.Create replaces any earlier archive at ZipFilePath. The archive is then
			// extracted into the format folder, and only a return code of 0 from Extract counts as
			// success.
			using (FileStream fs = File.Open(ZipFilePath, FileMode.Create))
			{
				fs.Write(bytes, 0, bytes.Length);
			}
			int ret = DotNetZip.Extract(ZipFilePath, m_packageFormatFolder);
			return (ret == 0);
		}
		#endregion

		#region 包写

		/// <summary>
		/// 在包格式目录下建立子目录。
		/// </summary>
		/// <param name="folder">所建立的子目录的相对路径。</param>
		/// <returns>所建立的子目录的物理路径。</returns>
		public string CreateFolder(string folder)
		{
			DirectoryInfo di = new DirectoryInfo(m_packageFormatFolder);
			// CreateSubdirectory accepts a multi-level relative path and leaves an existing
			// directory in place; the full physical path is returned.
			DirectoryInfo subdi = di.CreateSubdirectory(folder);
			return subdi.FullName;
		}

		/// <summary>
		/// 向Manifest中写入包部件信息。
		/// </summary>
		/// <param name="name">部件名称。</param>
		/// <param name="filePath">部件文件路径。</param>
		public void WriteManifestComponent(string name, string filePath)
		{
			// Writes an element named by the caller, with a "file" attribute, directly through the
			// backing field, so ManifestWriter must have been read or assigned first. Unlike
			// WriteTreeComponent, this method does not filter the path.
			manifestWriter.WriteStartElement(name);
			manifestWriter.WriteAttributeString("file", filePath);
			manifestWriter.WriteEndElement();
		}

		/// <summary>
		/// 向Manifest中写入Tree的信息。
		/// </summary>
		/// <param name="id">Tree的ID。</param>
		/// <param name="filePath">Tree的文件路径。</param>
		public void WriteTreeComponent(string id, string filePath)
		{
			// The file name is passed through GetValidFileName, which also removes path
			// separators. On Windows, "sub\t1.rpt" becomes "subt1.rpt", so the manifest stores a
			// bare name relative to the mapping folder.
			filePath = PackageHelper.GetValidFileName(filePath);
			ManifestWriter.WriteStartElement(Tree);
			ManifestWriter.WriteAttributeString("id", id);
			ManifestWriter.WriteAttributeString("file", filePath);
			ManifestWriter.WriteEndElement();
		}
		#endregion

		#region 文件

		/// <summary>
		/// 过滤文件名中的非法字符。
		/// </summary>
		/// <param name="name">文件名。</param>
		/// <returns>处理后的文件名。</returns>
		public static string GetValidFileName(string name)
		{
			if (name == null)
			{
				return null;
			}
			// Every occurrence of every invalid character is removed; for example, on Windows
			// "a:b?.rpt" becomes "ab.rpt". The result can be empty, and null passes through
			// unchanged.
			char[] chars = Path.GetInvalidFileNameChars();
			foreach (char c in chars)
			{
				int index = name.IndexOf(c);
				while (index != -1)
				{
					name = name.Remove(index, 1);
					index = name.IndexOf(c);
				}
			}
			return name;
		}
		#endregion

		#region RPT文件相关

		/// <summary>
		/// 数据项的RPT文件。
		/// </summary>
		/// <param name="bytes">字节流。</param>
		/// <param name="mappingID">映射树ID。</param>
		/// <param name="name">Tree的名称。</param>
		/// <param name="id">Tree的ID。</param>
		public void SaveRPT(byte[] bytes, string mappingID, string name, string id)
		{
			name = PackageHelper.GetValidFileName(name);
			// The path has the form format folder/"Mapping"+mappingID/name_id.rpt. For example,
			// mappingID "3", name "Sales" and id "7" give EFM/Mapping3/Sales_7.rpt. Only name is
			// filtered; mappingID and id are used as given. CreateFolder("Mapping" + mappingID)
			// yields the matching folder.
			string filePath = m_packageFormatFolder + Path.DirectorySeparatorChar + PackageHelper.Mapping + mappingID + Path.DirectorySeparatorChar + name + "_" + id + ".rpt";
			using (Stream s = StreamHelper.ReadBytes(bytes))
			{
				StreamHelper.SaveToFile(s, filePath);
			}
		}
		/// <summary>
		/// 数据项的XSD文件。
		/// </summary>
		/// <param name="xss">xss字符串。</param>
		/// <param name="mappingID">映射树ID。</param>
		/// <param name="name">Tree的名称。</param>
		/// <param name="id">Tree的ID。</param>
		public void SaveXSD(string xss, string mappingID, string name, string id)
		{
			name = PackageHelper.GetValidFileName(name);
			// Uses the same layout as SaveRPT with an .xsd extension; the string is first turned
			// into a stream by StreamHelper.ReadString.
			string filePath = m_packageFormatFolder + Path.DirectorySeparatorChar + PackageHelper.Mapping + mappingID + Path.DirectorySeparatorChar + name + "_" + id + ".xsd";
			using (Stream s = StreamHelper.ReadString(xss))
			{
				StreamHelper.SaveToFile(s, filePath);
			}
		}
		/// <summary>
		/// 数据项的RPT文件路径。
		/// </summary>
		/// <param name="mappingID">映射树ID。</param>
		/// <param name="name">Tree的名称。</param>
		/// <param name="id">Tree的ID。</param>
		/// <returns>RPT文件的路径。</returns>
		public string GetFilePathForRPT(string mappingID, string name, string id)
		{
			string folder = m_packageFormatFolder + Path.DirectorySeparatorChar + PackageHelper.Mapping + mappingID + Path.DirectorySeparatorChar;
			XmlDocument manifestDoc = new XmlDocument();
			// The manifest is reloaded from disk on every call, and XmlDocument.Load throws if the
			// file does not exist.
			manifestDoc.Load(FormatManifestPath);

            // Finds a Tree with this id anywhere below the Mapping element whose id matches; both
            // ids are inserted between single quotes.
            string xPath = "//" + Mapping + "[@id='" + mappingID  + "']//" + Tree + "[@id='" + id + "']";
			XmlNode treeNode = manifestDoc.SelectSingleNode(xPath);
			if (treeNode != null)
			{
				// The manifest entry is used only when the file it names exists in the mapping
				// folder; otherwise the code falls through to the name-based path.
				XmlAttribute uriAttribute = treeNode.Attributes["file"];
				if (File.Exists(folder + uriAttribute.Value))
				{
					return folder + uriAttribute.Value;
				}
			}

            // The fallback applies the same naming rule as SaveRPT, so it returns the path SaveRPT
            // would write to, whether or not that file exists yet.
            name = PackageHelper.GetValidFileName(name);
			return folder + name + "_" + id + ".rpt";
		}
		/// <summary>
		/// 数据项的XSD文件路径。
		/// </summary>
		/// <param name="mappingID">映射树ID。</param>
		/// <param name="name">Tree的名称。</param>
		/// <param name="id">Tree的ID。</param>
		/// <returns>XSD文件的路径。</returns>
		public string GetFilePathForXSD(string mappingID, string name, string id)
		{
			string folder = m_packageFormatFolder + Path.DirectorySeparatorChar + PackageHelper.Mapping + mappingID + Path.DirectorySeparatorChar;
			XmlDocument manifestDoc = new XmlDocument();
			manifestDoc.Load(FormatManifestPath);

            // The RPT and XSD lookups share the Tree's single "file" attribute. When that
            // attribute names an existing file, both methods return the same path.
            string xPath = "//" + Mapping + "[@id='" + mappingID + "']//" + Tree + "[@id='" + id + "']";
			XmlNode treeNode = manifestDoc.SelectSingleNode(xPath);
			if (treeNode != null)
			{
				XmlAttribute uriAttribute = treeNode.Attributes["file"];
				if (File.Exists(folder + uriAttribute.Value))
				{
					return folder + uriAttribute.Value;
				}
			}

            // The fallback mirrors SaveXSD's naming rule.
            name = PackageHelper.GetValidFileName(name);
			return folder + name + "_" + id + ".xsd";
		}

		#endregion


        #region 临时文件

		/// <summary>
		/// 取得临时文件路径及名称。
		/// </summary>
		/// <param name="ext">临时文件扩展名。</param>
		/// <returns>临时文件的路径及名称。</returns>
        public string GetTempFilePath(string ext)
        {
            string tempExt = ext;
            // A null extension becomes ".temp", "xml" becomes ".xml", and ".xml" is kept as is. An
            // empty string becomes ".", because "" does not start with ".".
            if (ext == null)
            {
                tempExt = ".temp";
            }
            else if (!ext.StartsWith("."))
            {
                tempExt = "." + ext;
            }

            // The format arguments are reordered: {0} is the temp folder, {3} the separator, {1} a
            // new GUID and {2} the extension, giving tmp/<guid>.xml. The method only returns a
            // path and creates no file.
            return string.Format("{0}{3}{1}{2}", 
                m_packageTempFolder, 
                Guid.NewGuid().ToString(), 
                tempExt,
                Path.DirectorySeparatorChar);
        }

        #endregion
    }

    #endregion
}
