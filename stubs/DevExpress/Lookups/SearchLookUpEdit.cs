// Stand-in for DevExpress SearchLookUpEdit/GridLookUpEdit and their repository items (DevExpress can't be
// had): lookups whose drop-down is a grid view of the data source under a search box; EditValue is the
// picked row's ValueMember, the text its DisplayMember.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Editors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>A lookup's rows by key, rebuilt when the data source or its list changes.</summary>
    internal sealed class KeyIndex
    {
        /// <summary>
        /// Each grid lookup's settings own one GridView and one KeyIndex; whenever the view is read
        /// or the settings change, a changed data source is passed to the view and the index
        /// watches it anew. The index maps keys to rows on first use, with the first row winning
        /// and numeric keys compared as decimals, so an int 5 finds a long 5, and the shown text is
        /// the found row's display value. Typing in the closed edit opens the drop-down with that
        /// character as search text. The popup takes over the view each time it shows, filters
        /// after a 300 ms pause, and returns the focused row's key.
        /// </summary>
        readonly RepositoryItemLookUpEditBase item;
        readonly Action changed;
        object? source;
        IBindingList? watched;
        Dictionary<object, object>? map;

        public KeyIndex(RepositoryItemLookUpEditBase item, Action changed) { this.item = item; this.changed = changed; }

        public object? Find(object? key)
        {
            if (key == null || key is DBNull) return null;
            if (!ReferenceEquals(source, item.DataSource)) Watch();
            if (map == null)
            {
                map = new();
                foreach (var row in item.GetRows())
                    if (item.GetKeyValue(row) is { } k && !map.ContainsKey(Norm(k))) map[Norm(k)] = row;
            }
            return map.TryGetValue(Norm(key), out var r) ? r : null;
        }

        /// <summary>Follows the list's changes so the shown texts follow the rows.</summary>
        public void Watch()
        {
            if (watched != null) watched.ListChanged -= OnListChanged;
            source = item.DataSource;
            watched = source == null ? null : ListBindingHelper.GetList(source) as IBindingList;
            if (watched != null) watched.ListChanged += OnListChanged;
            map = null;
        }

        void OnListChanged(object? sender, ListChangedEventArgs e) { map = null; changed(); }

        static object Norm(object k) => k is IConvertible && k is not (string or bool or char or DateTime or Enum) ? Convert.ToDecimal(k) : k;
    }

    /// <summary>Settings of a grid lookup: the data source shown in <see cref="View"/>, key and display members.</summary>
    public class RepositoryItemGridLookUpEditBase : RepositoryItemLookUpEditBase
    {
        readonly KeyIndex keys;
        readonly GridView view;
        object? viewSource;
        bool viewSet;

        public RepositoryItemGridLookUpEditBase()
        {
            keys = new KeyIndex(this, OnPropertiesChanged);
            view = CreateView();
            view.OptionsBehavior.Editable = false;
            view.OptionsView.ShowIndicator = false;
            PropertiesChanged += (_, _) => SyncView();
        }

        protected virtual GridView CreateView() => new();
        public GridView View { get { SyncView(); return view; } }
        public ColumnView PopupView => View;
        public bool ShowAddNewButton { get; set; }

        void SyncView()
        {
            if (viewSet && ReferenceEquals(viewSource, DataSource)) return;
            viewSet = true;
            viewSource = DataSource;
            keys.Watch();
            view.SetOwnDataSource(DataSource);
        }

        /// <summary>Adds a column for each field of the data source that has none yet.</summary>
        public void PopulateViewColumns() => View.Populate(true);
        internal object? FindRow(object? key) => keys.Find(key);

        protected override string FormatValue(object? value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            return FindRow(value) is { } row ? Convert.ToString(GetDisplayValue(row)) ?? "" : "";
        }
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemGridLookUpEditBase
    {
        protected override BaseEdit CreateEditorCore() => new GridLookUpEdit();
    }

    public class RepositoryItemSearchLookUpEdit : RepositoryItemGridLookUpEditBase
    {
        /// <summary>Whether the drop-down shows the button that empties the value.</summary>
        public bool ShowClearButton { get; set; } = true;
        protected override BaseEdit CreateEditorCore() => new SearchLookUpEdit();
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A lookup with a grid drop-down: typing opens it with the typed text in its search box.</summary>
    public class GridLookUpEditBase : LookUpEditBase
    {
        string? pendingFind;

        public new RepositoryItemGridLookUpEditBase Properties => (RepositoryItemGridLookUpEditBase)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemGridLookUpEdit();
        protected override PopupBaseForm CreatePopupForm() => new GridLookUpPopupForm(this);

        public event AddNewValueEventHandler? AddNewValue;
        public event CustomDisplayTextEventHandler? CustomDisplayText { add => Properties.CustomDisplayText += value; remove => Properties.CustomDisplayText -= value; }
        public new object? GetSelectedDataRow() => Properties.FindRow(EditValue);
        public void BeginUpdate() { }
        public void EndUpdate() => UpdateDisplay();

        /// <summary>The text box shows the display text but is never typed into (typing searches).</summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            textBox.ReadOnly = true;
        }

        /// <summary>The view's focused row follows the value, so handlers can read the picked row from the view.</summary>
        protected override void OnEditValueChanged()
        {
            if (EditValue != null && Properties.View.LocateByValue(Properties.ValueMember ?? "", EditValue) is var h && h >= 0) Properties.View.FocusedRowHandle = h;
            base.OnEditValueChanged();
        }

        protected override void OnEditorKeyPress(KeyPressEventArgs e)
        {
            OnKeyPress(e);
            if (!e.Handled) ProcessAutoSearchChar(e);
        }

        protected override void ProcessAutoSearchChar(KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar) || Properties.ReadOnly) return;
            e.Handled = true;
            if (IsPopupOpen && PopupForm is GridLookUpPopupForm f) { f.Popup.AppendFind(e.KeyChar); return; }
            pendingFind = e.KeyChar.ToString();
            ShowPopup();
        }

        internal string? TakePendingFind() { var s = pendingFind; pendingFind = null; return s; }

        /// <summary>The add button of the drop-down: closes it and asks AddNewValue for the new value.</summary>
        internal void AddNew()
        {
            ClosePopup(PopupCloseMode.Cancel);
            var e = new AddNewValueEventArgs();
            AddNewValue?.Invoke(this, e);
            Properties.RaiseAddNewValue(this, e);
            if (!e.Cancel && e.NewValue != null) EditValue = e.NewValue;
        }

        internal void Accept() => ClosePopupFromForm(PopupCloseMode.Normal);

        sealed class GridLookUpPopupForm : PopupBaseForm
        {
            readonly GridLookUpEditBase edit;
            public GridLookUpPopupForm(GridLookUpEditBase owner) : base(owner)
            {
                edit = owner;
                Popup = new SearchEditLookUpPopup(owner) { Dock = DockStyle.Fill };
                Controls.Add(Popup);
            }
            public SearchEditLookUpPopup Popup { get; }
            public override Size DefaultPopupSize => new(520, 320);
            public override void BeforeShow() => Popup.Prepare(edit.TakePendingFind());
            public override void AfterShow() => Popup.FocusFind();
            public override object? ResultValue { get => Popup.FocusedKey(edit.EditValue); set { } }
            protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); if (!Visible) Popup.Release(); }
        }
    }

    public class SearchLookUpEdit : GridLookUpEditBase
    {
        public new RepositoryItemSearchLookUpEdit Properties => (RepositoryItemSearchLookUpEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSearchLookUpEdit();
    }

    public class GridLookUpEdit : GridLookUpEditBase
    {
        public new RepositoryItemGridLookUpEdit Properties => (RepositoryItemGridLookUpEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemGridLookUpEdit();
    }
}

namespace DevExpress.XtraGrid.Editors
{
    /// <summary>The content of a grid lookup's drop-down: a search row (a layout with the item "lciButtonFind"), the grid of rows, an add button and one that empties the value.</summary>
    public class SearchEditLookUpPopup : UserControl
    {
        readonly GridLookUpEditBase edit;
        readonly TextBox find = new() { Dock = DockStyle.Fill };
        readonly GridControl grid = new() { Dock = DockStyle.Fill };
        readonly Panel bottom = new() { Dock = DockStyle.Bottom, Height = 32, Padding = new System.Windows.Forms.Padding(4) };
        readonly Button add = new() { Text = "Добавить", Dock = DockStyle.Left, Width = 100 };
        readonly Button clearValue = new() { Text = "Очистить значение", Dock = DockStyle.Right, Width = 140 };
        readonly System.Windows.Forms.Timer timer = new() { Interval = 300 };
        GridView? view;

        internal SearchEditLookUpPopup(GridLookUpEditBase edit)
        {
            this.edit = edit;
            var findBtn = new Button { Text = "Найти" };
            var clearBtn = new Button { Text = "Очистить" };
            var top = new LayoutControl { Dock = DockStyle.Top, Height = 34 };
            top.BeginUpdate();
            top.Root.DefaultLayoutType = LayoutType.Horizontal;
            foreach (var (c, name, width) in new[] { ((Control)find, "lciFindText", 0), (findBtn, "lciButtonFind", 75), (clearBtn, "lciButtonClear", 85) })
            {
                var item = top.AddItem("", c);
                item.Name = name;
                item.TextVisible = false;
                item.Size = new Size(width > 0 ? width : 100, 26);
                if (width > 0) item.MaxSize = item.MinSize = new Size(width, 0);
            }
            top.EndUpdate();
            bottom.Controls.Add(add);
            bottom.Controls.Add(clearValue);
            Controls.Add(grid);
            Controls.Add(top);
            Controls.Add(bottom);
            find.TextChanged += (_, _) => { timer.Stop(); timer.Start(); };
            find.KeyDown += (_, e) => { if (e.KeyCode == Keys.Down) { FlushFind(); view?.Grid.Focus(); e.Handled = true; } };
            timer.Tick += (_, _) => FlushFind();
            findBtn.Click += (_, _) => FlushFind();
            clearBtn.Click += (_, _) => { find.Text = ""; FlushFind(); };
            add.Click += (_, _) => edit.AddNew();
            clearValue.Click += (_, _) => { edit.CancelPopup(); edit.EditValue = null; };
        }

        void FlushFind()
        {
            timer.Stop();
            if (view != null && view.FindFilterText != find.Text) view.ApplyFindFilter(find.Text);
        }

        internal void AppendFind(char c) { find.Text += c; find.Focus(); find.SelectionStart = find.Text.Length; }
        internal void FocusFind() { find.Focus(); find.SelectionStart = find.Text.Length; }

        /// <summary>Shows the lookup's view here, found by the typed text, focused on the current value.</summary>
        internal void Prepare(string? text)
        {
            Release();
            view = edit.Properties.View;
            view.GridControl = grid;
            view.RowClick += OnRowClick;
            view.KeyDown += OnKeyDown;
            view.Grid.KeyPress += OnChar;
            var clear = edit.Properties is RepositoryItemSearchLookUpEdit { ShowClearButton: true };
            add.Visible = edit.Properties.ShowAddNewButton;
            clearValue.Visible = clear;
            bottom.Visible = edit.Properties.ShowAddNewButton || clear;
            find.Text = text ?? "";
            view.ApplyFindFilter(find.Text);
            var h = edit.EditValue == null ? GridControl.InvalidRowHandle : view.LocateByValue(edit.Properties.ValueMember ?? "", edit.EditValue);
            if (h >= 0 && find.Text.Length == 0) view.FocusedRowHandle = h; else view.MoveFirst();
        }

        internal void Release()
        {
            if (view == null) return;
            view.RowClick -= OnRowClick;
            view.KeyDown -= OnKeyDown;
            view.Grid.KeyPress -= OnChar;
            view = null;
        }

        /// <summary>The key of the focused row, or the given value when no row is focused.</summary>
        internal object? FocusedKey(object? fallback)
        {
            if (view == null) return fallback;
            FlushFind();
            return view.GetFocusedRow() is { } row ? edit.Properties.GetKeyValue(row) : fallback;
        }

        void OnRowClick(object? sender, int rowHandle) => edit.Accept();
        void OnChar(object? sender, KeyPressEventArgs e) { if (!char.IsControl(e.KeyChar)) { e.Handled = true; AppendFind(e.KeyChar); } }
        void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) { e.Handled = true; edit.Accept(); }
            else if (e.KeyCode == Keys.Tab) { e.Handled = true; edit.PopupTabKey(e); }
        }

        protected override void Dispose(bool disposing) { if (disposing) { Release(); timer.Dispose(); } base.Dispose(disposing); }
    }
}
