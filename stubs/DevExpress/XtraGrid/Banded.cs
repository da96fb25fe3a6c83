// Stand-in for DevExpress.XtraGrid.Views.BandedGrid (DevExpress can't be had): banded views shown as a
// flat grid; only the columns of the bands show, band after band, line (RowIndex) after line.
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    public class BandedGridColumn : GridColumn
    {
        int colVIndex = -1, rowIndex;
        public int ColVIndex { get => colVIndex; set { colVIndex = value; Changed(); } }
        public int RowIndex { get => rowIndex; set { rowIndex = value; Changed(); } }
        public int RowCount { get; set; } = 1;
        public GridBand? OwnerBand { get; internal set; }
    }

    public class BandedGridColumnCollection : GridColumnCollection
    {
        public BandedGridColumnCollection(ColumnView view) : base(view) { }
        public new BandedGridColumn? this[string fieldName] => (BandedGridColumn?)base[fieldName];
        public new BandedGridColumn? ColumnByFieldName(string fieldName) => (BandedGridColumn?)base.ColumnByFieldName(fieldName);
        public new IEnumerator<BandedGridColumn> GetEnumerator() => list.Cast<BandedGridColumn>().GetEnumerator();
    }

    public class OptionsBand
    {
        public bool ShowCaption { get; set; } = true;
        public bool AllowMove { get; set; } = true;
    }

    public class GridBandColumnCollection : IEnumerable<BandedGridColumn>
    {
        readonly List<BandedGridColumn> list = new();
        readonly GridBand band;
        internal GridBandColumnCollection(GridBand band) => this.band = band;
        public int Count => list.Count;
        public BandedGridColumn this[int index] => list[index];

        public void Add(BandedGridColumn column)
        {
            column.OwnerBand?.Columns.list.Remove(column);
            list.Add(column);
            column.OwnerBand = band;
            band.View?.LayoutChanged();
        }

        public void Remove(BandedGridColumn column)
        {
            if (!list.Remove(column)) return;
            column.OwnerBand = null;
            band.View?.LayoutChanged();
        }

        public IEnumerator<BandedGridColumn> GetEnumerator() => list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GridBand : Component
    {
        public GridBand() => Columns = new GridBandColumnCollection(this);
        public string Caption { get; set; } = "";
        public string Name { get; set; } = "";
        public bool Visible { get; set; } = true;
        public OptionsBand OptionsBand { get; } = new();
        public GridBandColumnCollection Columns { get; }
        internal BandedGridView? View { get; set; }
    }

    public class GridBandCollection : Collection<GridBand>
    {
        readonly BandedGridView view;
        internal GridBandCollection(BandedGridView view) => this.view = view;
        protected override void InsertItem(int index, GridBand item) { base.InsertItem(index, item); item.View = view; view.LayoutChanged(); }
        protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); view.LayoutChanged(); }
    }

    public class BandedGridView : GridView
    {
        public BandedGridView() => Bands = new GridBandCollection(this);
        public GridBandCollection Bands { get; }
        public new BandedGridColumnCollection Columns => (BandedGridColumnCollection)base.Columns;
        protected override GridColumnCollection CreateColumnCollection() => new BandedGridColumnCollection(this);
        protected internal override GridColumn CreateColumn() => new BandedGridColumn();

        /// <summary>
        /// With no bands this stub shows the view's visible columns as a plain grid does, whereas
        /// in DevExpress a banded view displays only columns that sit in a band.
        /// </summary>
        protected override IEnumerable<GridColumn> ShownColumns => Bands.Count == 0 ? base.ShownColumns
            : Bands.Where(b => b.Visible).SelectMany(b => b.Columns.Where(c => VisibleColumns.Contains(c))
                .OrderBy(c => c.RowIndex).ThenBy(c => c.ColVIndex < 0 ? int.MaxValue : c.ColVIndex));
    }

    public class AdvBandedGridView : BandedGridView { }
}
