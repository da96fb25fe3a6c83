// Stand-in for DevExpress.XtraGrid (DevExpress can't be had): the grid control hosts its main view's
// DataGridView; format rules colour rows or cells whose value matches.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>The control on the form: holds the data source and shows <see cref="MainView"/>.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        object? dataSource;
        BaseView? mainView;
        ToolTipController? toolTipController;

        public GridControl() => Size = new Size(400, 200);

        public object? DataSource { get => dataSource; set { dataSource = value; mainView?.OnDataSourceChanged(); } }

        public BaseView? MainView
        {
            get => mainView;
            set
            {
                if (mainView == value) return;
                var old = mainView;
                mainView = value;
                if (old != null && old.GridControl == this) old.GridControl = null;
                if (value == null) return;
                if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                value.GridControl = this;
            }
        }

        public BaseView? DefaultView => mainView;
        public List<BaseView> ViewCollection { get; } = new();
        public RepositoryItemCollection RepositoryItems { get; } = new();
        public GridLevelNode LevelTree { get; } = new();
        public object? MenuManager { get; set; }
        public bool UseEmbeddedNavigator { get; set; }

        public ToolTipController? ToolTipController
        {
            get => toolTipController;
            set { toolTipController = value; value?.Attach(this); }
        }

        /// <summary>Dropping onto the view's grid is dropping onto the control.</summary>
        public override bool AllowDrop { get => base.AllowDrop; set { base.AllowDrop = value; if (mainView is GridView v) v.Grid.AllowDrop = value; } }
        internal void RaiseDrag(DragEventArgs e, int kind) { if (kind == 0) OnDragEnter(e); else if (kind == 1) OnDragOver(e); else OnDragDrop(e); }

        /// <summary>Mouse moves over the view's grid are the control's own (tool tips ask the control).</summary>
        internal void RaiseMouse(MouseEventArgs? e) { if (e == null) OnMouseLeave(EventArgs.Empty); else OnMouseMove(e); }

        public void RefreshDataSource() => mainView?.RefreshData();
        public BaseView? GetViewAt(Point point) => ClientRectangle.Contains(point) ? mainView : null;
        public void ForceInitialize() => mainView?.OnDataSourceChanged();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GridLevelNode
    {
        public List<GridLevelNode> Nodes { get; } = new();
        public string RelationName { get; set; } = "";
    }

    /// <summary>Colours the row (or the cell) when the column's value meets the rule.</summary>
    public class GridFormatRule
    {
        public GridColumn? Column { get; set; }
        public bool ApplyToRow { get; set; }
        public FormatConditionRuleValue? Rule { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>A "Loading…" label laid over a control while it waits for data.</summary>
    internal static class LoadingPanel
    {
        public static void Show(Control host, bool show)
        {
            var label = host.Controls.OfType<Label>().FirstOrDefault(l => l.Name == "loadingPanel");
            if (!show) { if (label != null) label.Visible = false; return; }
            if (label == null)
            {
                label = new Label { Name = "loadingPanel", Text = "Загрузка…", TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Info, Size = new Size(160, 40) };
                host.Controls.Add(label);
                host.Resize += (_, _) => label.Location = new Point((host.Width - label.Width) / 2, (host.Height - label.Height) / 2);
            }
            label.Location = new Point((host.Width - label.Width) / 2, (host.Height - label.Height) / 2);
            label.Visible = true;
            label.BringToFront();
            label.Update();
        }
    }
}

namespace DevExpress.XtraGrid.Menu
{
    /// <summary>The context menu of a grid view.</summary>
    public class GridViewMenu : DXPopupMenu
    {
        public GridViewMenu(GridView view) => View = view;
        public GridView View { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>What lies under a point of the grid control: a row, a cell, a column header.</summary>
    public class GridHitInfo
    {
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn? Column { get; internal set; }
        public bool InRow { get; internal set; }
        public bool InRowCell { get; internal set; }
        public bool InColumn { get; internal set; }
        public bool InDataRow => InRow && RowHandle >= 0;
        public bool InColumnPanel => InColumn;
        public Point HitPoint { get; internal set; }
    }
}
