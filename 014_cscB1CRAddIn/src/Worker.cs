/*
 * Stores a Crystal Reports file as a report layout in a SAPbobsCOM company, after logging on by
 * single sign-on from the launching client or through a login dialog and checking the user's
 * rights. A report is tied to its layout through a braced GUID kept in the report's Subject
 * summary field. switchContext reads that GUID and loads the matching ReportInfo from
 * reportManager into context, and updateContext writes a fresh GUID and registers context under
 * it. Save, Preview, Translate and Logoff are the entry points. The constructor decides whether
 * the process is a translated-report instance, which sends Save down the language-report path. The
 * company, context and reportFile fields are shared by every method, and most helpers reload the
 * report file from disk instead of holding a document open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

using System.Text.RegularExpressions;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Diagnostics; // For Process
using System.ComponentModel;



namespace cscB1CRAddIn
{
    /// <summary>
    /// Holds one logon (company), the report file being edited (reportFile) and its layout context.
    /// Apart from the constructor, callers use the public methods, which log on on demand and throw
    /// PermissionException, CancelException or NotLoggedOnException to stop a save.
    /// </summary>
    class Worker
    {
        #region (Member Functions Constant)

        /// <summary>
        /// System permission id passed to GetCurrentUserPermssion; Save and Translate require the
        /// Full value for it from users who are not superusers.
        /// </summary>
        private const string PERM_REPORT_MANAGEMENT_CENTER = "894";

        /// <summary>
        /// Passed unchanged to EvbetixGuiApi.Connect by both Preview and GetSingleSignOnCompany.
        /// </summary>
        const string STR_UI_API_Conn_String = "0030002C0030002C00530041005000420044005F00440061007400650076002C0050004C006F006D0056004900490056";
        /// <summary>
        /// Preview drives the client through this menu and the form it opens: it puts the file path
        /// into the edit box, then clicks OK and afterwards Cancel.
        /// </summary>
        const string STR_CrystalTestForm_MenuID = "4873";
        const string STR_EditBox_UID = "410000004";
        const string STR_OK_Button_UID = "410000001";
        const string STR_Cancel_Button_UID = "410000002";
        /// <summary>
        /// Process names searched in order by Preview, the release name first and the debug name
        /// only when the first finds nothing.
        /// </summary>
        const string STR_B1AppReleaseName = "SAP Business One";
        const string STR_B1AppDebugName = "SAP Business OneD";
        const string STR_B1_CannotFindB1 = "Can not find B1 process";
        /// <summary>
        /// Compared in lower case both with a layout's Author in isSystemLayout and with the
        /// logged-on user name in Save.
        /// </summary>
        const string STR_LayoutName_System = "system";
        const string STR_CompanyInTransaction = "Company is already in a transaction, click to rollback";
        const string STR_CompanyNotInTransaction = "Company is not in a transaction, cannot commit/rollback";
        const string STR_TokenExist = "Token already exists in the map";
        const int INT_B1RptTokenPrefixLength = 3;
        const int INT_B1RptTokenSuffixLength = 3;
        const int INT_B1RptTokenLength = 38;

        #endregion

        #region (Member Functions)

        /// <summary>
        /// CONSTRUCTOR
        ///  initialize member
        /// </summary>
        public Worker()
        {
            // A translated-report instance gets its company inside GetTranslatedState; single
            // sign-on is tried only otherwise, so at most one of the two logon paths runs at
            // construction.
            if (GetTranslatedState() == false)
            {
                TrySingleSignOn();
            }
        }

        /// <summary>
        /// try to call destructor and set
        /// all related member to null
        /// </summary>
        public void Dispose()
        {
            // Drops the company reference and every registered report context; the next Save or
            // Translate opens the login dialog again.
            ClearCompanyConnection();
        }

        /// <summary>
        /// 1: check whether user logged on or not
        /// 2: ask whether save as new
        /// 3: invoke ConstructTransaction()
        /// 4: invoke UpdateSourceView
        /// </summary>
        public bool Save(bool forceSaveAs)
        {
            // Returns true only when the report was stored as a new layout. Every refusal leaves
            // by an exception instead of by returning false.
            bool boolSaveAs = false;
            // (CASE 1)translate mode
            if (IsTranslatedState == true)
            {
                // there must be connection 
                // here for translated report
                // (CASE 2) special add-in
                return SaveLangReport();
            }

            // Opens the login dialog only if there is no company yet; a cancelled or failed logon
            // throws from here before any check runs.
            AskConnectionInfoIfNeeded();

            // Reloads context from the GUID in the file's Subject, so the system-layout check
            // below looks at the layout this file was last saved to. context.code is null for a
            // file that was never saved.
            switchContext();
            // A layout authored by "system" may only be saved as a copy, and this holds for
            // superusers as well, since this check comes before the superuser test.
            if (isSystemLayout() == true && forceSaveAs == false)
            {
                // Super user authority is needed
                throw new PermissionException();
            }
            // Get permission.
            // AAZF 1.1 : Check Super User
            bool bSuperUser = IsCurrentUserSuperUser();

            // AAZF 1.3 : Update the Report Title
            switchContext();

            // Non-superusers can only overwrite an existing layout. A new file or a forced save-as
            // needs superuser rights, and an overwrite needs Full on
            // PERM_REPORT_MANAGEMENT_CENTER.
            enumB1PermissionValue v;
            // If user is not super user
            if (bSuperUser == false)
            {
                // AAZF 1.3 : if user is new report
                if (forceSaveAs == true || context.code == null)
                {
                    throw new PermissionException();
                }
                // AAZF 1.1 : Check Permission Full
                v = GetCurrentUserPermssion(PERM_REPORT_MANAGEMENT_CENTER);
                if (v != enumB1PermissionValue.Full)
                {
                    throw new PermissionException();
                }

            }

            // The check trims and lower-cases the user name, so " System " is refused too. The
            // user is told and the save ends through CancelException.
            if (company.UserName.Trim().ToLower() == STR_LayoutName_System)
            {
                string strMsg = StringTable.GetInstance().LoadString(39);
                MessageBox.Show(strMsg, StringTable.SAPBusinessOne, MessageBoxButtons.OK, MessageBoxIcon.Information);
                throw new CancelException();
            }

            // The save-as dialog runs first so context.name is set before updateTitle writes it
            // into the file. updateTitle must come before transaction because transaction uploads
            // the file on disk as the blob, and the stored copy has to carry the new title.
            if (forceSaveAs == true || context.code == null)
            {
                boolSaveAs = true;
                SaveAs();

                // update title( name )
                updateTitle();
                context.code = transaction(true);
                // Only a new layout gets a new GUID stamped into the file and registered. An
                // overwrite keeps the GUID the file already carries.
                updateContext();
            }
            else
            {
                // On an overwrite the title written is context.name as it was loaded for the
                // existing layout, and transaction(false) may still create a layout when the code
                // no longer resolves.
                updateTitle();
                context.code = transaction(false);
                boolSaveAs = false;
            }

            return boolSaveAs;

        }

        /// <summary>
        /// send file name to the adapter
        /// </summary>
        public void Preview()
        {
            // Sends the report file path to the running client through a UI API form so the client
            // opens the report. Any failure is caught: the UI API object is released and message
            // 22 is shown in place of an exception.
            SAPbouiCOM.EvbetixGuiApi UiApi = null;

            try
            {
                // Retrive the file title name and if it is null
                // fill out Untitled name for crystal report
                ReportDocument reportDoc = new ReportDocument();
                reportDoc.Load(reportFile);

                if (reportDoc.SummaryInfo.ReportTitle == string.Empty ||
                    reportDoc.SummaryInfo.ReportTitle == null)
                {
                    // Each untitled preview gets the next number, e.g. "Untitled1" and then
                    // "Untitled2", for as long as this Worker lives. The file is saved back only
                    // when its title was blank.
                    reportDoc.SummaryInfo.ReportTitle = "Untitled" + indexPreview;
                    
                    //for if file is read only, just change title name
                    indexPreview++;

                    reportDoc.SaveAs(reportFile, reportDoc.HasSavedData);
                }
                reportDoc.Close();

                UiApi = new SAPbouiCOM.EvbetixGuiApi();
                // Each call makes a new UI API connection. The menu activation below opens the
                // form, which is then reached as the client's active form.
                UiApi.Connect(STR_UI_API_Conn_String);

                // Get OpenCrystalReport menu item,
                SAPbouiCOM.Application btnApplication = UiApi.GetApplication();
                btnApplication.Menus.Item(STR_CrystalTestForm_MenuID).Activate();

                SAPbouiCOM.Form activateForm = btnApplication.Forms.ActiveForm;

                SAPbouiCOM.EditText editText = activateForm.Items.Item(STR_EditBox_UID).Specific;

                editText.Value = reportFile;

                // If neither process name is found, the throw below happens after the path is
                // typed in but before OK is clicked, so the form is left filled in but not
                // submitted.
                Process[] myProcesses = Process.GetProcessesByName(STR_B1AppReleaseName);
                if (myProcesses.GetLength(0) == 0)
                {
                    myProcesses = Process.GetProcessesByName(STR_B1AppDebugName);
                }

                if (myProcesses.GetLength(0) == 0)
                {
                    throw new Exception(STR_B1_CannotFindB1); ;
                }

                // OK submits the path and Cancel then closes the form. The client window is
                // brought forward only on NT platforms.
                activateForm.Items.Item(STR_OK_Button_UID).Click();

                activateForm.Items.Item(STR_Cancel_Button_UID).Click();

                if (Environment.OSVersion.Platform == PlatformID.Win32NT) SetForegroundWindow(myProcesses[0].MainWindowHandle);
            }
            catch (Exception e)
            {
                if (UiApi != null && Marshal.IsComObject(UiApi))
                {
                    Marshal.FinalReleaseComObject(UiApi);
                }
                // The exception text is read into a local, and the user only sees the fixed string
                // 22 from the string table.
                string message = e.Message;

                string strMsg = StringTable.GetInstance().LoadString(22);
                MessageBox.Show(strMsg, StringTable.CrystalReports, MessageBoxButtons.OK, MessageBoxIcon.Information);

            }

        }

        /// <summary>
        /// Opens the translation dialog for a logged-on user who passes the same superuser-or-Full
        /// check as Save. Permission and logon exceptions reach the caller, while anything thrown
        /// by the dialog itself is swallowed.
        /// </summary>
        public void Translate()
        {
            AskConnectionInfoIfNeeded();

            // AAZF 1.1 : Check Super User
            bool bIssuperUser = IsCurrentUserSuperUser();

            if (bIssuperUser == false)
            {
                // AAZF 1.1 : Check Permission Full
                enumB1PermissionValue v = GetCurrentUserPermssion(PERM_REPORT_MANAGEMENT_CENTER);
                if (v != enumB1PermissionValue.Full)
                {
                    throw new PermissionException();
                }
            }

            try
            {
                FormTranslate Frm = new FormTranslate();
                //------------------------------------------------
                // Pass reference of company to dialog form
                //------------------------------------------------
                Frm.CurrentCompany = company;

                // The dialog gets the same company object and the connection string kept by the
                // login dialog. _connInfo is empty after a single-sign-on logon, since only
                // AskConnectionInfoIfNeeded sets it.
                Frm.SetConnectionInfo(_connInfo);


                Frm.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With no company only message 27 is shown. Otherwise the connection is dropped only when
        /// the user confirms message 26 with OK.
        /// </summary>
        public void Logoff()
        {
            if (company == null)
            {
                string sNotLoggedOn = StringTable.GetInstance().LoadString(27);
                MessageBox.Show(sNotLoggedOn, StringTable.SAPBusinessOne,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string sConfirm = StringTable.GetInstance().LoadString(26);
            DialogResult rstRes = MessageBox.Show(sConfirm, StringTable.SAPBusinessOne,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (rstRes == DialogResult.OK)
            {
                ClearCompanyConnection();
            }
        }

        #endregion

        #region (Member Properties)

        /// <summary>
        /// Path of the report file that every helper loads and saves in place. TrySingleSignOn sets
        /// it from the first command-line argument, and the field starts empty.
        /// </summary>
        public string ReportFile
        {
            get { return reportFile; }
            set { reportFile = value; }
        }

        //------------------------------------------------
        // Translated report !
        //     
        //------------------------------------------------
        internal bool IsTranslatedState
        {
            // Set only by GetTranslatedState during construction and never changed afterwards.
            get { return bTranslatedState; }
        }

        #endregion

        #region (Member Functions Private)

        //------------------------------------------------
        /// <summary>
        /// Release all connection
        /// </summary>
        //------------------------------------------------
        private void ClearCompanyConnection()
        {
            // Only the reference is dropped: the company is not told to disconnect. Clearing
            // reportManager forgets every GUID-to-context pair made in this session.
            company = null;
            reportManager.clear();
        }

        //------------------------------------------------
        /// <summary>
        /// AAZF 1.1 : Authority <br/>
        ///  The authority must be checked on Save a
        ///  report. The method is getXML().<br/>
        ///  So if the system privilege is changed
        ///  make sure to modify the method getXML().<br/>
        /// </summary>
        /// <returns></returns>
        //------------------------------------------------
        private bool IsCurrentUserSuperUser()
        {

            // Both checks need a connected company. The user's internal key is looked up in OUSR
            // by user code, that key loads the Users object, and its Superuser flag gives the
            // result.
            if (company == null || company.Connected == false)
            {
                throw new NotLoggedOnException();
            }

            string strQueryStringFormat = "SELECT \"INTERNAL_K\" FROM \"OUSR\" WHERE \"USER_CODE\"=N'{0}'";
            // Single quotes in the user name are doubled, so a name such as O'Neil is sent as
            // N'O''Neil'. A null user name becomes an empty string.
            string strQueryString = string.Format(strQueryStringFormat, (company.UserName ?? string.Empty).Replace("'", "''"));
            SAPbobsCOM.Recordset recs = company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset) as SAPbobsCOM.Recordset;
            recs.DoQuery(strQueryString);
            if (0 >= recs.RecordCount)
            {
                recs = null;
                throw new UnknownException("Failed to get the internal key of the current user");
            }
            recs.MoveFirst();

            SAPbobsCOM.Users users = company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUsers) as SAPbobsCOM.Users;

            // The first column of the first row holds INTERNAL_K, which is parsed as an int; a
            // value that is not numeric throws FormatException here.
            bool bGotUser = users.GetByKey(int.Parse(recs.Fields.Item(0).Value.ToString()));

            if (bGotUser == false)
            {
                recs = null;
                users = null;
                throw new UnknownException("Failed to get the user based on the internal key");
            }
            recs = null;

            // The comparison is exact and case-sensitive, so a user code that differs from the
            // logon name only in case counts as a mismatch and throws.
            if (users.UserCode != company.UserName)
            {
                users = null;
                throw new UnknownException("user code doesn't match: User object and Company object");
            }

            bool bRet = (users.Superuser == SAPbobsCOM.BoYesNoEnum.tYES);
            users = null;
            return bRet;
        }

        //------------------------------------------------
        // AAZF 1.1 : Authority
        // Function for check authority if the permission
        // is Full return true otherwise return false.
        //------------------------------------------------
        private enumB1PermissionValue GetCurrentUserPermssion(string p_strPermId)
        {
            // Gets the user's level for one permission id through SBObob.GetSystemPermission and
            // returns it as enumB1PermissionValue. Callers treat anything but Full as a refusal.
            if (company == null || company.Connected == false)
            {
                throw new NotLoggedOnException();
            }
            SAPbobsCOM.SBObob objSBObob = company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoBridge) as SAPbobsCOM.SBObob;

            SAPbobsCOM.Recordset rstRecord = objSBObob.GetSystemPermission(company.UserName, p_strPermId);
            if (rstRecord == null || rstRecord.RecordCount <= 0)
            {
                throw new UnknownException(string.Format("Failed to get the user({0}) permission", company.UserName));
            }
            rstRecord.MoveFirst();
            int nPermValue = int.Parse(rstRecord.Fields.Item(0).Value.ToString());
            // The integer from the first field is cast without a range check, so a value outside
            // the enum's members still comes back and simply fails the Full comparison.
            enumB1PermissionValue enmPermValue = (enumB1PermissionValue)nPermValue;
            objSBObob = null;
            rstRecord = null;

            return enmPermValue;
        }

        //------------------------------------------------
        /// <summary>
        /// 1: show b1login form
        /// 2: try to get company object from sap b1 
        /// 3: if success invoke ConnectCompany to get company object
        /// </summary>
        //------------------------------------------------
        private void AskConnectionInfoIfNeeded()
        {
            // Does nothing while a company exists. Otherwise the dialog works on a fresh Company
            // that it receives, and the dialog's Company is taken back after OK.
            if (company == null)
            {
                //-------------------------------------------------
                // Create a SAP login dialog
                //------------------------------------------------
                company = new SAPbobsCOM.Company();
                FormB1LogIn frmB1Login = new FormB1LogIn();
                frmB1Login.Company = company;

                DialogResult dlgRes = frmB1Login.ShowDialog();
                if (dlgRes == DialogResult.OK)
                {
                    //-----------------------------------------------------
                    // Successfully connected
                    // -- Get the screen to connect
                    //-----------------------------------------------------
                    company = frmB1Login.Company;
                    // OK without a live connection clears the company and throws a plain
                    // Exception. Any other dialog result clears the company and throws
                    // CancelException, so company is non-null and connected whenever this method
                    // returns.
                    if (company.Connected == true) // incase connection success
                    {
                        _connInfo = frmB1Login.ConnectionInfo;
                    }
                    else
                    {
                        ClearCompanyConnection();
                        _connInfo = string.Empty;
                        throw new Exception();
                    }
                }
                else
                {
                    // Connection failed
                    ClearCompanyConnection();
                    _connInfo = string.Empty;
                    throw new CancelException();
                }
            }
        }

        /// <summary>
        /// 1: ask report name
        ///     if dialog closed raise exception: CancelException
        /// 2: set context.name
        /// 3: set context.type
        /// </summary>
        private void SaveAs()
        {
            // The dialog opens with the current name and type, and for a never-saved file these
            // are whatever a new ReportInfo holds. Only OK writes the chosen values back into
            // context; closing the dialog any other way throws CancelException.
            FormSaveAs dlg = new FormSaveAs();
            dlg.CurrentCompany = company;
            dlg.DefaultReportType = context.type;
            dlg.ReportName = context.name;
            DialogResult rstDialogRes = dlg.ShowDialog();
            if (rstDialogRes == DialogResult.OK)
            {
                context.name = dlg.ReportName;
                context.type = dlg.ReportType;
                return;
            }
            throw new CancelException();
        }

        //------------------------------------------------
        //  Check whether the given database server connection is IMCE(Add-On) Driver Type
        // if 1. user has translated connection information 
        //    - translated Report Name must be MASTER report file name for multiple lanaguage supporting report (ex. Sales_Order_EN.rpt)
        //    - "Connection_Translated" attribute of all isCommand subreport must be setted as "1" in report definition(SRF file).
        //    - using destination name instead of "Database" attribute in XML for IMCE(Add-On) Driver Type.
        // 
        //------------------------------------------------
        private bool IsIMCEDriverTypeConnectionString(string strServerInfo)
        {
            // Takes the driver name from the first DRIVER={...} part of a connection string and
            // reports whether it is one of the three HANA ODBC or proxy names. For example,
            // "DRIVER={HDBODBC};SERVERNODE=h:30015" yields "HDBODBC" and returns true.
            bool bIsIMCETypeConnection = false;

            string strType = "";

            // Only letters and digits may appear inside the braces, and "DRIVER=" must be upper
            // case, so "DRIVER={HDB ODBC}" or "driver={HDBODBC}" leaves strType empty and the
            // result false.
            Regex regDRIVER = new Regex("DRIVER=\\{[a-zA-Z0-9]*\\}");

            bool bIsMatch = regDRIVER.IsMatch(strServerInfo);

            if (bIsMatch)
            {
                Match m = regDRIVER.Match(strServerInfo);
                if (m != null)
                {
                    string strDRIVER = m.Value;
                    int nStart = strDRIVER.IndexOf("{");
                    int nEnd = strDRIVER.IndexOf("}");

                    if (nEnd > nStart && nStart >= 0)
                    {
                        strType = strDRIVER.Substring(nStart + 1, nEnd - nStart - 1);
                    }
                }
            }

            // string.Compare here is case-sensitive, so "hdbodbc" does not match. Any other
            // driver, or no driver part at all, gives false.
            bIsIMCETypeConnection = (string.Compare(strType, STR_HDB_ODBC_VER32) == 0)
                                  || (string.Compare(strType, STR_HDB_ODBC_VER64) == 0)
                                  || (string.Compare(strType, STR_HDB_ODBC_PROXY) == 0);

            return bIsIMCETypeConnection;
        }



        /// <summary>
        /// Reads the "Connection String" entry from a table's QE_LogonProperties attribute and
        /// tests its driver. A null log-on info, a missing attribute or a missing entry all give
        /// false.
        /// </summary>
        private bool IsIMCEDriverTypeConnection(TableLogOnInfo dbLogonInfo)
        {
            if (dbLogonInfo == null)
            {
                return false;
            }

            bool bIsIMCE = false;

            NameValuePair2 experium = dbLogonInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_LogonProperties");
            // The null-conditional operator turns a missing QE_LogonProperties pair into a null,
            // which the check below treats as not HANA.
            DbConnectionAttributes logonpropers = (DbConnectionAttributes)experium?.Value;
            if (logonpropers != null && logonpropers.Collection.ContainsKey(STR_HDB_CONNECT_STR))
            {
                string strConnStr = logonpropers.Collection.Lookup(STR_HDB_CONNECT_STR).ToString();
                bIsIMCE = IsIMCEDriverTypeConnectionString(strConnStr);
            }
            return bIsIMCE;

        }

        /// <summary>
        /// Loads the report at the given path and scans the tables of the main report and then each
        /// subreport. The first table whose log-on uses a HANA driver makes the result
        /// FOR_SAP_HANA; otherwise it is FOR_SQL_SERVER, so UNKNOWN is never returned.
        /// </summary>
        private enumCRKind GetCrystalReportKind(string reportTitle)
        {
            //[MODELINE]
            enumCRKind bCRKind = enumCRKind.UNKNOWN;
            bool bFind = false;

            ReportDocument objRpt = new ReportDocument();
            objRpt.Load(reportTitle);

            List<ReportDocument> list = new List<ReportDocument>();
            list.Add(objRpt);
            if (objRpt.IsSubreport == false)
            {
                foreach (ReportDocument item in objRpt.Subreports)
                {
                    list.Add(item);
                }
            }

            foreach (ReportDocument baseRptDoc in list)
            {
                foreach (Table table in baseRptDoc.Database.Tables)
                {
                    // A clone of each table's log-on info is inspected, so the loaded document's
                    // own connection settings stay as they are.
                    TableLogOnInfo dbLogonInfo = (TableLogOnInfo)table.LogOnInfo.Clone();

                    if (IsIMCEDriverTypeConnection(dbLogonInfo))
                    {
                        bCRKind = enumCRKind.FOR_SAP_HANA;
                        bFind = true;
                        break;
                    }
                }
                // Breaking out of both loops stops at the first HANA table, so later tables and
                // subreports are not checked once one is found.
                if (bFind)
                {
                    break;
                }
            }
            objRpt.Close();

            if (false == bFind)
            {
                bCRKind = enumCRKind.FOR_SQL_SERVER;
            }
            return bCRKind;
        }



        /* AAZF 1.2c [MODELINE] */
        private bool IsIMCEBaseReport(enumCRKind kind)
        {
            // Turns the report kind into the Y/N IsIMCE flag that UpdateBlob writes to RDOC.
            return kind == enumCRKind.FOR_SAP_HANA;
        }





        /// <summary>
        /// Both statements set NumRepArs to -1, store the IsIMCE flag and update UpdateDate for one
        /// DocCode. The HANA form qualifies RDOC with the company schema, and the SQL Server form
        /// stores the date as yyyymmdd through CONVERT style 112.
        /// </summary>
        const string STR_UPDATE_RDOC_SQL = "UPDATE RDOC SET NumRepArs = -1, UpdateDate = CONVERT(varchar(12) , GETDATE() , 112), IsIMCE = '{0}'  WHERE (DocCode = '{1}')";
        const string STR_UPDATE_RDOC_HANA = "UPDATE \"{0}\".\"RDOC\" SET \"NumRepArs\"=-1, \"IsIMCE\"='{1}', \"UpdateDate\"=TO_TIMESTAMP(CURRENT_DATE) WHERE (\"DocCode\"='{2}')";
        /// <summary>
        /// Uploads the whole report file as base64 into RDOC.Template for the given layout code and
        /// then sets that row's flags. transaction calls it inside the company transaction so that
        /// the blob and the layout changes commit or roll back together.
        /// </summary>
        private void UpdateBlob(string reportFile, string reportCode)
        {
            // [AAZF11]
            // [Design Pattern] Inheritence(IUpdateDBSteategy)
            FileStream templateStream = new FileStream(reportFile, FileMode.Open);
            int length = (int)templateStream.Length;
            byte[] buffer = new byte[length];
            templateStream.Read(buffer, 0, length);
            templateStream.Dispose();

            string docNum = reportCode;
            SAPbobsCOM.CompanyService cs = company.GetCompanyService();
            SAPbobsCOM.BlobParams blobPs = cs.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlobParams);
            blobPs.Table = "RDOC";
            blobPs.Field = "Template";
            SAPbobsCOM.BlobTableKeySegment BlobTableKeySegment = blobPs.BlobTableKeySegments.Add();
            BlobTableKeySegment.Name = "DocCode";
            BlobTableKeySegment.Value = docNum;             // AAZF 1.3
            SAPbobsCOM.Blob blob = cs.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlob);
            blob.Content = Convert.ToBase64String(buffer, 0, length);
            cs.SetBlob(blobPs, blob);

            SAPbobsCOM.Recordset recs = company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            // The kind is worked out by reloading the same file from disk, so the flag matches the
            // bytes just uploaded.
            string strFlag = IsIMCEBaseReport(this.GetCrystalReportKind(reportFile)) == true ? "Y" : "N";
            // Single quotes in the layout code and double quotes in the schema name are doubled
            // before being formatted into the SQL. A null value becomes an empty string.
            string strSafeDocNum = (docNum ?? string.Empty).Replace("'", "''");
            if (company.DbServerType == SAPbobsCOM.BoDataServerTypes.dst_HANADB)
            {
                string strSafeCompanyDB = (company.CompanyDB ?? string.Empty).Replace("\"", "\"\"");
                string strQry = string.Format(STR_UPDATE_RDOC_HANA, strSafeCompanyDB, strFlag, strSafeDocNum);
                recs.DoQuery(strQry);
            }
            else
            {
                string strQry = string.Format(STR_UPDATE_RDOC_SQL, strFlag, strSafeDocNum);
                recs.DoQuery(strQry);
            }
        }

        // if context.code is null, this report is new one.
        private bool isReadyForSave()
        {
            // Returns true once the context holds a layout code, meaning the file has already been
            // saved as a layout.
            return !(context.code == null);
        }

        /// <summary>
        /// Looks up the context registered under the GUID in the file's Subject. A failed lookup is
        /// swallowed and keeps the previous context, and a null result gets a blank ReportInfo, so
        /// context is never null afterwards.
        /// </summary>
        private void switchContext()
        {
            try
            {
                string prevGUID = getGUID();
                context = reportManager.getReportInfo(prevGUID);
            }
            catch (Exception)
            {

            }
            if (context == null)
            {
                context = new ReportInfo();
            }
            return;
        }

        //AAZF 1.4 Workaround for CE
        private void SaveCurrentReport()
        {
            // Loads the file and saves it back to the same path, keeping saved data when the
            // report has any.
            ReportDocument reportDoc = new ReportDocument();
            reportDoc.Load(this.reportFile);
            reportDoc.SaveAs(reportFile, reportDoc.HasSavedData);
            reportDoc.Close();
        }

        /// <summary>
        /// Writes context.name into the file's title field and saves it in place, so the file must
        /// be writable.
        /// </summary>
        private void updateTitle()
        {
            ReportDocument reportDoc = new ReportDocument();
            reportDoc.Load(this.reportFile);
            reportDoc.SummaryInfo.ReportTitle = context.name;
            reportDoc.SaveAs(reportFile, reportDoc.HasSavedData);
            reportDoc.Close();
        }
        /// <summary>
        /// Gives the file a new GUID in its Subject and registers context under it in
        /// reportManager. The old GUID, if any, is replaced in place, and without one the new GUID
        /// is appended. For example, Subject "Sales" becomes "Sales{…new guid…}".
        /// </summary>
        private bool updateContext()
        {
            // Get the current identifier string from the given XML
            string currentGUID = getGUID();

            // Generate new identifier string
            string nextGUID = newGUID();

            // Save the new identifier string to the given XML
            ReportDocument reportDoc = new ReportDocument();
            reportDoc.Load(this.reportFile);
            string subject = reportDoc.SummaryInfo.ReportSubject;
            // getGUID returns null both for an empty Subject and for one with no braced GUID, and
            // in either case the new GUID is added to the end of the existing text.
            if (currentGUID == null)
            {
                subject += nextGUID;
            }
            else
            {
                subject = subject.Replace(currentGUID, nextGUID);
            }
            reportDoc.SummaryInfo.ReportSubject = subject;
            reportDoc.SaveAs(reportFile, reportDoc.HasSavedData);
            reportDoc.Close();
            // The entry made under the old GUID stays in reportManager. Only the new GUID leads to
            // the current context from now on.
            context.guid = nextGUID;

            // Add the new identifier string and context into the report manager
            reportManager.add(nextGUID, this.context);

            return true;
        }

        /// <summary>
        /// Reports whether the layout named by context.code has Author "system", compared
        /// case-insensitively. Context is never null after switchContext, so the lookup always
        /// runs.
        /// </summary>
        private bool isSystemLayout()
        {
            bool bRet = false;

            if (context != null)
            {
                try
                {
                    string layoutCode = context.code;

                    //////////////////////////////////////////////////////////
                    SAPbobsCOM.ReportLayoutsService rptService = company.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ReportLayoutsService);
                    SAPbobsCOM.ReportLayoutParams layoutParams = rptService.GetDataInterface(SAPbobsCOM.ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);
                    layoutParams.LayoutCode = layoutCode;

                    SAPbobsCOM.ReportLayout layout;
                    layout = rptService.GetReportLayout(layoutParams);
                    if (layout != null)
                    {

                        if (layout.Author.ToLower().CompareTo(STR_LayoutName_System) == 0)
                        {
                            bRet = true;
                        }
                    }

                }
                catch (Exception e)
                {
                    // An exception whose message contains "2028" after its first character is
                    // treated as the layout being absent and gives false. Any other exception is
                    // thrown again with only its message kept.
                    if (e.Message.IndexOf("2028")
                    > 0)
                    {
                        //not found. return false.
                    }
                    else
                    {
                        throw new Exception(e.Message);
                    }
                }
            }

            return bRet;

        }


        /// <summary>
        /// Creates a new layout or updates an existing one inside a company transaction, uploads
        /// the file's blob, and returns the layout code. A stale code is caught before the
        /// transaction begins: if the lookup gives null or a "2028" error, a new layout is created.
        /// </summary>
        private string transaction(bool createNewLayout)
        {
            string layoutCode = null;
            bool transSuccess = false;

            if (createNewLayout == false)
            {
                try
                {
                    layoutCode = context.code;
                    //////////////////////////////////////////////////////////
                    SAPbobsCOM.ReportLayoutsService rptService = company.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ReportLayoutsService);
                    SAPbobsCOM.ReportLayoutParams layoutParams = rptService.GetDataInterface(SAPbobsCOM.ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);
                    layoutParams.LayoutCode = layoutCode;

                    SAPbobsCOM.ReportLayout layout;
                    layout = rptService.GetReportLayout(layoutParams);
                    if (layout == null)
                    {
                        createNewLayout = true;
                    }

                }
                catch (Exception e)
                {
                    if (e.Message.IndexOf("2028")
                    > 0)
                    {
                        createNewLayout = true;
                    }
                    else
                    {
                        throw new Exception(e.Message);
                    }
                }
            }

            // The transaction starts only after the existence check, so a lookup failure that is
            // thrown again never leaves a transaction open.
            company.StartTransaction();

            try
            {
                if (createNewLayout == true)
                {
                    SAPbobsCOM.ReportLayoutsService rptService = company.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ReportLayoutsService);
                    SAPbobsCOM.ReportLayout layout = rptService.GetDataInterface(SAPbobsCOM.ReportLayoutsServiceDataInterfaces.rlsdiReportLayout);
                    // The new layout's author is the logged-on user, and its name and type come
                    // from context as set by the save-as dialog. Orientation and paper size are
                    // read from the file on disk.
                    layout.Author = this.company.UserName;

                    layout.Category = SAPbobsCOM.ReportLayoutCategoryEnum.rlcCrystal;

                    //AAZF1.3 (To handle the title of the report)
                    layout.Name = context.name;
                   
                    layout.TypeCode = context.type;
                    layout.Orientation = this.GetReportPaperOrientation();
                    layout.PaperSize = this.GetReportPaperSize();
                    // The layout code is assigned by AddReportLayout, and it is what Save stores
                    // into context.code.
                    SAPbobsCOM.ReportLayoutParams layoutParams = rptService.AddReportLayout(layout);
                    layoutCode = layoutParams.LayoutCode;
                }

                else
                {
                    //// Update Report Layout
                    layoutCode = context.code;
                    SAPbobsCOM.ReportLayoutsService rptService = company.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ReportLayoutsService);
                    SAPbobsCOM.ReportLayoutParams layoutParams = rptService.GetDataInterface(SAPbobsCOM.ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);
                    layoutParams.LayoutCode = layoutCode;
                    SAPbobsCOM.ReportLayout layout;
                    layout = rptService.GetReportLayout(layoutParams);
                    // Updating an existing layout writes only orientation and paper size through
                    // UpdatePrinterSettings. The template itself is replaced by the blob upload
                    // below.
                    layout.Orientation = this.GetReportPaperOrientation();
                    layout.PaperSize = this.GetReportPaperSize();

                    rptService.UpdatePrinterSettings(layout);
                }

                //AAZF 1.4 workaround for below service issue
                //page setup only is not committed to server if user doesn't click transaction button of WMS
                //ODBC interface for BLOB : IMCE is not setted when company.GetCompanyService().SetBlob(blobPs, blob); API Call
                UpdateBlob(reportFile, layoutCode);


                transSuccess = true;
            }
            catch (Exception e)
            {
                string strMsg = e.Message;
                int nErrCode;
                string strErrMsg;
                // The company's last error is preferred when there is one; for example, code -10
                // with text "x" is thrown as "-10 : x". If there is none, the original message is
                // thrown again.
                company.GetLastError(out nErrCode, out strErrMsg);
                if (nErrCode == 0 && strErrMsg == string.Empty)
                {
                    throw new Exception(strMsg);
                }
                else
                {
                    throw new Exception(nErrCode + " : " + strErrMsg);
                }
            }
            finally
            {
                // Runs on both success and failure. It commits only when transSuccess was set
                // after UpdateBlob, and it rolls back on any exception.
                if (company.InTransaction == true)
                {
                    company.EndTransaction(transSuccess ? SAPbobsCOM.BoWfTransOpt.wf_Commit : SAPbobsCOM.BoWfTransOpt.wf_RollBack);
                }
            }

            return layoutCode;
        }

        /// <summary>
        /// Reads the Subject of the report file, giving null for an empty Subject so that callers
        /// test only for null.
        /// </summary>
        private string getReportSubject()
        {
            ReportDocument reportDoc = new ReportDocument();
            reportDoc.Load(this.reportFile);
            string reportSubject = reportDoc.SummaryInfo.ReportSubject;
            reportDoc.Close();
            if (reportSubject != null && reportSubject.Length == 0) return null;
            return reportSubject;
        }

        /// <summary>
        /// Returns the first braced GUID found in the file's Subject, or null when the Subject is
        /// empty or holds none.
        /// </summary>
        private string getGUID()
        {
            string subject = getReportSubject();
            if (subject == null) return null;
            string guid = extractGUID(subject);
            return guid;
        }

        private string newGUID()
        {
            // Guid.ToString() gives the lower-case hyphenated form, so the result, such as
            // "{0f8fad5b-d9cb-469f-a165-70867728950e}", matches STR_RegExPattern.
            return ("{" + Guid.NewGuid().ToString() + "}");
        }

        /// <summary>
        /// Matches a braced GUID in any letter case anywhere in the text. GetTranslatedState also
        /// uses it as the tail of its command-line pattern.
        /// </summary>
        const string STR_RegExPattern = @"\{[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}\}";
        private string extractGUID(string subject)
        {
            Match match;
            match = Regex.Match(subject, STR_RegExPattern);
            if (match.Success)
            {
                return (match.Value);
            }
            return null;
        }

        /// <summary>
        /// Path taken by Save in a translated-report instance: the file is saved in place and then
        /// written back as the report's language version. It returns false without doing anything
        /// when the report code or language from the environment is empty.
        /// </summary>
        private bool SaveLangReport()
        {
            // sanity check
            if (String.IsNullOrEmpty(_reportCode) || String.IsNullOrEmpty(_reportLang))
            {
                return false;
            }

            // Save and UpdateLangReport exceptions are rethrown to Save's caller unchanged.
            try
            {
                // save the report
                /* AAZF 1.4*/
                SaveCurrentReport();

                // overwrite
                CompanyUtilImpl.Instance.UpdateLangReport(_reportCode, _reportLang, reportFile, false, String.Empty);

                // mission complete.
                return true;
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// Only Landscape maps to ortHorizontal; Portrait and the default setting both map to
        /// ortVertical.
        /// </summary>
        private SAPbobsCOM.BoOrientationEnum GetReportPaperOrientation()
        {
            ReportDocument cryRpt = new ReportDocument();
            cryRpt.Load(this.reportFile);
            CrystalDecisions.Shared.PaperOrientation paperOrientation =
                cryRpt.FormatEngine.PrintOptions.PaperOrientation;
            cryRpt.Close();

            // sap logic is inverted.
            if (paperOrientation != CrystalDecisions.Shared.PaperOrientation.Landscape)
                return SAPbobsCOM.BoOrientationEnum.ortVertical;
            return SAPbobsCOM.BoOrientationEnum.ortHorizontal;
        }

        /// <summary>
        /// The paper size number is cast to PaperKind and stored by name. For example, 9 becomes
        /// "A4", and a number with no PaperKind name comes out as its digits.
        /// </summary>
        private string GetReportPaperSize()
        {
            ReportDocument cryRpt = new ReportDocument();
            cryRpt.Load(this.reportFile);
            CrystalDecisions.Shared.PaperSize paperSize =
                cryRpt.FormatEngine.PrintOptions.PaperSize;
            cryRpt.Close();

            System.Drawing.Printing.PaperKind paperKind = (System.Drawing.Printing.PaperKind)paperSize;
            return paperKind.ToString();
        }

        [Conditional("DEBUG")]
        static private void ShowDebugMessageBox(String msg)
        {
            MessageBox.Show(msg);
        }
        /// <summary>
        /// A process counts as a translated-report instance when SAPB1_TRANSLATOR_ReportCode starts
        /// with "RCRI" and the first command-line argument contains that code followed by a braced
        /// GUID. Only then does it connect the company, through single sign-on first and
        /// environment credentials second, and keep the code and language for SaveLangReport.
        /// </summary>
        private bool GetTranslatedState()
        {
            string strTranslatedReportCode = System.Environment.GetEnvironmentVariable("SAPB1_TRANSLATOR_ReportCode", EnvironmentVariableTarget.Process);
            if (string.IsNullOrEmpty(strTranslatedReportCode) || strTranslatedReportCode.StartsWith("RCRI") == false)
            {
                return false;
            }

            string strProcessID = System.Environment.GetEnvironmentVariable("SAP_B1_ProcessID", EnvironmentVariableTarget.Process);
            int nProcessID;
            // A missing or non-numeric process id leaves nProcessID at 0, which
            // GetSingleSignOnCompany turns into app id -1.
            int.TryParse(strProcessID, out nProcessID);

            // check if the current process has the report code
            // assigned as its argument.
            string strArg = string.Empty;
            string[] lefs = Environment.GetCommandLineArgs();
            if (lefs != null && lefs.Length >= 2)
            {
                strArg = lefs[1];
            }

            // The report code becomes literal regex text placed in front of the GUID pattern. The
            // match ignores case and may appear anywhere in the argument, so "x_RCRI12{guid}.rpt"
            // matches the code RCRI12.
            string strTransArgPattern = string.Format("{0}{1}", strTranslatedReportCode, STR_RegExPattern);
            bTranslatedState = Regex.IsMatch(strArg, strTransArgPattern, RegexOptions.IgnoreCase);

            // if the current process is a translated
            // report instance
            if (bTranslatedState == true)
            {
                // try to connect via single sign on.
                company = GetSingleSignOnCompany(strTranslatedReportCode, nProcessID);

                if (company == null)
                {
                    company = new SAPbobsCOM.Company();

                    // Every fallback logon setting comes from the current process's environment. A
                    // missing or non-numeric ServerType makes int.Parse throw out of the
                    // constructor.
                    company.LicenseServer = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["LicenseServer"];

                    company.DbServerType =
                        (SAPbobsCOM.BoDataServerTypes)int.Parse(
                        System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["ServerType"]);

                    company.Server  = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["ServerName"];
                    company.CompanyDB = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["CompanyDB"];
                    company.UserName = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["CompanyUserName"];

                    // The key is built from the license server, database and user name, and the
                    // CompanyPassword value is passed through Utilities.Decrypt with it. An empty
                    // password is left as it is.
                    string strKey = Utilities.MakeKey(company.LicenseServer, company.CompanyDB, company.UserName); 
                    string encodedPassword = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["CompanyPassword"];
                    if (!string.IsNullOrEmpty(encodedPassword))
                    {
                        encodedPassword = Utilities.Decrypt(encodedPassword,strKey);
                    }
                    
                    company.Password = encodedPassword;
                    company.language = (SAPbobsCOM.BoSuppLangs)StringTable.GetInstance().CurrentLanguage;
                    try
                    {
                        // Language value 4 from the string table is replaced with ln_English
                        // before connecting, and GetSingleSignOnCompany does the same.
                        if (company.language == (SAPbobsCOM.BoSuppLangs)4)
                        {
                            company.language = SAPbobsCOM.BoSuppLangs.ln_English;
                        }
                        // A failed Connect is swallowed, so the instance stays in translated state
                        // with an unconnected company.
                        company.Connect();
                    }
                    catch (Exception e)
                    {
                        string m = e.Message;
                    }
                }

                // The company is handed over whether or not it connected, and SaveLangReport later
                // writes through CompanyUtilImpl.Instance.
                CompanyUtilImpl.Instance.SetCompany(company);


                _reportCode = strTranslatedReportCode;
                _reportLang = System.Diagnostics.Process.GetCurrentProcess().StartInfo.EnvironmentVariables["ReportLanguage"];
            }
            return bTranslatedState;
        }

        // invoke others
        private SAPbobsCOM.Company GetSingleSignOnCompany(string reportCode, int processID)
        {
            // Connects to the running client through the UI API and copies its logon into a new
            // Company through the context cookie and connection context. Any failure at any step
            // makes it return null instead of throwing.
            try
            {
                SAPbouiCOM.Application UiApp = null;
                // SingleSignOn NEED UiApi and not UiDevApi 
                SAPbouiCOM.EvbetixGuiApi UiApi = null;

                UiApi = new SAPbouiCOM.EvbetixGuiApi();
                UiApi.Connect(STR_UI_API_Conn_String);

                int nAppId = -1;
                // Process id 0 means it was not given, and -1 is then passed to GetApplication.
                if (processID != 0)
                {
                    nAppId = UiApi.GetAppIdFromProcessId(processID);
                }
                UiApp = UiApi.GetApplication(nAppId);
                SAPbobsCOM.Company csharpCompany = new SAPbobsCOM.Company();
                // current cookie
                string strCookie = csharpCompany.GetContextCookie();
                // get connection context
                string strConnectionContext = UiApp.Company.GetConnectionContext(strCookie);
                // first disconnect current company
                if (csharpCompany.Connected)
                {
                    csharpCompany.Disconnect();
                }
                // connect to company is single-sign-on context
                int nRes = csharpCompany.SetEvbetixLoginContext(strConnectionContext);
                // SetEvbetixLoginContext returns 0 on success; any other value or exception makes this
                // method return null rather than throw.
                if (nRes != 0)
                {
                    throw new Exception("Failed to SetEvbetixLoginContext");
                }
                // connect to csharpCompany
                if (csharpCompany.language == (SAPbobsCOM.BoSuppLangs)4)
                {
                    csharpCompany.language = SAPbobsCOM.BoSuppLangs.ln_English;
                }

                nRes = csharpCompany.Connect();

                // Only a zero Connect result together with a live connection returns the company;
                // every other outcome falls through to null.
                if (nRes == 0 && csharpCompany.Connected == true)
                {
                    return csharpCompany;
                }

            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Logs on silently when SAP_B1_ReportCode names the layout the client opened. It takes the
        /// file path from the first command-line argument, loads the layout's name and type into
        /// context, and stamps and registers a new GUID, so that a later Save overwrites that
        /// layout. Every failure is swallowed, leaving a later Save to open the login dialog.
        /// </summary>
        private void TrySingleSignOn()
        {
            try
            {
                string strReportCode = System.Environment.GetEnvironmentVariable("SAP_B1_ReportCode", EnvironmentVariableTarget.Process);
                // Only a missing variable stops here; an empty value goes on to the sign-on
                // attempt.
                if (strReportCode == null)
                {
                    return;
                }

                string strProcessID = System.Environment.GetEnvironmentVariable("SAP_B1_ProcessID", EnvironmentVariableTarget.Process);
                int nProcessID;
                int.TryParse(strProcessID, out nProcessID);

                SAPbobsCOM.Company csharpCompany = GetSingleSignOnCompany(strReportCode, nProcessID);

                if (csharpCompany == null)
                {
                    return;
                }

                //-----------------------------------------------------
                // success get layout code
                //-----------------------------------------------------
                company = csharpCompany;
                // reportFile changes only when an argument is present. Without one, the
                // switchContext and updateContext calls below load the current path, which starts
                // out empty.
                string[] lstrArgs = Environment.GetCommandLineArgs();
                if (lstrArgs != null && lstrArgs.Length >= 2)
                {
                    reportFile = lstrArgs[1];
                }

                switchContext();
                // Get Report Layout Info from copmany
                SAPbobsCOM.ReportLayoutsService rptService = company.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ReportLayoutsService);
                SAPbobsCOM.ReportLayoutParams layoutParams = rptService.GetDataInterface(SAPbobsCOM.ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams);
                layoutParams.LayoutCode = strReportCode;

                // AAZF 1.3 Start[MODELINE]
                // store to context with this info and update
                SAPbobsCOM.ReportLayout layout = rptService.GetReportLayout(layoutParams);

                // The layout code from the environment takes over from whatever switchContext
                // found, so the file is bound to the layout the client opened.
                context.code = strReportCode;

                context.name = layout.Name;
                context.type = layout.TypeCode;
                // The file gets a new GUID and the context is registered under it. The layout
                // found here stays in context even if this call fails, because the exception is
                // swallowed.
                updateContext();
                // AAZF 1.3 End   [MODELINE]
            }
            catch (Exception)
            {
            }

        }

        /* AAZF 1.2c  */
        internal const string STR_HDB_ODBC_VER32 = "HDBODBC32";
        /// <summary>
        /// Driver names that IsIMCEDriverTypeConnectionString accepts exactly, together with the
        /// key read from QE_LogonProperties to get a table's connection string.
        /// </summary>
        internal const string STR_HDB_ODBC_VER64 = "HDBODBC";
        internal const string STR_HDB_CONNECT_STR = "Connection String";
        internal const string STR_HDB_ODBC_PROXY = "B1CRHPROXY";

        #endregion

        /// <summary>
        /// True only in a translated-report instance, and while it holds, Save goes straight to
        /// SaveLangReport.
        /// </summary>
        private bool bTranslatedState;

        /** member vars which have a direct relationship with 
         * gui */
        private string reportFile = string.Empty;

        //ReportManager contains the <layout code, report layout> pair
        private ReportManager reportManager = new ReportManager(); 

        // Tracks the same file name number only for Preview
        private int indexPreview = 1;                       

        // Connection info
        private string _connInfo = string.Empty;

        // Report code for a translated report
        private string _reportCode = string.Empty;
        /// <summary>
        /// Report code and language of a translated-report instance, set in GetTranslatedState and
        /// needed non-empty by SaveLangReport.
        /// </summary>
        private string _reportLang = string.Empty;

        /// <summary>
        /// Null until a logon succeeds and reset to null by ClearCompanyConnection. The rights
        /// checks throw NotLoggedOnException when it is null or not connected.
        /// </summary>
        private SAPbobsCOM.Company company;
        /// <summary>
        /// Layout code, name, type and GUID of the report file. It is replaced by switchContext and
        /// filled by SaveAs, transaction and updateContext during a save.
        /// </summary>
        private ReportInfo context;

        /// <summary>
        /// Called by Preview with the client process's main window handle to bring the client to
        /// the front.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
