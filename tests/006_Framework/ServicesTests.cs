/*
 * Integration tests of the framework's services, all sharing one FrameworkFixture through the
 * "Framework" collection, so tables, open forms and TestPlugin.Current carry over from one test to
 * the next. Each test drives the client with text commands through Run, checks the company
 * database through Scalar, or calls a service directly (ObjectManager, evbetixDI, evbetixMessages,
 * evbetixAuthentication). Asynchronous outcomes are polled with WaitFor. The superuser flag and
 * the client language are restored in finally blocks so later tests see the start state. One test
 * starts the program as its own process with its own temporary database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    /// <summary>
    /// The framework's services (006) as the program joins them, driven by the client's commands; the
    /// tests' own plug-in (TestPlugin) is loaded at the start like any plug-in file.
    /// </summary>
    [Collection("Framework")]
    public class ServicesTests
    {
        /// <summary>
        /// The same fixture instance for every test in the collection, so state one test leaves
        /// behind is seen by the next.
        /// </summary>
        private readonly FrameworkFixture m_Framework;

        public ServicesTests(FrameworkFixture framework) { m_Framework = framework; }

        /// <summary>
        /// Scalar returns an object whose numeric type depends on the query, so Convert.ToInt64
        /// brings every count to one type before it is compared.
        /// </summary>
        private long Count(string sql) { return Convert.ToInt64(m_Framework.Scalar(sql)); }

        private string OpenTestForm()
        {
            // Closes any TSTF left open by an earlier test so the menu opens a fresh form; an
            // ArgumentException from Forms.Item, as when no TSTF is open, is ignored.
            try { m_Framework.Application.Forms.Item("TSTF").Close(); } catch (ArgumentException) { }
            return m_Framework.Run("menu TSTF");
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 600 times at 100 ms, about 60 seconds in all.
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(100);
            // Checks once more after the loop, so a condition met on the last try still counts; a
            // timeout gives false rather than throwing.
            return condition();
        }

        [Fact]
        public void DataDefinition_AppliedAtStart_VersionStored()
        {
            // The start applied the test plug-in's definition: three user tables, the header's
            // CardCode linked to TSTPART, a memo Note field, and two valid values on OCRD.
            Assert.Equal(3, Count("SELECT COUNT(*) FROM OUTB WHERE TableName IN ('TSTPART', 'TSTHEAD', 'TSTLINE')"));
            Assert.Equal("TSTPART", m_Framework.Scalar("SELECT RTable FROM CUFD WHERE TableID = '@TSTHEAD' AND AliasID = 'CardCode'"));
            Assert.Equal("M", m_Framework.Scalar("SELECT TypeID FROM CUFD WHERE TableID = '@TSTLINE' AND AliasID = 'Note'"));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM UFD1 WHERE TableID = 'OCRD' AND FldValue IN ('Y', 'N')"));
            // The TSTDOC object is of type 3, with TSTLINE as its child table and two UDO2 rows;
            // the definition version stored under ID TST is "1".
            Assert.Equal("3", m_Framework.Scalar("SELECT TYPE FROM OUDO WHERE Code = 'TSTDOC'"));
            Assert.Equal("TSTLINE", m_Framework.Scalar("SELECT TableName FROM UDO1 WHERE Code = 'TSTDOC'"));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM UDO2 WHERE Code = 'TSTDOC'"));
            Assert.Equal("1", m_Framework.Scalar("SELECT U_VALUE FROM [@B1FCONFIG] WHERE U_ID = 'TST' AND U_KEY = 'DatadefinitionVersion'"));
        }

        /// <summary>A definition applied again updates what exists: a new valid value is added to the field.</summary>
        [Fact]
        public void DataDefinition_AppliedAgain_AddsNewValidValue()
        {
            // Adds a valid value P before the existing N entry; if the definition does not contain
            // this exact text, Replace changes nothing and the check for "Partly" fails.
            string sDefinition = TestPlugin.Definition.Replace("<ValidValues><Value>N</Value>", "<ValidValues><Value>P</Value><Description>Partly</Description></ValidValues><ValidValues><Value>N</Value>");
            SAPbouiCOM.Application oApp = m_Framework.Application;
            SAPbobsCOM.Company oCompany = m_Framework.Main.EVBETIX_Company;
            // UpdateDatadefinition takes the application and company by ref, so they are first
            // copied to locals.
            Assert.True(new ObjectManager().UpdateDatadefinition("TST", sDefinition, ref oApp, ref oCompany));
            // The static error text stays empty when the update succeeds.
            Assert.Equal("", ObjectManager.ObjectmanagerException);
            Assert.Equal("Partly", m_Framework.Scalar("SELECT Descr FROM UFD1 WHERE TableID = 'OCRD' AND FldValue = 'P'"));
            // The field is updated in place, not added a second time.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM CUFD WHERE TableID = 'OCRD' AND AliasID = 'TstFlag'"));
        }

        [Fact]
        public void DataDefinition_Unreadable_Reported()
        {
            SAPbouiCOM.Application oApp = m_Framework.Application;
            SAPbobsCOM.Company oCompany = m_Framework.Main.EVBETIX_Company;
            // An unclosed root element makes the definition unreadable: the call returns false and
            // the error text is set.
            Assert.False(new ObjectManager().UpdateDatadefinition("TST", "<EvbetixObjectDefinition>", ref oApp, ref oCompany));
            Assert.NotEqual("", ObjectManager.ObjectmanagerException);
        }

        /// <summary>The data API's UDO calls on the defined object: a document with a line, read back.</summary>
        [Fact]
        public void Udo_AddedAndReadBack()
        {
            var oHeader = new UDOHeaderTableDefinition { UDOName = "TSTDOC", UDOType = SAPbobsCOM.BoUDOObjType.boud_Document, HeaderTableName = "@TSTHEAD" };
            oHeader.DataCollection.Add(new UDOData { Name = "U_CardCode", DataType = typeof(string), Value = "C20000" });
            var oLine = new UDOSlaveTableDefinition { SlaveTableName = "@TSTLINE" };
            oLine.DataCollection.Add(new UDOData { Name = "U_Note", DataType = typeof(string), Value = "first line" });
            // UpdateUDO returns null on success, so anything else fails here.
            Assert.Null(m_Framework.Main.evbetixDI.UpdateUDO(oHeader, new List<UDOSlaveTableDefinition> { oLine }));

            // The newest header with this card code is the one just added; its DocEntry is passed
            // on as text.
            string sEntry = m_Framework.Scalar("SELECT MAX(DocEntry) FROM [@TSTHEAD] WHERE U_CardCode = 'C20000'").ToString();
            UDODefinition oRead = m_Framework.Main.evbetixDI.GetUDODefinition("TSTDOC", sEntry);
            // On failure the load's exception message becomes the assertion text.
            Assert.True(oRead.SuccessfullLoaded, oRead.ExceptionMessage);
            Assert.Contains(oRead.HeaderTable.DataCollection, d => d.Name == "U_CardCode" && "C20000".Equals(d.Value));
            Assert.Contains(oRead.SlaveTables, s => s.DataCollection.Exists(d => d.Name == "U_Note" && "first line".Equals(d.Value)));
        }

        [Fact]
        public void Message_SentLoggedAndLinkOpensInPlugin()
        {
            // The plug-in's TSTM menu sends a message; the newest alert with its subject is the
            // one just sent.
            m_Framework.Run("menu TSTM");
            object oCode = m_Framework.Scalar("SELECT MAX(Code) FROM OALR WHERE Subject = 'Test document'");
            // The alert's ALR3 row holds the document key 7.
            Assert.Equal("7", m_Framework.Scalar("SELECT Value FROM ALR3 WHERE Code = @p0", oCode));
            // The message log sits under the company's attachment path in B1Framework/MessageLog,
            // named after the company database plus "Log.xml".
            string sLog = Path.Combine(m_Framework.Main.EVBETIX_Company.AttachMentPath, "B1Framework", "MessageLog", m_Framework.Main.EVBETIX_Company.CompanyDB + "Log.xml");
            Assert.Contains("Nothing to open.", File.ReadAllText(sLog));

            // Opens the alert and clicks its link; the click is routed to the plug-in, which
            // records the object and key.
            m_Framework.Run("message " + oCode, "link 198_1 6 c0 1");
            Assert.Equal("TSTDOC 7", TestPlugin.Current.Opened);

            // A message checked against the log is sent once for the same document.
            for (int i = 0; i < 2; i++)
                m_Framework.Main.evbetixMessages.SendMessage(m_Framework.Main.EVBETIX_Company.UserName, "Check once", "Please check document 8.", new List<string> { "8" }, "TSTDOC", true, true);
            // The second call finds the first in the log, so only one alert exists.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM OALR WHERE Subject = 'Check once'"));
        }

        [Fact]
        public void DataApi_FailedStatementReported()
        {
            // A statement on a table that does not exist returns false and leaves the database
            // error in LastSQLErrorMessage.
            Assert.False(m_Framework.Main.evbetixDI.EVBETIXExecuteCommand("UPDATE [@NOSUCHTABLE] SET Name = 'x'"));
            Assert.NotEqual("", m_Framework.Main.evbetixDI.LastSQLErrorMessage);
        }

        [Fact]
        public void Permissions_TreeFromRights_UserPermissionRead()
        {
            // The plug-in's rights form the tree: Orders under Test, and Reports three levels
            // deep.
            Assert.Equal("Test", m_Framework.Scalar("SELECT FathId FROM OUPT WHERE AbsId = 'Orders'"));
            Assert.Equal(3, Count("SELECT Levels FROM OUPT WHERE AbsId = 'Reports'"));
            ISBOAuthentication oAuth = m_Framework.Main.evbetixAuthentication;
            // While manager is a superuser, any right in the tree reads as "W".
            Assert.Equal("W", oAuth.GetPermission("Test|Orders"));
            // The same label under another parent gets a node of its own there.
            oAuth.CreatePermission(new List<string> { "Other|Orders" });
            // The label Orders under Other gets its own node, beside the one under Test.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM OUPT WHERE Name = 'Orders' AND FathId = 'Other'"));
            // Scalar also runs statements that return no rows; it then returns null.
            m_Framework.Scalar("UPDATE OUSR SET SUPERUSER = 'N' WHERE USER_CODE = 'manager'");
            try
            {
                // Grants R on Orders to UserLink 1; with the superuser flag off, this row now
                // decides the result.
                m_Framework.Scalar("INSERT INTO USR3 (UserLink, PermId, Permission) VALUES (1, 'Orders', 'R')");
                Assert.Equal("R", oAuth.GetPermission("Test|Orders"));
                Assert.Equal(UserPermission.Read, oAuth.GetPermissionEx("Test|Orders"));
                // Without a USR3 row, and for a path not in the tree, the answer is "N".
                Assert.Equal("N", oAuth.GetPermission("Test|Reports"));
                Assert.Equal("N", oAuth.GetPermission("Test|Unknown"));
            }
            finally
            {
                // Restores the superuser flag so later tests still get "W".
                m_Framework.Scalar("UPDATE OUSR SET SUPERUSER = 'Y' WHERE USER_CODE = 'manager'");
            }
        }

        /// <summary>Closing the general authorizations (form 951) syncs the tree with the plug-ins' rights.</summary>
        [Fact]
        public void Permissions_SyncedWhenAuthorizationsClosed()
        {
            // Removes one node; closing form 951 syncs the tree again, and WaitFor is needed
            // because the sync does not finish within the command.
            m_Framework.Scalar("DELETE FROM OUPT WHERE AbsId = 'Reports'");
            m_Framework.Run("close 951_1");
            Assert.True(WaitFor(() => Count("SELECT COUNT(*) FROM OUPT WHERE AbsId = 'Reports'") == 1));
        }

        [Fact]
        public void TextEditor_OpensOnMemoCell_WritesTextBack()
        {
            OpenTestForm();
            // Writes text to row 1 of the memo column, then double-clicks it to open the editor.
            m_Framework.Run("cell TSTF mtx note 1 old text", "dblclick TSTF mtx note 1");
            // The editor shows the cell's text in its user data source "meldung".
            Assert.Equal("old text", m_Framework.Application.Forms.Item("TxtEdit").DataSources.UserDataSources.Item("meldung").Value);
            // Sets item 3 to the new text and presses item 10, which writes the text back to row
            // 1.
            m_Framework.Run("set TxtEdit 3 new text", "press TxtEdit 10");
            Assert.Contains("ROW: 1: new text", m_Framework.Run("show TSTF"));
        }

        [Fact]
        public void FormSettings_ChoiceSetsTable()
        {
            OpenTestForm();
            // Menu 5890 on TSTF first opens a choice form rather than the settings themselves.
            string sOutput = m_Framework.Run("menu 5890");
            Assert.DoesNotContain("settings of TSTF", sOutput);
            string sForm = m_Framework.Application.Forms.ActiveForm.UniqueID;
            sOutput = m_Framework.Run("show " + sForm);
            // Takes the last item starting with "opt"; skipping the six characters of "ITEM: " and
            // cutting at the next space gives its ID, e.g. "ITEM: opt2 ..." gives "opt2".
            string sOption = sOutput.Substring(sOutput.LastIndexOf("ITEM: opt") + 6).Split(' ')[0];
            sOutput = m_Framework.Run("click " + sForm + " " + sOption, "press " + sForm + " use");
            Assert.Contains("settings of TSTF for table grd", sOutput);
        }

        [Fact]
        public void DeleteConfirmation_NoVetoesForAllPlugins()
        {
            TestPlugin.Current.MenusSeen.Clear();
            // A preset answer of 2 ("Nein") to the delete confirmation stops menu 1283 before any
            // plug-in sees it; answer 1 ("Ja") passes it on.
            Assert.Contains("-> 2 Nein", m_Framework.Run("answer 2", "menu 1283"));
            Assert.DoesNotContain("1283", TestPlugin.Current.MenusSeen);
            Assert.Contains("-> 1 Ja", m_Framework.Run("answer 1", "menu 1283"));
            Assert.Contains("1283", TestPlugin.Current.MenusSeen);
        }

        [Fact]
        public void AppEvents_CompanyChangeRestarts_LanguageChangeReinitializes()
        {
            TestPlugin oBefore = TestPlugin.Current;
            // A company change restarts the framework, so TestPlugin.Current is a new instance.
            string sOutput = m_Framework.Run("company");
            Assert.Contains("erfolgreich gestartet", sOutput);
            Assert.NotSame(oBefore, TestPlugin.Current);
            // The stored version is current: the definition is not offered again.
            Assert.DoesNotContain("Datendefinitionen", sOutput);

            // A language change initializes the plug-ins exactly once more and rebuilds the TSTF
            // menu.
            int iInitialized = TestPlugin.Current.Initialized;
            try
            {
                m_Framework.Run("lang English");
                Assert.Equal(iInitialized + 1, TestPlugin.Current.Initialized);
                Assert.True(m_Framework.Application.Menus.Exists("TSTF"));
            }
            finally
            {
                // Switches back to German, since other tests match German texts such as "Nein" and
                // "erfolgreich gestartet".
                m_Framework.Run("lang German");
            }
        }

        /// <summary>The program itself: quit raises the shutdown event, which ends the process with 0.</summary>
        [Fact]
        public void AppEvents_ShutdownEndsProgram()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            // The program runs under mono with its own temporary database, so it cannot disturb
            // the fixture's.
            var oStart = new ProcessStartInfo("mono", "B1Framework.exe \"\"") { WorkingDirectory = sDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            oStart.EnvironmentVariables["B1_COMPANY_DB"] = Path.Combine(Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".db");
            using (Process oProgram = Process.Start(oStart))
            {
                oProgram.StandardInput.WriteLine("quit");
                // ReadToEnd returns only when the program closes its output, which happens once
                // quit has shut it down.
                string sOutput = oProgram.StandardOutput.ReadToEnd();
                // Allows up to 120 seconds for the process to end.
                Assert.True(oProgram.WaitForExit(120000));
                Assert.Contains("erfolgreich gestartet", sOutput);
                Assert.Equal(0, oProgram.ExitCode);
            }
        }

        [Fact]
        public void DragDrop_ReachesPlugin_ShortMoveIgnored()
        {
            OpenTestForm();
            // Clears any drop from an earlier test so only this test's drags count.
            TestPlugin.Current.LastDrop = null;
            // A move of 5 by 2 pixels is too short to be a drag; with no event to wait for, the
            // test just waits half a second.
            m_Framework.Run("drag TSTF 120 70 125 72");
            Thread.Sleep(500);
            Assert.Null(TestPlugin.Current.LastDrop);

            // A move of 210 pixels from the matrix to the grid reaches the plug-in with both item
            // IDs.
            m_Framework.Run("drag TSTF 120 70 330 70");
            Assert.True(WaitFor(() => TestPlugin.Current.LastDrop != null));
            Assert.Equal("mtx", TestPlugin.Current.LastDrop.DownItemUID);
            Assert.Equal("grd", TestPlugin.Current.LastDrop.UpItemUID);
        }
    }
}
