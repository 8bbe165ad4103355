/*
 * Runs a GoBD export: DoExport checks that the target folder can be listed, then starts one
 * WorkerClass per GoBDType value, and each worker reports back through SendFilename. Results
 * gather in one GoBD_ReturnObject, and all shared state is guarded by _SyncRoot. Once
 * WorkerClass's static thread count is zero, DoExport has started every worker and a worker has
 * given an export directory, TrySendEndOfWork writes index.xml and the DTD there. It then raises
 * SendEndOfWork at most once per run. Errors go to ErrorOccurred subscribers and the log.
 */
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Xml;

namespace SAP_Datev_AdddOn
{
	#region Export Return Class
	/// <summary>
	/// Outcome of one export run; both name lists start empty and Result starts false.
	/// </summary>
	public class GoBD_ReturnObject
	{
		public List<string> FilesCreated;
		public List<string> FilesNotCreated;
		public bool Result;
		public GoBD_ReturnObject()
		{
			FilesCreated = new List<string>();
			FilesNotCreated = new List<string>();
			Result = false;
		}
	}
	#endregion
	public class Export_GoBD
	{
		#region Events
		/// <summary>
		/// ErrorOccored   
		/// </summary>
		public event Action<ErrorType, string> ErrorOccurred;
		/// <summary>
		/// SendEndOfWork   
		/// </summary>
		public event Action<GoBD_ReturnObject> SendEndOfWork;
		#endregion
		#region Privates
		private EventWaitHandle		_Waiter				= new EventWaitHandle(false, EventResetMode.AutoReset);
		private LogWriter		_Log				= null;
		private Company			_COMP				= null;
		private bool					_Initcomplete		= false;
		private GoBD_ReturnObject		_ClassReturnValue	= null;
		/// <summary>
		/// Column name handed to every worker for date filtering; it stays empty if DateType is
		/// neither value mapped in the constructor.
		/// </summary>
		private string					_JournalDateColumn	= String.Empty;
		private DateTime				_DateFrom;
		private DateTime				_DateTo;
		private readonly object			_SyncRoot			= new object();
		/// <summary>
		/// Set under the lock by the first caller that passes every check in TrySendEndOfWork, so
		/// the index, DTD and event happen once per run; DoExport clears it.
		/// </summary>
		private bool					_EndOfWorkSent		= false;
		/// <summary>
		/// Null until a worker reports; while null, TrySendEndOfWork does nothing, since there is
		/// no folder to write into.
		/// </summary>
		private string					_ExportDirectory	= null;
		#endregion
		#region Constructors
		/// <summary>
		/// Maps Buchungsdatum to RefDate and Belegdatum to TaxDate; any exception is reported
		/// through ProgramError, not thrown.
		/// </summary>
		public Export_GoBD(ref Company COMP, ExportDateType DateType, DateTime From, DateTime To)
		{
			try
			{
				_COMP = COMP;
				_Log = new LogWriter(_COMP.CompanyDB, new Configuration.Assembly().ModuleName);
				_Log.Write("Start", this.GetType().Name);
				if (DateType == ExportDateType.Buchungsdatum)
				{
					_JournalDateColumn = "RefDate";
				}
				else if (DateType == ExportDateType.Belegdatum)
				{
					_JournalDateColumn = "TaxDate";
				}
				_DateFrom = From;
				_DateTo = To;
			}
			catch (Exception ex)
			{
				ProgramError(ex);
			}
		}
		#endregion

		#region Public Functions
		public void DoExport(String Path)
		{
			try
			{
				// check DIR 
				if (CheckDirectory(Path))
				{
					// Workers from this run call back into these fields, so they are reset before
					// any worker starts.
					_ClassReturnValue = new GoBD_ReturnObject();
					lock (_SyncRoot)
					{
						_EndOfWorkSent = false;
						_ExportDirectory = null;
					}
					string _NewPath = DateTime.Now.ToString("yyyyMMdd_HHmmsss");
					WorkerClass WP = null;
					List<WorkerClass> WL = new List<WorkerClass>();
					// Report creator loop
					foreach (GoBDType mytype in Enum.GetValues(typeof(GoBDType)))
					{
						WP = new WorkerClass(ref _COMP, mytype, Path, _Log, _JournalDateColumn, _DateFrom, _DateTo);
						WP.SendFilename += Worker_SendFilename;
						WP.Start();
						WL.Add(WP);
					}
					// Workers that finished during the loop saw _Initcomplete false, so this call
					// handles the case where none remain running.
					_Initcomplete = true;
					TrySendEndOfWork();
				}
			}
			catch (Exception ex)
			{
				ProgramError(ex);
			}
		}
		#endregion

		#region Private Functions
		/// <summary>
		/// Called from workers. A true Result files the worker's SubFolder under created, otherwise
		/// under not created; the last caller's ExportDirectory wins.
		/// </summary>
		private void Worker_SendFilename(ReturnObject arg1, GoBD_ExportSet arg2)
		{
			try
			{
				lock (_SyncRoot)
				{
					if (arg1.Result)
					{
						_ClassReturnValue.FilesCreated.Add(arg1.SubFolder);
					}
					else
					{
						_ClassReturnValue.FilesNotCreated.Add(arg1.SubFolder);
					}
					_ExportDirectory = arg2.ExportDirectory;
				}
				// This fires only when the worker count is zero and every worker has been started;
				// a worker that finishes while DoExport is still looping sees _Initcomplete false,
				// so the index and DTD are written once, by the last callback after startup or by
				// DoExport itself when all workers finished before startup completed.
				TrySendEndOfWork();
			}
			catch (Exception ex)
			{
				ProgramError(ex);
			}
		}
		/// <summary>
		/// The checks and the flag set share one lock, so two racing callers cannot both pass. File
		/// writing and the event run outside it. Example: three workers; two finish during the loop
		/// (not initialised yet), the third finishes after, count 0, and it fires.
		/// </summary>
		private void TrySendEndOfWork()
		{
			string _Dir;
			lock (_SyncRoot)
			{
				if (_EndOfWorkSent || SendEndOfWork == null || WorkerClass._ThreadCount != 0 || !_Initcomplete || _ExportDirectory == null)
				{
					return;
				}
				_EndOfWorkSent = true;
				_Dir = _ExportDirectory;
			}
			// create index file 
			CreateIndexFile(_Dir);
			// create dtd file 
			CreateDtdFile(_Dir);
			// all threads are done -> send message back to datev class
			SendEndOfWork(this._ClassReturnValue);
		}
		/// <summary>
		/// Reads the index.xml template by relative path, so from the working directory. It fills
		/// Name with the company name and Location with the first ADM1 City, then saves the result
		/// into the export folder.
		/// </summary>
		private bool CreateIndexFile(string Path)
		{
			bool _Result = false;
			string _IndexFilename = "index.xml";
			try
			{
				XmlDocument xml = new XmlDocument();
				// Keeps Load from resolving external resources, such as the DTD the template may
				// reference.
				xml.XmlResolver = null;
				xml.Load(_IndexFilename);

				string _CompanyName = _COMP.CompanyName;
				// get the city
				Recordset oRec = new Functions().GetRecordset(ref _COMP, "SELECT \"City\" FROM \"ADM1\"");
				oRec.MoveFirst();
				string _Location = Convert.ToString(oRec.Fields.Item(0).Value);
				new Functions().ReleaseCOM<Recordset>(ref oRec, false);
				XmlElement root = xml.DocumentElement;
				XmlNodeList nodeList = root.GetElementsByTagName("DataSupplier");

				// "//Name" searches the whole document, so the first Name element anywhere is set,
				// not one under DataSupplier.
				nodeList.Item(0).SelectSingleNode("//Name").InnerText = _CompanyName;
				nodeList.Item(0).SelectSingleNode("//Location").InnerText = _Location;
				
				xml.Save(System.IO.Path.Combine(Path, _IndexFilename));
				_ClassReturnValue.FilesCreated.Add(_IndexFilename);
				_Result = true;
			}
			catch (Exception ex)
			{
				_ClassReturnValue.FilesNotCreated.Add(_IndexFilename);
				this.ProgramError(ex);
			}
			return _Result;
		}
		private bool CreateDtdFile(string Path)
		{
			bool _Result = false;
			string _DtdFilename = "gdpdu-01-08-2002.dtd";
			try
			{
				// Copies the DTD from the working directory; an existing copy in the target is
				// overwritten.
				File.Copy(_DtdFilename, System.IO.Path.Combine(Path, _DtdFilename), true);
				_ClassReturnValue.FilesCreated.Add(_DtdFilename);
				_Result = true;
			}
			catch (Exception ex)
			{
				_ClassReturnValue.FilesNotCreated.Add(_DtdFilename);
				this.ProgramError(ex);
			}
			return _Result;
		}
		/// <summary>
		/// Returns true only when the folder can be listed; a failed listing raises an
		/// Exportdirectory error and returns false.
		/// </summary>
		private bool CheckDirectory(String DirName)
		{
			bool _ReturnResult = false;
			try
			{	// DIR access check
				DirectoryInfo myDir = new DirectoryInfo(DirName);
				try
				{	// check access
					// Listing the folder is used only as an access probe (Mono reads no ACLs); any
					// failure counts as no access.
					myDir.GetFileSystemInfos();
				}
				catch
				{
					ErrorOccurred.Invoke(ErrorType.Exportdirectory, String.Format("Zugriff auf Exportverzeichnis \"{0}\" für den Export nicht möglich.", DirName));
					return _ReturnResult;
				}
				_ReturnResult = true;
			}
			catch (Exception ex)
			{
				ProgramError(ex);
			}
			return _ReturnResult;
		}
		/// <summary>
		/// Raises ErrorOccurred only if it has subscribers and logs only if the logger was created,
		/// so early constructor failures still return quietly.
		/// </summary>
		private void ProgramError(Exception ex)
		{
			if (ErrorOccurred != null)
			{
				String FctName = new Functions().GetCurrentFunctionName(2);
				ErrorOccurred.Invoke(ErrorType.ProgramFail, String.Format("{0} - {1}, Msg: {2}", this.GetType().Name, FctName, ex.ToString()));
			}
			if (_Log != null)
			{
				_Log.WriteError(ex, this.GetType().Name, 3);
			}
		}
		private void ProgramError(ErrorType TypeOfError, string Msg)
		{
			if (ErrorOccurred != null)
			{
				ErrorOccurred.Invoke(TypeOfError, Msg);
			}
			if (_Log != null)
			{
				_Log.WriteError(Msg, GetType().Name, 4);
			}
		}
		#endregion
	}
}
