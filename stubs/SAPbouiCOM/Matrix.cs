// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): matrices (rows of cells, 1-based) and grids (views of a data table, 0-based).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPbouiCOM
{
    public class ColumnTitle
    {
        public string Caption { get; set; } = "";
        public bool Sortable { get; set; }
    }

    public class Matrix
    {
        private readonly Item m_Item;
        internal readonly List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();
        internal readonly List<int> Selection = new List<int>();

        internal Matrix(Item item)
        {
            m_Item = item;
            Columns = new Columns(this);
        }

        internal Form Form { get { return m_Item.Form; } }
        public Item Item { get { return m_Item; } }
        public Columns Columns { get; }
        public int RowCount { get { lock (Application.Sync) return Rows.Count; } }
        public int SelectionMode { get; set; }
        public int Layout { get; set; }

        /// <summary>Adds rows at a 0-based position (-1: at the end); user-data-bound columns take their source's value.</summary>
        public void AddRow(int RowCount = 1, int Position = -1)
        {
            lock (Application.Sync)
            {
                int at = Position < 0 || Position > Rows.Count ? Rows.Count : Position;
                for (int n = 0; n < RowCount; n++)
                {
                    var row = new Dictionary<string, string>();
                    foreach (Column c in Columns.All())
                        row[c.UniqueID] = c.DataBind.DataBound && string.IsNullOrEmpty(c.DataBind.TableName) ? c.DataBind.Read(-1) : "";
                    Rows.Insert(at + n, row);
                }
                Selection.Clear();
            }
        }

        public void DeleteRow(int lRow)
        {
            lock (Application.Sync)
            {
                if (lRow < 1 || lRow > Rows.Count) throw new ArgumentOutOfRangeException(nameof(lRow), "Row - Invalid row " + lRow);
                Rows.RemoveAt(lRow - 1);
                Selection.Remove(lRow);
                for (int i = 0; i < Selection.Count; i++) if (Selection[i] > lRow) Selection[i]--;
            }
        }

        public void Clear() { lock (Application.Sync) { Rows.Clear(); Selection.Clear(); } }

        /// <summary>Fills the rows from the bound database data sources or data tables.</summary>
        public void LoadFromDataSource() { LoadFromDataSourceEx(true); }

        public void LoadFromDataSourceEx(bool bIncludeVisualRows = true)
        {
            lock (Application.Sync)
            {
                List<Column> cols = Columns.All();
                Column db = cols.FirstOrDefault(c => c.DataBind.DataBound && !string.IsNullOrEmpty(c.DataBind.TableName));
                int size = db == null ? Rows.Count : db.DataBind.DataTable != null ? db.DataBind.DataTable.Rows.Count : Form.DataSources.DBDataSources.Item(db.DataBind.TableName).Size;
                Rows.Clear();
                Selection.Clear();
                for (int r = 0; r < size; r++)
                {
                    var row = new Dictionary<string, string>();
                    foreach (Column c in cols)
                        row[c.UniqueID] = c.DataBind.DataBound ? c.DataBind.Read(string.IsNullOrEmpty(c.DataBind.TableName) ? -1 : r) : "";
                    Rows.Add(row);
                }
            }
        }

        /// <summary>Writes the rows back into the bound database data sources or data tables.</summary>
        public void FlushToDataSource()
        {
            lock (Application.Sync)
            {
                foreach (var group in Columns.All().Where(c => c.DataBind.DataBound && !string.IsNullOrEmpty(c.DataBind.TableName)).GroupBy(c => c.DataBind.TableName))
                {
                    DataTable dt = group.First().DataBind.DataTable;
                    if (dt != null)
                    {
                        while (dt.Rows.Count > Rows.Count) dt.Rows.Remove(dt.Rows.Count - 1);
                        if (dt.Rows.Count < Rows.Count) dt.Rows.Add(Rows.Count - dt.Rows.Count);
                        for (int r = 0; r < Rows.Count; r++)
                            foreach (Column c in group)
                                dt.SetValue(c.DataBind.Alias, r, Rows[r][c.UniqueID]);
                        continue;
                    }
                    DBDataSource ds = Form.DataSources.DBDataSources.Item(group.Key);
                    while (ds.Size > Rows.Count) ds.RemoveRecord(ds.Size - 1);
                    while (ds.Size < Rows.Count) ds.InsertRecord(ds.Size);
                    for (int r = 0; r < Rows.Count; r++)
                        foreach (Column c in group)
                            ds.SetValue(c.DataBind.Alias, r, Rows[r][c.UniqueID]);
                }
            }
        }

        /// <summary>The next selected row after lRow (0 starts), or -1.</summary>
        public int GetNextSelectedRow(int lRow = 0, BoOrderType Order = BoOrderType.ot_RowOrder)
        {
            lock (Application.Sync)
            {
                if (Order == BoOrderType.ot_SelectionOrder)
                {
                    int at = lRow <= 0 ? 0 : Selection.IndexOf(lRow) + 1;
                    if (lRow > 0 && at == 0) return -1;
                    return at < Selection.Count ? Selection[at] : -1;
                }
                var next = Selection.Where(r => r > lRow).OrderBy(r => r).ToList();
                return next.Count > 0 ? next[0] : -1;
            }
        }

        public bool IsRowSelected(int lRow) { lock (Application.Sync) return Selection.Contains(lRow); }

        public void SelectRow(int lRow, bool Select, bool MultiSelect)
        {
            lock (Application.Sync)
            {
                if (lRow < 1 || lRow > Rows.Count) throw new ArgumentOutOfRangeException(nameof(lRow), "Row - Invalid row " + lRow);
                if (!MultiSelect) Selection.Clear();
                Selection.Remove(lRow);
                if (Select) Selection.Add(lRow);
            }
        }

        /// <summary>
        /// Has an empty body in this stub and leaves every column width as it is, while the client
        /// sizes the matrix columns to fit their content.
        /// </summary>
        public void AutoResizeColumns() { }

        internal string Get(string col, int row)
        {
            lock (Application.Sync)
            {
                if (row < 1 || row > Rows.Count) throw new ArgumentOutOfRangeException(nameof(row), "Row - Invalid row " + row);
                string v;
                return Rows[row - 1].TryGetValue(col, out v) ? v : "";
            }
        }

        internal void Set(string col, int row, string value)
        {
            lock (Application.Sync)
            {
                if (row < 1 || row > Rows.Count) throw new ArgumentOutOfRangeException(nameof(row), "Row - Invalid row " + row);
                Rows[row - 1][col] = value ?? "";
            }
        }
    }

    public class Columns
    {
        private readonly Matrix m_Matrix;
        private readonly List<Column> m_Columns = new List<Column>();

        internal Columns(Matrix matrix) { m_Matrix = matrix; }

        public int Count { get { lock (Application.Sync) return m_Columns.Count; } }

        public Column Item(object Index)
        {
            lock (Application.Sync)
            {
                if (Index is int i) return m_Columns[i];
                string uid = Convert.ToString(Index);
                Column c = m_Columns.FirstOrDefault(x => x.UniqueID == uid);
                if (c == null) throw new ArgumentException("Column - Invalid column: " + uid);
                return c;
            }
        }

        public Column Add(string UniqueID, BoFormItemTypes ColumnType)
        {
            lock (Application.Sync)
            {
                if (m_Columns.Any(x => x.UniqueID == UniqueID)) throw new InvalidOperationException("Column - Already exists: " + UniqueID);
                var c = new Column(m_Matrix, UniqueID, ColumnType);
                m_Columns.Add(c);
                foreach (var row in m_Matrix.Rows) row[UniqueID] = "";
                return c;
            }
        }

        internal List<Column> All() { lock (Application.Sync) return m_Columns.ToList(); }
    }

    public class Column
    {
        internal Column(Matrix matrix, string uid, BoFormItemTypes type)
        {
            Matrix = matrix;
            UniqueID = uid;
            Type = type;
            DataBind = new DataBind(matrix.Form);
            Cells = new Cells(this);
        }

        internal Matrix Matrix { get; }
        public string UniqueID { get; }
        public BoFormItemTypes Type { get; set; }
        public DataBind DataBind { get; }
        public Cells Cells { get; }
        public bool Editable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 40;
        public string Description { get; set; } = "";
        public bool DisplayDesc { get; set; }
        public bool AffectsFormMode { get; set; } = true;
        public string ValOn { get; set; } = "Y";
        public string ValOff { get; set; } = "N";
        public ColumnTitle TitleObject { get; } = new ColumnTitle();
        public ValidValues ValidValues { get; } = new ValidValues();
        public string Title { get { return TitleObject.Caption; } set { TitleObject.Caption = value; } }
    }

    public class Cells
    {
        private readonly Column m_Column;
        internal Cells(Column column) { m_Column = column; }
        public int Count { get { return m_Column.Matrix.RowCount; } }

        /// <summary>Rows count from 1.</summary>
        public Cell Item(object Index)
        {
            int row = Convert.ToInt32(Index);
            if (row < 1 || row > m_Column.Matrix.RowCount) throw new ArgumentOutOfRangeException(nameof(Index), "Row - Invalid row " + row);
            return new Cell(m_Column, row);
        }
    }

    public class Cell : IValueSlot
    {
        internal Cell(Column column, int row) { Column = column; Row = row; }

        internal Column Column { get; }
        internal int Row { get; }
        Form IValueSlot.Form { get { return Column.Matrix.Form; } }

        public string Get() { return Column.Matrix.Get(Column.UniqueID, Row); }
        public void Set(string value) { Column.Matrix.Set(Column.UniqueID, Row, value); }

        /// <summary>The cell's item object, by column type (EditText, ComboBox, CheckBox).</summary>
        public dynamic Specific
        {
            get
            {
                switch (Column.Type)
                {
                    case BoFormItemTypes.it_COMBO_BOX: return new ComboBox(this, Column.ValidValues, null);
                    case BoFormItemTypes.it_CHECK_BOX: return new CheckBox(this, null);
                    default: return new EditText(this, null);
                }
            }
        }

        /// <summary>A click on the cell: selects its row and raises the click event.</summary>
        public void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular)
        {
            Matrix m = Column.Matrix;
            m.Form.ActiveItem = m.Item.UniqueID;
            BoEventTypes type = ClickType == BoCellClickType.ct_Double ? BoEventTypes.et_DOUBLE_CLICK
                : ClickType == BoCellClickType.ct_Linked ? BoEventTypes.et_MATRIX_LINK_PRESSED : BoEventTypes.et_CLICK;
            m.Form.Raise(m.Form.NewEvent(type, m.Item.UniqueID, Column.UniqueID, Row), () => { if (m.SelectionMode != 0) m.SelectRow(Row, true, false); });
        }
    }

    public class Grid
    {
        private DataTable m_DataTable;
        private readonly List<GridColumn> m_Columns = new List<GridColumn>();

        internal Grid()
        {
            Columns = new GridColumns(this);
            Rows = new GridRows(this);
            CommonSetting = new CommonSetting();
        }

        public GridColumns Columns { get; }
        public GridRows Rows { get; }
        public CommonSetting CommonSetting { get; }
        public int SelectionMode { get; set; }
        public int CollapseLevel { get; set; }

        public DataTable DataTable
        {
            get { return m_DataTable; }
            set { lock (Application.Sync) { m_DataTable = value; m_Columns.Clear(); Rows.SelectedRows.Clear(); } }
        }

        /// <summary>
        /// Has an empty body in this stub and changes no column, while the client sizes the grid
        /// columns to fit their content.
        /// </summary>
        public void AutoResizeColumns() { }

        /// <summary>Grid rows and data table rows are the same here (no collapsed groups).</summary>
        public int GetDataTableRowIndex(int RowIndex) { return RowIndex; }

        /// <summary>The columns follow the data table's columns.</summary>
        internal List<GridColumn> ColumnList
        {
            get
            {
                lock (Application.Sync)
                {
                    if (m_DataTable == null) return m_Columns;
                    List<string> names = m_DataTable.Columns.Names();
                    m_Columns.RemoveAll(c => !names.Contains(c.UniqueID));
                    foreach (string n in names)
                        if (!m_Columns.Any(c => c.UniqueID == n))
                            m_Columns.Add(new EditTextColumn(this, n) { TitleObject = { Caption = n } });
                    m_Columns.Sort((a, b) => names.IndexOf(a.UniqueID).CompareTo(names.IndexOf(b.UniqueID)));
                    return m_Columns;
                }
            }
        }

        /// <summary>Changing a column's type gives it the object of the new type.</summary>
        internal void Retype(GridColumn column, BoGridColumnType type)
        {
            lock (Application.Sync)
            {
                GridColumn n;
                switch (type)
                {
                    case BoGridColumnType.gct_ComboBox: n = new ComboBoxColumn(this, column.UniqueID); break;
                    case BoGridColumnType.gct_CheckBox: n = new CheckBoxColumn(this, column.UniqueID); break;
                    default: n = new EditTextColumn(this, column.UniqueID); break;
                }
                n.CopyFrom(column);
                int i = m_Columns.IndexOf(column);
                if (i >= 0) m_Columns[i] = n;
            }
        }
    }

    public class GridColumns
    {
        private readonly Grid m_Grid;
        internal GridColumns(Grid grid) { m_Grid = grid; }

        public int Count { get { return m_Grid.ColumnList.Count; } }

        public GridColumn Item(object Index)
        {
            lock (Application.Sync)
            {
                List<GridColumn> cols = m_Grid.ColumnList;
                if (Index is int i) return cols[i];
                string uid = Convert.ToString(Index);
                GridColumn c = cols.FirstOrDefault(x => x.UniqueID == uid);
                if (c == null) throw new ArgumentException("Grid column - Invalid column: " + uid);
                return c;
            }
        }
    }

    public class GridColumn
    {
        internal readonly Grid Grid;
        private BoGridColumnType m_Type;

        internal GridColumn(Grid grid, string uid, BoGridColumnType type) { Grid = grid; UniqueID = uid; m_Type = type; }

        public string UniqueID { get; }
        public bool Editable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public ColumnTitle TitleObject { get; private set; } = new ColumnTitle();

        public BoGridColumnType Type
        {
            get { return m_Type; }
            set { if (value != m_Type) Grid.Retype(this, value); }
        }

        internal void CopyFrom(GridColumn o)
        {
            Editable = o.Editable; Visible = o.Visible; TitleObject = o.TitleObject;
        }
    }

    public class EditTextColumn : GridColumn
    {
        internal EditTextColumn(Grid grid, string uid) : base(grid, uid, BoGridColumnType.gct_EditText) { }
        public string LinkedObjectType { get; set; } = "";
    }

    public class ComboBoxColumn : GridColumn
    {
        internal ComboBoxColumn(Grid grid, string uid) : base(grid, uid, BoGridColumnType.gct_ComboBox) { }
        public ValidValues ValidValues { get; } = new ValidValues();
        public BoComboDisplayType DisplayType { get; set; }
    }

    public enum BoComboDisplayType { cdt_Value = 0, cdt_Description = 1, cdt_both = 2 }

    public class CheckBoxColumn : GridColumn
    {
        internal CheckBoxColumn(Grid grid, string uid) : base(grid, uid, BoGridColumnType.gct_CheckBox) { }
    }

    /// <summary>Per-cell settings of a grid; nothing here makes a single cell read-only, so every cell is editable.</summary>
    public class CommonSetting
    {
        internal CommonSetting() { }

        public bool GetCellEditable(int Row, int Column) { return true; }
    }

    public class GridRows
    {
        private readonly Grid m_Grid;
        internal GridRows(Grid grid) { m_Grid = grid; SelectedRows = new SelectedRows(grid); }

        public int Count { get { return m_Grid.DataTable == null ? 0 : m_Grid.DataTable.Rows.Count; } }
        public SelectedRows SelectedRows { get; }

        /// <summary>Without collapsed groups every row is a data row.</summary>
        public bool IsLeaf(int RowIndex) { return true; }
    }

    /// <summary>Selected rows of a grid (0-based), in the order selected; with single selection (SelectionMode 2) an added row replaces them.</summary>
    public class SelectedRows
    {
        private readonly Grid m_Grid;
        private readonly List<int> m_Rows = new List<int>();

        internal SelectedRows(Grid grid) { m_Grid = grid; }

        public int Count { get { lock (m_Rows) return m_Rows.Count; } }

        public int Item(object Index, BoOrderType OrderType = BoOrderType.ot_SelectionOrder)
        {
            lock (m_Rows)
            {
                int i = Convert.ToInt32(Index);
                return OrderType == BoOrderType.ot_RowOrder ? m_Rows.OrderBy(r => r).ElementAt(i) : m_Rows[i];
            }
        }

        public void Add(int RowIndex)
        {
            if (RowIndex < 0 || RowIndex >= m_Grid.Rows.Count) throw new ArgumentOutOfRangeException(nameof(RowIndex), "Row - Invalid row " + RowIndex);
            lock (m_Rows)
            {
                if (m_Grid.SelectionMode == 2) m_Rows.Clear();
                if (!m_Rows.Contains(RowIndex)) m_Rows.Add(RowIndex);
            }
        }

        public void Clear() { lock (m_Rows) m_Rows.Clear(); }
    }
}
