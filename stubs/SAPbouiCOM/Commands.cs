// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): the text commands a person types on standard input instead of using the client's window.
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace SAPbouiCOM
{
    internal class Commands
    {
        internal const string Help =
            "menu <uid> | set <form> <item> <value> | press <form> <item> | select <form> <item> <value> | " +
            "cell <form> <item> <column> <row> <value> | click|dblclick|rclick <form> <item> [<column> <row>] | link <form> <item> <column> <row> | " +
            "key <form> <item> <column> <row> <char code> [shift|ctrl|alt] | message <code> | " +
            "drag <form> <x> <y> <x> <y> | show <form> | close <form> | forms | menus | " +
            "answer <button> | lang <language> | company | quit";

        private readonly Application m_App;
        private System.Windows.Forms.Control m_UiThread;
        private int m_Quit;

        internal Commands(Application app) { m_App = app; }

        /// <summary>
        /// Reads standard input. Answers typed before any other command are kept at once for the message boxes of the
        /// start, which come before the caller's message loop; every other line runs on the caller's (UI) thread once
        /// that loop (Application.Run) runs.
        /// </summary>
        internal void StartReader()
        {
            var loop = new ManualResetEvent(false);
            try
            {
                m_UiThread = new System.Windows.Forms.Control();
                m_UiThread.CreateControl();
                IntPtr handle = m_UiThread.Handle;
                // Only the program's own message loop (Application.Run) runs the commands, not a
                // DoEvents or a modal window of a host that runs the client inside another loop.
                var start = new System.Windows.Forms.Timer { Interval = 50 };
                start.Tick += (s, e) =>
                {
                    if (!System.Windows.Forms.Application.MessageLoop) return;
                    start.Stop();
                    loop.Set();
                };
                start.Start();
            }
            catch (Exception)
            {
                m_UiThread = null;
                loop.Set();
            }
            Reader(loop);
        }

        private void Reader(WaitHandle loop)
        {
            var t = new Thread(() =>
            {
                string line;
                bool leading = true;
                while ((line = Console.In.ReadLine()) != null && Volatile.Read(ref m_Quit) == 0)
                {
                    string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    int button;
                    if (leading && w.Length == 2 && w[0].Equals("answer", StringComparison.OrdinalIgnoreCase) && int.TryParse(w[1], out button))
                    {
                        m_App.QueueAnswer(button);
                        continue;
                    }
                    leading = false;
                    loop.WaitOne();
                    OnUi(() => Execute(line));
                }
                loop.WaitOne();
                OnUi(() => Execute("quit"));
            }) { IsBackground = true, Name = "client commands" };
            t.Start();
        }

        private void OnUi(Action a)
        {
            if (m_UiThread != null)
                m_UiThread.Invoke(a);
            else
                a();
        }

        /// <summary>Runs one command line; returns what it printed.</summary>
        internal string Execute(string line)
        {
            var previous = Host.Capture;
            Host.Capture = new StringBuilder();
            try
            {
                Run((line ?? "").Trim());
            }
            catch (Exception ex)
            {
                Host.Print("ERROR", (ex.InnerException ?? ex).Message);
            }
            string output = Host.Capture.ToString();
            Host.Capture = previous;
            previous?.Append(output);
            return output;
        }

        private void Run(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string cmd = w[0].ToLowerInvariant();
            switch (cmd)
            {
                case "menu": Need(w, 2); m_App.ActivateMenuItem(w[1]); break;
                case "set": Need(w, 3); SetItem(Form(w[1]).Items.Item(w[2]), Rest(line, 3)); break;
                case "press": Need(w, 3); Press(Form(w[1]).Items.Item(w[2])); break;
                case "select": Need(w, 4); SelectItem(Form(w[1]).Items.Item(w[2]), Rest(line, 3)); break;
                case "cell": Need(w, 5); SetCell(Form(w[1]).Items.Item(w[2]), w[3], int.Parse(w[4]), Rest(line, 5)); break;
                case "click": Need(w, 3); Click(w, BoEventTypes.et_CLICK); break;
                case "dblclick": Need(w, 3); Click(w, BoEventTypes.et_DOUBLE_CLICK); break;
                case "rclick": Need(w, 3); RightClick(w); break;
                case "link": Need(w, 5); Link(w); break;
                case "key": Need(w, 6); Key(w); break;
                case "message": Need(w, 2); Message(int.Parse(w[1])); break;
                case "drag": Need(w, 6); Drag(w); break;
                case "show": Need(w, 2); Show(Form(w[1])); break;
                case "close": Need(w, 2); Form(w[1]).Close(); break;
                case "forms":
                    foreach (Form f in m_App.Forms.All())
                        Host.Print("FORM", f.UniqueID + "  type=" + f.TypeEx + "  mode=" + f.Mode + "  title=" + f.Title + (f.Selected ? "  (active)" : ""));
                    break;
                case "menus":
                    var sb = new StringBuilder();
                    m_App.Menus.Print(sb, 0);
                    foreach (string l in sb.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                        Host.Print("MENU", l);
                    break;
                case "answer": Need(w, 2); m_App.QueueAnswer(int.Parse(w[1])); break;
                case "lang": Need(w, 2); Language(w[1]); break;
                // Only the CompanyChanged application event is raised; no company is actually
                // switched, unlike the real client, where this event follows a change of company.
                case "company": m_App.RaiseApp(BoAppEventTypes.aet_CompanyChanged); break;
                case "quit": Quit(); break;
                default: Host.Print("ERROR", "unknown command '" + w[0] + "'; commands: " + Help); break;
            }
        }

        private static void Need(string[] w, int n)
        {
            if (w.Length < n) throw new ArgumentException("too few arguments; commands: " + Help);
        }

        /// <summary>The text after the first n words (values may hold spaces).</summary>
        private static string Rest(string line, int n)
        {
            var m = System.Text.RegularExpressions.Regex.Match(line, @"^\s*(?:\S+\s+){" + n + @"}(.*)$");
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }

        private Form Form(string uid) { return m_App.Forms.Item(uid); }

        private static void Changed(Form form, bool affects)
        {
            if (affects && form.Mode == BoFormMode.fm_OK_MODE) form.Mode = BoFormMode.fm_UPDATE_MODE;
        }

        private static void SetItem(Item item, string value)
        {
            if (!item.Enabled) throw new InvalidOperationException("Item is disabled: " + item.UniqueID);
            Form form = item.Form;
            form.ActiveItem = item.UniqueID;
            item.Set(value);
            Changed(form, item.AffectsFormMode);
            ItemEvent e = form.NewEvent(BoEventTypes.et_VALIDATE, item.UniqueID);
            e.ItemChanged = true;
            if (form.Raise(e))
                form.Raise(form.NewEvent(BoEventTypes.et_LOST_FOCUS, item.UniqueID));
        }

        private static void Press(Item item)
        {
            if (!item.Enabled) throw new InvalidOperationException("Item is disabled: " + item.UniqueID);
            if (!item.Press()) Host.Print("EVENT", "press " + item.UniqueID + " vetoed");
        }

        private static void SelectItem(Item item, string value)
        {
            if (!item.Enabled) throw new InvalidOperationException("Item is disabled: " + item.UniqueID);
            ValidValue v = item.ValidValues.Find(value, BoSearchKey.psk_ByValue) ?? item.ValidValues.Find(value, BoSearchKey.psk_ByDescription);
            if (v == null) throw new ArgumentException("'" + value + "' is no valid value of " + item.UniqueID);
            Form form = item.Form;
            ItemEvent e = form.NewEvent(BoEventTypes.et_COMBO_SELECT, item.UniqueID);
            e.ItemChanged = true;
            form.Raise(e, () => { item.Set(v.Value); Changed(form, item.AffectsFormMode); });
        }

        private static void SetCell(Item item, string column, int row, string value)
        {
            Form form = item.Form;
            ItemEvent e = form.NewEvent(BoEventTypes.et_VALIDATE, item.UniqueID, column, row);
            e.ItemChanged = true;
            if (item.Type == BoFormItemTypes.it_GRID)
            {
                var g = (Grid)item.Specific;
                if (g.DataTable == null) throw new InvalidOperationException("Grid has no data table: " + item.UniqueID);
                if (!g.Columns.Item(column).Editable) throw new InvalidOperationException("Column is not editable: " + column);
                g.DataTable.SetValue(column, row, value);
                Changed(form, item.AffectsFormMode);
                form.Raise(e);
                return;
            }
            var m = (Matrix)item.Specific;
            Column col = m.Columns.Item(column);
            if (!col.Editable) throw new InvalidOperationException("Column is not editable: " + column);
            form.ActiveItem = item.UniqueID;
            if (col.Type == BoFormItemTypes.it_COMBO_BOX)
            {
                ValidValue v = col.ValidValues.Find(value, BoSearchKey.psk_ByValue) ?? col.ValidValues.Find(value, BoSearchKey.psk_ByDescription);
                if (v == null) throw new ArgumentException("'" + value + "' is no valid value of column " + column);
                e.EventType = BoEventTypes.et_COMBO_SELECT;
                form.Raise(e, () => { m.Set(column, row, v.Value); Changed(form, col.AffectsFormMode); });
                return;
            }
            if (col.Type == BoFormItemTypes.it_CHECK_BOX)
            {
                e.EventType = BoEventTypes.et_ITEM_PRESSED;
                form.Raise(e, () => { m.Set(column, row, value); Changed(form, col.AffectsFormMode); });
                return;
            }
            m.Set(column, row, value);
            Changed(form, col.AffectsFormMode);
            form.Raise(e);
        }

        private void Click(string[] w, BoEventTypes type)
        {
            Form form = Form(w[1]);
            Item item = form.Items.Item(w[2]);
            if (w.Length < 5)
            {
                if (type == BoEventTypes.et_CLICK) Press(item);
                else form.Raise(form.NewEvent(type, item.UniqueID));
                return;
            }
            int row = int.Parse(w[4]);
            form.ActiveItem = item.UniqueID;
            if (form.Raise(form.NewEvent(type, item.UniqueID, w[3], row), () =>
            {
                if (type != BoEventTypes.et_CLICK) return;
                if (item.Type == BoFormItemTypes.it_MATRIX) ((Matrix)item.Specific).SelectRow(row, true, false);
                else if (item.Type == BoFormItemTypes.it_GRID) { var g = (Grid)item.Specific; g.Rows.SelectedRows.Clear(); g.Rows.SelectedRows.Add(row); }
            }) && type == BoEventTypes.et_CLICK)
                form.Raise(form.NewEvent(BoEventTypes.et_ITEM_PRESSED, item.UniqueID, w[3], row));
        }

        /// <summary>A press on the link arrow of a matrix cell.</summary>
        private void Link(string[] w)
        {
            Form form = Form(w[1]);
            form.Raise(form.NewEvent(BoEventTypes.et_MATRIX_LINK_PRESSED, form.Items.Item(w[2]).UniqueID, w[3], int.Parse(w[4])));
        }

        private void RightClick(string[] w)
        {
            Form form = Form(w[1]);
            Item item = form.Items.Item(w[2]);
            var info = new ContextMenuInfo { FormUID = form.UniqueID, ItemUID = item.UniqueID, BeforeAction = true };
            if (w.Length >= 5) { info.ColUID = w[3]; info.Row = int.Parse(w[4]); }
            if (m_App.RaiseRightClick(info))
                m_App.RaiseRightClick(new ContextMenuInfo { FormUID = info.FormUID, ItemUID = info.ItemUID, ColUID = info.ColUID, Row = info.Row, ActionSuccess = true });
            else
                Host.Print("EVENT", "right click vetoed");
        }

        private void Key(string[] w)
        {
            Form form = Form(w[1]);
            ItemEvent e = form.NewEvent(BoEventTypes.et_KEY_DOWN, form.Items.Item(w[2]).UniqueID, w[3], int.Parse(w[4]));
            e.CharPressed = int.Parse(w[5]);
            if (w.Length > 6)
                e.Modifiers = w[6].ToLowerInvariant() == "shift" ? BoModifiersEnum.mt_SHIFT : w[6].ToLowerInvariant() == "ctrl" ? BoModifiersEnum.mt_CTRL : BoModifiersEnum.mt_ALT;
            form.Raise(e);
        }

        /// <summary>A mouse drag inside a form's window, from one screen point to another; the window comes to the front first.</summary>
        private void Drag(string[] w)
        {
            Form form = Form(w[1]);
            form.Select();
            // The window passed to Mouse.Drag is the hash code of the form's UniqueID, not a
            // window handle; a form of the real client is a window with its own handle.
            IntPtr window = new IntPtr(form.UniqueID.GetHashCode());
            Mouse.Drag(int.Parse(w[2]), int.Parse(w[3]), window, int.Parse(w[4]), int.Parse(w[5]), window);
        }

        /// <summary>Opens an internal message in the messages overview (form 198): its data columns in matrix "6", titled with their names, one row a line.</summary>
        private void Message(int code)
        {
            string[] names;
            var lines = Db.Query("SELECT T0.Code, T0.Location, T0.ColName, T1.Line, T1.Value FROM ALR2 T0 INNER JOIN ALR3 T1 ON T1.Code = T0.Code AND T1.Location = T0.Location ORDER BY T0.Location, T1.Line", out names)
                .Where(r => Convert.ToInt32(r[0]) == code).ToList();
            if (lines.Count == 0) throw new ArgumentException("Message " + code + " has no data lines");
            Form form = Form("198_1");
            Item item = form.Items.All().FirstOrDefault(i => i.UniqueID == "6") ?? form.Items.Add("6", BoFormItemTypes.it_MATRIX);
            var m = (Matrix)item.Specific;
            m.Clear();
            foreach (object[] line in lines)
            {
                string col = "c" + line[1];
                Column c = m.Columns.All().FirstOrDefault(x => x.UniqueID == col) ?? m.Columns.Add(col, BoFormItemTypes.it_LINKED_BUTTON);
                c.Title = Convert.ToString(line[2]);
                int row = Convert.ToInt32(line[3]) + 1;
                if (m.RowCount < row) m.AddRow(row - m.RowCount);
                m.Set(col, row, Convert.ToString(line[4]));
            }
            form.Select();
            Show(form);
        }

        private void Language(string code)
        {
            int n;
            BoLanguages lang;
            if (int.TryParse(code, out n)) lang = (BoLanguages)n;
            else if (!Enum.TryParse(code.StartsWith("ln_", StringComparison.OrdinalIgnoreCase) ? code : "ln_" + code, true, out lang))
                throw new ArgumentException("unknown language '" + code + "'; one of " + string.Join(", ", Enum.GetNames(typeof(BoLanguages))));
            m_App.Language = lang;
            m_App.RaiseApp(BoAppEventTypes.aet_LanguageChanged);
        }

        private void Quit()
        {
            if (Interlocked.Exchange(ref m_Quit, 1) != 0)
                return;
            m_App.RaiseApp(BoAppEventTypes.aet_ShutDown);
            if (m_UiThread != null)
                System.Windows.Forms.Application.Exit();
        }

        private static void Show(Form form)
        {
            Host.Print("FORM", form.UniqueID + "  type=" + form.TypeEx + "  mode=" + form.Mode + "  pane=" + form.PaneLevel + "  title=" + form.Title);
            foreach (UserDataSource u in form.DataSources.UserDataSources.All())
                Host.Print("  UDS", u.UID + " = " + u.Value);
            foreach (Item item in form.Items.All())
            {
                string kind = item.Type.ToString().Substring(3).ToLowerInvariant();
                if (item.Type == BoFormItemTypes.it_MATRIX)
                {
                    var m = (Matrix)item.Specific;
                    var cols = m.Columns.All();
                    Host.Print("  ITEM", item.UniqueID + " (matrix, " + m.RowCount + " rows) columns: " + string.Join(" | ", cols.Select(c => c.UniqueID + (c.TitleObject.Caption != "" ? "=" + c.TitleObject.Caption : ""))));
                    for (int r = 1; r <= m.RowCount; r++)
                        Host.Print("    ROW", r + (m.IsRowSelected(r) ? "*" : "") + ": " + string.Join(" | ", cols.Select(c => m.Get(c.UniqueID, r))));
                }
                else if (item.Type == BoFormItemTypes.it_GRID)
                {
                    DataTable t = ((Grid)item.Specific).DataTable;
                    int rows = t == null ? 0 : t.Rows.Count;
                    Host.Print("  ITEM", item.UniqueID + " (grid, " + rows + " rows) columns: " + (t == null ? "" : string.Join(" | ", t.Columns.Names())));
                    for (int r = 0; r < rows; r++)
                        Host.Print("    ROW", r + ": " + string.Join(" | ", Enumerable.Range(0, t.Columns.Count).Select(c => Values.ToText(t.GetValue(c, r)))));
                }
                else
                {
                    string value = item.Display;
                    ValidValue v = item.ValidValues.Count > 0 ? item.ValidValues.Find(value, BoSearchKey.psk_ByValue) : null;
                    Host.Print("  ITEM", item.UniqueID + " (" + kind + (item.Enabled ? "" : ", disabled") + (item.Visible ? "" : ", hidden") + ") = " + value + (v != null && v.Description != "" ? " [" + v.Description + "]" : ""));
                }
            }
        }
    }
}
