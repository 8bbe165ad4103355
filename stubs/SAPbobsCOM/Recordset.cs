// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): Recordset, Fields and Field over the company's SQLite file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

namespace SAPbobsCOM
{
    /// <summary>Runs the SQL the code sends (rewritten to SQLite's dialect) and holds its rows in memory.</summary>
    public class Recordset
    {
        private readonly Company m_Company;
        internal readonly List<object[]> RowValues = new List<object[]>();
        internal readonly List<bool[]> RowNulls = new List<bool[]>();
        internal readonly List<string> Names = new List<string>();
        internal readonly List<BoFieldTypes> Types = new List<BoFieldTypes>();
        private int m_Position;

        internal Recordset(Company company) { m_Company = company; }

        public void DoQuery(string QueryStr) { DoQuery(QueryStr, new object[0]); }

        /// <summary>The stand-in's own overload (the data API has none): runs QueryStr with Values bound as the parameters @p0, @p1, ...</summary>
        public void DoQuery(string QueryStr, params object[] Values)
        {
            try
            {
                // This stub rewrites the query into SQLite's dialect and runs it on the company's
                // SQLite file, whereas the data API passes it unchanged to the company's database
                // server; any T-SQL outside the forms SqlDialect rewrites reaches SQLite as
                // written.
                Load(SqlDialect.ToSqlite(QueryStr), Values);
                m_Company.SetError(0, "");
            }
            catch (Exception ex)
            {
                m_Company.Fail(ex);
                throw new COMException(ex.Message + " [" + QueryStr + "]", -1);
            }
        }

        /// <summary>Runs SQLite SQL with parameters @p0, @p1, ... and keeps its rows.</summary>
        internal void Load(string sql, params object[] args)
        {
            RowValues.Clear(); RowNulls.Clear(); Names.Clear(); Types.Clear();
            m_Position = 0;
            lock (m_Company.Sync)
                using (var oCmd = m_Company.Command(sql, args))
                using (var oReader = oCmd.ExecuteReader())
                {
                    for (int i = 0; i < oReader.FieldCount; i++)
                    {
                        Names.Add(oReader.GetName(i));
                        Types.Add(Company.DeclaredType((oReader.GetDataTypeName(i) ?? "").ToUpperInvariant()));
                    }
                    bool[] bTyped = new bool[oReader.FieldCount];
                    for (int i = 0; i < bTyped.Length; i++) bTyped[i] = !string.IsNullOrEmpty(oReader.GetDataTypeName(i));
                    while (oReader.Read())
                    {
                        var values = new object[oReader.FieldCount];
                        var nulls = new bool[oReader.FieldCount];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = Company.ReadValue(oReader, i, out nulls[i]);
                            // an expression column takes its type from its first value
                            if (!bTyped[i] && !nulls[i])
                            {
                                bTyped[i] = true;
                                Types[i] = values[i] is int ? BoFieldTypes.db_Numeric : values[i] is double ? BoFieldTypes.db_Float : values[i] is DateTime ? BoFieldTypes.db_Date : BoFieldTypes.db_Alpha;
                            }
                        }
                        RowValues.Add(values);
                        RowNulls.Add(nulls);
                    }
                }
        }

        public int RecordCount { get { return RowValues.Count; } }
        public bool EoF { get { return m_Position >= RowValues.Count; } }
        public void MoveFirst() { m_Position = 0; }
        public void MoveNext() { if (m_Position < RowValues.Count) m_Position++; }

        public Fields Fields { get { return new Fields(this, m_Position); } }

        /// <summary>Writes the rows as XML: BOM/BO/&lt;table&gt;/row/&lt;column&gt;value&lt;/column&gt;.</summary>
        public void SaveToFile(string FileName)
        {
            var doc = new XmlDocument();
            var bo = doc.AppendChild(doc.CreateElement("BOM")).AppendChild(doc.CreateElement("BO"));
            var table = bo.AppendChild(doc.CreateElement("Recordset"));
            foreach (var values in RowValues)
            {
                var row = table.AppendChild(doc.CreateElement("row"));
                for (int i = 0; i < Names.Count; i++)
                {
                    var e = row.AppendChild(doc.CreateElement(XmlConvert.EncodeLocalName(Names[i])));
                    e.InnerText = values[i] is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(values[i], CultureInfo.InvariantCulture);
                }
            }
            doc.Save(FileName);
        }
    }

    /// <summary>The columns of one row of a recordset, or the user fields of a user table.</summary>
    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> m_Fields = new List<Field>();

        internal Fields(Recordset rs, int row)
        {
            for (int i = 0; i < rs.Names.Count; i++)
            {
                int col = i;
                bool bRow = row < rs.RowValues.Count;
                m_Fields.Add(new Field(rs.Names[i], rs.Types[i],
                    () => bRow ? rs.RowValues[row][col] : Company.ReadDefault(rs.Types[col]),
                    v => { if (bRow) rs.RowValues[row][col] = v; },
                    () => !bRow || rs.RowNulls[row][col]));
            }
        }

        internal Fields(IEnumerable<Field> fields) { m_Fields.AddRange(fields); }

        public int Count { get { return m_Fields.Count; } }

        public IEnumerator<Field> GetEnumerator() { return m_Fields.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Fields.GetEnumerator(); }

        /// <summary>A field by position or by name.</summary>
        public Field Item(object Index)
        {
            if (Index is string sName)
            {
                var f = m_Fields.Find(x => string.Equals(x.Name, sName, StringComparison.OrdinalIgnoreCase));
                if (f == null) throw new COMException("Field '" + sName + "' not found", -1);
                return f;
            }
            int i = Convert.ToInt32(Index);
            if (i < 0 || i >= m_Fields.Count) throw new COMException("Field index " + i + " out of range", -1);
            return m_Fields[i];
        }
    }

    public class Field
    {
        private readonly Func<object> m_Get;
        private readonly Action<object> m_Set;
        private readonly Func<bool> m_IsNull;

        internal Field(string name, BoFieldTypes type, Func<object> get, Action<object> set, Func<bool> isNull)
        {
            Name = name; Type = type; m_Get = get; m_Set = set; m_IsNull = isNull;
        }

        public string Name { get; }
        /// <summary>The column alias; the query's column name.</summary>
        public string Description { get { return Name; } }
        public BoFieldTypes Type { get; }
        public BoFldSubTypes SubType { get { return BoFldSubTypes.st_None; } }
        public object Value { get { return m_Get(); } set { m_Set(value); } }
        public BoYesNoEnum IsNull() { return m_IsNull() ? BoYesNoEnum.tYES : BoYesNoEnum.tNO; }
    }
}
