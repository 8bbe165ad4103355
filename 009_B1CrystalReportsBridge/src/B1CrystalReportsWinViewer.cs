using System;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using System.Collections.Generic;

namespace B1CrystalReportsBridge
{
    public partial class B1CrystalReportsWinViewer : Form, IB1CrystalReportsViewer
    {
        /// <summary>
        /// Keys are fixed in the constructor, and callers address events only by these names.
        /// </summary>
        Dictionary<String, B1CrystalReportsEvent> eventDic = new Dictionary<String, B1CrystalReportsEvent>();
        /// <summary>
        /// Read only in rptViewer_Load; it stays at the enum's default value if Style is never set.
        /// </summary>
        ViewerStyle viewerStyle;
        /// <summary>
        /// Index of the selected tab in the page view; 0 means the first, main report tab.
        /// </summary>
        int viewerIndex = 0;

        public B1CrystalReportsWinViewer()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::B1CrystalReportsWinViewer()");
            InitializeComponent();

            eventDic.Add("LinkButton", new B1LinkButtonEvent());
            eventDic.Add("PreviewFinished", new B1CrystalReportsEvent());

            Logger.LogInfo("-B1CrystalReportsWinViewer::B1CrystalReportsWinViewer()");
        }

        private void B1CrystalReportsWinViewer_Load(object sender, EventArgs e)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::B1CrystalReportsWinViewer_Load()");
            try
            {
                // A fixed initial size that replaces the designer's smaller client size.
                this.Width = 1200;
                this.Height = 800;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::B1CrystalReportsWinViewer_Load()");
            }
        }

        private void rptViewer_Load(object sender, EventArgs e)
        {
            Logger.LogPerf("Start B1CrystalReportsWinViewer::rptViewer_Load()");

            Logger.LogInfo("+B1CrystalReportsWinViewer::rptViewer_Load()");
            try
            {
                rptViewer.ShowExportButton = true;
                rptViewer.ShowPrintButton = false;
                rptViewer.ShowRefreshButton = false;
                rptViewer.ShowGotoPageButton = true; //Bug14255
                rptViewer.ShowPageNavigateButtons = true; //Bug14255
                rptViewer.ShowTextSearchButton = true; //Bug14255
                rptViewer.ShowZoomButton = true;
                rptViewer.ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None;
                rptViewer.EnableRefresh = true;
                rptViewer.Zoom(1);
                rptViewer.PageChanged += rptViewer_PageChanged;
                rptViewer.Error += rptViewer_Error;

                // Standard hides the group tree, parameter panel and close buttons, while
                // ReportViewer shows them; any other style leaves the viewer's defaults.
                if (viewerStyle == ViewerStyle.Standard)
                {
                    rptViewer.ShowGroupTreeButton = false;
                    rptViewer.ShowParameterPanelButton = false;
                    rptViewer.ShowCloseButton = false;
                }
                else if (viewerStyle == ViewerStyle.ReportViewer)
                {
                    rptViewer.ShowGroupTreeButton = true;
                    rptViewer.ShowParameterPanelButton = true;
                    rptViewer.ShowCloseButton = true;
                }

                // For each PageView, its first child is cast to TabControl and hooked, so that
                // tab_Selected keeps viewerIndex current.
                foreach (Control control in rptViewer.Controls)
                {
                    if (control is PageView)
                    {
                        TabControl tab = (TabControl)((PageView)control).Controls[0];
                        tab.Selected += new TabControlEventHandler(tab_Selected);
                    }
                }
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::rptViewer_Load()");
            }
            Logger.LogPerf("End B1CrystalReportsWinViewer::rptViewer_Load()");
        }

        /// <summary>
        /// Ends the busy state on error too, so the caller's PreviewFinished callback runs whether
        /// or not rendering succeeded. Exceptions from the callback are logged, not rethrown.
        /// </summary>
        void rptViewer_Error(object source, ExceptionEventArgs e)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::rptViewer_Error()");
            try
            {
                rptViewer.UseWaitCursor = false;
                eventDic["PreviewFinished"].FireEvent();
            }
            catch (Exception exc)
            {
                Logger.LogException("rptViewer_Error", exc);
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::rptViewer_Error()");
            }
        }

        /// <summary>
        /// A page change is taken as the sign that rendering finished, so the wait cursor set in
        /// SetReportSource is cleared here.
        /// </summary>
        void rptViewer_PageChanged(object sender, EventArgs e)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::rptViewer_PageChanged()");
            try
            {
                rptViewer.UseWaitCursor = false;
                eventDic["PreviewFinished"].FireEvent();
            }
            catch (Exception exc)
            {
                Logger.LogException("rptViewer_PageChanged", exc);
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::rptViewer_PageChanged()");
            }
        }

        void tab_Selected(object sender, TabControlEventArgs e)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::tab_Selected()");
            try
            {
                viewerIndex = e.TabPageIndex;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::tab_Selected()");
            }
        }

        private void rptViewer_ClickPage(object sender, PageMouseEventArgs e)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::rptViewer_ClickPage()");
            try
            {
                String url = e.ObjectInfo.Hyperlink;
                Logger.LogInfo("CrystalReportForm::rptViewer_ClickPage(url={0})", url);
                System.Text.RegularExpressions.Regex re =
                    new System.Text.RegularExpressions.Regex(@"http://\$b1\$/link\?table=([^&]*)&key=([^&]*)");
                System.Text.RegularExpressions.Match ma = re.Match(url);
                if (ma.Success)
                {
                    ILinkButtonInfo buttonInfo = new LinkButtonInfo();
                    buttonInfo.InfoTable = ma.Groups[1].ToString();
                    buttonInfo.InfoKey = ma.Groups[2].ToString();
                    ((B1LinkButtonEvent)(eventDic["LinkButton"])).ButtonInfo = buttonInfo;
                    // ButtonInfo is stored before firing, so the callback can read it back through
                    // GetLinkButtonInfo. Marking the click handled keeps the viewer from acting on
                    // the link itself, while links that do not match are left to the viewer.
                    eventDic["LinkButton"].FireEvent();
                    e.Handled = true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("Failed in rptViewer_ClickPage()", exc);
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::rptViewer_ClickPage()");
            }
        }

        void IB1CrystalReportsViewer.Close()
        {
            // Bug26033
            Logger.LogInfo("+B1CrystalReportsWinViewer::Close()");
            try
            {
                this.Close();
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::Close()");
            }
        }

        void IB1CrystalReportsViewer.Show()
        {
            // Bug26033
            Logger.LogInfo("+B1CrystalReportsWinViewer::Show()");
            try
            {
                this.Show();
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::Show()");
            }
        }

        void IB1CrystalReportsViewer.PrintReport()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::PrintReport()");
            try
            {
                rptViewer.PrintReport();
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::PrintReport()");
            }
        }

        bool IB1CrystalReportsViewer.IsMainReportActive()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::IsMainReportActive()");
            try
            {
                // Before any tab is selected, viewerIndex is 0, so the main report counts as
                // active.
                return (viewerIndex == 0);
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::IsMainReportActive()");
            }
        }

        IntPtr IB1CrystalReportsViewer.PrintPreview()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::PrintPreview()");
            try
            {
                // Returns the form's window handle rather than opening a preview; reading Handle
                // creates the window handle if it does not exist yet.
                return this.Handle;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::PrintPreview()");
            }
        }

        void IB1CrystalReportsViewer.SetReportSource(B1CrystalReportsDocument reportDocument)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::SetReportSource()");

            // Starts the busy cursor, which stays on until a page change, a viewer error or
            // TimeOutCallback clears it.
            rptViewer.ReportSource = reportDocument.RptDoc;
            rptViewer.UseWaitCursor = true;

            Logger.LogInfo("-B1CrystalReportsWinViewer::SetReportSource()");
        }

        void IB1CrystalReportsViewer.TimeOutCallback()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::TimeOutCallback()");
            try
            {
                rptViewer.UseWaitCursor = false;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::TimeOutCallback()");
            }
        }

        /// <summary>
        /// eventName must be one of the keys added in the constructor; the dictionary indexer
        /// throws KeyNotFoundException for any other name.
        /// </summary>
        void IB1CrystalReportsViewer.SetEvent(String eventName, IntPtr address, IntPtr userData)
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::SetEvent()");
            try
            {
                if (eventDic[eventName] != null)
                {
                    eventDic[eventName].SetEvent(address, userData);
                }
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::SetEvent()");
            }
        }

        ILinkButtonInfo IB1CrystalReportsViewer.GetLinkButtonInfo()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::GetLinkButtonInfo()");
            try
            {
                if (eventDic["LinkButton"] != null)
                {
                    return ((B1LinkButtonEvent)(eventDic["LinkButton"])).ButtonInfo;
                }
                return null;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::GetLinkButtonInfo()");
            }
        }

        /// <summary>
        /// Returns the last page number of the first PageView child, or 0 when the viewer has none.
        /// </summary>
        int IB1CrystalReportsViewer.GetTotalPages()
        {
            Logger.LogInfo("+B1CrystalReportsWinViewer::GetTotalPages()");
            try
            {

                foreach (Control control in rptViewer.Controls)
                {
                    PageView pageView = control as PageView;
                    if (pageView != null)
                    {
                        return pageView.GetLastPageNumber();
                    }
                }
                return 0;
            }
            finally
            {
                Logger.LogInfo("-B1CrystalReportsWinViewer::GetTotalPages()");
            }
        }

        /// <summary>
        /// value is a Windows culture identifier, and the viewer gets its neutral parent culture:
        /// for example, 1031 (de-DE) becomes de. If setting the parent throws, the culture itself
        /// is used instead.
        /// </summary>
        int IB1CrystalReportsViewer.Language
        {
            set
            {
                Logger.LogInfo("+B1CrystalReportsWinViewer::SetLanguage");

                System.Globalization.CultureInfo culInfo = null;
                try
                {
                    culInfo = new System.Globalization.CultureInfo(value, false);
                    rptViewer.ProductLocale = (System.Globalization.CultureInfo)culInfo.Parent;
                }
                catch (Exception)
                {
                    rptViewer.ProductLocale = (System.Globalization.CultureInfo)culInfo;
                }
                finally
                {
                    Logger.LogInfo("-B1CrystalReportsWinViewer::SetLanguage");
                }
            }
        }

        /// <summary>
        /// Only takes effect if it is set before the viewer's Load event.
        /// </summary>
        ViewerStyle IB1CrystalReportsViewer.Style
        {
            set
            {
                Logger.LogInfo("B1CrystalReportsWinViewer::SetStyle");

                viewerStyle = value;
            }
        }
    }
}
