// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): user tables, user fields and user-defined objects,
// done as real DDL/DML on the company file with the system tables OUTB, CUFD, UFD1, OUDO and UDO1..UDO4 kept up to date.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPbobsCOM
{
    internal static class Meta
    {
        public static string TypeLetter(BoFieldTypes t)
        {
            switch (t)
            {
                case BoFieldTypes.db_Memo: return "M";
                case BoFieldTypes.db_Numeric: return "N";
                case BoFieldTypes.db_Date: return "D";
                case BoFieldTypes.db_Float: return "B";
                default: return "A";
            }
        }

        public static BoFieldTypes TypeOfLetter(string s)
        {
            foreach (BoFieldTypes t in Enum.GetValues(typeof(BoFieldTypes))) if (TypeLetter(t) == s) return t;
            return BoFieldTypes.db_Alpha;
        }

        public static string SqlType(BoFieldTypes t, int size)
        {
            switch (t)
            {
                case BoFieldTypes.db_Memo: return "TEXT";
                case BoFieldTypes.db_Numeric: return "INT";
                case BoFieldTypes.db_Date: return "DATETIME";
                case BoFieldTypes.db_Float: return "NUMERIC(19,6)";
                default: return "NVARCHAR(" + (size > 0 ? size : 10) + ")";
            }
        }

        public static string Yn(BoYesNoEnum v) { return v == BoYesNoEnum.tYES ? "Y" : "N"; }
        public static BoYesNoEnum Yn(object v) { return Convert.ToString(v) == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO; }
        public static string Q(string ident) { return "\"" + ident.Replace("\"", "\"\"") + "\""; }

        /// <summary>The columns of a table, with their declared types.</summary>
        public static List<KeyValuePair<string, string>> Columns(Company c, string table)
        {
            return c.Rows("PRAGMA table_info(" + Q(table) + ")").Select(r => new KeyValuePair<string, string>(Convert.ToString(r["name"]), Convert.ToString(r["type"]))).ToList();
        }
    }

    /// <summary>Line collections of the metadata objects: a new collection holds one empty line.</summary>
    public abstract class MDLines
    {
        internal readonly List<Dictionary<string, object>> Lines = new List<Dictionary<string, object>>();
        private int m_Current;

        protected MDLines() { Add(); }

        public int Count { get { return Lines.Count; } }
        public void SetCurrentLine(int LineNum) { m_Current = LineNum; }
        public void Add() { Lines.Add(new Dictionary<string, object>()); m_Current = Lines.Count - 1; }

        protected T Get<T>(string key, T dflt) { return Lines[m_Current].TryGetValue(key, out var v) && v != null ? (T)v : dflt; }
        protected void Set(string key, object value) { Lines[m_Current][key] = value; }

        internal void Load(IEnumerable<Dictionary<string, object>> rows)
        {
            Lines.Clear();
            Lines.AddRange(rows);
            if (Lines.Count == 0) Lines.Add(new Dictionary<string, object>());
            m_Current = 0;
        }
    }

    public class ValidValuesMD : MDLines
    {
        public string Value { get { return Get("Value", ""); } set { Set("Value", value); } }
        public string Description { get { return Get("Description", ""); } set { Set("Description", value); } }
    }

    /// <summary>
    /// In this stub the metadata objects are plain .NET objects with nothing to release. In the DI
    /// API they are COM objects, and a metadata object that is still held usually has to be
    /// released before the next metadata call can succeed.
    /// </summary>
    public class UserTablesMD
    {
        private readonly Company m_Company;
        internal UserTablesMD(Company company) { m_Company = company; }

        public string TableName { get; set; } = "";
        public string TableDescription { get; set; } = "";
        public BoUTBTableType TableType { get; set; } = BoUTBTableType.bott_NoObject;

        public bool GetByKey(string TableName)
        {
            var rows = m_Company.Rows("SELECT TableName, Descr, ObjectType FROM OUTB WHERE TableName = @p0", TableName);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            this.TableName = (string)rows[0]["TableName"];
            TableDescription = (string)rows[0]["Descr"];
            TableType = (BoUTBTableType)(int)rows[0]["ObjectType"];
            return true;
        }

        public int Add()
        {
            try
            {
                string sName = (TableName ?? "").TrimStart('@');
                if (sName.Length == 0 || sName.Length > 19) return m_Company.SetError(-5002, "Invalid table name '" + TableName + "'");
                if (m_Company.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName = @p0", sName) is long n && n > 0)
                    return m_Company.SetError(-2035, "Table '" + sName + "' already exists");
                m_Company.Atomic(() =>
                {
                    m_Company.Execute("CREATE TABLE " + Meta.Q("@" + sName) + " (" + SystemColumns(TableType) + ")");
                    m_Company.Execute("INSERT INTO OUTB (TableName, Descr, TblNum, ObjectType) VALUES (@p0, @p1, (SELECT IFNULL(MAX(TblNum), 0) + 1 FROM OUTB), @p2)", sName, TableDescription ?? "", (int)TableType);
                });
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        public int Update()
        {
            try
            {
                if (m_Company.Execute("UPDATE OUTB SET Descr = @p1 WHERE TableName = @p0", TableName, TableDescription ?? "") == 0)
                    return m_Company.SetError(-2028, "No matching records found");
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        public int Remove()
        {
            try
            {
                string sName = (TableName ?? "").TrimStart('@');
                m_Company.Atomic(() =>
                {
                    m_Company.Execute("DROP TABLE IF EXISTS " + Meta.Q("@" + sName));
                    m_Company.Execute("DELETE FROM UFD1 WHERE TableID = @p0", "@" + sName);
                    m_Company.Execute("DELETE FROM CUFD WHERE TableID = @p0", "@" + sName);
                    m_Company.Execute("DELETE FROM OUTB WHERE TableName = @p0", sName);
                });
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        private static string SystemColumns(BoUTBTableType type)
        {
            const string sObject = "Object NVARCHAR(20), LogInst INT";
            const string sStamp = "UserSign INT, Transfered NVARCHAR(1), CreateDate DATETIME, CreateTime INT, UpdateDate DATETIME, UpdateTime INT, DataSource NVARCHAR(1)";
            switch (type)
            {
                case BoUTBTableType.bott_MasterData:
                    return "Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100), DocEntry INT, Canceled NVARCHAR(1), " + sObject + ", " + sStamp;
                case BoUTBTableType.bott_MasterDataLines:
                    return "Code NVARCHAR(50), LineId INT, " + sObject + ", PRIMARY KEY (Code, LineId)";
                case BoUTBTableType.bott_Document:
                    return "DocEntry INT PRIMARY KEY, DocNum INT, Period INT, Instance INT, Series INT, Handwrtten NVARCHAR(1), Canceled NVARCHAR(1), Status NVARCHAR(1), RequestStatus NVARCHAR(1), Creator NVARCHAR(8), Remark TEXT, " + sObject + ", " + sStamp;
                case BoUTBTableType.bott_DocumentLines:
                    return "DocEntry INT, LineId INT, VisOrder INT, " + sObject + ", PRIMARY KEY (DocEntry, LineId)";
                default:
                    return "Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100)";
            }
        }
    }

    public class UserFieldsMD
    {
        private readonly Company m_Company;
        internal UserFieldsMD(Company company) { m_Company = company; }

        public string TableName { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public BoFieldTypes Type { get; set; } = BoFieldTypes.db_Alpha;
        public BoFldSubTypes SubType { get; set; } = BoFldSubTypes.st_None;
        public int Size { get; set; }
        public int EditSize { get; set; }
        public string DefaultValue { get; set; } = "";
        public BoYesNoEnum Mandatory { get; set; } = BoYesNoEnum.tNO;
        public string LinkedTable { get; set; } = "";
        public string LinkedUDO { get; set; } = "";
        public int FieldID { get; private set; } = -1;
        public ValidValuesMD ValidValues { get; private set; } = new ValidValuesMD();

        public bool GetByKey(string TableName, int FieldID)
        {
            var rows = m_Company.Rows("SELECT * FROM CUFD WHERE TableID = @p0 AND FieldID = @p1", TableName, FieldID);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            var r = rows[0];
            this.TableName = TableName;
            this.FieldID = FieldID;
            Name = (string)r["AliasID"];
            Description = (string)r["Descr"];
            Type = Meta.TypeOfLetter((string)r["TypeID"]);
            string sEdit = (string)r["EditType"];
            SubType = sEdit.Length == 0 ? BoFldSubTypes.st_None : (BoFldSubTypes)sEdit[0];
            Size = (int)r["SizeID"];
            EditSize = (int)r["EditSize"];
            DefaultValue = (string)r["Dflt"];
            Mandatory = Meta.Yn(r["NotNull"]);
            LinkedTable = (string)r["RTable"];
            LinkedUDO = (string)r["RelUDO"];
            ValidValues.Load(m_Company.Rows("SELECT FldValue AS Value, Descr AS Description FROM UFD1 WHERE TableID = @p0 AND FieldID = @p1 ORDER BY IndexID", TableName, FieldID));
            return true;
        }

        public int Add()
        {
            try
            {
                string sAlias = (Name ?? "").StartsWith("U_") ? Name.Substring(2) : (Name ?? "");
                if (sAlias.Length == 0 || sAlias.Length > 18) return m_Company.SetError(-5002, "Invalid field name '" + Name + "'");
                if (!Meta.Columns(m_Company, TableName).Any()) return m_Company.SetError(-2028, "Table '" + TableName + "' not found");
                if (m_Company.Scalar("SELECT COUNT(*) FROM CUFD WHERE TableID = @p0 AND AliasID = @p1", TableName, sAlias) is long n && n > 0)
                    return m_Company.SetError(-2035, "Field 'U_" + sAlias + "' already exists in " + TableName);
                int iSize = EditSize > 0 ? EditSize : Size > 0 ? Size : 10;
                m_Company.Atomic(() =>
                {
                    string sDefault = string.IsNullOrEmpty(DefaultValue) ? "" : " DEFAULT '" + DefaultValue.Replace("'", "''") + "'";
                    m_Company.Execute("ALTER TABLE " + Meta.Q(TableName) + " ADD COLUMN " + Meta.Q("U_" + sAlias) + " " + Meta.SqlType(Type, iSize) + sDefault);
                    FieldID = Convert.ToInt32(m_Company.Scalar("SELECT IFNULL(MAX(FieldID) + 1, 0) FROM CUFD WHERE TableID = @p0", TableName));
                    m_Company.Execute("INSERT INTO CUFD (TableID, FieldID, AliasID, Descr, TypeID, EditType, SizeID, EditSize, Dflt, \"NotNull\", RTable, RelUDO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                        TableName, FieldID, sAlias, Description ?? "", Meta.TypeLetter(Type), SubTypeLetter, iSize, iSize, DefaultValue ?? "", Meta.Yn(Mandatory), LinkedTable ?? "", LinkedUDO ?? "");
                    SaveValidValues();
                });
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        /// <summary>Changes the description, sub type, sizes, default, mandatory flag, links and valid values (SQLite keeps the column's type).</summary>
        public int Update()
        {
            try
            {
                if (FieldID < 0) return m_Company.SetError(-2028, "No matching records found");
                m_Company.Atomic(() =>
                {
                    m_Company.Execute("UPDATE CUFD SET Descr = @p2, TypeID = @p3, EditType = @p4, SizeID = @p5, EditSize = @p6, Dflt = @p7, \"NotNull\" = @p8, RTable = @p9, RelUDO = @p10 WHERE TableID = @p0 AND FieldID = @p1",
                        TableName, FieldID, Description ?? "", Meta.TypeLetter(Type), SubTypeLetter, EditSize > 0 ? EditSize : Size, EditSize > 0 ? EditSize : Size, DefaultValue ?? "", Meta.Yn(Mandatory), LinkedTable ?? "", LinkedUDO ?? "");
                    SaveValidValues();
                });
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        public int Remove()
        {
            try
            {
                if (FieldID < 0) return m_Company.SetError(-2028, "No matching records found");
                m_Company.Atomic(() =>
                {
                    m_Company.Execute("ALTER TABLE " + Meta.Q(TableName) + " DROP COLUMN " + Meta.Q("U_" + Name));
                    m_Company.Execute("DELETE FROM UFD1 WHERE TableID = @p0 AND FieldID = @p1", TableName, FieldID);
                    m_Company.Execute("DELETE FROM CUFD WHERE TableID = @p0 AND FieldID = @p1", TableName, FieldID);
                });
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        private string SubTypeLetter { get { return SubType == BoFldSubTypes.st_None ? "" : ((char)SubType).ToString(); } }

        private void SaveValidValues()
        {
            m_Company.Execute("DELETE FROM UFD1 WHERE TableID = @p0 AND FieldID = @p1", TableName, FieldID);
            int i = 0;
            foreach (var line in ValidValues.Lines)
            {
                string sValue = line.TryGetValue("Value", out var v) ? Convert.ToString(v) : "";
                if (sValue.Length == 0) continue;
                m_Company.Execute("INSERT INTO UFD1 (TableID, FieldID, IndexID, FldValue, Descr) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    TableName, FieldID, i++, sValue, line.TryGetValue("Description", out var d) ? Convert.ToString(d) : "");
            }
        }
    }

    public class UserObjectMD_ChildTables : MDLines
    {
        public string Code { get { return Get("Code", ""); } }
        public string TableName { get { return Get("TableName", ""); } set { Set("TableName", value); } }
        public string LogTableName { get { return Get("LogName", ""); } set { Set("LogName", value); } }
    }

    public class UserObjectMD_FindColumns : MDLines
    {
        public string Code { get { return Get("Code", ""); } }
        public string ColumnAlias { get { return Get("ColAlias", ""); } set { Set("ColAlias", value); } }
        public string ColumnDescription { get { return Get("ColumnDesc", ""); } set { Set("ColumnDesc", value); } }
    }

    public class UserObjectMD_FormColumns : MDLines
    {
        public string FormColumnAlias { get { return Get("ColAlias", ""); } set { Set("ColAlias", value); } }
        public string FormColumnDescription { get { return Get("ColumnDesc", ""); } set { Set("ColumnDesc", value); } }
        public int SonNumber { get { return Get("SonNum", 0); } set { Set("SonNum", value); } }
        public BoYesNoEnum Editable { get { return Meta.Yn(Get("Editable", "N")); } set { Set("Editable", Meta.Yn(value)); } }
    }

    public class UserObjectMD_EnhancedFormColumns : MDLines
    {
        public int ChildNumber { get { return Get("SonNum", 0); } set { Set("SonNum", value); } }
        public int ColumnNumber { get { return Get("ColumnNum", 0); } set { Set("ColumnNum", value); } }
        public string ColumnAlias { get { return Get("ColAlias", ""); } set { Set("ColAlias", value); } }
        public string ColumnDescription { get { return Get("ColumnDesc", ""); } set { Set("ColumnDesc", value); } }
        public BoYesNoEnum ColumnIsUsed { get { return Meta.Yn(Get("ColIsUsed", "N")); } set { Set("ColIsUsed", Meta.Yn(value)); } }
        public BoYesNoEnum Editable { get { return Meta.Yn(Get("Editable", "N")); } set { Set("Editable", Meta.Yn(value)); } }
    }

    /// <summary>A user-defined object: OUDO with its child tables (UDO1), find columns (UDO2), form columns (UDO3) and enhanced form columns (UDO4).</summary>
    public class UserObjectsMD
    {
        private readonly Company m_Company;
        private bool m_Exists;
        internal UserObjectsMD(Company company) { m_Company = company; }

        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string TableName { get; set; } = "";
        public string LogTableName { get; set; } = "";
        public string ExtensionName { get; set; } = "";
        public string FormSRF { get; set; } = "";
        public string MenuCaption { get; set; } = "";
        public int FatherMenuID { get; set; }
        public int Position { get; set; }
        public BoUDOObjType ObjectType { get; set; } = BoUDOObjType.boud_MasterData;
        public BoYesNoEnum CanCancel { get; set; }
        public BoYesNoEnum CanClose { get; set; }
        public BoYesNoEnum CanCreateDefaultForm { get; set; }
        public BoYesNoEnum CanDelete { get; set; }
        public BoYesNoEnum CanFind { get; set; }
        public BoYesNoEnum CanLog { get; set; }
        public BoYesNoEnum CanYearTransfer { get; set; }
        public BoYesNoEnum CanArchive { get; set; }
        public BoYesNoEnum ManageSeries { get; set; }
        public BoYesNoEnum OverwriteDllfile { get; set; }
        public BoYesNoEnum EnableEnhancedForm { get; set; }
        public BoYesNoEnum RebuildEnhancedForm { get; set; }
        public BoYesNoEnum UseUniqueFormType { get; set; }
        public BoYesNoEnum MenuItem { get; set; }
        public UserObjectMD_ChildTables ChildTables { get; } = new UserObjectMD_ChildTables();
        public UserObjectMD_FindColumns FindColumns { get; } = new UserObjectMD_FindColumns();
        public UserObjectMD_FormColumns FormColumns { get; } = new UserObjectMD_FormColumns();
        public UserObjectMD_EnhancedFormColumns EnhancedFormColumns { get; } = new UserObjectMD_EnhancedFormColumns();

        public bool GetByKey(string Code)
        {
            var rows = m_Company.Rows("SELECT * FROM OUDO WHERE Code = @p0", Code);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            var r = rows[0];
            this.Code = (string)r["Code"]; Name = (string)r["Name"]; TableName = (string)r["TableName"]; LogTableName = (string)r["LogTable"];
            ExtensionName = (string)r["ExtName"]; FormSRF = (string)r["FormSRF"]; MenuCaption = (string)r["MenuCapt"];
            FatherMenuID = (int)r["FatherMenu"]; Position = (int)r["Position"];
            ObjectType = (BoUDOObjType)int.Parse((string)r["TYPE"]);
            ManageSeries = Meta.Yn(r["MngSeries"]); CanDelete = Meta.Yn(r["CanDelete"]); CanClose = Meta.Yn(r["CanClose"]); CanCancel = Meta.Yn(r["CanCancel"]);
            CanFind = Meta.Yn(r["CanFind"]); CanYearTransfer = Meta.Yn(r["CanYrTrnsf"]); CanCreateDefaultForm = Meta.Yn(r["CanDefForm"]); CanLog = Meta.Yn(r["CanLog"]);
            CanArchive = Meta.Yn(r["CanArchive"]); OverwriteDllfile = Meta.Yn(r["OvrWrtDll"]); EnableEnhancedForm = Meta.Yn(r["EnhForm"]);
            RebuildEnhancedForm = Meta.Yn(r["RebuildEnh"]); UseUniqueFormType = Meta.Yn(r["UniqFrmTyp"]); MenuItem = Meta.Yn(r["MenuItem"]);
            ChildTables.Load(m_Company.Rows("SELECT * FROM UDO1 WHERE Code = @p0 ORDER BY SonNum", Code));
            FindColumns.Load(m_Company.Rows("SELECT * FROM UDO2 WHERE Code = @p0 ORDER BY ColumnNum", Code));
            FormColumns.Load(m_Company.Rows("SELECT * FROM UDO3 WHERE Code = @p0 ORDER BY ColumnNum", Code));
            EnhancedFormColumns.Load(m_Company.Rows("SELECT * FROM UDO4 WHERE Code = @p0 ORDER BY SonNum, ColumnNum", Code));
            m_Exists = true;
            return true;
        }

        public int Add()
        {
            if (string.IsNullOrEmpty(Code)) return m_Company.SetError(-5002, "The object needs a code");
            if (m_Company.Scalar("SELECT COUNT(*) FROM OUDO WHERE Code = @p0", Code) is long n && n > 0)
                return m_Company.SetError(-2035, "Object '" + Code + "' already exists");
            return Save();
        }

        public int Update()
        {
            if (!m_Exists) return m_Company.SetError(-2028, "No matching records found");
            return Save();
        }

        private int Save()
        {
            try
            {
                string sTable = (TableName ?? "").TrimStart('@');
                if (!Meta.Columns(m_Company, "@" + sTable).Any()) return m_Company.SetError(-2028, "Table '@" + sTable + "' not found");
                foreach (var child in ChildTables.Lines)
                    if (child.TryGetValue("TableName", out var ct) && Convert.ToString(ct).Length > 0 && !Meta.Columns(m_Company, "@" + Convert.ToString(ct).TrimStart('@')).Any())
                        return m_Company.SetError(-2028, "Table '@" + ct + "' not found");
                m_Company.Atomic(() =>
                {
                    foreach (var t in new[] { "OUDO", "UDO1", "UDO2", "UDO3", "UDO4" }) m_Company.Execute("DELETE FROM " + t + " WHERE Code = @p0", Code);
                    m_Company.Execute("INSERT INTO OUDO (Code, Name, TableName, LogTable, TYPE, MngSeries, CanDelete, CanClose, CanCancel, CanFind, CanYrTrnsf, CanDefForm, CanLog, CanArchive, ExtName, OvrWrtDll, EnhForm, RebuildEnh, UniqFrmTyp, MenuItem, MenuCapt, FatherMenu, Position, FormSRF) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23)",
                        Code, Name ?? "", sTable, LogTableName ?? "", ((int)ObjectType).ToString(), Meta.Yn(ManageSeries), Meta.Yn(CanDelete), Meta.Yn(CanClose), Meta.Yn(CanCancel), Meta.Yn(CanFind), Meta.Yn(CanYearTransfer),
                        Meta.Yn(CanCreateDefaultForm), Meta.Yn(CanLog), Meta.Yn(CanArchive), ExtensionName ?? "", Meta.Yn(OverwriteDllfile), Meta.Yn(EnableEnhancedForm), Meta.Yn(RebuildEnhancedForm), Meta.Yn(UseUniqueFormType),
                        Meta.Yn(MenuItem), MenuCaption ?? "", FatherMenuID, Position, FormSRF ?? "");
                    int i = 0;
                    foreach (var l in ChildTables.Lines.Where(l => Text(l, "TableName").Length > 0))
                        m_Company.Execute("INSERT INTO UDO1 (Code, SonNum, TableName, LogName) VALUES (@p0, @p1, @p2, @p3)", Code, ++i, Text(l, "TableName").TrimStart('@'), Text(l, "LogName"));
                    i = 0;
                    foreach (var l in FindColumns.Lines.Where(l => Text(l, "ColAlias").Length > 0))
                        m_Company.Execute("INSERT INTO UDO2 (Code, ColumnNum, ColAlias, ColumnDesc) VALUES (@p0, @p1, @p2, @p3)", Code, ++i, Text(l, "ColAlias"), Text(l, "ColumnDesc"));
                    i = 0;
                    foreach (var l in FormColumns.Lines.Where(l => Text(l, "ColAlias").Length > 0))
                        m_Company.Execute("INSERT INTO UDO3 (Code, ColumnNum, ColAlias, ColumnDesc, SonNum, Editable) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", Code, ++i, Text(l, "ColAlias"), Text(l, "ColumnDesc"), l.TryGetValue("SonNum", out var s) ? s : 0, Text(l, "Editable", "N"));
                    foreach (var l in EnhancedFormColumns.Lines.Where(l => Text(l, "ColAlias").Length > 0))
                        m_Company.Execute("INSERT OR REPLACE INTO UDO4 (Code, ColumnNum, SonNum, ColAlias, ColumnDesc, ColIsUsed, Editable) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", Code, l.TryGetValue("ColumnNum", out var cn) ? cn : 0, l.TryGetValue("SonNum", out var sn) ? sn : 0, Text(l, "ColAlias"), Text(l, "ColumnDesc"), Text(l, "ColIsUsed", "N"), Text(l, "Editable", "N"));
                });
                m_Exists = true;
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        private static string Text(Dictionary<string, object> line, string key, string dflt = "") { return line.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : dflt; }
    }

    /// <summary>The user tables of the company, by name without '@'.</summary>
    public class UserTables
    {
        private readonly Company m_Company;
        internal UserTables(Company company) { m_Company = company; }
        public UserTable Item(object Index) { return new UserTable(m_Company, Convert.ToString(Index).TrimStart('@')); }
    }

    /// <summary>The rows of a user table without object: Code, Name and the U_ fields.</summary>
    public class UserTable
    {
        private readonly Company m_Company;
        private readonly string m_Table;
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<string, string>> m_Columns;
        private string m_LoadedCode;

        internal UserTable(Company company, string table)
        {
            m_Company = company;
            m_Table = "@" + table;
            m_Columns = Meta.Columns(company, m_Table);
            if (m_Columns.Count == 0) throw new System.Runtime.InteropServices.COMException("User table '" + table + "' not found", -1);
            var fields = m_Columns.Where(c => c.Key.StartsWith("U_")).Select(c =>
            {
                string sCol = c.Key;
                var type = Company.DeclaredType(c.Value.ToUpperInvariant());
                return new Field(sCol, type, () => m_Values.TryGetValue(sCol, out var v) ? v : Company.ReadDefault(type), v => m_Values[sCol] = v, () => !m_Values.ContainsKey(sCol));
            });
            UserFields = new UserFields { Fields = new Fields(fields.ToList()) };
        }

        public string Code { get { return Convert.ToString(m_Values.TryGetValue("Code", out var v) ? v : ""); } set { m_Values["Code"] = value; } }
        public string Name { get { return Convert.ToString(m_Values.TryGetValue("Name", out var v) ? v : ""); } set { m_Values["Name"] = value; } }
        public UserFields UserFields { get; }

        public bool GetByKey(string Code)
        {
            var rows = m_Company.Rows("SELECT * FROM " + Meta.Q(m_Table) + " WHERE Code = @p0", Code);
            m_Values.Clear();
            if (rows.Count == 0) { m_LoadedCode = null; m_Company.SetError(-2028, "No matching records found"); return false; }
            foreach (var kv in rows[0]) m_Values[kv.Key] = kv.Value;
            m_LoadedCode = Code;
            return true;
        }

        public int Add()
        {
            try
            {
                if (string.IsNullOrEmpty(Code)) return m_Company.SetError(-5002, "The row needs a code");
                var cols = m_Values.Keys.Where(k => m_Columns.Any(c => string.Equals(c.Key, k, StringComparison.OrdinalIgnoreCase))).ToList();
                m_Company.Execute("INSERT INTO " + Meta.Q(m_Table) + " (" + string.Join(", ", cols.Select(Meta.Q)) + ") VALUES (" + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")",
                    cols.Select(c => m_Values[c]).ToArray());
                m_LoadedCode = Code;
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        public int Update()
        {
            try
            {
                if (m_LoadedCode == null) return m_Company.SetError(-2028, "No matching records found");
                var cols = m_Values.Keys.Where(k => m_Columns.Any(c => string.Equals(c.Key, k, StringComparison.OrdinalIgnoreCase))).ToList();
                var args = cols.Select(c => m_Values[c]).ToList();
                args.Add(m_LoadedCode);
                m_Company.Execute("UPDATE " + Meta.Q(m_Table) + " SET " + string.Join(", ", cols.Select((c, i) => Meta.Q(c) + " = @p" + i)) + " WHERE Code = @p" + cols.Count, args.ToArray());
                m_LoadedCode = Code;
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }

        public int Remove()
        {
            try
            {
                if (m_LoadedCode == null) return m_Company.SetError(-2028, "No matching records found");
                m_Company.Execute("DELETE FROM " + Meta.Q(m_Table) + " WHERE Code = @p0", m_LoadedCode);
                m_LoadedCode = null;
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }
    }

    public class UserFields
    {
        public Fields Fields { get; internal set; }
    }
}
