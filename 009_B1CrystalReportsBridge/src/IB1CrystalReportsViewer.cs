using System;

namespace B1CrystalReportsBridge
{
    /// <summary>
    /// The preview window as the client drives it.
    /// </summary>
    public interface IB1CrystalReportsViewer
    {
        ViewerStyle Style { set; }
        int Language { set; }
        void SetReportSource(B1CrystalReportsDocument reportDocument);
        void Show();
        void Close();
        void PrintReport();
        IntPtr PrintPreview();
        bool IsMainReportActive();
        int GetTotalPages();
        void TimeOutCallback();
        void SetEvent(String eventName, IntPtr address, IntPtr userData);
        ILinkButtonInfo GetLinkButtonInfo();
    }
}
