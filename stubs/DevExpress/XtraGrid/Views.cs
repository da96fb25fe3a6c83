// Stand-in for DevExpress.XtraGrid.Views.Base (DevExpress can't be had): the view base classes that
// hold the columns and their order, the layout that can be saved, and the event arguments of views.
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ScrollVisibility { Never, Always, Auto }

    /// <summary>Options of a view or column; a change tells the owner to re-lay itself.</summary>
    public class ViewBaseOptions
    {
        internal Action? Changed;
        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Changed?.Invoke();
        }
    }

    public class ColumnViewOptionsFind : ViewBaseOptions
    {
        bool alwaysVisible;
        public bool AlwaysVisible { get => alwaysVisible; set => Set(ref alwaysVisible, value); }
        /// <summary>
        /// Of the find options, only AlwaysVisible raises Changed in this stub, so setting the
        /// others does not re-lay the view. DevExpress updates the view when any find option
        /// changes.
        /// </summary>
        public bool AllowFindPanel { get; set; } = true;
        public string? FindNullPrompt { get; set; }
        public int FindDelay { get; set; } = 300;
    }

    public class BaseView : Component, ISupportInitialize
    {
        GridControl? gridControl;
        public string Name { get; set; } = "";

        public GridControl? GridControl
        {
            get => gridControl;
            set
            {
                if (gridControl == value) return;
                var old = gridControl;
                gridControl = value;
                if (old != null && old.MainView == this) old.MainView = null;
                if (value != null && value.MainView != this) value.MainView = this;
                OnGridControlChanged(old);
            }
        }

        protected virtual void OnGridControlChanged(GridControl? old) { }
        internal virtual void OnDataSourceChanged() { }
        public virtual void BeginInit() { }
        public virtual void EndInit() { }
        public virtual void RefreshData() { }
        public virtual void LayoutChanged() { }
    }

    /// <summary>A view with columns: keeps them, their shown order and the layout that can be saved and restored.</summary>
    public class ColumnView : BaseView
    {
        internal readonly List<GridColumn> VisibleColumns = new();
        protected int updateCount;

        public ColumnView() => Columns = CreateColumnCollection();
        public GridColumnCollection Columns { get; }
        protected virtual GridColumnCollection CreateColumnCollection() => new(this);
        protected internal virtual GridColumn CreateColumn() => new();

        /// <summary>A data source of its own (the popup view of a lookup); otherwise the grid control's.</summary>
        internal object? OwnDataSource;
        internal bool HasOwnDataSource;
        internal void SetOwnDataSource(object? value) { OwnDataSource = value; HasOwnDataSource = true; OnDataSourceChanged(); }
        internal object? DataSource => HasOwnDataSource ? OwnDataSource : GridControl?.DataSource;

        internal virtual void OnColumnChanged(GridColumn column) { }
        internal virtual void OnSortChanged(GridColumn column) { }
        protected virtual void OnColumnsLayoutChanged() { }

        internal void OnColumnAdded(GridColumn column)
        {
            if (column.WantedVisible) SetColumnVisible(column, true, column.WantedIndex);
            else OnColumnsLayoutChanged();
        }

        internal void OnColumnRemoved(GridColumn column)
        {
            VisibleColumns.Remove(column);
            OnColumnsLayoutChanged();
        }

        internal void SetColumnVisible(GridColumn column, bool visible, int index)
        {
            VisibleColumns.Remove(column);
            if (visible) VisibleColumns.Insert(index < 0 || index > VisibleColumns.Count ? VisibleColumns.Count : index, column);
            OnColumnsLayoutChanged();
        }

        public void BeginUpdate() => updateCount++;
        public void EndUpdate() { if (--updateCount <= 0) { updateCount = 0; OnColumnsLayoutChanged(); } }
        public override void BeginInit() => BeginUpdate();
        public override void EndInit() => EndUpdate();
        public void BeginDataUpdate() => BeginUpdate();
        public void EndDataUpdate() { EndUpdate(); RefreshData(); }

        /// <summary>Makes one shown column per field of the bound type, captioned from [Display].</summary>
        public virtual void PopulateColumns() => Populate(false);

        /// <summary>Adds a column for each field (keeping the existing ones, or after clearing them).</summary>
        internal void Populate(bool keepExisting)
        {
            var ds = DataSource;
            if (ds == null) return;
            BeginUpdate();
            if (!keepExisting) Columns.Clear();
            foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(ds))
            {
                if (Columns.ColumnByFieldName(pd.Name) != null) continue;
                var pi = pd.ComponentType?.GetProperty(pd.Name);
                var c = CreateColumn();
                c.FieldName = pd.Name;
                c.Caption = DataAnnotations.DisplayName(pi) ?? pd.DisplayName;
                c.Format = DataAnnotations.DisplayFormat(pi);
                c.Name = "col" + pd.Name;
                c.Visible = true;
                Columns.Add(c);
            }
            EndUpdate();
        }

        public void ClearSorting() { BeginUpdate(); foreach (var c in Columns) c.SortOrder = ColumnSortOrder.None; EndUpdate(); }
        /// <summary>
        /// ClearGrouping has an empty body in this stub, so grouped columns stay grouped; in
        /// DevExpress the call ungroups every grouped column.
        /// </summary>
        public void ClearGrouping() { }
        public void ClearInHeaderSearchText() { }
        /// <summary>
        /// ClearColumnsFilter does nothing in this stub unless a subclass overrides it; in
        /// DevExpress it removes the filter of every column.
        /// </summary>
        public virtual void ClearColumnsFilter() { }

        /// <summary>Writes the columns' place, width and sort as XML.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            // This stub writes its own small XML with only each column's field name, shown index,
            // width and sort order. The DevExpress layout format also holds many other view and
            // column settings, so a layout saved here cannot be exchanged with DevExpress.
            var root = new XElement("GridLayout", Columns.Select(c => new XElement("Column",
                new XAttribute("FieldName", c.FieldName), new XAttribute("VisibleIndex", c.VisibleIndex), new XAttribute("Width", c.Width),
                new XAttribute("SortOrder", c.SortOrder), new XAttribute("SortIndex", c.SortIndex))));
            using var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), CloseOutput = false });
            root.WriteTo(w);
        }

        /// <summary>Applies a layout written by <see cref="SaveLayoutToStream"/>; any other XML is ignored.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            XElement root;
            try { root = XElement.Load(stream); } catch (XmlException) { return; }
            // Any other root element, including a layout saved by DevExpress itself, is skipped
            // silently here instead of being read.
            if (root.Name != "GridLayout") return;
            BeginUpdate();
            var items = root.Elements("Column").Select(e => (Column: Columns.ColumnByFieldName((string?)e.Attribute("FieldName") ?? ""), E: e))
                .Where(x => x.Column != null).ToList();
            foreach (var (c, e) in items)
            {
                c!.Width = (int?)e.Attribute("Width") ?? c.Width;
                c.Visible = false;
                Enum.TryParse((string?)e.Attribute("SortOrder"), out ColumnSortOrder order);
                c.SetSort(order, (int?)e.Attribute("SortIndex") ?? -1);
            }
            foreach (var (c, e) in items.Where(x => (int?)x.E.Attribute("VisibleIndex") >= 0).OrderBy(x => (int)x.E.Attribute("VisibleIndex")!))
                c!.Visible = true;
            EndUpdate();
            RefreshData();
        }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object? value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object? Value { get; }
    }

    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object? row, object? value, bool isGetData)
        { Column = column; ListSourceRowIndex = listSourceRowIndex; Row = row; Value = value; IsGetData = isGetData; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object? Row { get; }
        public object? Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, int listSourceRowIndex, object? value, string displayText)
        { Column = column; ListSourceRowIndex = listSourceRowIndex; Value = value; DisplayText = displayText; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object? Value { get; }
        public string DisplayText { get; set; }
    }

    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem? item) { RowHandle = rowHandle; Column = column; RepositoryItem = item; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public RepositoryItem? RepositoryItem { get; set; }
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prev, int focused) { PrevFocusedRowHandle = prev; FocusedRowHandle = focused; }
        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }
}
