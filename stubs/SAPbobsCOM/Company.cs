// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): a company is one SQLite database file.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    /// <summary>
    /// The company. Which file holds it is a setting: B1_COMPANY_DB (default company.db next to the program);
    /// the user is B1_USER (default manager); the attachment folder is B1_ATTACHMENTS (default attachments/
    /// next to the company file). One connection per company; every call takes the company's lock.
    /// </summary>
    public class Company
    {
        internal readonly object Sync = new object();
        internal SqliteConnection Db;
        private SqliteTransaction m_Transaction;
        private int m_LastErrorCode;
        private string m_LastErrorDescription = "";
        private string m_AttachmentPath;

        public string Server { get; set; } = "localhost";
        public string CompanyDB { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public bool UseTrusted { get; set; }
        public string LicenseServer { get; set; }
        public BoDataServerTypes DbServerType { get; set; } = BoDataServerTypes.dst_MSSQL2005;
        public BoSuppLangs language { get; set; } = BoSuppLangs.ln_German;

        /// <summary>The path of the company file, from B1_COMPANY_DB or company.db next to the program.</summary>
        public static string DatabaseFile
        {
            get
            {
                string sPath = Environment.GetEnvironmentVariable("B1_COMPANY_DB");
                return string.IsNullOrEmpty(sPath) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.db") : Path.GetFullPath(sPath);
            }
        }

        public bool Connected { get { return Db != null; } }

        /// <summary>
        /// When choosing what to open, Connect in this stub ignores Server, CompanyDB, UserName,
        /// Password, DbServerType and LicenseServer, and it checks no password. It always opens the
        /// SQLite file named by DatabaseFile, whereas the data API logs on to the database server
        /// and company that these properties name.
        /// </summary>
        public int Connect()
        {
            try
            {
                lock (Sync)
                {
                    if (Db != null) return 0;
                    string sFile = DatabaseFile;
                    bool bNew = !File.Exists(sFile);
                    if (bNew && !string.IsNullOrEmpty(Path.GetDirectoryName(sFile))) Directory.CreateDirectory(Path.GetDirectoryName(sFile));
                    var oDb = new SqliteConnection("Data Source=" + sFile);
                    oDb.Open();
                    if (bNew)
                    try
                    {
                        using (var oStream = typeof(Company).Assembly.GetManifestResourceStream("SAPbobsCOM.Schema.sql"))
                        using (var oReader = new StreamReader(oStream))
                        using (var oTrans = oDb.BeginTransaction())
                        using (var oCmd = oDb.CreateCommand())
                        {
                            oCmd.Transaction = oTrans;
                            oCmd.CommandText = oReader.ReadToEnd();
                            oCmd.ExecuteNonQuery();
                            oTrans.Commit();
                        }
                    }
                    catch
                    {
                        // a company file without its schema is not left behind
                        oDb.Dispose();
                        File.Delete(sFile);
                        throw;
                    }
                    Db = oDb;
                    if (string.IsNullOrEmpty(UserName))
                        UserName = Environment.GetEnvironmentVariable("B1_USER") is string sUser && sUser.Length > 0 ? sUser : "manager";
                    if (string.IsNullOrEmpty(CompanyDB)) CompanyDB = Path.GetFileNameWithoutExtension(sFile);
                    string sAttach = Environment.GetEnvironmentVariable("B1_ATTACHMENTS");
                    m_AttachmentPath = string.IsNullOrEmpty(sAttach) ? Path.Combine(Path.GetDirectoryName(sFile), "attachments") : Path.GetFullPath(sAttach);
                    Directory.CreateDirectory(m_AttachmentPath);
                    m_AttachmentPath = m_AttachmentPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    SetError(0, "");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Every failure returns -1 here, with the exception's message as the description,
                // whereas the data API's Connect returns different negative codes for different
                // failures.
                return SetError(-1, ex.Message);
            }
        }

        public void Disconnect()
        {
            lock (Sync)
            {
                if (m_Transaction != null) { m_Transaction.Rollback(); m_Transaction = null; }
                if (Db != null) { Db.Dispose(); Db = null; }
            }
        }

        /// <summary>The client hands its login over; the stand-in keeps no other login.</summary>
        public int SetEvbetixLoginContext(string sContext) { return 0; }

        /// <summary>
        /// In this stub each call returns a new random GUID that belongs to no session, unlike the
        /// data API, whose context cookie belongs to the connected session.
        /// </summary>
        public string GetContextCookie() { return Guid.NewGuid().ToString("N"); }

        public string CompanyName { get { return Connected ? Convert.ToString(Scalar("SELECT CompnyName FROM OADM")) : ""; } }

        public int UserSignature { get { return Connected ? Convert.ToInt32(Scalar("SELECT USERID FROM OUSR WHERE USER_CODE = @p0", UserName) ?? 0) : 0; } }

        public string AttachMentPath { get { return m_AttachmentPath; } }

        /// <summary>The version number, as the company information holds it.</summary>
        public int Version { get { return Connected ? Convert.ToInt32(Scalar("SELECT Version FROM CINF") ?? 0) : 0; } }

        public dynamic GetBusinessObject(BoObjectTypes Object)
        {
            switch (Object)
            {
                case BoObjectTypes.BoRecordset: return new Recordset(this);
                case BoObjectTypes.oUserTables: return new UserTablesMD(this);
                case BoObjectTypes.oUserFields: return new UserFieldsMD(this);
                case BoObjectTypes.oUserObjectsMD: return new UserObjectsMD(this);
                case BoObjectTypes.BoBridge: return new SBObob(this);
                case BoObjectTypes.oUsers: return new Users(this);
                case BoObjectTypes.oUserPermissionTree: return new UserPermissionTree(this);
                case BoObjectTypes.oUserLanguages: return new UserLanguages(this);
            }
            // This stub creates only the eight object types above and throws NotSupportedException
            // for any other type, while the data API creates many more business object types.
            throw new NotSupportedException("Object type " + Object + " is not held by the data API stand-in");
        }

        public CompanyService GetCompanyService() { return new CompanyService(this); }

        public UserTables UserTables { get { return new UserTables(this); } }

        public void GetLastError(out int errCode, out string errMsg) { errCode = m_LastErrorCode; errMsg = m_LastErrorDescription; }
        public string GetLastErrorDescription() { return m_LastErrorDescription; }

        public bool InTransaction { get { return m_Transaction != null; } }

        public void StartTransaction()
        {
            lock (Sync)
            {
                if (m_Transaction != null) throw new InvalidOperationException("A transaction is already open");
                m_Transaction = Open().BeginTransaction();
            }
        }

        public void EndTransaction(BoWfTransOpt endType)
        {
            lock (Sync)
            {
                if (m_Transaction == null) throw new InvalidOperationException("No transaction is open");
                if (endType == BoWfTransOpt.wf_Commit) m_Transaction.Commit(); else m_Transaction.Rollback();
                m_Transaction = null;
            }
        }

        #region helpers for the stand-in's objects

        internal int SetError(int iCode, string sMessage)
        {
            m_LastErrorCode = iCode;
            m_LastErrorDescription = sMessage ?? "";
            return iCode;
        }

        /// <summary>The data API's "no matching records" error (-2028).</summary>
        internal static System.Runtime.InteropServices.COMException NotFound() { return new System.Runtime.InteropServices.COMException("(-2028) No matching records found", -2028); }

        internal int Fail(Exception ex) { return SetError(-1, ex.Message); }

        internal int Done() { return SetError(0, ""); }

        internal SqliteConnection Open()
        {
            if (Db == null) throw new InvalidOperationException("The company is not connected");
            return Db;
        }

        /// <summary>A command on the company's connection, in its transaction; parameters are @p0, @p1, ...</summary>
        internal SqliteCommand Command(string sSql, params object[] args)
        {
            var oCmd = Open().CreateCommand();
            oCmd.CommandText = sSql;
            oCmd.Transaction = m_Transaction;
            for (int i = 0; i < args.Length; i++)
                oCmd.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
            return oCmd;
        }

        internal int Execute(string sSql, params object[] args)
        {
            lock (Sync)
                using (var oCmd = Command(sSql, args)) return oCmd.ExecuteNonQuery();
        }

        internal object Scalar(string sSql, params object[] args)
        {
            lock (Sync)
                using (var oCmd = Command(sSql, args))
                {
                    object o = oCmd.ExecuteScalar();
                    return o is DBNull ? null : o;
                }
        }

        /// <summary>Rows as name → value dictionaries (values converted as the recordset converts them).</summary>
        internal List<Dictionary<string, object>> Rows(string sSql, params object[] args)
        {
            var result = new List<Dictionary<string, object>>();
            lock (Sync)
                using (var oCmd = Command(sSql, args))
                using (var oReader = oCmd.ExecuteReader())
                    while (oReader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < oReader.FieldCount; i++) row[oReader.GetName(i)] = ReadValue(oReader, i, out _);
                        result.Add(row);
                    }
            return result;
        }

        /// <summary>Runs several statements as one unit: in the open transaction, or in a new one.</summary>
        internal void Atomic(Action action)
        {
            lock (Sync)
            {
                if (m_Transaction != null) { action(); return; }
                m_Transaction = Open().BeginTransaction();
                try { action(); m_Transaction.Commit(); }
                catch { m_Transaction.Rollback(); throw; }
                finally { m_Transaction = null; }
            }
        }

        /// <summary>Values as the database stores them: dates as yyyyMMdd text, enums by value, flags as Y/N.</summary>
        internal static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime d) return d.ToString("yyyyMMdd");
            if (value is BoYesNoEnum yn) return yn == BoYesNoEnum.tYES ? "Y" : "N";
            if (value is Enum) return Convert.ToInt32(value);
            if (value is decimal m) return (double)m;
            return value;
        }

        internal static readonly DateTime NullDate = new DateTime(1899, 12, 30);

        /// <summary>
        /// A value as the data API hands it on: integers as Int32, decimals as double, dates as DateTime,
        /// NULL as the default of the declared type (0, 0.0, 1899-12-30 or "").
        /// </summary>
        internal static object ReadValue(SqliteDataReader oReader, int i, out bool bNull)
        {
            string sDeclared = (oReader.GetDataTypeName(i) ?? "").ToUpperInvariant();
            object value;
            try { value = oReader.GetValue(i); }
            catch (FormatException) { value = DBNull.Value; }
            bNull = value is DBNull;
            if (bNull) return ReadDefault(sDeclared.Length == 0 ? (BoFieldTypes?)null : DeclaredType(sDeclared));
            if (value is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : (double)l;
            if (value is decimal m) return (double)m;
            if (value is float f) return (double)f;
            return value;
        }

        internal static object ReadDefault(BoFieldTypes? type)
        {
            switch (type)
            {
                case BoFieldTypes.db_Numeric: return 0;
                case BoFieldTypes.db_Float: return 0.0;
                case BoFieldTypes.db_Date: return NullDate;
                default: return "";
            }
        }

        internal static BoFieldTypes DeclaredType(string sDeclared)
        {
            if (sDeclared.Contains("DATE") || sDeclared.Contains("TIME")) return BoFieldTypes.db_Date;
            if (sDeclared.Contains("INT")) return BoFieldTypes.db_Numeric;
            if (sDeclared.Contains("NUM") || sDeclared.Contains("DEC") || sDeclared.Contains("FLOA") || sDeclared.Contains("REAL") || sDeclared.Contains("DOUB") || sDeclared.Contains("MONEY")) return BoFieldTypes.db_Float;
            if (sDeclared.Contains("TEXT") || sDeclared.Contains("MAX") || sDeclared.Contains("BLOB")) return BoFieldTypes.db_Memo;
            return BoFieldTypes.db_Alpha;
        }

        #endregion
    }

    /// <summary>What <c>new</c> creates for the company.</summary>
    public class CompanyClass : Company
    {
    }
}
