// Stand-in for Crystal Reports' CrystalDecisions.Windows.Forms: a WinForms viewer that shows the pages of a stand-in report file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType
    {
        None,
        GroupTree,
        ParameterPanel
    }

    public class ObjectInfo
    {
        public string Hyperlink { get; internal set; }
    }

    public class PageMouseEventArgs : EventArgs
    {
        public ObjectInfo ObjectInfo { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void PageMouseEventHandler(object sender, PageMouseEventArgs e);

    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
    }

    public delegate void ExceptionEventHandler(object source, ExceptionEventArgs e);

    /// <summary>The page area: a tab for the main report and one for each subreport.</summary>
    public class PageView : Control
    {
        internal readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        internal int lastPage;

        public PageView()
        {
            Controls.Add(tabs);
        }

        public int GetLastPageNumber()
        {
            return lastPage;
        }
    }

    public class CrystalReportViewer : UserControl
    {
        readonly ToolStrip toolStrip = new ToolStrip();
        readonly Dictionary<string, ToolStripButton> buttons = new Dictionary<string, ToolStripButton>();
        readonly Label pageLabel = new Label { Dock = DockStyle.Bottom, Height = 20 };
        readonly PageView pageView = new PageView { Dock = DockStyle.Fill };
        object reportSource;
        ReportDocument report;
        int currentPage;
        bool loaded;

        public event PageMouseEventHandler ClickPage;
        public event EventHandler PageChanged;
        public event ExceptionEventHandler Error;

        public CrystalReportViewer()
        {
            foreach (string name in new[] { "Export", "Print", "Refresh", "GroupTree", "ParameterPanel", "Previous", "Next", "GotoPage", "TextSearch", "Zoom", "Close" })
            {
                ToolStripButton button = new ToolStripButton(name);
                buttons[name] = button;
                toolStrip.Items.Add(button);
            }
            // Only Previous, Next, Print and Refresh get click handlers. In this stub, Export,
            // GroupTree, ParameterPanel, GotoPage, TextSearch, Zoom and Close do nothing when
            // clicked, while in the Crystal Reports viewer each of them carries out its action.
            buttons["Previous"].Click += (s, e) => ShowNthPage(currentPage - 1);
            buttons["Next"].Click += (s, e) => ShowNthPage(currentPage + 1);
            buttons["Print"].Click += (s, e) => PrintReport();
            buttons["Refresh"].Click += (s, e) => ShowReport();
            Controls.Add(pageView);
            Controls.Add(pageLabel);
            Controls.Add(toolStrip);
        }

        /// <summary>
        /// ActiveViewIndex, ToolPanelView and ProductLocale are only stored in this stub and change
        /// nothing on screen. In the Crystal Reports viewer they switch the view, open the tool
        /// panel and set the language of the viewer's text.
        /// </summary>
        public int ActiveViewIndex { get; set; }
        public ToolPanelViewType ToolPanelView { get; set; }
        public CultureInfo ProductLocale { get; set; }
        public bool ShowExportButton { get { return Shown("Export"); } set { SetShown("Export", value); } }
        public bool ShowPrintButton { get { return Shown("Print"); } set { SetShown("Print", value); } }
        public bool ShowRefreshButton { get { return Shown("Refresh"); } set { SetShown("Refresh", value); } }
        public bool ShowGroupTreeButton { get { return Shown("GroupTree"); } set { SetShown("GroupTree", value); } }
        public bool ShowParameterPanelButton { get { return Shown("ParameterPanel"); } set { SetShown("ParameterPanel", value); } }
        public bool ShowGotoPageButton { get { return Shown("GotoPage"); } set { SetShown("GotoPage", value); } }
        public bool ShowTextSearchButton { get { return Shown("TextSearch"); } set { SetShown("TextSearch", value); } }
        public bool ShowZoomButton { get { return Shown("Zoom"); } set { SetShown("Zoom", value); } }
        public bool ShowCloseButton { get { return Shown("Close"); } set { SetShown("Close", value); } }
        public bool EnableRefresh { get { return buttons["Refresh"].Enabled; } set { buttons["Refresh"].Enabled = value; } }

        public bool ShowPageNavigateButtons
        {
            get { return Shown("Next"); }
            set { SetShown("Previous", value); SetShown("Next", value); }
        }

        bool Shown(string name)
        {
            return buttons[name].Available;
        }

        void SetShown(string name, bool value)
        {
            buttons[name].Available = value;
        }

        /// <summary>Zoom percent; 1 (page width) and 2 (whole page) keep the normal size.</summary>
        public void Zoom(int zoomLevel)
        {
            pageView.Font = new Font(Font.FontFamily, zoomLevel > 2 ? Font.Size * zoomLevel / 100f : Font.Size);
        }

        /// <summary>A ReportDocument or the path of a report file.</summary>
        public object ReportSource
        {
            get { return reportSource; }
            set
            {
                reportSource = value;
                if (loaded)
                {
                    ShowReport();
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            loaded = true;
            ShowReport();
        }

        void ShowReport()
        {
            if (reportSource == null)
            {
                return;
            }
            try
            {
                report = reportSource as ReportDocument;
                if (report == null)
                {
                    report = new ReportDocument();
                    report.Load((string)reportSource);
                }
                if (!report.IsLoaded)
                {
                    throw new InvalidOperationException("Load report failed.");
                }
                pageView.tabs.TabPages.Clear();
                AddTab("Main Report", report);
                foreach (ReportDocument sub in report.Subreports)
                {
                    AddTab(sub.Name, sub);
                }
                pageView.lastPage = report.pages.Count;
                currentPage = 0;
                ShowNthPage(1);
            }
            catch (Exception exc)
            {
                Error?.Invoke(this, new ExceptionEventArgs { Exception = exc });
            }
        }

        void AddTab(string text, ReportDocument doc)
        {
            TabPage tab = new TabPage(text) { AutoScroll = true, Tag = doc };
            pageView.tabs.TabPages.Add(tab);
        }

        /// <summary>Shows page n (from 1) of each tab's report and raises PageChanged.</summary>
        void ShowNthPage(int n)
        {
            if (n < 1 || n > Math.Max(1, pageView.lastPage) || n == currentPage)
            {
                return;
            }
            currentPage = n;
            foreach (TabPage tab in pageView.tabs.TabPages)
            {
                tab.Controls.Clear();
                List<List<PageObject>> pages = ((ReportDocument)tab.Tag).pages;
                if (n > pages.Count)
                {
                    continue;
                }
                int y = 10;
                foreach (PageObject o in pages[n - 1])
                {
                    Control c = o.Hyperlink == null ? new Label() : (Control)NewLink(o);
                    c.Text = o.Text;
                    c.Location = new Point(10, y);
                    c.AutoSize = true;
                    tab.Controls.Add(c);
                    y += 24;
                }
            }
            pageLabel.Text = "Page " + n + " of " + pageView.lastPage;
            PageChanged?.Invoke(this, EventArgs.Empty);
        }

        LinkLabel NewLink(PageObject o)
        {
            LinkLabel link = new LinkLabel();
            link.LinkClicked += (s, e) =>
            {
                PageMouseEventArgs args = new PageMouseEventArgs { ObjectInfo = new ObjectInfo { Hyperlink = o.Hyperlink } };
                ClickPage?.Invoke(this, args);
                // An unhandled click follows nothing: the stand-in opens no browser.
            };
            return link;
        }

        /// <summary>No printer here: the pages go to standard output.</summary>
        public void PrintReport()
        {
            if (report == null)
            {
                return;
            }
            for (int i = 0; i < report.pages.Count; i++)
            {
                Console.WriteLine("[print] {0} page {1}/{2}", report.SummaryInfo.ReportTitle, i + 1, report.pages.Count);
                foreach (PageObject o in report.pages[i])
                {
                    Console.WriteLine("[print]   {0}", o.Text);
                }
            }
        }
    }
}
