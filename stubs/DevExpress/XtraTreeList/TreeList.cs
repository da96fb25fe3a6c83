// Stand-in for DevExpress.XtraTreeList (DevExpress can't be had): a tree of the bound records, linked by
// key and parent fields, shown in a virtual-mode DataGridView: the first shown column is indented with
// expand glyphs and node images; the find panel keeps the matches with their parents.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        bool expanded;
        internal TreeListNode(TreeList tree, object record, int id) { TreeList = tree; Record = record; Id = id; }
        public TreeList TreeList { get; }
        public int Id { get; }
        internal object Record { get; }
        public TreeListNode? ParentNode { get; internal set; }
        public TreeListNodes Nodes { get; } = new();
        /// <summary>False while the find filter hides the node.</summary>
        public bool Visible { get; internal set; } = true;
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public bool HasChildren => Nodes.Count > 0;
        TreeListNodes Siblings => ParentNode?.Nodes ?? TreeList.Nodes;
        public TreeListNode? PrevNode { get { var i = Siblings.IndexOf(this); return i > 0 ? Siblings[i - 1] : null; } }
        public TreeListNode? NextNode { get { var i = Siblings.IndexOf(this); return i >= 0 && i < Siblings.Count - 1 ? Siblings[i + 1] : null; } }
        public object? GetValue(string fieldName) => TreeList.GetFieldValue(Record, fieldName);
        public object? GetValue(TreeListColumn column) => GetValue(column.FieldName);

        public bool Expanded
        {
            get => expanded;
            set { if (expanded == value) return; expanded = value; TreeList.OnNodesChanged(); }
        }
        internal void SetExpanded(bool value) => expanded = value;
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> List = new();
        public int Count => List.Count;
        public TreeListNode this[int index] => List[index];
        public TreeListNode? FirstNode => List.FirstOrDefault();
        public TreeListNode? LastNode => List.LastOrDefault();
        public int IndexOf(TreeListNode node) => List.IndexOf(node);
        public IEnumerator<TreeListNode> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class TreeListColumn : Component
    {
        string fieldName = "", caption = "";
        bool visible = true;
        int width = 75;
        SortOrder sortOrder;
        RepositoryItem? columnEdit;
        internal TreeList? Tree { get; set; }
        void Changed() => Tree?.OnColumnsChanged();

        public string Name { get; set; } = "";
        public string FieldName { get => fieldName; set { fieldName = value; Changed(); } }
        public string Caption { get => caption.Length > 0 ? caption : fieldName; set { caption = value ?? ""; Changed(); } }
        public bool Visible { get => visible; set { visible = value; Changed(); } }
        public int Width { get => width; set { width = value; Changed(); } }
        public RepositoryItem? ColumnEdit { get => columnEdit; set { columnEdit = value; Changed(); } }
        public TreeListOptionsColumn OptionsColumn { get; } = new();
        public AppearanceObject AppearanceCell { get; } = new();
        /// <summary>
        /// Changing the sort order here rebuilds every node from the data source. That resets all
        /// expanded flags and moves the focus to the first shown node. In DevExpress, sorting
        /// reorders the existing nodes and keeps their expanded state.
        /// </summary>
        public SortOrder SortOrder { get => sortOrder; set { sortOrder = value; Tree?.OnDataChanged(); } }
        public override string ToString() => Caption;
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        readonly List<TreeListColumn> list = new();
        readonly TreeList tree;
        internal TreeListColumnCollection(TreeList tree) => this.tree = tree;
        public int Count => list.Count;
        public TreeListColumn this[int index] => list[index];
        public TreeListColumn? this[string fieldName] => ColumnByFieldName(fieldName);
        public TreeListColumn? ColumnByFieldName(string fieldName) => list.FirstOrDefault(c => c.FieldName == fieldName);
        public void Add(TreeListColumn column) { list.Add(column); column.Tree = tree; tree.OnColumnsChanged(); }
        public TreeListColumn AddField(string fieldName) { var c = new TreeListColumn { FieldName = fieldName }; Add(c); return c; }
        public void Remove(TreeListColumn column) { if (list.Remove(column)) { column.Tree = null; tree.OnColumnsChanged(); } }
        public void Clear() { foreach (var c in list.ToList()) Remove(c); }
        public IEnumerator<TreeListColumn> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList
{
    public enum FilterMode { Default, Standard, Extended, Smart, ParentBranch, EntireBranch, Matches }

    public class GetCustomNodeCellStyleEventArgs : EventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column, AppearanceObject appearance) { Node = node; Column = column; Appearance = appearance; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public AppearanceObject Appearance { get; }
    }

    public class GetSelectImageEventArgs : EventArgs
    {
        public GetSelectImageEventArgs(TreeListNode node, bool focused) { Node = node; FocusedNode = focused; }
        public TreeListNode Node { get; }
        public bool FocusedNode { get; }
        public int NodeImageIndex { get; set; } = -1;
    }

    public class TreeListOptionsBehavior
    {
        public bool AllowExpandOnDblClick { get; set; } = true;
        public bool AutoPopulateColumns { get; set; } = true;
        public bool Editable { get; set; } = true;
        public bool PopulateServiceColumns { get; set; }
    }

    public class TreeListOptionsFilter
    {
        /// <summary>
        /// This stub never reads FilterMode. The find filter always keeps each matching node
        /// together with its chain of parents, whereas in DevExpress this setting decides which
        /// nodes a filter keeps.
        /// </summary>
        public FilterMode FilterMode { get; set; }
        public bool ExpandNodesOnFiltering { get; set; }
    }

    public class TreeListOptionsFind
    {
        public bool AllowFindPanel { get; set; } = true;
        public bool AlwaysVisible { get; set; }
        public int FindDelay { get; set; } = 1000;
        public string FindFilterColumns { get; set; } = "*";
        public string? FindNullPrompt { get; set; }
        public bool ShowCloseButton { get; set; } = true;
    }

    public class TreeListOptionsSelection { public bool EnableAppearanceFocusedRow { get; set; } = true; }

    public class TreeListOptionsView
    {
        public bool AutoWidth { get; set; } = true;
        public bool EnableAppearanceEvenRow { get; set; }
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
    }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject FocusedRow { get; } = new();
        public AppearanceObject EvenRow { get; } = new() { BackColor = Color.FromArgb(245, 248, 252) };
        public AppearanceObject Row { get; } = new();
    }

    /// <summary>The tree: nodes built from the data source, shown with their columns, expanded, focused and found.</summary>
    public class TreeList : Control, ISupportInitialize
    {
        const int Indent = 16;
        readonly GridDgv grid = new();
        readonly Panel findPanel = new() { Dock = DockStyle.Top, Height = 30, Padding = new Padding(4), Visible = false };
        readonly TextEdit findEdit = new() { Dock = DockStyle.Fill };
        readonly System.Windows.Forms.Timer findTimer = new();
        readonly List<TreeListNode> shown = new();
        readonly Dictionary<TreeListColumn, DataGridViewColumn> cells = new();
        object? dataSource;
        IList? list;
        PropertyDescriptorCollection? props;
        string keyField = "", parentField = "", findText = "";
        TreeListNode? focusedNode;
        bool findShown, settingFind, dirty;
        int inner, initCount;

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            Size = new Size(300, 200);
            findPanel.Controls.Add(findEdit);
            Controls.Add(grid);
            Controls.Add(findPanel);
            // Cells can never be edited here, whatever OptionsBehavior.Editable or a column's
            // OptionsColumn.AllowEdit say. The DevExpress tree list lets users edit cells while
            // these options are true, which is their default.
            grid.ReadOnly = true;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.AllowUserToOrderColumns = false;
            grid.StandardTab = true;
            findEdit.EditValueChanged += (_, _) => { if (!settingFind) { findTimer.Stop(); findTimer.Interval = Math.Max(1, OptionsFind.FindDelay); findTimer.Start(); } };
            findEdit.KeyDown += (_, e) => { if (e.KeyCode == Keys.Down) { findTimer.Stop(); ApplyFindFilter(findEdit.Text); grid.Focus(); e.Handled = true; } };
            findTimer.Tick += (_, _) => { findTimer.Stop(); ApplyFindFilter(findEdit.Text); };
            grid.CellValueNeeded += OnCellValueNeeded;
            grid.CellFormatting += OnCellFormatting;
            grid.CellPainting += OnCellPainting;
            grid.CellMouseClick += OnCellMouseClick;
            grid.CellDoubleClick += (_, e) =>
            {
                if (e.RowIndex < 0 || e.RowIndex >= shown.Count) return;
                var n = shown[e.RowIndex];
                if (OptionsBehavior.AllowExpandOnDblClick && n.Nodes.List.Any(c => c.Visible)) n.Expanded = !n.Expanded;
                OnDoubleClick(EventArgs.Empty);
            };
            grid.CurrentCellChanged += (_, _) => { if (inner == 0 && grid.CurrentCell is { RowIndex: var r } && r < shown.Count) SetFocused(shown[r], false); };
            grid.KeyDown += (_, e) => { OnKeyDown(e); if (!e.Handled) NavigateKey(e); };
            grid.KeyPress += (_, e) => OnKeyPress(e);
            grid.GotFocus += (_, e) => OnGotFocus(e);
            grid.HandleCreated += (_, _) => Sync();
        }

        public TreeListColumnCollection Columns { get; }
        public TreeListNodes Nodes { get; } = new();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new();
        public TreeListOptionsFilter OptionsFilter { get; } = new();
        public TreeListOptionsFind OptionsFind { get; } = new();
        public TreeListOptionsSelection OptionsSelection { get; } = new();
        public TreeListOptionsView OptionsView { get; } = new();
        public TreeListAppearanceCollection Appearance { get; } = new();
        public object? MenuManager { get; set; }
        /// <summary>An ImageCollection or ImageList whose images GetSelectImage picks by index.</summary>
        public object? SelectImageList { get; set; }
        public string FindFilterText => findText;
        public TreeListNode? FocusedNode { get => focusedNode; set => SetFocused(value, true); }

        public event EventHandler<GetSelectImageEventArgs>? GetSelectImage;
        public event EventHandler<GetCustomNodeCellStyleEventArgs>? NodeCellStyle;
        public event EventHandler? ColumnFilterChanged;
        internal event EventHandler? FocusedNodeChanged;
        internal event EventHandler? NodeClick;

        /// <summary>
        /// Both field names start empty in this stub, so every record is a root node until they are
        /// set. DevExpress starts them as ID and ParentID.
        /// </summary>
        public string KeyFieldName { get => keyField; set { keyField = value ?? ""; OnDataChanged(); } }
        public string ParentFieldName { get => parentField; set { parentField = value ?? ""; OnDataChanged(); } }
        public object? DataSource { get => dataSource; set { dataSource = value; OnDataChanged(); } }

        public void BeginInit() => initCount++;
        public void EndInit() { if (--initCount <= 0) { initCount = 0; ForceInitialize(); } }

        #region nodes
        internal void OnDataChanged() { dirty = true; if (initCount == 0) ForceInitialize(); }

        /// <summary>Builds the nodes from the data source now: each record under the record whose key is its parent value.</summary>
        public void ForceInitialize()
        {
            if (!dirty) return;
            dirty = false;
            if (list is IBindingList old) old.ListChanged -= OnListChanged;
            list = dataSource == null ? null : ListBindingHelper.GetList(dataSource) as IList;
            if (list is IBindingList bl) bl.ListChanged += OnListChanged;
            props = dataSource == null ? null : ListBindingHelper.GetListItemProperties(dataSource);
            if (props != null && Columns.Count == 0 && OptionsBehavior.AutoPopulateColumns)
                foreach (PropertyDescriptor pd in props)
                    if (OptionsBehavior.PopulateServiceColumns || (pd.Name != keyField && pd.Name != parentField))
                        Columns.Add(new TreeListColumn { FieldName = pd.Name, Caption = pd.DisplayName, Name = "col" + pd.Name });
            Nodes.List.Clear();
            var all = new List<TreeListNode>();
            var byKey = new Dictionary<object, TreeListNode>();
            if (list != null)
                foreach (var record in list)
                {
                    var n = new TreeListNode(this, record, all.Count);
                    all.Add(n);
                    if (GetFieldValue(record, keyField) is { } k && !byKey.ContainsKey(k)) byKey[k] = n;
                }
            foreach (var n in all)
            {
                var p = GetFieldValue(n.Record, parentField);
                if (p != null && byKey.TryGetValue(p, out var parent) && parent != n) { n.ParentNode = parent; parent.Nodes.List.Add(n); }
                else Nodes.List.Add(n);
            }
            var sorts = Columns.Where(c => c.SortOrder != SortOrder.None).ToList();
            if (sorts.Count > 0) SortNodes(Nodes, sorts);
            focusedNode = null;
            Filter();
            OnColumnsChanged();
            OnNodesChanged();
            SetFocused(shown.FirstOrDefault(), true);
        }

        /// <summary>
        /// Any list change other than an edited item rebuilds all nodes. That collapses the tree
        /// and refocuses the first shown node, even when only one record is added or removed.
        /// </summary>
        void OnListChanged(object? sender, ListChangedEventArgs e) { if (e.ListChangedType == ListChangedType.ItemChanged) grid.Invalidate(); else OnDataChanged(); }

        void SortNodes(TreeListNodes nodes, List<TreeListColumn> sorts)
        {
            nodes.List.Sort((a, b) =>
            {
                foreach (var c in sorts)
                {
                    var x = Comparer.Default.Compare(a.GetValue(c), b.GetValue(c));
                    if (x != 0) return c.SortOrder == SortOrder.Descending ? -x : x;
                }
                return a.Id.CompareTo(b.Id);
            });
            foreach (var n in nodes) SortNodes(n.Nodes, sorts);
        }

        internal object? GetFieldValue(object? record, string field)
        {
            if (record == null || field.Length == 0) return null;
            var p = props?.Find(field, false) ?? TypeDescriptor.GetProperties(record).Find(field, false);
            return p?.GetValue(record);
        }

        IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes) => nodes.SelectMany(n => AllNodes(n.Nodes).Prepend(n));
        public object? GetDataRecordByNode(TreeListNode? node) => node?.Record;
        public TreeListNode? FindNodeByFieldValue(string fieldName, object? value) => AllNodes(Nodes).FirstOrDefault(n => ListSource.SameKey(n.GetValue(fieldName), value));
        public TreeListNode? FindNodeByKeyID(object keyId) => FindNodeByFieldValue(keyField, keyId);

        public void ExpandAll() { foreach (var n in AllNodes(Nodes)) n.SetExpanded(true); OnNodesChanged(); }
        public void CollapseAll() { foreach (var n in AllNodes(Nodes)) n.SetExpanded(false); OnNodesChanged(); }

        public void MakeNodeVisible(TreeListNode? node)
        {
            if (node == null) return;
            for (var p = node.ParentNode; p != null; p = p.ParentNode) p.SetExpanded(true);
            OnNodesChanged();
            var i = shown.IndexOf(node);
            if (i >= 0 && i < grid.RowCount && grid.IsHandleCreated) try { grid.FirstDisplayedScrollingRowIndex = i; } catch (Exception) { }
        }

        /// <summary>Lists the nodes to show: the ones the filter keeps, under expanded parents.</summary>
        internal void OnNodesChanged()
        {
            shown.Clear();
            void Add(TreeListNodes nodes) { foreach (var n in nodes) if (n.Visible) { shown.Add(n); if (n.Expanded) Add(n.Nodes); } }
            Add(Nodes);
            Sync();
        }

        void Sync()
        {
            if (grid.ColumnCount == 0) return;
            inner++;
            try
            {
                if (grid.RowCount != shown.Count) grid.RowCount = shown.Count;
                var i = focusedNode == null ? -1 : shown.IndexOf(focusedNode);
                var col = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
                if (i >= 0 && col != null && grid.CurrentCell?.RowIndex != i) try { grid.CurrentCell = grid[col.Index, i]; } catch (Exception) { }
                grid.Invalidate();
            }
            finally { inner--; }
        }

        void SetFocused(TreeListNode? node, bool push)
        {
            if (focusedNode == node) return;
            focusedNode = node;
            if (push) Sync();
            FocusedNodeChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region find
        public void ShowFindPanel() { findShown = true; OnColumnsChanged(); }
        public void HideFindPanel() { findShown = false; OnColumnsChanged(); }

        /// <summary>Keeps the nodes whose find columns hold every word of the text, with their parents (and expands them).</summary>
        public void ApplyFindFilter(string text)
        {
            findText = text ?? "";
            if (findEdit.Text != findText) { settingFind = true; findEdit.EditValue = findText; settingFind = false; }
            Filter();
            OnNodesChanged();
            if (focusedNode is not { Visible: true } || !shown.Contains(focusedNode)) SetFocused(shown.FirstOrDefault(), true);
            ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        void Filter()
        {
            var terms = findText.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            var names = OptionsFind.FindFilterColumns ?? "*";
            var cols = names == "*" ? Columns.Where(c => c.Visible).ToList()
                : names.Split(';').Select(f => Columns[f.Trim()]).Where(c => c != null).Select(c => c!).ToList();
            bool Matches(TreeListNode n) => terms.All(t => cols.Any(c => CellText(n, c).IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0));
            bool Mark(TreeListNode n)
            {
                var child = false;
                foreach (var c in n.Nodes) child |= Mark(c);
                n.Visible = terms.Length == 0 || child || Matches(n);
                if (terms.Length > 0 && child && OptionsFilter.ExpandNodesOnFiltering) n.SetExpanded(true);
                return n.Visible;
            }
            foreach (var n in Nodes) Mark(n);
        }
        #endregion

        #region display
        public void ShowLoadingPanel() => LoadingPanel.Show(this, true);
        public void HideLoadingPanel() => LoadingPanel.Show(this, false);

        string CellText(TreeListNode n, TreeListColumn c) => DataAnnotations.Format(n.GetValue(c), null);

        TreeListColumn? TreeColumn => cells.Where(kv => kv.Value.Visible).OrderBy(kv => kv.Value.DisplayIndex).Select(kv => kv.Key).FirstOrDefault();

        /// <summary>One DataGridView column per tree column (check boxes for a check editor), options applied.</summary>
        internal void OnColumnsChanged()
        {
            findPanel.Visible = OptionsFind.AllowFindPanel && (findShown || OptionsFind.AlwaysVisible);
            inner++;
            try
            {
                foreach (var kv in cells.Where(kv => kv.Key.Tree != this).ToList()) { grid.Columns.Remove(kv.Value); cells.Remove(kv.Key); }
                foreach (var c in Columns)
                {
                    var check = c.ColumnEdit is RepositoryItemCheckEdit;
                    cells.TryGetValue(c, out var dc);
                    if (dc == null || dc is DataGridViewCheckBoxColumn != check)
                    {
                        if (dc != null) grid.Columns.Remove(dc);
                        dc = check ? new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                        // Every column is made not sortable, so clicking a header never sorts
                        // here, whatever the column's AllowSort says. The DevExpress tree list
                        // sorts by header click while AllowSort is true.
                        dc.SortMode = DataGridViewColumnSortMode.NotSortable;
                        dc.Tag = c;
                        grid.Columns.Add(dc);
                        cells[c] = dc;
                    }
                    dc.HeaderText = c.Caption;
                    dc.Visible = c.Visible;
                    dc.AutoSizeMode = OptionsView.AutoWidth && !c.OptionsColumn.FixedWidth ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
                    dc.FillWeight = Math.Max(1, Math.Min(c.Width, 1000));
                    dc.Width = Math.Max(dc.MinimumWidth, c.Width);
                }
                grid.SetColumnOrder(Columns.Select(c => cells[c]).ToList());
                grid.RowHeadersVisible = OptionsView.ShowIndicator;
                grid.ScrollBars = OptionsView.AutoWidth ? ScrollBars.Vertical : ScrollBars.Both;
                grid.CellBorderStyle = (OptionsView.ShowHorzLines, OptionsView.ShowVertLines) switch
                {
                    (true, true) => DataGridViewCellBorderStyle.Single,
                    (true, false) => DataGridViewCellBorderStyle.SingleHorizontal,
                    (false, true) => DataGridViewCellBorderStyle.SingleVertical,
                    _ => DataGridViewCellBorderStyle.None
                };
            }
            finally { inner--; }
            Sync();
        }

        public void BestFitColumns()
        {
            if (OptionsView.AutoWidth || grid.ColumnCount == 0) return;
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            if (TreeColumn is { } t) cells[t].Width += Indent * (1 + shown.DefaultIfEmpty().Max(n => n?.Level ?? 0)) + 20;
        }

        void OnCellValueNeeded(object? sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= shown.Count || grid.Columns[e.ColumnIndex].Tag is not TreeListColumn c) return;
            var v = shown[e.RowIndex].GetValue(c);
            e.Value = grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn ? v is true : CellText(shown[e.RowIndex], c);
        }

        void OnCellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= shown.Count) return;
            if (grid.Columns[e.ColumnIndex].Tag is not TreeListColumn c) return;
            if (OptionsView.EnableAppearanceEvenRow && e.RowIndex % 2 == 0) Appearance.EvenRow.ApplyTo(e.CellStyle);
            c.AppearanceCell.ApplyTo(e.CellStyle);
            if (NodeCellStyle != null)
            {
                var a = new GetCustomNodeCellStyleEventArgs(shown[e.RowIndex], c, new AppearanceObject());
                NodeCellStyle(this, a);
                a.Appearance.ApplyTo(e.CellStyle);
            }
            if (OptionsSelection.EnableAppearanceFocusedRow)
            {
                if (Appearance.FocusedRow.Options.UseBackColor) e.CellStyle.SelectionBackColor = Appearance.FocusedRow.BackColor;
                if (Appearance.FocusedRow.Options.UseForeColor) e.CellStyle.SelectionForeColor = Appearance.FocusedRow.ForeColor;
            }
        }

        Image? ImageAt(int index)
        {
            var images = SelectImageList switch { ImageCollection ic => ic.Images, ImageList il => il.Images, _ => null };
            return images != null && index >= 0 && index < images.Count ? images[index] : null;
        }

        /// <summary>Paints the tree column: indent, expand glyph, node image, text.</summary>
        void OnCellPainting(object? sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= shown.Count || e.Graphics == null || TreeColumn is not { } tc || cells[tc].Index != e.ColumnIndex) return;
            var n = shown[e.RowIndex];
            var selected = (e.State & DataGridViewElementStates.Selected) != 0;
            var b = e.CellBounds;
            using (var back = new SolidBrush(selected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor)) e.Graphics.FillRectangle(back, b);
            using (var line = new Pen(grid.GridColor)) { e.Graphics.DrawLine(line, b.Left, b.Bottom - 1, b.Right - 1, b.Bottom - 1); e.Graphics.DrawLine(line, b.Right - 1, b.Top, b.Right - 1, b.Bottom - 1); }
            var x = b.X + 2 + n.Level * Indent;
            var cy = b.Y + b.Height / 2;
            var fore = selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
            if (n.Nodes.List.Any(c => c.Visible))
            {
                var box = new Rectangle(x + 2, cy - 5, 9, 9);
                e.Graphics.FillRectangle(Brushes.White, box);
                e.Graphics.DrawRectangle(Pens.Gray, box);
                e.Graphics.DrawLine(Pens.Black, box.X + 2, cy, box.Right - 2, cy);
                if (!n.Expanded) e.Graphics.DrawLine(Pens.Black, box.X + 4, cy - 3, box.X + 4, cy + 3);
            }
            x += Indent;
            if (SelectImageList != null)
            {
                var a = new GetSelectImageEventArgs(n, n == focusedNode);
                GetSelectImage?.Invoke(this, a);
                if (ImageAt(a.NodeImageIndex) is { } img) e.Graphics.DrawImage(img, x, cy - 8, 16, 16);
                x += 18;
            }
            TextRenderer.DrawText(e.Graphics, e.FormattedValue as string ?? "", e.CellStyle.Font, new Rectangle(x, b.Y, Math.Max(0, b.Right - x), b.Height), fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            e.Handled = true;
        }

        void OnCellMouseClick(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= shown.Count || e.Button != MouseButtons.Left) return;
            var n = shown[e.RowIndex];
            var glyph = TreeColumn is { } tc && cells[tc].Index == e.ColumnIndex && e.X >= 2 + n.Level * Indent && e.X < 2 + (n.Level + 1) * Indent;
            if (glyph && n.Nodes.List.Any(c => c.Visible)) { n.Expanded = !n.Expanded; return; }
            SetFocused(n, false);
            NodeClick?.Invoke(this, EventArgs.Empty);
        }

        void NavigateKey(KeyEventArgs e)
        {
            if (focusedNode is not { } n) return;
            switch (e.KeyCode)
            {
                case Keys.Right or Keys.Add when n.HasChildren && !n.Expanded: n.Expanded = true; break;
                case Keys.Left or Keys.Subtract when n.Expanded: n.Expanded = false; break;
                case Keys.Left when n.ParentNode != null: SetFocused(n.ParentNode, true); break;
                case Keys.Multiply: foreach (var c in AllNodes(n.Nodes).Prepend(n)) c.SetExpanded(true); OnNodesChanged(); break;
                default: return;
            }
            e.Handled = true;
        }
        #endregion

        protected override void OnGotFocus(EventArgs e) { if (!grid.Focused && grid.CanFocus) grid.Focus(); else base.OnGotFocus(e); }
        protected override void Dispose(bool disposing) { if (disposing) findTimer.Dispose(); base.Dispose(disposing); }
    }
}
