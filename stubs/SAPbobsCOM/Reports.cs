// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): report layouts (RDOC, RDC1) and extended translations (OEXT, EXT1, EXT2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    public class ReportParams { public string ReportCode { get; set; } = ""; }

    public class ReportLayoutParams
    {
        public string LayoutCode { get; set; } = "";
        public string LayoutName { get; set; } = "";
        public ReportLayoutCategoryEnum Category { get; set; }
    }

    public class ReportLayoutsParams
    {
        internal readonly List<ReportLayoutParams> Items = new List<ReportLayoutParams>();
        public int Count { get { return Items.Count; } }
        public ReportLayoutParams Item(object Index) { return Items[Convert.ToInt32(Index)]; }
    }

    public class ReportLayout
    {
        public string LayoutCode { get; internal set; } = "";
        public string Name { get; set; } = "";
        public string TypeCode { get; set; } = "";
        public string Author { get; set; } = "";
        public ReportLayoutCategoryEnum Category { get; set; }
        public BoOrientationEnum Orientation { get; set; }
        public string PaperSize { get; set; } = "";
        public ReportLayout_TranslationLines TranslationLines { get; } = new ReportLayout_TranslationLines();
    }

    public class ReportLayout_TranslationLines
    {
        internal readonly List<ReportLayout_TranslationLine> Items = new List<ReportLayout_TranslationLine>();
        public int Count { get { return Items.Count; } }
        public ReportLayout_TranslationLine Item(object Index) { return Items[Convert.ToInt32(Index)]; }
        public ReportLayout_TranslationLine Add() { var l = new ReportLayout_TranslationLine(); Items.Add(l); return l; }
        public void Remove(object Index) { Items.RemoveAt(Convert.ToInt32(Index)); }
    }

    public class ReportLayout_TranslationLine
    {
        public int LanguageCode { get; set; }
        public string DocName { get; set; } = "";
        public DateTime CreateDate { get; set; } = Company.NullDate;
        public int CreateTime { get; set; }
        public DateTime UpdateDate { get; set; } = Company.NullDate;
        public int UpdateTime { get; set; }
    }

    /// <summary>Report layouts in RDOC, their language versions in RDC1.</summary>
    public class ReportLayoutsService
    {
        private readonly Company m_Company;
        internal ReportLayoutsService(Company company) { m_Company = company; }

        public dynamic GetDataInterface(ReportLayoutsServiceDataInterfaces id)
        {
            switch (id)
            {
                case ReportLayoutsServiceDataInterfaces.rlsdiReportLayout: return new ReportLayout();
                case ReportLayoutsServiceDataInterfaces.rlsdiReportLayoutParams: return new ReportLayoutParams();
                default: return new ReportParams();
            }
        }

        public ReportLayoutsParams GetReportLayoutList(ReportParams oReportParams)
        {
            var result = new ReportLayoutsParams();
            foreach (var r in m_Company.Rows("SELECT DocCode, DocName, Category FROM RDOC WHERE TypeCode = @p0 ORDER BY DocCode", oReportParams.ReportCode))
                result.Items.Add(new ReportLayoutParams { LayoutCode = (string)r["DocCode"], LayoutName = (string)r["DocName"], Category = (ReportLayoutCategoryEnum)(int)r["Category"] });
            return result;
        }

        public ReportLayout GetReportLayout(ReportLayoutParams oReportLayoutParams)
        {
            var rows = m_Company.Rows("SELECT * FROM RDOC WHERE DocCode = @p0", oReportLayoutParams.LayoutCode);
            if (rows.Count == 0) throw Company.NotFound();
            var r = rows[0];
            var layout = new ReportLayout
            {
                LayoutCode = (string)r["DocCode"], Name = (string)r["DocName"], TypeCode = (string)r["TypeCode"], Author = (string)r["Author"],
                Category = (ReportLayoutCategoryEnum)(int)r["Category"], Orientation = (BoOrientationEnum)(int)r["Orientation"], PaperSize = (string)r["PaperSize"]
            };
            foreach (var t in m_Company.Rows("SELECT * FROM RDC1 WHERE DocCode = @p0 ORDER BY LangCode", layout.LayoutCode))
                layout.TranslationLines.Items.Add(new ReportLayout_TranslationLine
                {
                    LanguageCode = (int)t["LangCode"], DocName = (string)t["DocName"], CreateDate = (DateTime)t["CreateDate"], CreateTime = (int)t["CreateTime"],
                    UpdateDate = (DateTime)t["UpdateDate"], UpdateTime = (int)t["UpdateTime"]
                });
            return layout;
        }

        /// <summary>Adds a layout; its code is the report type code and the next free number.</summary>
        public ReportLayoutParams AddReportLayout(ReportLayout oReportLayout)
        {
            string sCode = null;
            m_Company.Atomic(() =>
            {
                int i = Convert.ToInt32(m_Company.Scalar("SELECT COUNT(*) FROM RDOC WHERE TypeCode = @p0", oReportLayout.TypeCode));
                do sCode = oReportLayout.TypeCode + (++i).ToString("0000");
                while (m_Company.Scalar("SELECT COUNT(*) FROM RDOC WHERE DocCode = @p0", sCode) is long n && n > 0);
                m_Company.Execute("INSERT INTO RDOC (DocCode, DocName, TypeCode, Category, Author, NumRepArs, UpdateDate, Orientation, PaperSize) VALUES (@p0, @p1, @p2, @p3, @p4, 0, @p5, @p6, @p7)",
                    sCode, oReportLayout.Name ?? "", oReportLayout.TypeCode ?? "", (int)oReportLayout.Category, oReportLayout.Author ?? "", DateTime.Today, (int)oReportLayout.Orientation, oReportLayout.PaperSize ?? "");
            });
            oReportLayout.LayoutCode = sCode;
            m_Company.Done();
            return new ReportLayoutParams { LayoutCode = sCode, LayoutName = oReportLayout.Name, Category = oReportLayout.Category };
        }

        public void UpdatePrinterSettings(ReportLayout oReportLayout)
        {
            if (m_Company.Execute("UPDATE RDOC SET Orientation = @p1, PaperSize = @p2 WHERE DocCode = @p0", oReportLayout.LayoutCode, (int)oReportLayout.Orientation, oReportLayout.PaperSize ?? "") == 0)
                throw Company.NotFound();
        }

        /// <summary>Stores the language lines: lines that are gone are deleted (with their template), the others written.</summary>
        public void UpdateLanguageReport(ReportLayout oReportLayout)
        {
            m_Company.Atomic(() =>
            {
                var keep = oReportLayout.TranslationLines.Items.Select(l => l.LanguageCode).ToList();
                foreach (var r in m_Company.Rows("SELECT LangCode FROM RDC1 WHERE DocCode = @p0", oReportLayout.LayoutCode))
                    if (!keep.Contains((int)r["LangCode"]))
                        m_Company.Execute("DELETE FROM RDC1 WHERE DocCode = @p0 AND LangCode = @p1", oReportLayout.LayoutCode, r["LangCode"]);
                foreach (var l in oReportLayout.TranslationLines.Items)
                {
                    var args = new object[] { oReportLayout.LayoutCode, l.LanguageCode, l.DocName ?? "", l.CreateDate, l.CreateTime, l.UpdateDate, l.UpdateTime };
                    if (m_Company.Execute("UPDATE RDC1 SET DocName = @p2, CreateDate = @p3, CreateTime = @p4, UpdateDate = @p5, UpdateTime = @p6 WHERE DocCode = @p0 AND LangCode = @p1", args) == 0)
                        m_Company.Execute("INSERT INTO RDC1 (DocCode, LangCode, DocName, CreateDate, CreateTime, UpdateDate, UpdateTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", args);
                }
            });
        }
    }

    public class ExtendedTranslationParams
    {
        public TranslationCategoryEnum Category { get; set; }
        public string ID { get; set; } = "";
        public string SecondaryID { get; set; } = "";
    }

    public class ExtendedTranslation : ExtendedTranslationParams
    {
        public ExtendedTranslation_ItemLines ExtendedTranslation_ItemLines { get; } = new ExtendedTranslation_ItemLines();
    }

    public class ExtendedTranslation_ItemLines
    {
        internal readonly List<ExtendedTranslation_ItemLine> Items = new List<ExtendedTranslation_ItemLine>();
        public int Count { get { return Items.Count; } }
        public ExtendedTranslation_ItemLine Item(object Index) { return Items[Convert.ToInt32(Index)]; }
        public ExtendedTranslation_ItemLine Add() { var l = new ExtendedTranslation_ItemLine(); Items.Add(l); return l; }
    }

    public class ExtendedTranslation_ItemLine
    {
        public string ItemCode { get; set; } = "";
        public string ItemType { get; set; } = "";
        public string SourceText { get; set; } = "";
        public ExtendedTranslation_ResultLines ExtendedTranslation_ResultLines { get; } = new ExtendedTranslation_ResultLines();
    }

    public class ExtendedTranslation_ResultLines
    {
        internal readonly List<ExtendedTranslation_ResultLine> Items = new List<ExtendedTranslation_ResultLine>();
        public int Count { get { return Items.Count; } }
        public ExtendedTranslation_ResultLine Item(object Index) { return Items[Convert.ToInt32(Index)]; }
        public ExtendedTranslation_ResultLine Add() { var l = new ExtendedTranslation_ResultLine(); Items.Add(l); return l; }
    }

    public class ExtendedTranslation_ResultLine
    {
        public int LanguageCode { get; set; }
        public string TranslatedText { get; set; } = "";
    }

    /// <summary>Translations of a report's texts: OEXT (header), EXT1 (items), EXT2 (translated texts).</summary>
    public class ExtendedTranslationsService
    {
        private readonly Company m_Company;
        internal ExtendedTranslationsService(Company company) { m_Company = company; }

        public dynamic GetDataInterface(ExtendedTranslationsServiceDataInterfaces id)
        {
            return id == ExtendedTranslationsServiceDataInterfaces.etsExtendedTranslation ? new ExtendedTranslation() : new ExtendedTranslationParams();
        }

        public ExtendedTranslationParams AddExtendedTranslation(ExtendedTranslation t)
        {
            m_Company.Atomic(() =>
            {
                int iDoc = Convert.ToInt32(m_Company.Scalar("SELECT IFNULL(MAX(DocEntry), 0) + 1 FROM OEXT"));
                m_Company.Execute("INSERT INTO OEXT (DocEntry, Category, ID, SecondaryID) VALUES (@p0, @p1, @p2, @p3)", iDoc, (int)t.Category, t.ID ?? "", t.SecondaryID ?? "");
                int iItem = 0;
                foreach (var item in t.ExtendedTranslation_ItemLines.Items)
                {
                    m_Company.Execute("INSERT INTO EXT1 (DocEntry, LineId, ItemCode, ItemType, SourceText) VALUES (@p0, @p1, @p2, @p3, @p4)", iDoc, ++iItem, item.ItemCode ?? "", item.ItemType ?? "", item.SourceText ?? "");
                    foreach (var res in item.ExtendedTranslation_ResultLines.Items)
                        m_Company.Execute("INSERT INTO EXT2 (DocEntry, LineId, LangCode, Text) VALUES (@p0, @p1, @p2, @p3)", iDoc, iItem, res.LanguageCode, res.TranslatedText ?? "");
                }
            });
            return new ExtendedTranslationParams { Category = t.Category, ID = t.ID, SecondaryID = t.SecondaryID };
        }

        public ExtendedTranslation GetExtendedTranslation(ExtendedTranslationParams p)
        {
            object oDoc = m_Company.Scalar("SELECT DocEntry FROM OEXT WHERE Category = @p0 AND ID = @p1", (int)p.Category, p.ID ?? "");
            if (oDoc == null) throw Company.NotFound();
            var t = new ExtendedTranslation { Category = p.Category, ID = p.ID };
            foreach (var r in m_Company.Rows("SELECT * FROM EXT1 WHERE DocEntry = @p0 ORDER BY LineId", oDoc))
            {
                var item = t.ExtendedTranslation_ItemLines.Add();
                item.ItemCode = (string)r["ItemCode"]; item.ItemType = (string)r["ItemType"]; item.SourceText = (string)r["SourceText"];
                foreach (var x in m_Company.Rows("SELECT LangCode, Text FROM EXT2 WHERE DocEntry = @p0 AND LineId = @p1", oDoc, r["LineId"]))
                {
                    var res = item.ExtendedTranslation_ResultLines.Add();
                    res.LanguageCode = (int)x["LangCode"]; res.TranslatedText = (string)x["Text"];
                }
            }
            return t;
        }

        public void DeleteExtendedTranslation(ExtendedTranslationParams p)
        {
            object oDoc = m_Company.Scalar("SELECT DocEntry FROM OEXT WHERE Category = @p0 AND ID = @p1", (int)p.Category, p.ID ?? "");
            if (oDoc == null) throw Company.NotFound();
            m_Company.Atomic(() =>
            {
                foreach (var t in new[] { "EXT2", "EXT1", "OEXT" }) m_Company.Execute("DELETE FROM " + t + " WHERE DocEntry = @p0", oDoc);
            });
        }
    }
}
