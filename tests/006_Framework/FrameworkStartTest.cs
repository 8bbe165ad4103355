using System;
using System.IO;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    public class FrameworkStartTest
    {
        /// <summary>
        /// The start as the launcher runs it: the framework's tables are created in a new company
        /// database and its menus are added to the client.
        /// </summary>
        [Fact]
        public void Start_CreatesTablesAndMenus()
        {
            Environment.SetEnvironmentVariable("B1_COMPANY_DB", Path.Combine(Path.GetTempPath(), "b1f_" + Guid.NewGuid().ToString("N") + ".db"));
            SAPbouiCOM.EvbetixGuiApi oGuiApi = new SAPbouiCOM.EvbetixGuiApiClass();
            oGuiApi.Connect("");
            SAPbouiCOM.Application oApplication = oGuiApi.GetApplication(-1);
            SAPbobsCOM.Company oCompany = oApplication.Company.GetDICompany();

            evbetixMain oMain = new evbetixMain(oApplication, oCompany, null, new string[0], false, false, "SAP", "B1Framework");

            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)oMain.EVBETIX_Company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            oRS.DoQuery("SELECT COUNT(*) FROM OUTB WHERE TableName IN ('B1FCONFIG', 'B1FPLUGIN', 'B1FTRANS')");
            Assert.Equal(3, Convert.ToInt32(oRS.Fields.Item(0).Value));
            Assert.True(oApplication.Menus.Item("43520").SubMenus.Exists("B1Framework"));
            Assert.True(oApplication.Menus.Exists("E999_5"));
        }
    }
}
