// The add-on's start: connects to the client, builds its menu and serves the client's events until shutdown.
using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace CashBank
{
    internal partial class frmBP_CashBank_new
    {
        /// <summary>
        /// The order matters: the client connection must exist before the company is taken from it
        /// and shared, and the menu and event handlers come last, once everything they use is set.
        /// </summary>
        internal frmBP_CashBank_new()
        {
            SetApplication();
            modCashAndBank.oApp = EVBETIX_Application;
            modCashAndBank.oCmp = goCmp = EVBETIX_Application.Company.GetDICompany();
            modTools.InitializeQuery();
            ReStartEVBETIX = true;
            CreateMenu();
            EVBETIX_Application.AppEvent += EVBETIX_Application_AppEvent;
            EVBETIX_Application.MenuEvent += EVBETIX_Application_MenuEvent;
            EVBETIX_Application.ItemEvent += EVBETIX_Application_ItemEvent;
        }

        [STAThread]
        private static void Main()
        {
            new frmBP_CashBank_new();
            // Runs a message loop with no form, which keeps the process alive to serve the
            // client's events.
            System.Windows.Forms.Application.Run();
        }
    }
}
