// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): a form's data sources (user data sources, database data sources, data tables) and conditions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace SAPbouiCOM
{
    public interface IDataSource
    {
        UserDataSources UserDataSources { get; }
        DBDataSources DBDataSources { get; }
        DataTables DataTables { get; }
    }

    public class DataSource : IDataSource
    {
        internal DataSource(Form form)
        {
            UserDataSources = new UserDataSources();
            DBDataSources = new DBDataSources();
            DataTables = new DataTables();
        }

        public UserDataSources UserDataSources { get; }
        public DBDataSources DBDataSources { get; }
        public DataTables DataTables { get; }
    }

    /// <summary>A named collection; items by position or by name.</summary>
    public abstract class NamedCollection<T> where T : class
    {
        private readonly List<T> m_Items = new List<T>();

        protected abstract string NameOf(T item);

        public int Count { get { lock (Application.Sync) return m_Items.Count; } }

        protected T Get(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i) return m_Items[i];
                T item = Find(Convert.ToString(Index));
                if (item == null) throw new ArgumentException("Data source not found: " + Index);
                return item;
            }
        }

        internal T Find(string name) { lock (Application.Sync) return m_Items.FirstOrDefault(x => NameOf(x) == name); }

        protected T Put(T item)
        {
            lock (Application.Sync)
            {
                if (Find(NameOf(item)) != null) throw new InvalidOperationException("Data source already exists: " + NameOf(item));
                m_Items.Add(item);
                return item;
            }
        }

        internal List<T> All() { lock (Application.Sync) return m_Items.ToList(); }
    }

    public interface IUserDataSources
    {
        UserDataSource Item(object Index);
    }

    public class UserDataSources : NamedCollection<UserDataSource>, IUserDataSources
    {
        protected override string NameOf(UserDataSource item) { return item.UID; }
        public UserDataSource Item(object Index) { return Get(Index); }
        public UserDataSource Add(string UID, BoDataType DataType, int Length = 0) { return Put(new UserDataSource(UID, DataType, Length)); }
    }

    public interface IUserDataSource
    {
        string Value { get; set; }
        string ValueEx { get; set; }
    }

    public class UserDataSource : IUserDataSource
    {
        private string m_Value = "";

        internal UserDataSource(string uid, BoDataType type, int length) { UID = uid; DataType = type; Length = length; }

        public string UID { get; }
        public BoDataType DataType { get; }
        public int Length { get; }

        public string Value
        {
            get { lock (Application.Sync) return m_Value; }
            set { lock (Application.Sync) m_Value = value ?? ""; }
        }

        public string ValueEx { get { return Value; } set { Value = value; } }
    }

    public class DBDataSources : NamedCollection<DBDataSource>
    {
        protected override string NameOf(DBDataSource item) { return item.TableName; }
        public DBDataSource Item(object Index) { return Get(Index); }
        public DBDataSource Add(string TableName) { return Put(new DBDataSource(TableName)); }
    }

    public class DBField
    {
        internal DBField(string name) { Name = name; }
        public string Name { get; }
    }

    public class DBFields
    {
        private readonly DBDataSource m_Source;
        internal DBFields(DBDataSource source) { m_Source = source; }
        public int Count { get { return m_Source.Columns.Length; } }
        public DBField Item(object Index)
        {
            string[] cols = m_Source.Columns;
            if (Index is int i) return new DBField(cols[i]);
            string name = Convert.ToString(Index);
            if (!cols.Contains(name)) throw new ArgumentException("Field not found: " + name);
            return new DBField(name);
        }
    }

    /// <summary>Rows of a table of the company database, as strings; Query reads them.</summary>
    public class DBDataSource
    {
        private string[] m_Columns;
        private readonly List<string[]> m_Rows = new List<string[]>();

        internal DBDataSource(string table)
        {
            TableName = table;
            Fields = new DBFields(this);
        }

        public string TableName { get; }
        public DBFields Fields { get; }
        public int Offset { get; set; }
        public int Size { get { lock (Application.Sync) return m_Rows.Count; } }

        internal string[] Columns
        {
            get
            {
                lock (Application.Sync)
                {
                    if (m_Columns == null)
                    {
                        string[] cols;
                        Db.Query("SELECT * FROM \"" + TableName.Replace("\"", "\"\"") + "\" WHERE 1 = 0", out cols);
                        m_Columns = cols;
                    }
                    return m_Columns;
                }
            }
        }

        private int Index(object field)
        {
            if (field is int i) return i;
            int at = Array.IndexOf(Columns, Convert.ToString(field));
            if (at < 0) throw new ArgumentException("Field not found: " + field + " (" + TableName + ")");
            return at;
        }

        public string GetValue(object Index, int RecordNumber)
        {
            lock (Application.Sync) return m_Rows[RecordNumber][this.Index(Index)];
        }

        public void SetValue(object Index, int RecordNumber, string NewVal)
        {
            lock (Application.Sync) m_Rows[RecordNumber][this.Index(Index)] = NewVal ?? "";
        }

        public void InsertRecord(int RecordNumber)
        {
            lock (Application.Sync) m_Rows.Insert(Math.Min(Math.Max(RecordNumber, 0), m_Rows.Count), Columns.Select(c => "").ToArray());
        }

        public void RemoveRecord(int RecordNumber) { lock (Application.Sync) m_Rows.RemoveAt(RecordNumber); }

        /// <summary>Reads the table's rows that meet the conditions.</summary>
        public void Query(Conditions Conditions = null)
        {
            string sql = "SELECT * FROM \"" + TableName.Replace("\"", "\"\"") + "\"" + (Conditions == null || Conditions.Count == 0 ? "" : " WHERE " + Conditions.ToSql());
            string[] cols;
            List<object[]> rows = Db.Query(sql, out cols);
            lock (Application.Sync)
            {
                m_Columns = cols;
                m_Rows.Clear();
                foreach (object[] r in rows)
                    m_Rows.Add(r.Select(Values.ToText).ToArray());
                Offset = 0;
            }
        }
    }

    /// <summary>Conversions between database values and the client's texts (dates yyyyMMdd, the data API's empty date 1899-12-30 empty, invariant numbers).</summary>
    internal static class Values
    {
        internal static string ToText(object v)
        {
            if (v == null || v is DBNull) return "";
            if (v is DateTime d) return d == new DateTime(1899, 12, 30) ? "" : d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            if (v is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            return v.ToString();
        }

        internal static object ToTyped(object v, BoFieldsType type)
        {
            string s = v as string;
            switch (type)
            {
                case BoFieldsType.ft_Integer:
                case BoFieldsType.ft_ShortNumber:
                    if (v == null || v is DBNull || s == "") return 0;
                    return s != null ? int.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt32(v, CultureInfo.InvariantCulture);
                case BoFieldsType.ft_Float:
                case BoFieldsType.ft_Quantity:
                case BoFieldsType.ft_Price:
                case BoFieldsType.ft_Rate:
                case BoFieldsType.ft_Measure:
                case BoFieldsType.ft_Sum:
                case BoFieldsType.ft_Percent:
                    if (v == null || v is DBNull || s == "") return 0.0;
                    return s != null ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case BoFieldsType.ft_Date:
                    if (v == null || v is DBNull || s == "") return "";
                    if (s == null) return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                    DateTime d;
                    if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
                    return DateTime.Parse(s, CultureInfo.InvariantCulture);
                default:
                    return v == null || v is DBNull ? "" : Convert.ToString(v is DateTime || v is IFormattable ? ToText(v) : v);
            }
        }

        internal static BoFieldsType TypeOf(IEnumerable<object> values)
        {
            object v = values.FirstOrDefault(x => x != null && !(x is DBNull));
            if (v is int || v is short || v is long || v is byte) return BoFieldsType.ft_Integer;
            if (v is double || v is float || v is decimal) return BoFieldsType.ft_Float;
            if (v is DateTime) return BoFieldsType.ft_Date;
            return values.Any(x => x is string t && t.Length > 254) ? BoFieldsType.ft_Text : BoFieldsType.ft_AlphaNumeric;
        }
    }

    public interface IDataTables
    {
        DataTable Item(object Index);
    }

    public class DataTables : NamedCollection<DataTable>, IDataTables
    {
        protected override string NameOf(DataTable item) { return item.UniqueID; }
        public DataTable Item(object Index) { return Get(Index); }
        public DataTable Add(string UID) { return Put(new DataTable(UID)); }
    }

    public class DataColumn
    {
        internal DataColumn(string name, BoFieldsType type, int maxLength) { Name = name; Type = type; MaxLength = maxLength; }
        public string Name { get; }
        public BoFieldsType Type { get; }
        public int MaxLength { get; }
    }

    public class DataColumns
    {
        private readonly DataTable m_Table;
        internal DataColumns(DataTable table) { m_Table = table; }

        public int Count { get { lock (Application.Sync) return m_Table.Cols.Count; } }

        public DataColumn Item(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i) return m_Table.Cols[i];
                return m_Table.Cols[m_Table.ColumnIndex(Index)];
            }
        }

        public DataColumn Add(string UID, BoFieldsType ColFieldType, int MaxLength = 0)
        {
            lock (Application.Sync)
            {
                if (m_Table.Cols.Any(c => c.Name == UID)) throw new InvalidOperationException("Column already exists: " + UID);
                var c = new DataColumn(UID, ColFieldType, MaxLength);
                m_Table.Cols.Add(c);
                foreach (List<object> row in m_Table.Data) row.Add(Values.ToTyped(null, ColFieldType));
                return c;
            }
        }

        internal List<string> Names() { lock (Application.Sync) return m_Table.Cols.Select(c => c.Name).ToList(); }
    }

    public class DataRows
    {
        private readonly DataTable m_Table;
        internal DataRows(DataTable table) { m_Table = table; }

        public int Count { get { lock (Application.Sync) return m_Table.Data.Count; } }

        public void Add(int Count = 1)
        {
            lock (Application.Sync)
                for (int n = 0; n < Count; n++)
                    m_Table.Data.Add(m_Table.Cols.Select(c => Values.ToTyped(null, c.Type)).ToList());
        }

        public void Remove(int RowIndex) { lock (Application.Sync) m_Table.Data.RemoveAt(RowIndex); }

        public void Clear() { lock (Application.Sync) m_Table.Data.Clear(); }
    }

    public interface IDataTable
    {
        DataColumns Columns { get; }
        DataRows Rows { get; }
        object GetValue(object Column, int rowIndex);
    }

    /// <summary>Typed columns and rows (0-based); ExecuteQuery fills it from the company database.</summary>
    public class DataTable : IDataTable
    {
        internal readonly List<DataColumn> Cols = new List<DataColumn>();
        internal readonly List<List<object>> Data = new List<List<object>>();

        internal DataTable(string uid)
        {
            UniqueID = uid;
            Columns = new DataColumns(this);
            Rows = new DataRows(this);
        }

        public string UniqueID { get; }
        public DataColumns Columns { get; }
        public DataRows Rows { get; }

        internal int ColumnIndex(object column)
        {
            if (column is int i) return i;
            int at = Cols.FindIndex(c => c.Name == Convert.ToString(column));
            if (at < 0) throw new ArgumentException("Column not found: " + column + " (" + UniqueID + ")");
            return at;
        }

        public object GetValue(object Column, int rowIndex)
        {
            lock (Application.Sync) return Data[rowIndex][ColumnIndex(Column)];
        }

        public void SetValue(object Column, int rowIndex, object Value)
        {
            lock (Application.Sync)
            {
                int c = ColumnIndex(Column);
                Data[rowIndex][c] = Values.ToTyped(Value, Cols[c].Type);
            }
        }

        public void Clear() { lock (Application.Sync) { Cols.Clear(); Data.Clear(); } }

        /// <summary>Runs the query on the company database; its result becomes the columns and rows.</summary>
        public void ExecuteQuery(string QueryStr)
        {
            string[] names;
            List<object[]> rows = Db.Query(QueryStr, out names);
            lock (Application.Sync)
            {
                Clear();
                for (int c = 0; c < names.Length; c++)
                {
                    int col = c;
                    Cols.Add(new DataColumn(names[c], Values.TypeOf(rows.Select(r => r[col])), 254));
                }
                foreach (object[] r in rows)
                    Data.Add(r.Select((v, c) => Values.ToTyped(v, Cols[c].Type)).ToList());
                if (rows.Count == 0) // as the client: an empty result leaves one blank row
                    Data.Add(Cols.Select(c => Values.ToTyped(null, c.Type)).ToList());
            }
        }

        /// <summary>Loads columns and/or rows from DataTable XML: Columns/Column (Uid, Type, MaxLength) and Rows/Row/Cells/Cell (ColumnUid, Value).</summary>
        public void LoadSerializedXML(BoDataTableXmlSelect XmlSelect, string XmlData)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(XmlData);
            XmlElement root = doc.DocumentElement;
            lock (Application.Sync)
            {
                if (XmlSelect != BoDataTableXmlSelect.dxs_DataOnly)
                {
                    Clear();
                    foreach (XmlElement c in root.SelectNodes("Columns/Column"))
                        Cols.Add(new DataColumn(c.GetAttribute("Uid"), (BoFieldsType)int.Parse(c.GetAttribute("Type")), int.Parse("0" + c.GetAttribute("MaxLength"))));
                }
                if (XmlSelect == BoDataTableXmlSelect.dxs_ColumnsOnly)
                    return;
                var rows = new List<List<object>>();
                foreach (XmlElement r in root.SelectNodes("Rows/Row"))
                {
                    List<object> row = Cols.Select(c => Values.ToTyped(null, c.Type)).ToList();
                    foreach (XmlElement cell in r.SelectNodes("Cells/Cell"))
                    {
                        int c = ColumnIndex(cell.SelectSingleNode("ColumnUid")?.InnerText);
                        row[c] = Values.ToTyped(cell.SelectSingleNode("Value")?.InnerText ?? "", Cols[c].Type);
                    }
                    rows.Add(row);
                }
                Data.Clear();
                Data.AddRange(rows);
            }
        }
    }

    public class Condition
    {
        public string Alias { get; set; } = "";
        public BoConditionOperation Operation { get; set; } = BoConditionOperation.co_EQUAL;
        public string CondVal { get; set; } = "";
        public string CondEndVal { get; set; } = "";
        public BoConditionRelationship Relationship { get; set; }
        public int BracketOpenNum { get; set; }
        public int BracketCloseNum { get; set; }
    }

    public class Conditions
    {
        private readonly List<Condition> m_Items = new List<Condition>();

        public int Count { get { return m_Items.Count; } }
        public Condition Add() { var c = new Condition(); m_Items.Add(c); return c; }

        public void LoadFromXML(string XmlString)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(XmlString);
            m_Items.Clear();
            foreach (XmlElement e in doc.SelectNodes("//condition"))
                m_Items.Add(new Condition
                {
                    Alias = e.GetAttribute("alias"),
                    Operation = (BoConditionOperation)int.Parse("0" + e.GetAttribute("operation")),
                    CondVal = e.GetAttribute("cond_value"),
                    CondEndVal = e.GetAttribute("cond_end_val"),
                    Relationship = (BoConditionRelationship)int.Parse("0" + e.GetAttribute("relationship")),
                    BracketOpenNum = int.Parse("0" + e.GetAttribute("bracket_open_num")),
                    BracketCloseNum = int.Parse("0" + e.GetAttribute("bracket_close_num"))
                });
        }

        /// <summary>The WHERE clause of the conditions; values are quoted as literals.</summary>
        internal string ToSql()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < m_Items.Count; i++)
            {
                Condition c = m_Items[i];
                string col = "\"" + c.Alias.Replace("\"", "\"\"") + "\"";
                string v = "'" + (c.CondVal ?? "").Replace("'", "''") + "'";
                string v2 = "'" + (c.CondEndVal ?? "").Replace("'", "''") + "'";
                string val = (c.CondVal ?? "").Replace("'", "''");
                string expr;
                switch (c.Operation)
                {
                    case BoConditionOperation.co_GRATER_THAN: expr = col + " > " + v; break;
                    case BoConditionOperation.co_LESS_THAN: expr = col + " < " + v; break;
                    case BoConditionOperation.co_GRATER_EQUAL: expr = col + " >= " + v; break;
                    case BoConditionOperation.co_LESS_EQUAL: expr = col + " <= " + v; break;
                    case BoConditionOperation.co_NOT_EQUAL: expr = col + " <> " + v; break;
                    case BoConditionOperation.co_CONTAIN: expr = col + " LIKE '%" + val + "%'"; break;
                    case BoConditionOperation.co_NOT_CONTAIN: expr = col + " NOT LIKE '%" + val + "%'"; break;
                    case BoConditionOperation.co_START: expr = col + " LIKE '" + val + "%'"; break;
                    case BoConditionOperation.co_END: expr = col + " LIKE '%" + val + "'"; break;
                    case BoConditionOperation.co_BETWEEN: expr = col + " BETWEEN " + v + " AND " + v2; break;
                    case BoConditionOperation.co_NOT_BETWEEN: expr = col + " NOT BETWEEN " + v + " AND " + v2; break;
                    case BoConditionOperation.co_IS_NULL: expr = col + " IS NULL"; break;
                    case BoConditionOperation.co_NOT_NULL: expr = col + " IS NOT NULL"; break;
                    default: expr = col + " = " + v; break;
                }
                sb.Append(new string('(', c.BracketOpenNum)).Append(expr).Append(new string(')', c.BracketCloseNum));
                if (i < m_Items.Count - 1)
                    sb.Append(c.Relationship == BoConditionRelationship.cr_OR ? " OR " : " AND ");
            }
            return sb.ToString();
        }
    }

    public class ChooseFromList
    {
        internal ChooseFromList(string uid, string objectType) { UniqueID = uid; ObjectType = objectType; }
        public string UniqueID { get; }
        public string ObjectType { get; set; }
        /// <summary>
        /// The conditions are ignored in this stub, unlike the client, where SetConditions sets the
        /// filter that limits the rows the choose-from-list offers.
        /// </summary>
        public void SetConditions(Conditions Conditions) { }
    }

    public class ChooseFromListCollection : NamedCollection<ChooseFromList>
    {
        protected override string NameOf(ChooseFromList item) { return item.UniqueID; }
        public ChooseFromList Item(object Index) { return Get(Index); }
        internal ChooseFromList Add(string uid, string objectType) { return Put(new ChooseFromList(uid, objectType)); }
    }
}
