// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): reads forms from batch XML (Application/forms/action/form ...) and writes them back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace SAPbouiCOM
{
    internal static class FormXml
    {
        /// <summary>Runs the batch's actions; returns the UID of the last form touched.</summary>
        internal static string Load(Application app, string xml, string uid = null, string formType = null)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            string last = null;
            foreach (XmlElement action in Nodes(doc.DocumentElement, "forms", "action"))
            {
                string type = A(action, "type").ToLowerInvariant();
                foreach (XmlElement f in Children(action, "form"))
                {
                    if (type == "add")
                        last = Add(app, f, uid, formType);
                    else if (type == "update")
                        last = Update(app.Forms.Item(A(f, "uid")), f);
                    else if (type == "remove" || type == "delete")
                        app.Forms.Item(A(f, "uid")).Close();
                }
            }
            if (last == null)
                throw new ArgumentException("XML holds no form action");
            return last;
        }

        private static string Add(Application app, XmlElement f, string uid, string formType)
        {
            string id = !string.IsNullOrEmpty(uid) ? uid : A(f, "uid");
            if (string.IsNullOrEmpty(id)) id = app.NextFormUID("U_");
            string typeEx = !string.IsNullOrEmpty(formType) ? formType : First(A(f, "FormType"), A(f, "appformnumber"), id);
            var form = new Form(app, id, typeEx, A(f, "title"));
            form.Visible = A(f, "visible") != "0";
            form.Mode = (BoFormMode)Int(A(f, "mode"), (int)BoFormMode.fm_OK_MODE);
            form.PaneLevel = Int(A(f, "pane"), 1);
            form.Left = Int(A(f, "left"), 0);
            form.Top = Int(A(f, "top"), 0);
            form.Width = Int(A(f, "width"), form.Width);
            form.Height = Int(A(f, "height"), form.Height);
            form.ClientWidth = Int(A(f, "client_width"), form.Width - 10);
            form.ClientHeight = Int(A(f, "client_height"), form.Height - 30);
            form.DefButton = A(f, "default_button");
            form.AutoManaged = A(f, "AutoManaged") == "1";
            form.SupportedModes = Int(A(f, "SupportedModes"), -1);
            form.BusinessObject.Type = A(f, "ObjectType");
            Update(form, f);
            app.Forms.Register(form);
            return id;
        }

        private static string Update(Form form, XmlElement f)
        {
            if (f.HasAttribute("title")) form.Title = A(f, "title");
            XmlElement ds = Children(f, "datasources").FirstOrDefault();
            if (ds != null)
            {
                foreach (XmlElement d in Nodes(ds, "userdatasources", "action", "datasource"))
                    form.DataSources.UserDataSources.Add(A(d, "uid"), (BoDataType)Int(A(d, "type"), (int)BoDataType.dt_SHORT_TEXT), Int(A(d, "size"), 0));
                foreach (XmlElement d in Nodes(ds, "dbdatasources", "action", "datasource"))
                {
                    DBDataSource source = form.DataSources.DBDataSources.Add(A(d, "tablename"));
                    if (form.Mode == BoFormMode.fm_ADD_MODE) source.InsertRecord(0); // a form in add mode holds one empty record
                }
                foreach (XmlElement t in Nodes(ds, "DataTables", "DataTable"))
                {
                    DataTable table = form.DataSources.DataTables.Add(A(t, "Uid"));
                    foreach (XmlElement c in Nodes(t, "Columns", "Column"))
                        table.Columns.Add(A(c, "Uid"), (BoFieldsType)Int(A(c, "Type"), 1), Int(A(c, "MaxLength"), 0));
                    XmlElement q = Children(t, "Query").FirstOrDefault();
                    if (q != null && q.InnerText.Trim().Length > 0)
                        table.ExecuteQuery(q.InnerText);
                }
            }
            foreach (XmlElement c in Nodes(f, "ChooseFromListCollection", "action", "ChooseFromList"))
                form.ChooseFromLists.Add(A(c, "UniqueID"), A(c, "ObjectType"));
            var joins = new List<Action>();
            foreach (XmlElement action in Nodes(f, "items", "action"))
            {
                string type = A(action, "type").ToLowerInvariant();
                foreach (XmlElement i in Children(action, "item"))
                {
                    if (type == "add")
                        Item(form, form.Items.Add(A(i, "uid"), (BoFormItemTypes)Int(A(i, "type"), 16)), i, joins);
                    else if (type == "update")
                        Item(form, form.Items.Item(A(i, "uid")), i, joins);
                }
            }
            joins.ForEach(j => j());
            foreach (XmlElement action in Nodes(f, "Menus", "action"))
                foreach (XmlElement m in Children(action, "Menu"))
                    form.EnableMenu(A(m, "uid"), A(action, "type").ToLowerInvariant() != "disable");
            XmlElement browser = Children(f, "DataBrowser").FirstOrDefault();
            if (browser != null) form.DataBrowser.BrowseBy = A(browser, "BrowseBy");
            XmlElement settings = Children(f, "Settings").FirstOrDefault();
            if (settings != null)
            {
                form.Settings.Enabled = A(settings, "Enabled") != "0";
                form.Settings.MatrixUID = A(settings, "MatrixUID");
                form.Settings.EnableRowFormat = A(settings, "EnableRowFormat") == "1";
            }
            return form.UniqueID;
        }

        /// <summary>
        /// Only the item attributes tested below are read. Others that the client applies from form
        /// XML, such as tab_order, font_size or forecolor, are ignored by this stub.
        /// </summary>
        private static void Item(Form form, Item item, XmlElement x, List<Action> joins)
        {
            if (x.HasAttribute("left")) item.Left = Int(A(x, "left"), 0);
            if (x.HasAttribute("top")) item.Top = Int(A(x, "top"), 0);
            if (x.HasAttribute("width")) item.Width = Int(A(x, "width"), item.Width);
            if (x.HasAttribute("height")) item.Height = Int(A(x, "height"), item.Height);
            if (x.HasAttribute("visible")) item.Visible = A(x, "visible") != "0";
            if (x.HasAttribute("enabled")) item.Enabled = A(x, "enabled") != "0";
            if (x.HasAttribute("from_pane")) item.FromPane = Int(A(x, "from_pane"), 0);
            if (x.HasAttribute("to_pane")) item.ToPane = Int(A(x, "to_pane"), 0);
            if (x.HasAttribute("description")) item.Description = A(x, "description");
            if (x.HasAttribute("linkto")) item.LinkTo = A(x, "linkto");
            if (x.HasAttribute("AffectsFormMode")) item.AffectsFormMode = A(x, "AffectsFormMode") != "0";
            if (x.HasAttribute("disp_desc")) item.DisplayDesc = A(x, "disp_desc") == "1";
            XmlElement s = Children(x, "specific").FirstOrDefault();
            if (s == null)
                return;
            if (s.HasAttribute("caption")) item.Caption = A(s, "caption");
            string on = First(A(s, "ValOn"), A(s, "val_on")), off = First(A(s, "ValOff"), A(s, "val_off"));
            if (on != "") item.ValOn = on;
            if (off != "") item.ValOff = off;
            foreach (XmlElement v in Nodes(s, "ValidValues", "action", "ValidValue"))
                item.ValidValues.Add(A(v, "value"), A(v, "description"));
            Bind(item.DataBind, s);
            if (A(s, "GroupWith") != "")
                joins.Add(() => item.JoinGroup(A(s, "GroupWith")));
            if (item.Type == BoFormItemTypes.it_MATRIX)
            {
                var m = (Matrix)item.Specific;
                m.SelectionMode = Int(A(s, "SelectionMode"), 0);
                m.Layout = Int(A(s, "layout"), 0);
                foreach (XmlElement c in Nodes(s, "columns", "action", "column"))
                {
                    Column col = m.Columns.Add(A(c, "uid"), (BoFormItemTypes)Int(A(c, "type"), 16));
                    col.TitleObject.Caption = A(c, "title");
                    col.Description = A(c, "description");
                    col.Editable = A(c, "editable") != "0";
                    col.Visible = A(c, "visible") != "0";
                    col.Width = Int(A(c, "width"), col.Width);
                    col.DisplayDesc = A(c, "disp_desc") == "1";
                    if (A(c, "val_on") != "") col.ValOn = A(c, "val_on");
                    if (A(c, "val_off") != "") col.ValOff = A(c, "val_off");
                    foreach (XmlElement v in Nodes(c, "ValidValues", "action", "ValidValue"))
                        col.ValidValues.Add(A(v, "value"), A(v, "description"));
                    Bind(col.DataBind, c);
                }
            }
            else if (item.Type == BoFormItemTypes.it_GRID && A(s, "DataTable") != "")
            {
                var g = (Grid)item.Specific;
                g.SelectionMode = Int(A(s, "SelectionMode"), 0);
                g.DataTable = form.DataSources.DataTables.Item(A(s, "DataTable"));
            }
        }

        private static void Bind(DataBind bind, XmlElement owner)
        {
            XmlElement b = Children(owner, "databind").FirstOrDefault();
            if (b != null && A(b, "databound") == "1")
                bind.SetBound(true, A(b, "table"), A(b, "alias"));
        }

        /// <summary>The form in the same XML shape that LoadBatchActions reads.</summary>
        internal static string Write(Form form)
        {
            // This stub writes only four things: the form's main attributes, its user data
            // sources, each item's layout, caption and data binding, and the Settings element. The
            // client's GetAsXML also gives matrix columns, valid values, DB data sources, data
            // tables, choose-from-lists and more. So a form written here and read back through
            // Load loses those parts.
            var sb = new StringBuilder();
            lock (Application.Sync)
                using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    w.WriteStartElement("Application");
                    w.WriteStartElement("forms");
                    w.WriteStartElement("action");
                    w.WriteAttributeString("type", "add");
                    w.WriteStartElement("form");
                    Attrs(w, "uid", form.UniqueID, "FormType", form.TypeEx, "type", form.Type.ToString(), "title", form.Title,
                        "visible", form.Visible ? "1" : "0", "pane", form.PaneLevel.ToString(), "mode", ((int)form.Mode).ToString(),
                        "left", form.Left.ToString(), "top", form.Top.ToString(), "width", form.Width.ToString(), "height", form.Height.ToString(),
                        "client_width", form.ClientWidth.ToString(), "client_height", form.ClientHeight.ToString(), "ObjectType", form.BusinessObject.Type);
                    w.WriteStartElement("datasources");
                    w.WriteStartElement("userdatasources");
                    w.WriteStartElement("action");
                    w.WriteAttributeString("type", "add");
                    foreach (UserDataSource u in form.DataSources.UserDataSources.All())
                    {
                        w.WriteStartElement("datasource");
                        Attrs(w, "uid", u.UID, "type", ((int)u.DataType).ToString(), "size", u.Length.ToString());
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteStartElement("items");
                    w.WriteStartElement("action");
                    w.WriteAttributeString("type", "add");
                    foreach (Item i in form.Items.All())
                    {
                        w.WriteStartElement("item");
                        Attrs(w, "uid", i.UniqueID, "type", ((int)i.Type).ToString(), "left", i.Left.ToString(), "top", i.Top.ToString(),
                            "width", i.Width.ToString(), "height", i.Height.ToString(), "visible", i.Visible ? "1" : "0", "enabled", i.Enabled ? "1" : "0",
                            "from_pane", i.FromPane.ToString(), "to_pane", i.ToPane.ToString(), "description", i.Description, "linkto", i.LinkTo);
                        w.WriteStartElement("specific");
                        if (i.Caption != "") w.WriteAttributeString("caption", i.Caption);
                        if (i.DataBind.DataBound)
                        {
                            w.WriteStartElement("databind");
                            Attrs(w, "databound", "1", "table", i.DataBind.TableName, "alias", i.DataBind.Alias);
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteStartElement("Settings");
                    Attrs(w, "Enabled", form.Settings.Enabled ? "1" : "0", "MatrixUID", form.Settings.MatrixUID);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
            return sb.ToString();
        }

        private static void Attrs(XmlWriter w, params string[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2)
                w.WriteAttributeString(pairs[i], pairs[i + 1] ?? "");
        }

        /// <summary>Attribute by name, ignoring case.</summary>
        private static string A(XmlElement e, string name)
        {
            foreach (XmlAttribute a in e.Attributes)
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)) return a.Value;
            return "";
        }

        private static IEnumerable<XmlElement> Children(XmlElement e, string name)
        {
            return e.ChildNodes.OfType<XmlElement>().Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<XmlElement> Nodes(XmlElement e, params string[] path)
        {
            IEnumerable<XmlElement> set = new[] { e };
            foreach (string p in path)
                set = set.SelectMany(x => Children(x, p)).ToList();
            return set;
        }

        private static int Int(string s, int fallback)
        {
            int v;
            return int.TryParse(s, out v) ? v : fallback;
        }

        private static string First(params string[] values) { return values.FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? ""; }
    }
}
