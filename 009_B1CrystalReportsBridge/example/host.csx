// Example host for the report bridge (009): plays the ERP client. Edits the layout in $RPT in the designer, then previews it.
using System.Runtime.InteropServices;
using System.Windows.Forms;
using B1CrystalReportsBridge;
string rpt = Environment.GetEnvironmentVariable("RPT");

ICRDesigner designer = new CRDesigner();
designer.SetEnvironment("SAP_B1_ReportCode", "RCRI0001");
designer.SetEnvironment("CompanyDB", "SBODEMO");
designer.EditReport(rpt, "dbhost", "SBODEMO", "manager", "secret", "SQL Server Native Client 11.0", false, false);

public delegate void Callback(IntPtr userData);
var doc = new B1CrystalReportsDocument();
doc.Load(rpt);
var form = new B1CrystalReportsWinViewer();
IB1CrystalReportsViewer viewer = form;
viewer.Style = ViewerStyle.Standard;
viewer.Language = 1033;
Callback onLink = p => Console.WriteLine("LinkButton: table={0} key={1}", viewer.GetLinkButtonInfo().InfoTable, viewer.GetLinkButtonInfo().InfoKey);
Callback onDone = p => Console.WriteLine("PreviewFinished: {0} pages", viewer.GetTotalPages());
viewer.SetEvent("LinkButton", Marshal.GetFunctionPointerForDelegate(onLink), IntPtr.Zero);
viewer.SetEvent("PreviewFinished", Marshal.GetFunctionPointerForDelegate(onDone), IntPtr.Zero);
viewer.SetReportSource(doc);
viewer.Show();

// The person: after 2 s, a screenshot to $RPT.png, a click on the first link, then the window closes.
static class Person {
    public static LinkLabel FirstLink(Control c) {
        foreach (Control x in c.Controls) { var l = x as LinkLabel ?? FirstLink(x); if (l != null) return l; }
        return null;
    }
}
var person = new Timer { Interval = 2000 };
person.Tick += (s, e) => {
    person.Stop();
    var shot = new System.Drawing.Bitmap(form.Width, form.Height);
    System.Drawing.Graphics.FromImage(shot).CopyFromScreen(form.Location, System.Drawing.Point.Empty, shot.Size);
    shot.Save(rpt + ".png");
    var link = Person.FirstLink(form);
    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
    viewer.Close();
};
person.Start();
Application.Run(form);
