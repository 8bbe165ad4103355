// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): company service, general (UDO) service, messages,
// blobs, users, permissions and the bridge object, all on the company's SQLite file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    public class CompanyService
    {
        private readonly Company m_Company;
        internal CompanyService(Company company) { m_Company = company; }

        public GeneralService GetGeneralService(string sServiceCode) { return new GeneralService(m_Company, sServiceCode); }

        public dynamic GetBusinessService(ServiceTypes serviceType)
        {
            switch (serviceType)
            {
                case ServiceTypes.MessagesService: return new MessagesService(m_Company);
                case ServiceTypes.ReportLayoutsService: return new ReportLayoutsService(m_Company);
                case ServiceTypes.ExtendedTranslationsService: return new ExtendedTranslationsService(m_Company);
            }
            // Any other service type throws a COMException in this stub, unlike the real company
            // service, which returns a business service for each of its many service types.
            throw new COMException("Service " + serviceType + " is not held by the data API stand-in", -1);
        }

        public dynamic GetDataInterface(CompanyServiceDataInterfaces id)
        {
            if (id == CompanyServiceDataInterfaces.csdiBlob) return new Blob();
            return new BlobParams();
        }

        /// <summary>Reads a binary column of the row the key segments name; the content comes back as Base64.</summary>
        public Blob GetBlob(BlobParams blobParams)
        {
            var keys = blobParams.BlobTableKeySegments.Segments;
            object value = m_Company.Scalar("SELECT " + Meta.Q(blobParams.Field) + " FROM " + Meta.Q(blobParams.Table) + " WHERE " + string.Join(" AND ", keys.Select((k, i) => Meta.Q(k.Name) + " = @p" + i)), keys.Select(k => (object)k.Value).ToArray());
            if (value == null) throw Company.NotFound();
            return new Blob { Content = value is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(value) };
        }

        /// <summary>Writes the Base64 content into the binary column of the row the key segments name; the row is created when missing.</summary>
        public void SetBlob(BlobParams blobParams, Blob blob)
        {
            var keys = blobParams.BlobTableKeySegments.Segments;
            var args = new List<object> { Convert.FromBase64String(blob.Content ?? "") };
            args.AddRange(keys.Select(k => (object)k.Value));
            string sWhere = string.Join(" AND ", keys.Select((k, i) => Meta.Q(k.Name) + " = @p" + (i + 1)));
            m_Company.Atomic(() =>
            {
                if (m_Company.Execute("UPDATE " + Meta.Q(blobParams.Table) + " SET " + Meta.Q(blobParams.Field) + " = @p0 WHERE " + sWhere, args.ToArray()) == 0)
                    m_Company.Execute("INSERT INTO " + Meta.Q(blobParams.Table) + " (" + Meta.Q(blobParams.Field) + ", " + string.Join(", ", keys.Select(k => Meta.Q(k.Name))) + ") VALUES (" + string.Join(", ", args.Select((a, i) => "@p" + i)) + ")", args.ToArray());
            });
            m_Company.Done();
        }
    }

    public class Blob { public string Content { get; set; } = ""; }

    public class BlobParams
    {
        public string Table { get; set; }
        public string Field { get; set; }
        public BlobTableKeySegments BlobTableKeySegments { get; } = new BlobTableKeySegments();
    }

    public class BlobTableKeySegments
    {
        internal readonly List<BlobTableKeySegment> Segments = new List<BlobTableKeySegment>();
        public BlobTableKeySegment Add() { var s = new BlobTableKeySegment(); Segments.Add(s); return s; }
    }

    public class BlobTableKeySegment
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    #region General service (user-defined objects)

    public class GeneralDataParams
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public void SetProperty(string Name, object Value) { Values[Name] = Value; }
        public object GetProperty(string Name)
        {
            if (!Values.TryGetValue(Name, out var v)) throw new COMException("Property '" + Name + "' not set", -1);
            return v;
        }
    }

    /// <summary>A header row or a line of a user-defined object.</summary>
    public class GeneralData
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> Columns;
        /// <summary>The integer columns: unset, they read 0 (a new line's LineId).</summary>
        internal readonly HashSet<string> Numbers;
        internal readonly Dictionary<string, GeneralDataCollection> Children = new Dictionary<string, GeneralDataCollection>(StringComparer.OrdinalIgnoreCase);

        internal GeneralData(IEnumerable<string> columns, IEnumerable<string> numbers)
        {
            Columns = new HashSet<string>(columns, StringComparer.OrdinalIgnoreCase);
            Numbers = new HashSet<string>(numbers, StringComparer.OrdinalIgnoreCase);
        }

        public object GetProperty(string Name)
        {
            if (!Columns.Contains(Name)) throw new COMException("Property '" + Name + "' is invalid", -1);
            return Values.TryGetValue(Name, out var v) ? v : Numbers.Contains(Name) ? (object)0 : "";
        }

        public void SetProperty(string Name, object Value)
        {
            if (!Columns.Contains(Name)) throw new COMException("Property '" + Name + "' is invalid", -1);
            Values[Name] = Value;
        }

        public GeneralDataCollection Child(string Name)
        {
            if (!Children.TryGetValue(Name.TrimStart('@'), out var c)) throw new COMException("Child '" + Name + "' is invalid", -1);
            return c;
        }
    }

    public class GeneralDataCollection
    {
        internal readonly List<GeneralData> Lines = new List<GeneralData>();
        internal readonly List<string> Columns;
        private readonly List<string> m_Numbers;
        internal GeneralDataCollection(List<string> columns, List<string> numbers) { Columns = columns; m_Numbers = numbers; }

        public int Count { get { return Lines.Count; } }
        public GeneralData Item(object Index) { return Lines[Convert.ToInt32(Index)]; }
        public GeneralData Add() { var d = new GeneralData(Columns, m_Numbers); Lines.Add(d); return d; }
        public void Remove(object Index) { Lines.RemoveAt(Convert.ToInt32(Index)); }
    }

    /// <summary>Adds, reads, updates and deletes the rows of a user-defined object (OUDO/UDO1) in its tables.</summary>
    public class GeneralService
    {
        private readonly Company m_Company;
        private readonly string m_Code;
        private readonly string m_Table;
        private readonly bool m_Document;
        private readonly List<string> m_ChildTables;

        internal GeneralService(Company company, string code)
        {
            m_Company = company;
            var rows = company.Rows("SELECT TableName, TYPE FROM OUDO WHERE Code = @p0", code);
            if (rows.Count == 0) throw Company.NotFound();
            m_Code = code;
            m_Table = "@" + rows[0]["TableName"];
            m_Document = Convert.ToString(rows[0]["TYPE"]) == ((int)BoUDOObjType.boud_Document).ToString();
            m_ChildTables = company.Rows("SELECT TableName FROM UDO1 WHERE Code = @p0 ORDER BY SonNum", code).Select(r => (string)r["TableName"]).ToList();
        }

        private string Key { get { return m_Document ? "DocEntry" : "Code"; } }

        public dynamic GetDataInterface(GeneralServiceDataInterfaces id)
        {
            if (id == GeneralServiceDataInterfaces.gsGeneralDataParams) return new GeneralDataParams();
            return NewData();
        }

        private GeneralData NewData()
        {
            var columns = Meta.Columns(m_Company, m_Table);
            var data = new GeneralData(columns.Select(c => c.Key), columns.Where(c => c.Value == "INT").Select(c => c.Key));
            foreach (string sChild in m_ChildTables)
            {
                var lines = Meta.Columns(m_Company, "@" + sChild);
                data.Children[sChild] = new GeneralDataCollection(lines.Select(c => c.Key).ToList(), lines.Where(c => c.Value == "INT").Select(c => c.Key).ToList());
            }
            return data;
        }

        public GeneralDataParams Add(GeneralData Data)
        {
            var result = new GeneralDataParams();
            try
            {
                m_Company.Atomic(() =>
                {
                    int iEntry = Convert.ToInt32(m_Company.Scalar("SELECT IFNULL(MAX(DocEntry), 0) + 1 FROM " + Meta.Q(m_Table)));
                    var values = new Dictionary<string, object>(Data.Values, StringComparer.OrdinalIgnoreCase);
                    values["DocEntry"] = iEntry;
                    if (m_Document && !values.ContainsKey("DocNum")) values["DocNum"] = iEntry;
                    if (!m_Document && string.IsNullOrEmpty(Convert.ToString(values.TryGetValue("Code", out var c) ? c : null)))
                        throw new COMException("The object needs a code", -5002);
                    values["Object"] = m_Code;
                    values["Canceled"] = "N";
                    if (m_Document) { values["Status"] = "O"; values["Creator"] = m_Company.UserName; }
                    values["CreateDate"] = DateTime.Today;
                    values["CreateTime"] = int.Parse(DateTime.Now.ToString("HHmm"));
                    values["UserSign"] = m_Company.UserSignature;
                    Insert(m_Table, values, Data.Columns);
                    object oKey = values[Key];
                    foreach (var child in Data.Children)
                    {
                        int iLine = 0;
                        foreach (var line in child.Value.Lines)
                        {
                            var lv = new Dictionary<string, object>(line.Values, StringComparer.OrdinalIgnoreCase) { [Key] = oKey, ["LineId"] = ++iLine, ["Object"] = m_Code };
                            if (m_Document) lv["VisOrder"] = iLine - 1;
                            Insert("@" + child.Key, lv, child.Value.Columns);
                        }
                    }
                    result.Values[Key] = oKey;
                });
                m_Company.Done();
                return result;
            }
            catch (Exception ex)
            {
                m_Company.Fail(ex);
                throw ex as COMException ?? new COMException(ex.Message, -1);
            }
        }

        public GeneralData GetByParams(GeneralDataParams Params)
        {
            object oKey = Params.GetProperty(Key);
            var rows = m_Company.Rows("SELECT * FROM " + Meta.Q(m_Table) + " WHERE " + Key + " = @p0", oKey);
            if (rows.Count == 0) throw Company.NotFound();
            var data = NewData();
            foreach (var kv in rows[0]) data.Values[kv.Key] = kv.Value;
            foreach (var child in data.Children)
                foreach (var row in m_Company.Rows("SELECT * FROM " + Meta.Q("@" + child.Key) + " WHERE " + Key + " = @p0 ORDER BY LineId", oKey))
                {
                    var line = child.Value.Add();
                    foreach (var kv in row) line.Values[kv.Key] = kv.Value;
                }
            return data;
        }

        /// <summary>Writes the header and replaces the lines; a line keeps its LineId, a new line gets the next one.</summary>
        public void Update(GeneralData Data)
        {
            try
            {
                object oKey = Data.Values[Key];
                m_Company.Atomic(() =>
                {
                    var values = Data.Values.Where(kv => !kv.Key.Equals(Key, StringComparison.OrdinalIgnoreCase)).ToList();
                    values.Add(new KeyValuePair<string, object>("UpdateDate", DateTime.Today));
                    values = values.Where(kv => Data.Columns.Contains(kv.Key)).GroupBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase).Select(g => g.Last()).ToList();
                    var args = values.Select(kv => kv.Value).ToList();
                    args.Add(oKey);
                    if (m_Company.Execute("UPDATE " + Meta.Q(m_Table) + " SET " + string.Join(", ", values.Select((kv, i) => Meta.Q(kv.Key) + " = @p" + i)) + " WHERE " + Key + " = @p" + values.Count, args.ToArray()) == 0)
                        throw Company.NotFound();
                    foreach (var child in Data.Children)
                    {
                        m_Company.Execute("DELETE FROM " + Meta.Q("@" + child.Key) + " WHERE " + Key + " = @p0", oKey);
                        int iNext = child.Value.Lines.Select(l => l.Values.TryGetValue("LineId", out var id) ? Convert.ToInt32(id) : 0).DefaultIfEmpty(0).Max();
                        int iVis = 0;
                        foreach (var line in child.Value.Lines)
                        {
                            var lv = new Dictionary<string, object>(line.Values, StringComparer.OrdinalIgnoreCase) { [Key] = oKey, ["Object"] = m_Code };
                            if (!lv.TryGetValue("LineId", out var id) || Convert.ToInt32(id) <= 0) lv["LineId"] = ++iNext;
                            if (m_Document) lv["VisOrder"] = iVis++;
                            Insert("@" + child.Key, lv, child.Value.Columns);
                            line.Values["LineId"] = lv["LineId"];
                        }
                    }
                });
                m_Company.Done();
            }
            catch (Exception ex)
            {
                m_Company.Fail(ex);
                throw ex as COMException ?? new COMException(ex.Message, -1);
            }
        }

        public void Delete(GeneralDataParams Params)
        {
            object oKey = Params.GetProperty(Key);
            m_Company.Atomic(() =>
            {
                foreach (string sChild in m_ChildTables) m_Company.Execute("DELETE FROM " + Meta.Q("@" + sChild) + " WHERE " + Key + " = @p0", oKey);
                if (m_Company.Execute("DELETE FROM " + Meta.Q(m_Table) + " WHERE " + Key + " = @p0", oKey) == 0)
                    throw Company.NotFound();
            });
            m_Company.Done();
        }

        private void Insert(string table, Dictionary<string, object> values, ICollection<string> columns)
        {
            var cols = values.Keys.Where(k => columns.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();
            m_Company.Execute("INSERT INTO " + Meta.Q(table) + " (" + string.Join(", ", cols.Select(Meta.Q)) + ") VALUES (" + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")", cols.Select(c => values[c]).ToArray());
        }
    }

    #endregion

    #region Messages

    /// <summary>Sends internal messages: OALR (message), OAIB (recipients), ALR2 (columns) and ALR3 (column lines).</summary>
    public class MessagesService
    {
        private readonly Company m_Company;
        internal MessagesService(Company company) { m_Company = company; }

        public dynamic GetDataInterface(MessagesServiceDataInterfaces id) { return new Message(); }

        public MessageHeader SendMessage(Message pIMessage)
        {
            try { return Send(pIMessage); }
            catch (Exception ex)
            {
                m_Company.SetError((ex as COMException)?.ErrorCode ?? -1, ex.Message);
                throw ex as COMException ?? new COMException(ex.Message, -1);
            }
        }

        private MessageHeader Send(Message pIMessage)
        {
            var users = pIMessage.RecipientCollection.Items.Select(r =>
            {
                object oUser = m_Company.Scalar("SELECT USERID FROM OUSR WHERE USER_CODE = @p0", r.UserCode);
                if (oUser == null) throw new COMException("User '" + r.UserCode + "' not found", -2028);
                return new { Id = Convert.ToInt32(oUser), r };
            }).ToList();
            if (users.Count == 0) throw new COMException("The message has no recipient", -5002);
            int iCode = 0;
            m_Company.Atomic(() =>
            {
                iCode = Convert.ToInt32(m_Company.Scalar("SELECT IFNULL(MAX(Code), 0) + 1 FROM OALR"));
                m_Company.Execute("INSERT INTO OALR (Code, Subject, UserText, UserSign, Priority, MsgDate, MsgTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    iCode, pIMessage.Subject ?? "", pIMessage.Text ?? "", m_Company.UserSignature, 1, DateTime.Today, int.Parse(DateTime.Now.ToString("HHmm")));
                foreach (var u in users.GroupBy(x => x.Id).Select(g => g.First()))
                    m_Company.Execute("INSERT INTO OAIB (AlertCode, UserSign, Opened, SendIntrnl, SendEMail) VALUES (@p0, @p1, 'N', @p2, @p3)", iCode, u.Id, Meta.Yn(u.r.SendInternal), Meta.Yn(u.r.SendEmail));
                int iLocation = 0;
                foreach (var column in pIMessage.MessageDataColumns.Items)
                {
                    m_Company.Execute("INSERT INTO ALR2 (Code, Location, ColName, Link) VALUES (@p0, @p1, @p2, @p3)", iCode, iLocation, column.ColumnName ?? "", Meta.Yn(column.Link));
                    int iLine = 0;
                    foreach (var line in column.MessageDataLines.Items)
                        m_Company.Execute("INSERT INTO ALR3 (Code, Location, Line, Value, ObjType, KeyStr) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", iCode, iLocation, iLine++, line.Value ?? "", line.Object ?? "", line.ObjectKey ?? "");
                    iLocation++;
                }
            });
            m_Company.Done();
            return new MessageHeader { Code = iCode };
        }
    }

    public class MessageHeader { public int Code { get; set; } }

    public class Message
    {
        public string Subject { get; set; }
        public string Text { get; set; }
        public RecipientCollection RecipientCollection { get; } = new RecipientCollection();
        public MessageDataColumns MessageDataColumns { get; } = new MessageDataColumns();
    }

    public class RecipientCollection
    {
        internal readonly List<Recipient> Items = new List<Recipient>();
        public Recipient Item(object Index) { return Items[Convert.ToInt32(Index)]; }
        public Recipient Add() { var r = new Recipient(); Items.Add(r); return r; }
    }

    public class Recipient
    {
        public string UserCode { get; set; }
        public BoYesNoEnum SendInternal { get; set; }
        public BoYesNoEnum SendEmail { get; set; }
    }

    public class MessageDataColumns
    {
        internal readonly List<MessageDataColumn> Items = new List<MessageDataColumn>();
        public MessageDataColumn Add() { var c = new MessageDataColumn(); Items.Add(c); return c; }
    }

    public class MessageDataColumn
    {
        public string ColumnName { get; set; }
        public BoYesNoEnum Link { get; set; }
        public MessageDataLines MessageDataLines { get; } = new MessageDataLines();
    }

    public class MessageDataLines
    {
        internal readonly List<MessageDataLine> Items = new List<MessageDataLine>();
        public MessageDataLine Add() { var l = new MessageDataLine(); Items.Add(l); return l; }
    }

    public class MessageDataLine
    {
        public string Value { get; set; }
        public string Object { get; set; }
        public string ObjectKey { get; set; }
    }

    #endregion

    #region Users, permissions, languages, bridge

    /// <summary>A user of OUSR, by internal key.</summary>
    public class Users
    {
        private readonly Company m_Company;
        internal Users(Company company) { m_Company = company; }

        public string UserCode { get; private set; } = "";
        public string UserName { get; private set; } = "";
        public BoYesNoEnum Superuser { get; private set; }

        public bool GetByKey(int InternalKey)
        {
            var rows = m_Company.Rows("SELECT USER_CODE, U_NAME, SUPERUSER FROM OUSR WHERE INTERNAL_K = @p0", InternalKey);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            UserCode = (string)rows[0]["USER_CODE"];
            UserName = (string)rows[0]["U_NAME"];
            Superuser = Meta.Yn(rows[0]["SUPERUSER"]);
            return true;
        }
    }

    /// <summary>Adds a node to the user-permission tree OUPT; a node without parent is a top node (level 1).</summary>
    public class UserPermissionTree
    {
        private readonly Company m_Company;
        internal UserPermissionTree(Company company) { m_Company = company; }

        public string PermissionID { get; set; } = "";
        public string Name { get; set; } = "";
        public string ParentID { get; set; } = "";
        public BoUPTOptions Options { get; set; } = BoUPTOptions.bou_FullNone;

        public bool GetByKey(string PermissionID)
        {
            var rows = m_Company.Rows("SELECT AbsId, Name, FathId, Options FROM OUPT WHERE AbsId = @p0", PermissionID);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            this.PermissionID = (string)rows[0]["AbsId"];
            Name = Convert.ToString(rows[0]["Name"]);
            ParentID = Convert.ToString(rows[0]["FathId"]);
            Options = (BoUPTOptions)Convert.ToInt32(rows[0]["Options"]);
            return true;
        }

        public int Add()
        {
            try
            {
                if (string.IsNullOrEmpty(PermissionID) || PermissionID.Length > 20) return m_Company.SetError(-5002, "Invalid permission ID '" + PermissionID + "'");
                if (m_Company.Scalar("SELECT COUNT(*) FROM OUPT WHERE AbsId = @p0", PermissionID) is long n && n > 0)
                    return m_Company.SetError(-2035, "Permission '" + PermissionID + "' already exists");
                int iLevel = 1;
                if (!string.IsNullOrEmpty(ParentID))
                {
                    object oParent = m_Company.Scalar("SELECT Levels FROM OUPT WHERE AbsId = @p0", ParentID);
                    if (oParent == null) return m_Company.SetError(-2028, "Parent permission '" + ParentID + "' not found");
                    iLevel = Convert.ToInt32(oParent) + 1;
                }
                m_Company.Execute("INSERT INTO OUPT (AbsId, Name, FathId, Levels, Options, IsItem) VALUES (@p0, @p1, @p2, @p3, @p4, 'Y')", PermissionID, Name ?? "", ParentID ?? "", iLevel, (int)Options);
                return m_Company.Done();
            }
            catch (Exception ex) { return m_Company.Fail(ex); }
        }
    }

    public class UserLanguages
    {
        private readonly Company m_Company;
        internal UserLanguages(Company company) { m_Company = company; }

        public int LanguageCode { get; private set; }
        public string LanguageFullName { get; private set; } = "";
        public string LanguageShortName { get; private set; } = "";

        public bool GetByKey(int Code)
        {
            var rows = m_Company.Rows("SELECT LangName, ShortName FROM OLNG WHERE Code = @p0", Code);
            if (rows.Count == 0) { m_Company.SetError(-2028, "No matching records found"); return false; }
            LanguageCode = Code;
            LanguageFullName = (string)rows[0]["LangName"];
            LanguageShortName = (string)rows[0]["ShortName"];
            return true;
        }
    }

    /// <summary>The bridge object: queries that answer as recordsets.</summary>
    public class SBObob
    {
        private readonly Company m_Company;
        internal SBObob(Company company) { m_Company = company; }

        /// <summary>The user's permission on a node: 1 full, 2 read only, 3 none (superusers have full).</summary>
        public Recordset GetSystemPermission(string UserCode, string PermissionID)
        {
            var rs = new Recordset(m_Company);
            rs.Load(@"SELECT CASE WHEN U.SUPERUSER = 'Y' OR P.Permission = 'F' THEN 1 WHEN P.Permission = 'R' THEN 2 ELSE 3 END AS Permission
                      FROM OUSR U LEFT JOIN USR3 P ON P.UserLink = U.USERID AND P.PermId = @p1 WHERE U.USER_CODE = @p0", UserCode, PermissionID);
            return rs;
        }

        /// <summary>The item's price in the price list of the business partner.</summary>
        public Recordset GetItemPrice(string CardCode, string ItemCode, double Amount, DateTime Date)
        {
            var rs = new Recordset(m_Company);
            // This stub ignores Amount and Date and reads only the item's row in the partner's
            // price list, while the real GetItemPrice also takes quantity and date into account
            // when it works out the price.
            rs.Load("SELECT T1.Price, T1.Currency FROM OCRD T0 INNER JOIN ITM1 T1 ON T1.PriceList = T0.ListNum WHERE T0.CardCode = @p0 AND T1.ItemCode = @p1", CardCode, ItemCode);
            return rs;
        }
    }

    #endregion
}
