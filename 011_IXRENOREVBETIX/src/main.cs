/*
 * Starts the add-on inside the SAP Business One client: connects to the UI API with the connection
 * string from the first argument, obtains a DI API company and stops unless the localization is
 * DE. It then reads an optional encrypted administration context from the B1FCONFIG table,
 * impersonates that account while scanning the install directory for numbered DLL copies, and
 * deletes the stale ones. Finally it loads B1Interface.dll, creates the evbetixMain type with the
 * UI and DI objects and the chosen file list, reports the update status, and runs a message loop
 * until exit, restarting if the created instance asks for it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using SAPbouiCOM;
using SAPbobsCOM;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IXRENOR.EVBETIX.Properties;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Summary description for EVBETIXAddOn.
    /// </summary>
    public class main
    {
        #region Members

        /// <summary>
        /// Full name of the type created by reflection from B1Interface.dll;
        /// Application_ApplicationExit reads its RestartInvoked field.
        /// </summary>
        private const string evbetixMainTypeName = "IXRENOR.EVBETIX.evbetixMain";

        #endregion

        /// <summary>
        /// Main's closing switch maps these values to status-bar texts and message boxes;
        /// NotRequired has no case there and shows nothing.
        /// </summary>
        private enum UpdateStatus : int { NotRequired = 0, AttachmentPathNotDefined = 1, UpdatePathUnavailable = 2, UpdatePathDenied = 3, InstallPathDenied = 4, Succeeded = 5, MissingConfiguration = 6, InvalidConfiguration = 7, ChangeUserContextFailed = 8 }

        /// <summary>
        /// Taken from the current directory at type initialization rather than the assembly
        /// location; CheckUpdates scans it, and a trailing _Test flags a test install for
        /// evbetixMain.
        /// </summary>
        private static readonly string InstallPath = System.Environment.CurrentDirectory;
        /// <summary>
        /// Compared case-insensitively in CheckUpdates so the running executable never enters the
        /// load list.
        /// </summary>
        private static readonly string ExecutingFile = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
        private static readonly string MainInterfaceFile = Path.Combine(System.Environment.CurrentDirectory, "B1Interface.dll");

        /// <summary>
        /// Set together once B1Interface.dll is loaded and read by the exit handler, which is
        /// attached only after both exist.
        /// </summary>
        private static System.Type tEvbetixMainType = null;
        private static object oEvbetixMainInstance = null;

        /// <summary>
        /// Outcome of the configuration lookup or of CheckUpdates; the message is passed to
        /// evbetixMain and shown in the failure message box.
        /// </summary>
        private class UpdateResult
        {
            public UpdateStatus Status;
            public string UpdateMessage;
        }

        /// <summary>
        /// Filled from the three pipe-separated parts of the decrypted ADM.Context value.
        /// </summary>
        private class UserContext
        {
            public string Domain;
            public string Username;
            public string Password;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string suiteName = "SAP";
            string smallClientName = "B1Framework";
            DateTime bancsErrorOverrideRealisationDate = new DateTime(2099, 12, 31);
            
            string AddonName = Settings.Default.AddonName;
            
            bool hana = false;
            string connectionString = String.Empty;
            // The client passes its connection string as the first argument; without one the
            // built-in value below is used.
            if (args.Length > 0)
                connectionString = args[0];
            //for debug, inject here the connectionstring
            if (connectionString.Length == 0)
                connectionString = "0030002C0030002C00530041005000420044005F00440061007400650076002C0050004C006F006D0056004900490056";
            try
            {
                EvbetixGuiApi oEvbetixGuiApi = new EvbetixGuiApiClass();
                oEvbetixGuiApi.Connect(connectionString);

                SAPbouiCOM.Application oEvbetixApplication;
                SAPbobsCOM.Company oEvbetixCompany;

                oEvbetixApplication = oEvbetixGuiApi.GetApplication(-1);
                oEvbetixCompany = new SAPbobsCOM.CompanyClass();

                // A non-DE localization gets a message box, all three COM objects released and an
                // immediate process exit before any DI connection.
                if(oEvbetixApplication.Company.Localization != "DE")
                {
                    oEvbetixApplication.MessageBox("DATEV AddOn: Es wird nur die deutsche Lokalisation unterstützt.\nDas AddOn wird beendet.", 1, "Ok", "", "");
                    if (Marshal.IsComObject(oEvbetixCompany)) Marshal.FinalReleaseComObject(oEvbetixCompany);
                    if (Marshal.IsComObject(oEvbetixApplication)) Marshal.FinalReleaseComObject(oEvbetixApplication);
                    if (Marshal.IsComObject(oEvbetixGuiApi)) Marshal.FinalReleaseComObject(oEvbetixGuiApi);
                    System.Environment.Exit(0);
                }
                
                oEvbetixApplication.StatusBar.SetText(AddonName + " is connecting to the DI-API. Please wait ...", BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);

                #region DI-API connection

                // First asks the client's own UI company for its DI company through late-bound
                // GetDICompany; if that call throws, the catch logs in the separate CompanyClass
                // created above.
                try
                {
                    // I found this approach to direct DI API to run on the same DLLs in order to preserve the memory usage
                    oEvbetixCompany = (SAPbobsCOM.Company)oEvbetixApplication.Company.GetType().InvokeMember("GetDICompany", BindingFlags.InvokeMethod | BindingFlags.IgnoreCase | BindingFlags.OptionalParamBinding, null, oEvbetixApplication.Company, null);
                }
                catch
                {
                    // Cookie from the DI company, connection context from the UI company, login
                    // context set on the DI company, then Connect; any nonzero code is shown in
                    // the status bar and thrown to the outer handler.
                    string strConnectionCust = oEvbetixCompany.GetContextCookie();
                    string strConnectionContext = oEvbetixApplication.Company.GetConnectionContext(strConnectionCust);
                    int intValueCC = oEvbetixCompany.SetEvbetixLoginContext(strConnectionContext);
                    if (intValueCC != 0)
                    {
                        string strError = oEvbetixCompany.GetLastErrorDescription() + " (" + intValueCC + ")";
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not connect to the DI-API: " + strError, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                        throw new Exception(strError);
                    }
                    else
                    {
                        int intValueconnect = oEvbetixCompany.Connect();
                        if (intValueconnect != 0)
                        {
                            string strError = oEvbetixCompany.GetLastErrorDescription() + " (" + intValueconnect + ")";                            
                            oEvbetixApplication.StatusBar.SetText(AddonName + " can not connect to the DI-API: " + strError, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                            throw new Exception(strError);
                        }
                    }
                }

                #endregion

                // The server type decides the quoting of every later SQL statement: double-quoted
                // identifiers for HANA, brackets otherwise.
                if (oEvbetixCompany.DbServerType.ToString() == "dst_HANADB")
                {
                    hana = true;
                    string name = oEvbetixCompany.CompanyName.ToUpper();
                }

                List<RuntimeFile> RuntimeFiles = new List<RuntimeFile>();
                List<string> ExcludeFiles = new List<string>();
                List<string> FilesToLoad = new List<string>();
                UpdateResult updateResult = null;
                UserContext context = null;
                #region search for updateID and get administration credentials

                // Checks that the user table exists: HANA looks in OUTB under the name without the
                // @ prefix, SQL Server in information_schema with it.
                Recordset recordSER = (Recordset)oEvbetixCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                if (hana)
                    recordSER.DoQuery("SELECT \"TableName\" FROM OUTB WHERE \"TableName\" =  'B1FCONFIG'");
                else
                    recordSER.DoQuery("SELECT table_name FROM information_schema.tables WHERE table_name = '@B1FCONFIG'");
                if (recordSER.RecordCount > 0)
                {

                    // All four user fields must be defined on the table; any count other than
                    // exactly four marks the configuration invalid.
                    string[] fields = new string[]{"ID","KEY","VALUE","USER"};
                    string sql = "";
                    if (hana)
                        sql = "SELECT \"AliasID\" From CUFD WHERE \"TableID\" = '@B1FCONFIG' AND \"AliasID\" IN ('" + String.Join("','", fields) + "')";
                    else
                        sql = "SELECT AliasID From CUFD WHERE TableID = '@B1FCONFIG' AND AliasID IN ('" + String.Join("','", fields) + "')";
                    recordSER.DoQuery(sql);
                    if (recordSER.RecordCount == fields.Length)
                    {

                        // Selects a non-empty, user-independent value stored under ID E000 and key
                        // ADM.Context; when several rows match, only the first is read.
                        if (hana)
                            sql = "SELECT \"U_VALUE\" FROM \"@B1FCONFIG\" WHERE \"U_ID\" = 'E000' AND \"U_KEY\" = 'ADM.Context' AND (\"U_USER\" IS NULL OR \"U_USER\" = '') AND (\"U_VALUE\" IS NOT NULL AND \"U_VALUE\" <> '')";
                        else
                            sql = "SELECT U_VALUE FROM [@B1FCONFIG] WHERE U_ID = 'E000' AND U_KEY = 'ADM.Context' AND (U_USER IS NULL OR U_USER = '') AND (U_VALUE IS NOT NULL AND U_VALUE <> '')";

                        recordSER.DoQuery(sql);

                        if (recordSER.RecordCount > 0)
                        {
                            recordSER.MoveFirst();
                            // The decrypted text is split on '|' and read as domain, user name and
                            // password in that order; a decryption error or fewer than three parts
                            // throws into the outer catch.
                            string[] decryptedData = evbetixHelpUtil.Decrypt(recordSER.Fields.Item("U_VALUE").Value.ToString()).Split("|".ToCharArray());
                            context = new UserContext();
                            context.Domain = decryptedData[0];
                            context.Username = decryptedData[1];
                            context.Password = decryptedData[2];
                        }
                    }
                    else
                        updateResult = new UpdateResult() { Status = UpdateStatus.InvalidConfiguration, UpdateMessage = "The Config Table is invalid!" };
                }
                else
                    updateResult = new UpdateResult() { Status = UpdateStatus.MissingConfiguration, UpdateMessage = "The Config Table is not existing!" };

                if (Marshal.IsComObject(recordSER)) Marshal.ReleaseComObject(recordSER);
                
                ImpersonateUtil impersonate = null;
                // Impersonation needs a context with a user name; a failed logon is recorded as
                // ChangeUserContextFailed instead of aborting, which also skips the file scan
                // below.
                if (context != null && !string.IsNullOrEmpty(context.Username))
                {
                    try
                    {
                        impersonate = new ImpersonateUtil(context.Username, context.Password, context.Domain);
                    }
                    catch (Exception ex)
                    {
                        updateResult = new UpdateResult() { Status = UpdateStatus.ChangeUserContextFailed, UpdateMessage = "The information on the Administration access from the configuration is incorrect or there is an error occurred: " + ex.Message };
                    }
                }

                #endregion
                
                // A non-null result here means the configuration or impersonation step failed, so
                // no scan runs and FilesToLoad stays empty.
                if (updateResult == null)
                {
                    // Runs under the administration account when a context was found; the chosen
                    // path of each DLL becomes the list handed to evbetixMain.
                    updateResult = CheckUpdates(oEvbetixCompany.AttachMentPath, ref RuntimeFiles, ref ExcludeFiles, AddonName);
                    foreach (RuntimeFile file in RuntimeFiles)
                        FilesToLoad.Add(file.LoadFilePath);
                }

                // Every numbered copy that did not win the highest-number comparison is deleted;
                // failures such as locked files or missing rights are ignored.
                foreach (string file in ExcludeFiles)
                {
                    bool IsInRuntimeFiles = false;
                    foreach (RuntimeFile c in RuntimeFiles)
                    {
                        if (file.Equals(c.LoadFilePath, StringComparison.OrdinalIgnoreCase))
                        {
                            IsInRuntimeFiles = true;
                            break;
                        }
                    }
                    if (!IsInRuntimeFiles)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }

                //end impersonation
                if (impersonate != null)
                {
                    // Reverts to the starting identity before the interface assembly is loaded, so
                    // loading and the rest of the session run as that user.
                    impersonate.Undo();
                    impersonate.Dispose();
                }

                #region check assembly load
                // The constructor arguments must keep this order: UI application, DI company,
                // update message, files to load, HANA flag, test-install flag, suite name and
                // client name.
                if (File.Exists(MainInterfaceFile))
                {
                    Assembly asmLoader = Assembly.LoadFrom(MainInterfaceFile);
                    tEvbetixMainType = asmLoader.GetType(evbetixMainTypeName);

                    // initialize the type in the AppDomain's static properties!
                    oEvbetixMainInstance = Activator.CreateInstance(tEvbetixMainType, new object[] {
						oEvbetixApplication,
						oEvbetixCompany,
						updateResult.UpdateMessage,
						FilesToLoad.ToArray(),
						hana,
                        InstallPath.EndsWith("_Test"),
                        suiteName,
                        smallClientName
					});
                }
                else
                {
                    oEvbetixApplication.StatusBar.SetText("B1Interface.dll could not be found.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                    // A missing interface DLL aborts startup; the update message is appended so
                    // the trace window also shows why no update supplied it.
                    throw new Exception("B1Interface.dll could not be found.\r\n\r\n" + updateResult.UpdateMessage);
                }
                #endregion
                #region cleanup

                string updateMessageErrorLog = "";
                // Succeeded shows a success line; the path and account failures show a status-bar
                // error and copy their message for the box below, while the two configuration
                // failures only show the message box.
                switch (updateResult.Status)
                {
                    case UpdateStatus.Succeeded:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " has performed a software update.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Success);
                        break;
                    case UpdateStatus.AttachmentPathNotDefined:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not perform a software update. Please check the Attachment path.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Warning);
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.UpdatePathUnavailable:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not perform a software update. The update directory is not defined correctly.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.UpdatePathDenied:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not perform a software update. Access to the update directory is not possible.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.InstallPathDenied:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not perform a software update. Access to the installation directory is not possible.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.MissingConfiguration:
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.InvalidConfiguration:
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                    case UpdateStatus.ChangeUserContextFailed:
                        oEvbetixApplication.StatusBar.SetText(AddonName + " can not perform a software update. The administration account can not be accessed.", BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                        updateMessageErrorLog = updateResult.UpdateMessage;
                        break;
                }
                // The box appears only for statuses whose case copied a non-empty message.
                if (!string.IsNullOrEmpty(updateMessageErrorLog))
                {
                    oEvbetixApplication.MessageBox(updateMessageErrorLog, 1, "", "", "");
                }
                // The handler is attached before Run so the restart check happens when the message
                // loop ends; Run without a form keeps the process alive until Application.Exit is
                // called.
                System.Windows.Forms.Application.ApplicationExit += Application_ApplicationExit;
                System.Windows.Forms.Application.Run();

                #endregion
            }
            catch (Exception ex)
            {
                // An inner exception with message EXIT_ON_INIT ends the add-on silently; every
                // other failure, including DI connection errors, opens the ExceptionTrace window
                // modally.
                if (ex.InnerException != null && ex.InnerException.Message.Equals("EXIT_ON_INIT", StringComparison.OrdinalIgnoreCase))
                    return;

                ExceptionTrace form = new ExceptionTrace(ex, AddonName);
                form.ShowDialog();
            }
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Reads the public field RestartInvoked from the created instance by reflection; the
            // field must be a bool or the cast throws.
            bool restart = (bool)tEvbetixMainType.InvokeMember("RestartInvoked", BindingFlags.GetField, null, oEvbetixMainInstance, null);
            if (restart)
            {
                // Application.Restart relaunches with the original command line, so the
                // connection-string argument is passed again.
                System.Windows.Forms.Application.Restart();
            }
        }

        #region update

        /// <summary>
        /// One entry per original file name: the path to load and the number parsed from its
        /// suffix, or -1 for the unnumbered file.
        /// </summary>
        private class RuntimeFile
        {
            public RuntimeFile(string OrigFileName, string LoadFilePath, int UpdateNumber)
            {
                this.OrigFileName = OrigFileName;
                this.LoadFilePath = LoadFilePath;
                this.UpdateNumber = UpdateNumber;
            }
            public string OrigFileName;
            public string LoadFilePath;
            public int UpdateNumber;
        }

        /// <summary>
        /// Scans InstallPath, not AttachmentPath. A name like foo.dll.12 gives original name
        /// foo.dll with number 12 and is also queued for deletion; a plain foo.dll enters with -1,
        /// so foo.dll.12 wins over foo.dll.3 and foo.dll. The returned result keeps the default
        /// NotRequired status with no message.
        /// </summary>
        private static UpdateResult CheckUpdates(string AttachmentPath, ref List<RuntimeFile> RuntimeFiles, ref List<string> ExcludeFiles, string sAddonName)
        {
            UpdateResult result = new UpdateResult();
            List<string> filesFound = new List<string>();
            foreach (string file in Directory.GetFiles(InstallPath))
            {
                string fileName = Path.GetFileName(file).ToLower();
                if (!fileName.Equals(ExecutingFile, StringComparison.OrdinalIgnoreCase))
                {
                    // Names are lower-cased first; the number is the text after the last dot,
                    // converted with Convert.ToInt32.
                    if (Regex.Match(fileName, @".\.dll\.\d+").Success)
                    {
                        string oldVersion = fileName.Remove(0, fileName.LastIndexOf(".") + 1);
                        string realFileName = fileName.Remove(fileName.LastIndexOf("."), oldVersion.Length + 1);
                        InsertRuntimeFile(new RuntimeFile(realFileName, file, Convert.ToInt32(oldVersion)), ref RuntimeFiles);
                        ExcludeFiles.Add(file);
                    }
                    else
                    {
                        if (fileName.EndsWith(".dll"))
                        {
                            InsertRuntimeFile(new RuntimeFile(fileName, file, -1), ref RuntimeFiles);
                        }
                        filesFound.Add(fileName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The interface DLL and the two interop assemblies never enter the list. For a known name,
        /// path and number are replaced only when the new number is strictly higher, so the first
        /// of two equal numbers is kept.
        /// </summary>
        private static void InsertRuntimeFile(RuntimeFile FileStruct, ref List<RuntimeFile> RuntimeFiles)
        {
            if (FileStruct.OrigFileName.Equals(Path.GetFileName(MainInterfaceFile), StringComparison.OrdinalIgnoreCase) ||
                FileStruct.OrigFileName.Equals("Interop.SAPbobsCOM.DLL", StringComparison.OrdinalIgnoreCase) ||
                FileStruct.OrigFileName.Equals("Interop.SAPbouiCOM.DLL", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            foreach (RuntimeFile c in RuntimeFiles)
            {
                if (c.OrigFileName.Equals(FileStruct.OrigFileName, StringComparison.OrdinalIgnoreCase))
                {
                    if (c.UpdateNumber < FileStruct.UpdateNumber)
                    {
                        c.UpdateNumber = FileStruct.UpdateNumber;
                        c.LoadFilePath = FileStruct.LoadFilePath;
                    }
                    return;
                }
            }
            RuntimeFiles.Add(FileStruct);
        }

        /// <summary>
        /// Returns true when both files have identical MD5 hashes. For B1Interface files with
        /// different content it compares major, minor and build and returns false only when the
        /// update is newer: 2.1.5 against 2.1.4 gives false, 2.0.9 against 2.1.0 gives true. Any
        /// other file with different content gives false.
        /// </summary>
        private static bool CompareFilesByHash(string UpdateFile, string InstallFile)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            FileStream stream = File.OpenRead(UpdateFile);
            byte[] updHash = provider.ComputeHash(stream);
            stream.Close();
            stream = File.OpenRead(InstallFile);
            byte[] insHash = provider.ComputeHash(stream);
            stream.Close();
            if (BitConverter.ToString(updHash).Equals(BitConverter.ToString(insHash)))
            {
                return true;
            }
            string FileNameNoExt = Path.GetFileNameWithoutExtension(UpdateFile);
            if (FileNameNoExt == "B1Interface")
            {
                FileVersionInfo updInfo = FileVersionInfo.GetVersionInfo(UpdateFile);
                FileVersionInfo intInfo = FileVersionInfo.GetVersionInfo(InstallFile);
                if ((updInfo.FileMajorPart > intInfo.FileMajorPart) ||
                    (updInfo.FileMajorPart == intInfo.FileMajorPart && updInfo.FileMinorPart > intInfo.FileMinorPart) ||
                    (updInfo.FileMajorPart == intInfo.FileMajorPart && updInfo.FileMinorPart == intInfo.FileMinorPart && updInfo.FileBuildPart > intInfo.FileBuildPart))
                {
                    //Version is newer
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion
    }
}
