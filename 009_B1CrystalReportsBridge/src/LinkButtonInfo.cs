using System;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// Table and key of a drill-down link (http://$b1$/link?table=..&amp;key=..).
    /// </summary>
    public interface ILinkButtonInfo
    {
        String InfoTable { get; set; }
        String InfoKey { get; set; }
    }

    public class LinkButtonInfo : ILinkButtonInfo
    {
        public String InfoTable { get; set; }
        public String InfoKey { get; set; }
    }
}
