using System.Collections.Generic;
using SAP_Datev_AdddOn;

namespace IXRENOR.EVBETIX.DatevExtension
{
    /// <summary>
    /// Export of the previous add-on's stored bookings (menu B1DATOLD) through the engine's Export_OldData;
    /// the constructor starts it, and the end of the export is reported to the user.
    /// </summary>
    internal class OldDataExport
    {
        private readonly SAPbouiCOM.Application m_App;

        internal OldDataExport(SAPbouiCOM.Application oApp, SAPbobsCOM.Company oCompany)
        {
            m_App = oApp;
            var oExport = new Export_OldData(ref oCompany);
            oExport.ErrorOccurred += (eType, sMessage) =>
                m_App.StatusBar.SetText("DATEV Export (Altdaten): " + sMessage, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            oExport.SendEndOfWork += ExportEndOfWork;
            if (oExport.GetCounters() == 0)
            {
                m_App.StatusBar.SetText("DATEV Export (Altdaten): Keine Daten vorhanden.", SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                return;
            }
            oExport.DoExport();
        }

        private void ExportEndOfWork(ReturnObject oResult, List<string> oFiles)
        {
            m_App.MessageBox(string.Format("DATEV Export (Altdaten) abgeschlossen: {0} Buchungen exportiert.\nFolgende Dateien wurden erstellt:\n{1}", oResult.ExportedLines, string.Join("\n", oFiles)));
        }
    }
}
