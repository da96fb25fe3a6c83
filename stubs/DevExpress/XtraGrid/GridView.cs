// Stand-in for DevExpress.XtraGrid.Views.Grid.GridView (DevExpress can't be had): a column view shown
// in a virtual-mode DataGridView that itself sorts, finds, selects and edits the bound rows.
// Row handles are the rows' places on screen (after find and sort); cells with a repository item
// are edited by an editor the item creates, laid over the cell.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// Imitates the DevExpress grid view on a WinForms DataGridView. GridView reads the bound list
    /// through ListBindingHelper and keeps the shown order as a list of list indexes, filtered by
    /// the find text and sorted by the sort columns. It gives cell texts, images and ticks on
    /// demand through CellValueNeeded, and styles each cell in CellFormatting. Changes to data,
    /// options or sorting mark that order or the columns dirty and post a single SyncDisplay
    /// through BeginInvoke, which brings the row count, focus, selection and footer in line. Edited
    /// values go back through property descriptors, or through CustomUnboundColumnData for unbound
    /// columns.
    /// </summary>
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    public enum GridMenuType { User, Summary, Column, Group, Row, AutoFilter }
    public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }

    public class GridOptionsView : ViewBaseOptions
    {
        bool autoWidth = true, even, odd, autoHeight, footer, indicator = true;
        public bool ColumnAutoWidth { get => autoWidth; set => Set(ref autoWidth, value); }
        public bool EnableAppearanceEvenRow { get => even; set => Set(ref even, value); }
        public bool EnableAppearanceOddRow { get => odd; set => Set(ref odd, value); }
        public bool RowAutoHeight { get => autoHeight; set => Set(ref autoHeight, value); }
        public bool ShowFooter { get => footer; set => Set(ref footer, value); }
        public bool ShowIndicator { get => indicator; set => Set(ref indicator, value); }
        /// <summary>
        /// ShowGroupPanel and ShowAutoFilterRow are only stored and nothing here reads them, so
        /// neither a group panel nor an auto-filter row ever appears, unlike DevExpress, which
        /// shows the group panel while ShowGroupPanel is true and an auto-filter row when
        /// ShowAutoFilterRow is set.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowAutoFilterRow { get; set; }
    }

    public class GridOptionsBehavior : ViewBaseOptions
    {
        bool editable = true, readOnly;
        public bool Editable { get => editable; set => Set(ref editable, value); }
        public bool ReadOnly { get => readOnly; set => Set(ref readOnly, value); }
    }

    public class GridOptionsSelection : ViewBaseOptions
    {
        bool multi, focusedCell = true;
        GridMultiSelectMode mode;
        public bool MultiSelect { get => multi; set => Set(ref multi, value); }
        public GridMultiSelectMode MultiSelectMode { get => mode; set => Set(ref mode, value); }
        /// <summary>
        /// EnableAppearanceFocusedCell is only stored and never read here, unlike DevExpress, which
        /// uses it to decide whether the focused cell is painted differently from the rest of its
        /// row.
        /// </summary>
        public bool EnableAppearanceFocusedCell { get => focusedCell; set => Set(ref focusedCell, value); }
    }

    /// <summary>
    /// Nothing here reads these options and no detail views are ever made, unlike DevExpress, which
    /// uses them to show master-detail views under the rows.
    /// </summary>
    public class GridOptionsDetail
    {
        public bool AllowExpandEmptyDetails { get; set; }
        public bool EnableMasterViewMode { get; set; } = true;
        public bool ShowDetailTabs { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject EvenRow { get; } = new();
        public AppearanceObject OddRow { get; } = new();
        /// <summary>
        /// Only EvenRow and OddRow are applied (in OnCellFormatting); FocusedRow, Row and
        /// HeaderPanel are never read here, unlike DevExpress, which paints the focused row, the
        /// rows and the column headers with them.
        /// </summary>
        public AppearanceObject FocusedRow { get; } = new();
        public AppearanceObject Row { get; } = new();
        public AppearanceObject HeaderPanel { get; } = new();
    }

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance) { RowHandle = rowHandle; Appearance = appearance; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }

    public class RowCellStyleEventArgs : RowStyleEventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, object? value, AppearanceObject appearance) : base(rowHandle, appearance) { Column = column; CellValue = value; }
        public GridColumn Column { get; }
        public object? CellValue { get; }
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridViewMenu? menu, GridMenuType type, Point point, GridHitInfo hitInfo) { Menu = menu; MenuType = type; Point = point; HitInfo = hitInfo; }
        public GridViewMenu? Menu { get; set; }
        public GridMenuType MenuType { get; }
        public Point Point { get; }
        public GridHitInfo HitInfo { get; }
        public bool Allow { get; set; } = true;
    }

    /// <summary>The DataGridView of a view: Enter goes to the view (and to an editor laid over a cell) instead of moving down.</summary>
    internal class GridDgv : DataGridView
    {
        internal Func<Keys, bool>? EditorKey;

        public GridDgv()
        {
            DoubleBuffered = true;
            VirtualMode = true;
            AllowUserToAddRows = AllowUserToDeleteRows = AllowUserToResizeRows = false;
            AllowUserToOrderColumns = true;
            BackgroundColor = SystemColors.Window;
            BorderStyle = BorderStyle.None;
            Dock = DockStyle.Fill;
            RowHeadersWidth = 24;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
        }

        /// <summary>Rows as tall as their wrapped texts (RowAutoHeight): Mono's DataGridView neither wraps a text
        /// cell's words nor sizes a row to them, so both are done here.</summary>
        internal bool FitRowHeights;

        const TextFormatFlags Wrapped = TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;

        internal void FitRows()
        {
            foreach (DataGridViewRow row in Rows)
            {
                var height = RowTemplate.Height;
                foreach (DataGridViewCell c in row.Cells)
                    if (c.Visible && c.InheritedStyle.WrapMode == DataGridViewTriState.True && c.FormattedValue is string { Length: > 0 } s)
                        height = Math.Max(height, TextRenderer.MeasureText(s, c.InheritedStyle.Font, new Size(c.OwningColumn.Width - 6, 0), Wrapped).Height + 6);
                row.Height = height;
            }
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (FitRowHeights && e.Column.DefaultCellStyle.WrapMode == DataGridViewTriState.True) FitRows();
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled || e.RowIndex < 0 || e.ColumnIndex < 0 || e.CellStyle.WrapMode != DataGridViewTriState.True || e.FormattedValue is not string s || Columns[e.ColumnIndex] is not DataGridViewTextBoxColumn) return;
            var selected = (e.State & DataGridViewElementStates.Selected) != 0;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            TextRenderer.DrawText(e.Graphics, s, e.CellStyle.Font, Rectangle.Inflate(e.CellBounds, -3, -3), selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, Wrapped);
            e.Handled = true;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (EditorKey?.Invoke(keyData) == true) return true;
            if ((keyData & Keys.KeyCode) == Keys.Enter)
            {
                if (IsCurrentCellInEditMode) EndEdit(); else OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>With StandardTab, Tab leaves the grid (through the form's key preview first, so a popup can take it).</summary>
        protected override bool IsInputKey(Keys keyData) => (keyData & Keys.KeyCode) == Keys.Tab && StandardTab || base.IsInputKey(keyData);

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Tab && StandardTab) { FindForm()?.SelectNextControl(this, !e.Shift, true, true, true); return true; }
            return e.KeyCode == Keys.Enter || base.ProcessDataGridViewKey(e);
        }

        // Mono's DisplayIndex setter shifts the other columns wrongly; there the indexes are set directly.
        static readonly System.Reflection.PropertyInfo? MonoDisplayIndex = typeof(DataGridViewColumn).GetProperty("DisplayIndexInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        static readonly System.Reflection.MethodInfo? MonoRegenerate = typeof(DataGridViewColumnCollection).GetMethod("RegenerateSortedList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>Puts the columns in this display order.</summary>
        internal void SetColumnOrder(IList<DataGridViewColumn> order)
        {
            if (MonoDisplayIndex == null || MonoRegenerate == null) { for (var i = 0; i < order.Count; i++) order[i].DisplayIndex = i; return; }
            if (order.Select((c, i) => c.DisplayIndex == i).All(x => x)) return;
            for (var i = 0; i < order.Count; i++) MonoDisplayIndex.SetValue(order[i], i);
            MonoRegenerate.Invoke(Columns, null);
            PerformLayout();
            Invalidate();
        }
    }

    internal sealed class RefComparer : IEqualityComparer<object>
    {
        public static readonly RefComparer Instance = new();
        public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }

    /// <summary>The table view: rows of the bound list with sort, find, check-box selection, editors and styling events.</summary>
    public class GridView : ColumnView
    {
        const int Invalid = GridControl.InvalidRowHandle;
        GridDgv? grid;
        Panel? findPanel;
        TextBox? findBox;
        Label? footer;
        readonly System.Windows.Forms.Timer findTimer = new() { Interval = 300 };
        DataGridViewCheckBoxColumn? selectColumn;
        readonly Dictionary<GridColumn, DataGridViewColumn> cells = new();
        IList? list;
        IBindingList? bindingList;
        PropertyDescriptorCollection? props;
        readonly Dictionary<string, PropertyDescriptor?> propCache = new();
        List<int> rows = new();
        bool rowsDirty, columnsDirty, syncPosted, findShown, settingFind, focusFirst;
        int inner, rowHeight;
        readonly Dictionary<(int, GridColumn), object?> unbound = new();
        readonly Dictionary<(int, GridColumn), RepositoryItem?> cellEditors = new();
        readonly HashSet<object> selected = new(RefComparer.Instance);
        int focused = Invalid;
        object? focusedRow;
        string findText = "";
        BaseEdit? editor;
        int editorRow;
        GridColumn? editorColumn;

        public GridView()
        {
            OptionsView.Changed = OptionsBehavior.Changed = OptionsSelection.Changed = OptionsFind.Changed = OnColumnsLayoutChanged;
            findTimer.Tick += (_, _) => { findTimer.Stop(); ApplyFindFilter(findBox?.Text ?? ""); };
        }

        public GridOptionsView OptionsView { get; } = new();
        public GridOptionsBehavior OptionsBehavior { get; } = new();
        public GridOptionsSelection OptionsSelection { get; } = new();
        public ColumnViewOptionsFind OptionsFind { get; } = new();
        public GridOptionsDetail OptionsDetail { get; } = new();
        public GridViewAppearances Appearance { get; } = new();
        public List<GridFormatRule> FormatRules { get; } = new();
        /// <summary>
        /// FocusRectStyle and HorzScrollVisibility are only stored; here the scroll bars follow
        /// ColumnAutoWidth in UpdateColumns, unlike DevExpress, where these properties set how the
        /// focus rectangle is drawn and when the horizontal scroll bar shows.
        /// </summary>
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;
        public ScrollVisibility HorzScrollVisibility { get; set; }
        public int RowHeight { get => rowHeight; set { rowHeight = value; if (grid != null && grid.RowCount > 0) { grid.RowCount = 0; PostSync(); } } }
        public BaseEdit? ActiveEditor => editor;

        public event EventHandler<CustomColumnDataEventArgs>? CustomUnboundColumnData;
        public event EventHandler<CustomColumnDisplayTextEventArgs>? CustomColumnDisplayText;
        public event EventHandler<CustomRowCellEditEventArgs>? CustomRowCellEdit;
        public event EventHandler<CellValueChangedEventArgs>? CellValueChanged;
        public event EventHandler<FocusedRowChangedEventArgs>? FocusedRowChanged;
        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
        public event EventHandler<RowStyleEventArgs>? RowStyle;
        public event EventHandler<RowCellStyleEventArgs>? RowCellStyle;
        public event EventHandler<PopupMenuShowingEventArgs>? PopupMenuShowing;
        public event EventHandler? DoubleClick;
        public event KeyEventHandler? KeyDown;
        public event MouseEventHandler? MouseUp;
        internal event EventHandler<int>? RowClick;

        #region data
        internal override void OnDataSourceChanged()
        {
            if (bindingList != null) bindingList.ListChanged -= OnListChanged;
            var ds = DataSource;
            list = ds == null ? null : ListBindingHelper.GetList(ds) as IList;
            bindingList = list as IBindingList;
            if (bindingList != null) bindingList.ListChanged += OnListChanged;
            props = ds == null ? null : ListBindingHelper.GetListItemProperties(ds);
            propCache.Clear();
            if (list != null && Columns.Count == 0) PopulateColumns();
            InvalidateData();
        }

        void OnListChanged(object? sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0 && !rowsDirty) { RefreshListRow(e.NewIndex); return; }
            if (e.ListChangedType is ListChangedType.PropertyDescriptorAdded or ListChangedType.PropertyDescriptorChanged or ListChangedType.PropertyDescriptorDeleted)
            {
                props = DataSource == null ? null : ListBindingHelper.GetListItemProperties(DataSource);
                propCache.Clear();
            }
            InvalidateData();
        }

        void InvalidateData()
        {
            unbound.Clear();
            cellEditors.Clear();
            rowsDirty = true;
            PostSync();
        }

        PropertyDescriptor? Prop(string name)
        {
            if (propCache.TryGetValue(name, out var p)) return p;
            var p2 = props?.Find(name, false);
            if (p2 == null && list is { Count: > 0 } && list[0] is { } row) p2 = TypeDescriptor.GetProperties(row).Find(name, false);
            else if (p2 == null) return null;
            return propCache[name] = p2;
        }

        List<int> Rows { get { if (rowsDirty) BuildRows(); return rows; } }

        /// <summary>Finds and sorts the list's rows into the order shown.</summary>
        void BuildRows()
        {
            rowsDirty = false;
            IEnumerable<int> q = Enumerable.Range(0, list?.Count ?? 0);
            var terms = findText.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (terms.Length > 0)
            {
                var cols = VisibleColumns.ToList();
                q = q.Where(i => terms.All(t => cols.Any(c => CellText(i, c, -1).IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0)));
            }
            var r = q.ToList();
            var sorts = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToList();
            if (sorts.Count > 0)
                r.Sort((a, b) =>
                {
                    foreach (var c in sorts)
                    {
                        var x = Compare(GetListValue(a, c), GetListValue(b, c));
                        if (x != 0) return c.SortOrder == ColumnSortOrder.Descending ? -x : x;
                    }
                    return a.CompareTo(b);
                });
            rows = r;
            if (selected.Count > 0 && list != null) selected.IntersectWith(list.Cast<object>());
            var h = focusedRow == null || list == null ? -1 : rows.IndexOf(list.IndexOf(focusedRow));
            if (h < 0) h = rows.Count == 0 ? Invalid : focusFirst ? 0 : Math.Min(Math.Max(focused, 0), rows.Count - 1);
            focusFirst = false;
            SetFocused(h, false);
            PostSync();
        }

        static int Compare(object? a, object? b)
        {
            if (a == null || a is DBNull) return b == null || b is DBNull ? 0 : -1;
            if (b == null || b is DBNull) return 1;
            if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b);
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }

        object? GetListValue(int li, GridColumn c)
        {
            if (list == null || li < 0 || li >= list.Count) return null;
            var row = list[li];
            if (c.IsUnbound)
            {
                if (unbound.TryGetValue((li, c), out var v)) return v;
                var e = new CustomColumnDataEventArgs(c, li, row, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                // DevExpress asks again each time it shows a cell; a value is kept here once given, an empty one
                // is asked for again (handlers that fetch asynchronously give it later).
                if (e.Value != null) unbound[(li, c)] = e.Value;
                return e.Value;
            }
            try { return Prop(c.FieldName)?.GetValue(row); } catch (Exception) { return null; }
        }

        static bool IsTrue(object? v) => v is true || v is string s && bool.TryParse(s, out var b) && b;

        /// <summary>The text of a cell: the repository item's, else the field's [DisplayFormat], then CustomColumnDisplayText.</summary>
        string CellText(int li, GridColumn c, int h)
        {
            var v = GetListValue(li, c);
            var item = h >= 0 ? GetCellEditor(h, c) : c.ColumnEdit;
            var text = item switch
            {
                null or RepositoryItemMemoEdit => DataAnnotations.Format(v, c.Format),
                RepositoryItemCheckEdit => IsTrue(v) ? "☑" : "☐",
                _ when item.GetType() == typeof(RepositoryItemTextEdit) => DataAnnotations.Format(v, c.Format),
                _ => item.GetDisplayText(v)
            };
            if (CustomColumnDisplayText == null) return text;
            var e = new CustomColumnDisplayTextEventArgs(c, li, v, text);
            CustomColumnDisplayText(this, e);
            return e.DisplayText ?? "";
        }

        RepositoryItem? GetCellEditor(int h, GridColumn c)
        {
            if (CustomRowCellEdit == null || h < 0 || h >= Rows.Count) return c.ColumnEdit;
            var key = (rows[h], c);
            if (cellEditors.TryGetValue(key, out var item)) return item;
            var e = new CustomRowCellEditEventArgs(h, c, c.ColumnEdit);
            try { CustomRowCellEdit(this, e); } catch (Exception) { }
            return cellEditors[key] = e.RepositoryItem;
        }

        static object? ConvertTo(object? value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value)) return value;
            if (value is string s) value = s.Trim() == "" ? null : TypeDescriptor.GetConverter(t).ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, s);
            if (value == null || value is DBNull) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            return t.IsInstanceOfType(value) ? value : t.IsEnum ? Enum.ToObject(t, value) : Convert.ChangeType(value, t);
        }

        void RefreshListRow(int li)
        {
            foreach (var k in unbound.Keys.Where(k => k.Item1 == li).ToList()) unbound.Remove(k);
            foreach (var k in cellEditors.Keys.Where(k => k.Item1 == li).ToList()) cellEditors.Remove(k);
            var h = rows.IndexOf(li);
            if (h >= 0 && grid != null && h < grid.RowCount) grid.InvalidateRow(h);
            UpdateFooter();
        }
        #endregion

        #region rows and cells
        public int RowCount => Rows.Count;
        public int DataRowCount => Rows.Count;
        public object? GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? list![rows[rowHandle]] : null;
        public object? GetFocusedRow() => GetRow(FocusedRowHandle);
        public int GetRowHandle(int listSourceIndex) { var h = Rows.IndexOf(listSourceIndex); return h < 0 ? Invalid : h; }
        public int GetDataSourceRowIndex(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? rows[rowHandle] : -1;
        public int GetVisibleIndex(int rowHandle) => rowHandle;
        public int GetVisibleRowHandle(int visibleIndex) => visibleIndex;
        /// <summary>
        /// Always false because no rows are grouped here, unlike DevExpress, where group rows have
        /// negative handles and this returns true for them.
        /// </summary>
        public bool IsGroupRow(int rowHandle) => false;
        public bool IsDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count;
        public bool IsValidRowHandle(int rowHandle) => IsDataRow(rowHandle);

        public object? GetRowCellValue(int rowHandle, GridColumn column) => IsDataRow(rowHandle) ? GetListValue(rows[rowHandle], column) : null;
        public object? GetRowCellValue(int rowHandle, string fieldName)
        {
            if (Columns.ColumnByFieldName(fieldName) is { } c) return GetRowCellValue(rowHandle, c);
            return GetRow(rowHandle) is { } row && Prop(fieldName) is { } p ? p.GetValue(row) : null;
        }
        public object? GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) => IsDataRow(rowHandle) ? CellText(rows[rowHandle], column, rowHandle) : "";

        public void SetRowCellValue(int rowHandle, string fieldName, object? value)
        {
            if (Columns.ColumnByFieldName(fieldName) is { } c) SetRowCellValue(rowHandle, c, value);
        }

        /// <summary>Writes the value into the row (or gives it to CustomUnboundColumnData) and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object? value)
        {
            if (!IsDataRow(rowHandle)) return;
            var li = rows[rowHandle];
            var row = list![li];
            if (column.IsUnbound) CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, li, row, value, false));
            else if (Prop(column.FieldName) is { IsReadOnly: false } p) p.SetValue(row, ConvertTo(value, p.PropertyType));
            else return;
            RefreshListRow(li);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
        }

        /// <summary>The handle of the first shown row whose field equals the value, or InvalidRowHandle.</summary>
        public int LocateByValue(string fieldName, object? value)
        {
            var r = Rows;
            for (var h = 0; h < r.Count; h++)
            {
                var v = GetRowCellValue(h, fieldName);
                if (Equals(v, value) || v is IConvertible && value is IConvertible && v is not string && value is not string && SafeEquals(v, value)) return h;
            }
            return Invalid;
        }
        static bool SafeEquals(object a, object b) { try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); } catch (Exception) { return false; } }

        public int FocusedRowHandle
        {
            get { _ = Rows; return focused; }
            set { if (IsDataRow(value)) SetFocused(value, true); }
        }

        void SetFocused(int h, bool push)
        {
            var prev = focused;
            var prevRow = focusedRow;
            focused = h;
            focusedRow = h >= 0 && h < rows.Count ? list![rows[h]] : null;
            if (push) PushFocus();
            if (h >= 0 && DataSource is BindingSource bs && rows[h] < bs.Count && bs.Position != rows[h]) bs.Position = rows[h];
            if (prev != h || !ReferenceEquals(prevRow, focusedRow)) FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, h));
        }

        public void MoveFirst() { if (Rows.Count > 0) FocusedRowHandle = 0; }
        public void MoveLast() { if (Rows.Count > 0) FocusedRowHandle = rows.Count - 1; }
        public void MoveNext() => FocusedRowHandle = FocusedRowHandle + 1;
        public void MovePrev() => FocusedRowHandle = FocusedRowHandle - 1;

        public override void RefreshData()
        {
            unbound.Clear();
            cellEditors.Clear();
            rowsDirty = true;
            SyncDisplay();
        }

        public void RefreshRow(int rowHandle) { if (IsDataRow(rowHandle)) RefreshListRow(rows[rowHandle]); }
        public override void LayoutChanged() { OnColumnsLayoutChanged(); grid?.Invalidate(); }
        #endregion

        #region selection
        public int[] GetSelectedRows()
        {
            var r = Rows;
            if (!OptionsSelection.MultiSelect) return focused >= 0 ? new[] { focused } : new int[0];
            var res = new List<int>();
            if (selected.Count > 0)
                for (var h = 0; h < r.Count; h++) if (selected.Contains(list![r[h]])) res.Add(h);
            return res.ToArray();
        }

        public int SelectedRowsCount => GetSelectedRows().Length;
        public bool IsRowSelected(int rowHandle) => GetRow(rowHandle) is { } o && selected.Contains(o);
        public void SelectRow(int rowHandle) { if (GetRow(rowHandle) is { } o && selected.Add(o)) SelectionUpdated(false); }
        public void UnselectRow(int rowHandle) { if (GetRow(rowHandle) is { } o && selected.Remove(o)) SelectionUpdated(false); }
        public void SelectAll() { foreach (var li in Rows) selected.Add(list![li]); SelectionUpdated(false); }
        public void ClearSelection() { selected.Clear(); SelectionUpdated(false); }

        void SelectionUpdated(bool fromGrid)
        {
            if (!fromGrid && grid != null && grid.MultiSelect)
            {
                inner++;
                try { grid.ClearSelection(); foreach (var h in GetSelectedRows()) if (h < grid.RowCount) grid.Rows[h].Selected = true; }
                finally { inner--; }
            }
            grid?.Invalidate();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }
        #endregion

        #region find panel, loading panel, footer
        public void ShowFindPanel() { findShown = true; UpdateColumns(); }
        public void HideFindPanel() { findShown = false; UpdateColumns(); }
        public string FindFilterText { get => findText; set => ApplyFindFilter(value); }
        public void ClearFindFilter() => ApplyFindFilter("");

        public void ApplyFindFilter(string text)
        {
            findText = text ?? "";
            if (findBox != null && findBox.Text != findText) { settingFind = true; findBox.Text = findText; settingFind = false; }
            rowsDirty = focusFirst = true;
            PostSync();
        }

        public void ShowLoadingPanel() { if (GridControl != null) LoadingPanel.Show(GridControl, true); }
        public void HideLoadingPanel() { if (GridControl != null) LoadingPanel.Show(GridControl, false); }

        void UpdateFooter()
        {
            if (footer == null || footer.IsDisposed) return;
            var parts = new List<string>();
            if (OptionsView.ShowFooter)
                foreach (var c in VisibleColumns)
                    foreach (var s in c.Summary)
                    {
                        var col = Columns.ColumnByFieldName(s.FieldName) ?? c;
                        var values = Rows.Select(li => GetListValue(li, col)).Where(v => v is IConvertible && v is not string).Select(v => Convert.ToDecimal(v)).ToList();
                        object total = s.SummaryType switch
                        {
                            SummaryItemType.Count => Rows.Count,
                            SummaryItemType.Min => values.Count > 0 ? values.Min() : 0m,
                            SummaryItemType.Max => values.Count > 0 ? values.Max() : 0m,
                            SummaryItemType.Average => values.Count > 0 ? values.Average() : 0m,
                            _ => values.Sum()
                        };
                        parts.Add(string.Format(string.IsNullOrEmpty(s.DisplayFormat) ? "{0}" : s.DisplayFormat, total));
                    }
            footer.Text = string.Join("    ", parts);
            footer.Visible = parts.Count > 0;
        }
        #endregion

        #region the DataGridView
        internal GridDgv Grid => EnsureGrid();

        protected override void OnGridControlChanged(GridControl? old)
        {
            CloseEditor(false);
            if (old != null && grid != null && grid.Parent == old) { old.Controls.Remove(grid); old.Controls.Remove(findPanel); old.Controls.Remove(footer); }
            if (GridControl == null) return;
            EnsureGrid();
            GridControl.Controls.Add(grid);
            GridControl.Controls.Add(findPanel);
            GridControl.Controls.Add(footer);
            grid!.AllowDrop = GridControl.AllowDrop;
            OnDataSourceChanged();
        }

        GridDgv EnsureGrid()
        {
            if (grid is { IsDisposed: false }) return grid;
            var g = grid = new GridDgv();
            cells.Clear();
            selectColumn = null;
            findBox = new TextBox { Dock = DockStyle.Fill };
            var clear = new Button { Text = "Очистить", Dock = DockStyle.Right, Width = 80 };
            findPanel = new Panel { Dock = DockStyle.Top, Height = 30, Padding = new Padding(4), Visible = false };
            findPanel.Controls.Add(findBox);
            findPanel.Controls.Add(clear);
            findBox.TextChanged += (_, _) => { if (!settingFind) { findTimer.Stop(); findTimer.Start(); } };
            findBox.KeyDown += (_, e) => { if (e.KeyCode == Keys.Down && Rows.Count > 0) { g.Focus(); e.Handled = true; } };
            clear.Click += (_, _) => findBox.Text = "";
            footer = new Label { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft, BorderStyle = BorderStyle.FixedSingle, Visible = false };

            g.EditorKey = EditorKey;
            g.HandleCreated += (_, _) => SyncDisplay();
            g.CellValueNeeded += OnCellValueNeeded;
            g.CellValuePushed += OnCellValuePushed;
            g.CellFormatting += OnCellFormatting;
            g.CellBeginEdit += OnCellBeginEdit;
            g.DataError += (_, e) => e.ThrowException = false;
            g.CellClick += (_, e) =>
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0 || g.Columns[e.ColumnIndex] == selectColumn) return;
                RowClick?.Invoke(this, e.RowIndex);
                if (g.Columns[e.ColumnIndex] is not DataGridViewCheckBoxColumn && !g.Columns[e.ColumnIndex].ReadOnly) g.BeginEdit(true);
            };
            // The tick column is read-only to the DataGridView (Mono keeps a ticked cell's value in its edit state
            // until the cell is left): a click on a tick selects or unselects the row.
            g.CellContentClick += (_, e) => { if (g.Columns[e.ColumnIndex] == selectColumn) { if (IsRowSelected(e.RowIndex)) UnselectRow(e.RowIndex); else SelectRow(e.RowIndex); } };
            g.CurrentCellDirtyStateChanged += (_, _) => { if (g.IsCurrentCellDirty && g.CurrentCell is DataGridViewCheckBoxCell) g.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            g.CurrentCellChanged += (_, _) =>
            {
                if (inner > 0) return;
                CloseEditor(true);
                var h = g.CurrentCell?.RowIndex ?? -1;
                if (h >= 0 && h < Rows.Count && h != focused) SetFocused(h, false);
            };
            g.SelectionChanged += (_, _) =>
            {
                if (inner > 0 || !g.MultiSelect) return;
                selected.Clear();
                foreach (DataGridViewRow r in g.SelectedRows) if (GetRow(r.Index) is { } o) selected.Add(o);
                SelectionUpdated(true);
            };
            g.ColumnHeaderMouseClick += OnHeaderClick;
            g.ColumnWidthChanged += (_, e) => { if (inner == 0 && e.Column.Tag is GridColumn c) c.SetWidth(e.Column.Width); CloseEditor(true); };
            g.ColumnDisplayIndexChanged += (_, _) =>
            {
                if (inner > 0) return;
                var order = cells.Where(kv => kv.Value.Visible).OrderBy(kv => kv.Value.DisplayIndex).Select(kv => kv.Key).ToList();
                VisibleColumns.Clear();
                VisibleColumns.AddRange(order);
            };
            g.Scroll += (_, _) => CloseEditor(true);
            g.KeyDown += (_, e) => KeyDown?.Invoke(this, e);
            g.MouseDown += (_, e) => { if (e.Button == MouseButtons.Right && g.HitTest(e.X, e.Y).RowIndex is var r && r >= 0) FocusedRowHandle = r; };
            g.MouseUp += (_, e) =>
            {
                var p = ToControl(e.Location);
                MouseUp?.Invoke(this, new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
                if (e.Button == MouseButtons.Right) ShowMenu(p);
            };
            g.MouseDoubleClick += (_, e) => { var p = ToControl(e.Location); DoubleClick?.Invoke(this, new DXMouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta)); };
            g.MouseMove += (_, e) => GridControl?.RaiseMouse(new MouseEventArgs(e.Button, e.Clicks, ToControl(e.Location).X, ToControl(e.Location).Y, e.Delta));
            g.MouseLeave += (_, _) => GridControl?.RaiseMouse(null);
            g.DragEnter += (_, e) => GridControl?.RaiseDrag(e, 0);
            g.DragOver += (_, e) => GridControl?.RaiseDrag(e, 1);
            g.DragDrop += (_, e) => GridControl?.RaiseDrag(e, 2);
            UpdateColumns();
            return g;
        }

        Point ToControl(Point p) => grid == null ? p : new Point(p.X + grid.Left, p.Y + grid.Top);

        void PostSync()
        {
            if (grid is not { IsHandleCreated: true, IsDisposed: false } || syncPosted) return;
            syncPosted = true;
            grid.BeginInvoke(new Action(SyncDisplay));
        }

        /// <summary>Brings the DataGridView in line with the rows: count, focus, repaint, footer.</summary>
        void SyncDisplay()
        {
            syncPosted = false;
            if (grid == null || grid.IsDisposed) return;
            var r = Rows;
            if (columnsDirty) UpdateColumns();
            if (grid.ColumnCount == 0) return;
            inner++;
            try
            {
                if (grid.RowCount != r.Count)
                {
                    CloseEditor(true);
                    grid.RowTemplate.Height = rowHeight > 0 ? rowHeight : 22;
                    grid.RowCount = r.Count;
                }
                PushFocus();
                if (grid.MultiSelect) { grid.ClearSelection(); foreach (var h in GetSelectedRows()) grid.Rows[h].Selected = true; }
                grid.Invalidate();
                if (grid.FitRowHeights) grid.FitRows();
            }
            finally { inner--; }
            UpdateFooter();
        }

        void PushFocus()
        {
            if (grid == null || focused < 0 || focused >= grid.RowCount) return;
            if (grid.CurrentCell?.RowIndex == focused) return;
            var col = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible && c != selectColumn).OrderBy(c => c.DisplayIndex).FirstOrDefault();
            if (col == null) return;
            inner++;
            try { grid.CurrentCell = grid[col.Index, focused]; } catch (Exception) { } finally { inner--; }
        }

        protected override void OnColumnsLayoutChanged()
        {
            cellEditors.Clear();
            if (updateCount > 0) columnsDirty = true; else UpdateColumns();
        }

        internal override void OnColumnChanged(GridColumn column)
        {
            foreach (var k in unbound.Keys.Where(k => k.Item2 == column).ToList()) unbound.Remove(k);
            OnColumnsLayoutChanged();
            grid?.Invalidate();
        }

        internal override void OnSortChanged(GridColumn column)
        {
            if (column.SortOrder != ColumnSortOrder.None && column.SortIndex < 0) column.SetSort(column.SortOrder, Columns.Max(c => c.SortIndex) + 1);
            rowsDirty = true;
            OnColumnsLayoutChanged();
            PostSync();
        }

        bool CanEditColumn(GridColumn c) => OptionsBehavior.Editable && !OptionsBehavior.ReadOnly && c.OptionsColumn.AllowEdit && !c.OptionsColumn.ReadOnly
                                            && (c.IsUnbound || Prop(c.FieldName) is { IsReadOnly: false });

        int CellKind(GridColumn c)
        {
            if (c.ColumnEdit is RepositoryItemPictureEdit) return 2;
            if (c.ColumnEdit is RepositoryItemCheckEdit) return 1;
            if (c.ColumnEdit != null) return 0;
            var t = c.IsUnbound ? c.UnboundType == UnboundColumnType.Boolean ? typeof(bool) : null : Prop(c.FieldName)?.PropertyType;
            t = t == null ? null : Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(bool) ? 1 : t != null && (typeof(Image).IsAssignableFrom(t) || t == typeof(byte[])) ? 2 : 0;
        }

        /// <summary>The columns that are shown, in their order (a banded view shows only the columns of its bands).</summary>
        protected virtual IEnumerable<GridColumn> ShownColumns => VisibleColumns;

        /// <summary>Makes one DataGridView column per grid column and applies visibility, order, width and the view's options.</summary>
        void UpdateColumns()
        {
            columnsDirty = false;
            if (findPanel != null) findPanel.Visible = findShown || OptionsFind.AlwaysVisible;
            if (grid == null || grid.IsDisposed) return;
            inner++;
            try
            {
                var check = OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect;
                if (check && selectColumn == null)
                {
                    selectColumn = new DataGridViewCheckBoxColumn { Width = 28, AutoSizeMode = DataGridViewAutoSizeColumnMode.None, Resizable = DataGridViewTriState.False, SortMode = DataGridViewColumnSortMode.NotSortable, HeaderText = "✓", ReadOnly = true };
                    grid.Columns.Insert(0, selectColumn);
                }
                else if (!check && selectColumn != null) { grid.Columns.Remove(selectColumn); selectColumn = null; }
                foreach (var kv in cells.Where(kv => kv.Key.View != this).ToList()) { grid.Columns.Remove(kv.Value); cells.Remove(kv.Key); }
                var auto = OptionsView.ColumnAutoWidth;
                var shown = ShownColumns.ToList();
                foreach (var c in Columns)
                {
                    var kind = CellKind(c);
                    cells.TryGetValue(c, out var dc);
                    if (dc == null || (dc is DataGridViewCheckBoxColumn ? 1 : dc is DataGridViewImageColumn ? 2 : 0) != kind)
                    {
                        if (dc != null) grid.Columns.Remove(dc);
                        dc = kind == 1 ? new DataGridViewCheckBoxColumn() : kind == 2 ? new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom, DefaultCellStyle = { NullValue = null } } : new DataGridViewTextBoxColumn();
                        dc.Tag = c;
                        dc.SortMode = DataGridViewColumnSortMode.Programmatic;
                        grid.Columns.Add(dc);
                        cells[c] = dc;
                    }
                    dc.HeaderText = c.Caption;
                    dc.ReadOnly = !CanEditColumn(c);
                    dc.Visible = shown.Contains(c);
                    var fixedWidth = c.OptionsColumn.FixedWidth || c.MaxWidth > 0;
                    dc.AutoSizeMode = auto && !fixedWidth ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
                    dc.FillWeight = Math.Max(1, Math.Min(c.Width, 1000));
                    if (!auto || fixedWidth) dc.Width = Math.Max(dc.MinimumWidth, c.MaxWidth > 0 ? Math.Min(c.Width, c.MaxWidth) : c.Width);
                    var wrap = c.ColumnEdit is RepositoryItemMemoEdit || c.AppearanceCell.TextOptions.WordWrap == WordWrap.Wrap;
                    dc.DefaultCellStyle.WrapMode = wrap ? DataGridViewTriState.True : DataGridViewTriState.False;
                    c.AppearanceCell.ApplyTo(dc.DefaultCellStyle);
                    dc.HeaderCell.SortGlyphDirection = c.SortOrder switch { ColumnSortOrder.Ascending => SortOrder.Ascending, ColumnSortOrder.Descending => SortOrder.Descending, _ => SortOrder.None };
                }
                var order = new List<DataGridViewColumn>();
                if (selectColumn != null) order.Add(selectColumn);
                order.AddRange(shown.Concat(Columns.Where(c => !shown.Contains(c))).Select(c => cells[c]));
                grid.SetColumnOrder(order);
                grid.AutoSizeColumnsMode = auto ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
                grid.ScrollBars = auto ? ScrollBars.Vertical : ScrollBars.Both;
                grid.FitRowHeights = OptionsView.RowAutoHeight;
                grid.RowHeadersVisible = OptionsView.ShowIndicator;
                var multi = OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode != GridMultiSelectMode.CheckBoxRowSelect;
                var editable = OptionsBehavior.Editable && !OptionsBehavior.ReadOnly;
                grid.SelectionMode = editable ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
                grid.StandardTab = !editable;
                grid.MultiSelect = multi;
            }
            finally { inner--; }
            UpdateFooter();
            PostSync();
        }

        void OnCellValueNeeded(object? sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= Rows.Count || list == null) return;
            var li = rows[e.RowIndex];
            var dc = grid!.Columns[e.ColumnIndex];
            if (dc == selectColumn) { e.Value = selected.Contains(list[li]); return; }
            if (dc.Tag is not GridColumn c) return;
            if (dc is DataGridViewCheckBoxColumn) e.Value = IsTrue(GetListValue(li, c));
            else if (dc is DataGridViewImageColumn) e.Value = ToImage(GetListValue(li, c));
            else e.Value = CellText(li, c, e.RowIndex);
        }

        static Image? ToImage(object? v)
        {
            if (v is Image img) return img;
            if (v is not byte[] { Length: > 0 } bytes) return null;
            try { return Image.FromStream(new MemoryStream(bytes)); } catch (Exception) { return null; }
        }

        void OnCellValuePushed(object? sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= Rows.Count || list == null) return;
            var dc = grid!.Columns[e.ColumnIndex];
            if (dc.Tag is GridColumn c)
                try
                {
                    var v = !c.IsUnbound && Prop(c.FieldName) is { } p ? ConvertTo(e.Value, p.PropertyType) : e.Value;
                    if (!Equals(v, GetRowCellValue(e.RowIndex, c))) SetRowCellValue(e.RowIndex, c, v);
                }
                catch (Exception) { grid.InvalidateRow(e.RowIndex); }
        }

        /// <summary>Styles a cell: even/odd rows, check-box selection, format rules, RowStyle, the column's appearance, RowCellStyle.</summary>
        void OnCellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= Rows.Count || list == null) return;
            var h = e.RowIndex;
            var li = rows[h];
            var style = e.CellStyle;
            if (OptionsView.EnableAppearanceEvenRow && h % 2 == 0) Appearance.EvenRow.ApplyTo(style);
            if (OptionsView.EnableAppearanceOddRow && h % 2 == 1) Appearance.OddRow.ApplyTo(style);
            if (selectColumn != null && selected.Contains(list[li])) style.BackColor = Color.FromArgb(220, 232, 252);
            var c = grid!.Columns[e.ColumnIndex].Tag as GridColumn;
            foreach (var rule in FormatRules)
                if (rule.Rule != null && rule.Column != null && (rule.ApplyToRow || rule.Column == c) && rule.Rule.IsFit(GetListValue(li, rule.Column)))
                    rule.Rule.Appearance.ApplyTo(style);
            if (RowStyle != null) { var a = new RowStyleEventArgs(h, new AppearanceObject()); RowStyle(this, a); a.Appearance.ApplyTo(style); }
            if (c == null) return;
            if (RowCellStyle != null) { var a = new RowCellStyleEventArgs(h, c, GetListValue(li, c), new AppearanceObject()); RowCellStyle(this, a); a.Appearance.ApplyTo(style); }
        }
        #endregion

        #region editing
        void OnCellBeginEdit(object? sender, DataGridViewCellCancelEventArgs e)
        {
            var dc = grid!.Columns[e.ColumnIndex];
            if (inner > 0 || dc == selectColumn) return;
            if (dc.Tag is not GridColumn c || !CanEditColumn(c) || e.RowIndex >= Rows.Count) { e.Cancel = true; return; }
            var item = GetCellEditor(e.RowIndex, c);
            if (item == null || item is RepositoryItemCheckEdit && dc is DataGridViewCheckBoxColumn) return;
            e.Cancel = true;
            if (!item.ReadOnly) grid.BeginInvoke(new Action(() => ShowEditor(e.RowIndex, c, item)));
        }

        /// <summary>Lays an editor made by the cell's repository item over the cell.</summary>
        void ShowEditor(int h, GridColumn c, RepositoryItem item)
        {
            CloseEditor(true);
            if (grid == null || !IsDataRow(h) || !cells.TryGetValue(c, out var dc)) return;
            var ed = item.CreateEditor();
            ed.SetEditValueQuietly(GetRowCellValue(h, c));
            ed.Bounds = grid.GetCellDisplayRectangle(dc.Index, h, false);
            editor = ed;
            editorRow = h;
            editorColumn = c;
            ed.Leave += (_, _) => grid?.BeginInvoke(new Action(() =>
            {
                if (editor != ed || ed.ContainsFocus || ed is PopupBaseEdit { IsPopupOpen: true }) return;
                var f = grid.FindForm();
                if (Form.ActiveForm == f || Form.ActiveForm == f?.MdiParent) CloseEditor(true);
            }));
            grid.Controls.Add(ed);
            ed.Focus();
        }

        bool EditorKey(Keys keyData)
        {
            if (editor == null || !editor.ContainsFocus) return false;
            var key = keyData & Keys.KeyCode;
            if (key is not (Keys.Enter or Keys.Escape or Keys.Tab)) return false;
            CloseEditor(key != Keys.Escape);
            grid?.Focus();
            return true;
        }

        /// <summary>Writes the editor's value into the focused cell.</summary>
        public void PostEditor()
        {
            if (grid is { IsCurrentCellInEditMode: true }) grid.EndEdit();
            if (editor == null || editorColumn == null) return;
            var v = editor.EditValue;
            if (!Equals(v, GetRowCellValue(editorRow, editorColumn))) SetRowCellValue(editorRow, editorColumn, v);
        }

        public void CloseEditor() => CloseEditor(true);
        public void HideEditor() => CloseEditor(false);

        void CloseEditor(bool post)
        {
            var ed = editor;
            if (ed == null) return;
            if (post) PostEditor();
            editor = null;
            editorColumn = null;
            ed.Parent?.Controls.Remove(ed);
            if (grid is { IsHandleCreated: true }) grid.BeginInvoke(new Action(ed.Dispose)); else ed.Dispose();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing) { findTimer.Dispose(); if (bindingList != null) bindingList.ListChanged -= OnListChanged; }
            base.Dispose(disposing);
        }

        #region mouse, menu, hit test
        void OnHeaderClick(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || e.ColumnIndex < 0) return;
            var dc = grid!.Columns[e.ColumnIndex];
            if (dc == selectColumn) { if (SelectedRowsCount == Rows.Count) ClearSelection(); else SelectAll(); return; }
            if (dc.Tag is GridColumn c && c.OptionsColumn.AllowSort)
                SortBy(c, c.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending, (Control.ModifierKeys & Keys.Shift) != 0);
        }

        void SortBy(GridColumn column, ColumnSortOrder order, bool keepOthers = false)
        {
            CloseEditor(true);
            BeginUpdate();
            if (!keepOthers) foreach (var c in Columns) if (c != column) c.SetSort(ColumnSortOrder.None, -1);
            column.SortOrder = order;
            EndUpdate();
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var hi = new GridHitInfo { HitPoint = point };
            if (grid == null || grid.IsDisposed) return hi;
            var ht = grid.HitTest(point.X - grid.Left, point.Y - grid.Top);
            hi.Column = ht.ColumnIndex >= 0 ? grid.Columns[ht.ColumnIndex].Tag as GridColumn : null;
            switch (ht.Type)
            {
                case DataGridViewHitTestType.Cell: hi.InRow = true; hi.InRowCell = hi.Column != null; hi.RowHandle = ht.RowIndex; break;
                case DataGridViewHitTestType.RowHeader: hi.InRow = true; hi.RowHandle = ht.RowIndex; break;
                case DataGridViewHitTestType.ColumnHeader: hi.InColumn = true; break;
            }
            return hi;
        }

        void ShowMenu(Point p)
        {
            var hi = CalcHitInfo(p);
            var type = hi.InColumn ? GridMenuType.Column : hi.InRow ? GridMenuType.Row : GridMenuType.User;
            GridViewMenu? menu = null;
            if (type == GridMenuType.Column && hi.Column is { } c)
            {
                menu = new GridViewMenu(this);
                menu.Items.Add(new DXMenuItem("Сортировать по возрастанию", (_, _) => SortBy(c, ColumnSortOrder.Ascending)));
                menu.Items.Add(new DXMenuItem("Сортировать по убыванию", (_, _) => SortBy(c, ColumnSortOrder.Descending)));
                menu.Items.Add(new DXMenuItem("Сбросить сортировку", (_, _) => ClearSorting()));
            }
            var e = new PopupMenuShowingEventArgs(menu, type, p, hi);
            PopupMenuShowing?.Invoke(this, e);
            if (e.Allow && e.Menu is { Items.Count: > 0 } && GridControl != null) e.Menu.ShowPopup(GridControl, p);
        }

        /// <summary>Fits the widths to the shown text (when the columns don't fill the width).</summary>
        public void BestFitColumns() => BestFitColumns(false);
        public void BestFitColumns(bool fast)
        {
            SyncDisplay();
            if (grid == null || grid.IsDisposed || OptionsView.ColumnAutoWidth) return;
            inner++;
            try
            {
                grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
                foreach (var kv in cells)
                {
                    if (kv.Key.MaxWidth > 0 && kv.Value.Width > kv.Key.MaxWidth) kv.Value.Width = kv.Key.MaxWidth;
                    kv.Key.SetWidth(kv.Value.Width);
                }
            }
            finally { inner--; }
        }
        #endregion
    }
}
