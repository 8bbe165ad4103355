// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): the menu tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SAPbouiCOM
{
    public class MenuCreationParams
    {
        public BoMenuType Type { get; set; } = BoMenuType.mt_STRING;
        public string UniqueID { get; set; } = "";
        public string String { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public string Image { get; set; } = "";
        public int Position { get; set; } = -1;
    }

    public class MenuItem
    {
        private readonly Application m_App;

        internal MenuItem(Application app, MenuItem parent, string uid, string text, BoMenuType type)
        {
            m_App = app;
            Parent = parent;
            UID = uid;
            String = text;
            Type = type;
            SubMenus = new Menus(app, this);
        }

        internal MenuItem Parent { get; set; }
        public string UID { get; }
        public string String { get; set; }
        public BoMenuType Type { get; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public string Image { get; set; } = "";
        public Menus SubMenus { get; }

        public void Activate() { m_App.RunMenu(this); }
    }

    /// <summary>Entries of one menu; item look-ups by UID and Exists/RemoveEx reach the whole tree, as in the client.</summary>
    public class Menus
    {
        private readonly Application m_App;
        private readonly MenuItem m_Owner;
        private readonly List<MenuItem> m_Items = new List<MenuItem>();

        internal Menus(Application app, MenuItem owner) { m_App = app; m_Owner = owner; }

        /// <summary>
        /// Builds only a few of the client's standard menus, so that add-on code that looks them up
        /// or adds entries under them finds them; the client's menu tree holds many more entries.
        /// </summary>
        internal static Menus CreateMainMenu(Application app)
        {
            var root = new Menus(app, null);
            MenuItem modules = root.Add("43520", "Modules", BoMenuType.mt_POPUP, -1);
            MenuItem admin = modules.SubMenus.Add("3328", "Administration", BoMenuType.mt_POPUP, -1);
            admin.SubMenus.Add("43523", "Add-Ons", BoMenuType.mt_POPUP, -1);
            admin.SubMenus.Add("UOAdmin", "User Objects", BoMenuType.mt_POPUP, -1);
            modules.SubMenus.Add("11008", "Finance", BoMenuType.mt_POPUP, -1);
            modules.SubMenus.Add("47616", "User-Defined Objects", BoMenuType.mt_POPUP, -1);
            modules.SubMenus.Add("51200", "User-Defined Tables", BoMenuType.mt_POPUP, -1);
            MenuItem data = root.Add("1280", "Data", BoMenuType.mt_POPUP, -1);
            data.SubMenus.Add("1281", "Find", BoMenuType.mt_STRING, -1);
            data.SubMenus.Add("1282", "Add", BoMenuType.mt_STRING, -1);
            data.SubMenus.Add("1283", "Remove", BoMenuType.mt_STRING, -1);
            data.SubMenus.Add("1286", "Close", BoMenuType.mt_STRING, -1);
            data.SubMenus.Add("1292", "Add Row", BoMenuType.mt_STRING, -1);
            data.SubMenus.Add("1293", "Delete Row", BoMenuType.mt_STRING, -1);
            MenuItem tools = root.Add("4864", "Tools", BoMenuType.mt_POPUP, -1);
            tools.SubMenus.Add("5890", "Form Settings", BoMenuType.mt_STRING, -1);
            return root;
        }

        public int Count { get { lock (Application.Sync) return m_Items.Count; } }

        private Menus Root { get { return m_App.Menus ?? this; } }

        /// <summary>By position in this menu, or by UID anywhere in the tree.</summary>
        public MenuItem Item(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i)
                    return m_Items[i];
                string uid = Convert.ToString(Index);
                MenuItem item = m_Items.FirstOrDefault(m => m.UID == uid) ?? Root.Find(uid);
                if (item == null)
                    throw new ArgumentException("Menu item not found: " + uid);
                return item;
            }
        }

        public bool Exists(string UID) { return Root.Find(UID) != null; }

        public MenuItem AddEx(MenuCreationParams oParams)
        {
            if (string.IsNullOrEmpty(oParams.UniqueID))
                throw new ArgumentException("Menu UID missing");
            lock (Application.Sync)
            {
                if (Exists(oParams.UniqueID))
                    throw new InvalidOperationException("Menu - Already exists: " + oParams.UniqueID);
                MenuItem item = Add(oParams.UniqueID, oParams.String, oParams.Type, oParams.Position);
                item.Enabled = oParams.Enabled;
                item.Checked = oParams.Checked;
                item.Image = oParams.Image;
                return item;
            }
        }

        public MenuItem Add(string UniqueID, string String, BoMenuType Type, int Position)
        {
            lock (Application.Sync)
            {
                var item = new MenuItem(m_App, m_Owner, UniqueID, String, Type);
                if (Position < 0 || Position >= m_Items.Count)
                    m_Items.Add(item);
                else
                    m_Items.Insert(Position, item);
                return item;
            }
        }

        public void Remove(MenuItem oMenuItem) { RemoveEx(oMenuItem.UID); }

        public void RemoveEx(string UniqueID)
        {
            lock (Application.Sync)
            {
                MenuItem item = Root.Find(UniqueID);
                if (item == null)
                    throw new ArgumentException("Menu item not found: " + UniqueID);
                Menus owner = item.Parent == null ? Root : item.Parent.SubMenus;
                owner.m_Items.Remove(item);
            }
        }

        internal MenuItem Find(string uid)
        {
            lock (Application.Sync)
            {
                foreach (MenuItem m in m_Items)
                {
                    if (m.UID == uid) return m;
                    MenuItem sub = m.SubMenus.Find(uid);
                    if (sub != null) return sub;
                }
                return null;
            }
        }

        internal void Print(StringBuilder sb, int depth)
        {
            lock (Application.Sync)
                foreach (MenuItem m in m_Items)
                {
                    sb.Append(new string(' ', depth * 2)).Append(m.UID).Append("  ").Append(m.String)
                      .Append(m.Type == BoMenuType.mt_POPUP ? " >" : "").Append(m.Enabled ? "" : " (disabled)").AppendLine();
                    m.SubMenus.Print(sb, depth + 1);
                }
        }
    }
}
