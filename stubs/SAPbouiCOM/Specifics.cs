// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): the item kinds (edit, static, button, check box, option, combo box, folder).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPbouiCOM
{
    internal static class Specifics
    {
        internal static object Create(Item item)
        {
            switch (item.Type)
            {
                case BoFormItemTypes.it_STATIC: return new StaticText(item);
                case BoFormItemTypes.it_BUTTON: return new Button(item);
                case BoFormItemTypes.it_CHECK_BOX: return new CheckBox(item, item);
                case BoFormItemTypes.it_OPTION_BUTTON: return new OptionBtn(item);
                case BoFormItemTypes.it_COMBO_BOX: return new ComboBox(item, item.ValidValues, item);
                case BoFormItemTypes.it_BUTTON_COMBO: return new ButtonCombo(item);
                case BoFormItemTypes.it_FOLDER: return new Folder();
                case BoFormItemTypes.it_MATRIX: return new Matrix(item);
                case BoFormItemTypes.it_GRID: return new Grid();
                case BoFormItemTypes.it_LINKED_BUTTON: return new LinkedButton();
                case BoFormItemTypes.it_PICTURE: return new PictureBox();
                default: return new EditText(item, item);
            }
        }
    }

    public class EditText
    {
        private readonly IValueSlot m_Slot;
        private readonly Item m_Item;

        internal EditText(IValueSlot slot, Item item) { m_Slot = slot; m_Item = item; }

        public string Value { get { return m_Slot.Get(); } set { m_Slot.Set(value); } }
        public string String { get { return m_Slot.Get(); } set { m_Slot.Set(value); } }
        public DataBind DataBind { get { return (m_Slot as Item)?.DataBind ?? (m_Slot as Cell)?.Column.DataBind; } }
        public bool Active
        {
            get { return m_Item != null && m_Item.Form.ActiveItem == m_Item.UniqueID; }
            set { if (value && m_Item != null) m_Item.Form.ActiveItem = m_Item.UniqueID; }
        }
    }

    public class StaticText
    {
        private readonly Item m_Item;
        internal StaticText(Item item) { m_Item = item; }
        public string Caption { get { return m_Item.Get(); } set { m_Item.Set(value); } }
        public int FontSize { get; set; }
    }

    public class Button
    {
        private readonly Item m_Item;
        internal Button(Item item) { m_Item = item; }
        public string Caption { get { return m_Item.Caption; } set { m_Item.Caption = value ?? ""; } }
        public string Image { get; set; } = "";
        public Item Item { get { return m_Item; } }
    }

    /// <summary>
    /// Has no members in this stub, while the client's linked button also lets code set the object
    /// it links to.
    /// </summary>
    public class LinkedButton
    {
        internal LinkedButton() { }
    }

    /// <summary>
    /// Has no members in this stub, while the client's picture box also lets code set the picture
    /// it shows.
    /// </summary>
    public class PictureBox
    {
        internal PictureBox() { }
    }

    public class CheckBox
    {
        private readonly IValueSlot m_Slot;
        private readonly Item m_Item;

        internal CheckBox(IValueSlot slot, Item item) { m_Slot = slot; m_Item = item; }

        private Column Col { get { return (m_Slot as Cell)?.Column; } }

        public string ValOn
        {
            get { return Col != null ? Col.ValOn : m_Item.ValOn; }
            set { if (Col != null) Col.ValOn = value; else m_Item.ValOn = value; }
        }

        public string ValOff
        {
            get { return Col != null ? Col.ValOff : m_Item.ValOff; }
            set { if (Col != null) Col.ValOff = value; else m_Item.ValOff = value; }
        }

        public bool Checked
        {
            get { return m_Slot.Get() == ValOn; }
            set { m_Slot.Set(value ? ValOn : ValOff); }
        }

    }

    public class OptionBtn
    {
        private readonly Item m_Item;
        internal OptionBtn(Item item) { m_Item = item; }

        public string Caption { get { return m_Item.Caption; } set { m_Item.Caption = value ?? ""; } }
        public string ValOn { get { return m_Item.ValOn; } set { m_Item.ValOn = value; } }
        public string ValOff { get { return m_Item.ValOff; } set { m_Item.ValOff = value; } }
        public DataBind DataBind { get { return m_Item.DataBind; } }
        public void GroupWith(string ItemUID) { m_Item.JoinGroup(ItemUID); }
    }

    /// <summary>
    /// Has no members in this stub, while the client's folder also has a caption and can be
    /// selected or grouped with other folders.
    /// </summary>
    public class Folder
    {
        internal Folder() { }
    }

    public class ValidValue
    {
        internal ValidValue(string value, string description) { Value = value; Description = description; }
        public string Value { get; }
        public string Description { get; }
    }

    public class ValidValues
    {
        private readonly List<ValidValue> m_Values = new List<ValidValue>();

        public int Count { get { lock (m_Values) return m_Values.Count; } }

        public ValidValue Item(object Index)
        {
            lock (m_Values)
            {
                if (Index is int i) return m_Values[i];
                ValidValue v = Find(Convert.ToString(Index), BoSearchKey.psk_ByValue);
                if (v == null) throw new ArgumentException("Valid value not found: " + Index);
                return v;
            }
        }

        public void Add(string Value, string Description)
        {
            lock (m_Values)
            {
                if (m_Values.Any(v => v.Value == Value))
                    throw new InvalidOperationException("Valid value already exists: " + Value);
                m_Values.Add(new ValidValue(Value ?? "", Description ?? ""));
            }
        }

        public void Remove(object Index, BoSearchKey SearchKey = BoSearchKey.psk_ByValue)
        {
            lock (m_Values)
            {
                ValidValue v = Index is int i && SearchKey == BoSearchKey.psk_Index ? m_Values[i] : Find(Convert.ToString(Index), SearchKey);
                if (v == null) throw new ArgumentException("Valid value not found: " + Index);
                m_Values.Remove(v);
            }
        }

        internal ValidValue Find(string key, BoSearchKey by)
        {
            lock (m_Values)
            {
                if (by == BoSearchKey.psk_Index) return m_Values[int.Parse(key)];
                if (by == BoSearchKey.psk_ByDescription) return m_Values.FirstOrDefault(v => v.Description == key);
                return m_Values.FirstOrDefault(v => v.Value == key);
            }
        }

        internal void Clear() { lock (m_Values) m_Values.Clear(); }
    }

    public class ComboBox
    {
        private readonly IValueSlot m_Slot;
        private readonly Item m_Item;

        internal ComboBox(IValueSlot slot, ValidValues values, Item item) { m_Slot = slot; ValidValues = values; m_Item = item; }

        public ValidValues ValidValues { get; }
        public BoExpandType ExpandType { get; set; } = BoExpandType.et_ValueOnly;

        public void Select(object Index, BoSearchKey SearchKey = BoSearchKey.psk_Index)
        {
            ValidValue v = Index is int i && SearchKey == BoSearchKey.psk_Index ? ValidValues.Item(i) : ValidValues.Find(Convert.ToString(Index), SearchKey);
            if (v == null)
                throw new ArgumentException("Value not found in combo box: " + Index);
            if (m_Item == null) { m_Slot.Set(v.Value); return; }
            // As in the client, selecting on a form's combo box raises the combo select event.
            ItemEvent e = m_Item.Form.NewEvent(BoEventTypes.et_COMBO_SELECT, m_Item.UniqueID);
            e.ItemChanged = true;
            m_Item.Form.Raise(e, () => m_Slot.Set(v.Value));
        }

        /// <summary>Selects one value, leaving all others unselected (a combo box holds one value anyway).</summary>
        public void SelectExclusive(object Index, BoSearchKey SearchKey = BoSearchKey.psk_Index) { Select(Index, SearchKey); }
    }

    public class ButtonCombo
    {
        private readonly Item m_Item;
        internal ButtonCombo(Item item) { m_Item = item; }
        public ValidValues ValidValues { get { return m_Item.ValidValues; } }
    }
}
