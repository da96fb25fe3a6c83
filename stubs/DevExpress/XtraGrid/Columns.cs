// Stand-in for DevExpress.XtraGrid.Columns (DevExpress can't be had): the columns of a grid view,
// found by field name; a change re-lays the view's DataGridView.
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn : ViewBaseOptions
    {
        bool allowEdit = true, readOnly, fixedWidth, allowSort = true;
        public bool AllowEdit { get => allowEdit; set => Set(ref allowEdit, value); }
        public bool ReadOnly { get => readOnly; set => Set(ref readOnly, value); }
        public bool FixedWidth { get => fixedWidth; set => Set(ref fixedWidth, value); }
        public bool AllowSort { get => allowSort; set => Set(ref allowSort, value); }
    }

    public class GridColumnSummaryItem
    {
        public GridColumnSummaryItem(SummaryItemType type, string fieldName, string format) { SummaryType = type; FieldName = fieldName; DisplayFormat = format; }
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class GridColumnSummaryItemCollection : Collection<GridColumnSummaryItem>
    {
        internal Action? Changed;
        public GridColumnSummaryItem Add(SummaryItemType type, string fieldName, string format)
        {
            var item = new GridColumnSummaryItem(type, fieldName, format);
            Add(item);
            return item;
        }
        /// <summary>
        /// Only inserts and Clear call Changed in this stub, so removing or replacing a summary
        /// item leaves the view untold, while DevExpress refreshes the footer on any change to a
        /// column's summaries.
        /// </summary>
        protected override void InsertItem(int index, GridColumnSummaryItem item) { base.InsertItem(index, item); Changed?.Invoke(); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(); }
    }

    /// <summary>A column: a field of the row (or an unbound value), its caption, place, width, sort and editor.</summary>
    public class GridColumn : Component
    {
        string fieldName = "";
        string? caption;
        int width = 75, sortIndex = -1;
        bool visible;
        int visibleIndex = -1;
        ColumnSortOrder sortOrder;
        RepositoryItem? columnEdit;
        UnboundColumnType unboundType;

        public GridColumn()
        {
            OptionsColumn.Changed = Changed;
            Summary.Changed = () => View?.OnColumnChanged(this);
            AppearanceCell.Changed += (_, _) => Changed();
        }

        internal ColumnView? View { get; set; }
        internal void Changed() => View?.OnColumnChanged(this);
        internal string? Format { get; set; }

        public string Name { get; set; } = "";
        public object? Tag { get; set; }
        public string FieldName { get => fieldName; set { fieldName = value; Changed(); } }
        public string Caption { get => caption ?? fieldName; set { caption = value; Changed(); } }
        public string CustomizationSearchCaption => Caption;
        public int Width { get => width; set { width = value; Changed(); } }
        internal void SetWidth(int value) => width = value;
        public int MaxWidth { get; set; }
        public int MinWidth { get; set; }
        public OptionsColumn OptionsColumn { get; } = new();
        public AppearanceObject AppearanceCell { get; } = new();
        public AppearanceObject AppearanceHeader { get; } = new();
        public GridColumnSummaryItemCollection Summary { get; } = new();
        public RepositoryItem? ColumnEdit { get => columnEdit; set { columnEdit = value; Changed(); } }
        public UnboundColumnType UnboundType { get => unboundType; set { unboundType = value; Changed(); } }
        internal bool IsUnbound => unboundType != UnboundColumnType.Bound;
        public int AbsoluteIndex => View?.Columns.IndexOf(this) ?? -1;

        public ColumnSortOrder SortOrder
        {
            get => sortOrder;
            set { if (sortOrder == value) return; sortOrder = value; if (value == ColumnSortOrder.None) sortIndex = -1; View?.OnSortChanged(this); }
        }
        public int SortIndex { get => sortIndex; set { sortIndex = value; View?.OnSortChanged(this); } }
        internal void SetSort(ColumnSortOrder order, int index) { sortOrder = order; sortIndex = order == ColumnSortOrder.None ? -1 : index; }

        /// <summary>Shown columns are kept in order by the view; a column not yet in a view keeps its wish.</summary>
        public bool Visible
        {
            get => View != null ? View.VisibleColumns.Contains(this) : visible;
            set { visible = value; if (View != null) View.SetColumnVisible(this, value, -1); }
        }

        public int VisibleIndex
        {
            get => View != null ? View.VisibleColumns.IndexOf(this) : (visible ? visibleIndex : -1);
            set { visible = value >= 0; visibleIndex = value; View?.SetColumnVisible(this, value >= 0, value); }
        }
        internal int WantedIndex => visible ? visibleIndex : -1;
        internal bool WantedVisible => visible;

        public override string ToString() => Caption;
    }

    /// <summary>The columns of a view, indexed by field name.</summary>
    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        protected readonly List<GridColumn> list = new();
        readonly ColumnView view;
        public GridColumnCollection(ColumnView view) => this.view = view;

        public int Count => list.Count;
        public GridColumn this[int index] => list[index];
        public GridColumn? this[string fieldName] => ColumnByFieldName(fieldName);
        public GridColumn? ColumnByFieldName(string fieldName) => list.FirstOrDefault(c => c.FieldName == fieldName);
        public GridColumn? ColumnByName(string name) => list.FirstOrDefault(c => c.Name == name);
        public int IndexOf(GridColumn column) => list.IndexOf(column);

        public void Add(GridColumn column)
        {
            if (list.Contains(column)) return;
            column.View?.Columns.Remove(column);
            list.Add(column);
            column.View = view;
            view.OnColumnAdded(column);
        }

        public void AddRange(GridColumn[] columns) { foreach (var c in columns) Add(c); }

        public GridColumn AddField(string fieldName)
        {
            var c = view.CreateColumn();
            c.FieldName = fieldName;
            Add(c);
            return c;
        }

        public GridColumn AddVisible(string fieldName, string caption)
        {
            var c = AddField(fieldName);
            c.Caption = caption;
            c.Visible = true;
            return c;
        }

        public void Remove(GridColumn column)
        {
            if (!list.Remove(column)) return;
            view.OnColumnRemoved(column);
            column.View = null;
        }

        public void Clear() { foreach (var c in list.ToList()) Remove(c); }

        public IEnumerator<GridColumn> GetEnumerator() => list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
