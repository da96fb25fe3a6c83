// Stand-in for DevExpress.XtraLayout and DevExpress.XtraLayout.Utils (DevExpress can't be had): a layout
// control that places its items' controls in rows (or a table), with captions, groups and tabbed groups.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum InsertType { Left, Right, Top, Bottom }
    public enum LayoutMode { Regular, Flow, Table }
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
    public enum LayoutType { Vertical, Horizontal }

    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Width => Left + Right;
        public int Height => Top + Bottom;
    }
}

namespace DevExpress.XtraLayout
{
    public enum TextAlignModeItem { UseParentOptions, AutoSize, CustomSize }
    public enum TextAlignModeGroup { UseParentOptions, AlignLocal, AlignWithChildren, AutoSize, CustomSize }
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public partial class BaseLayoutItemOptionsToolTip
    {
        public string? ToolTip { get; set; }
        public string? ToolTipTitle { get; set; }
    }

    public partial class OptionsTableLayoutItem
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
    }

    public partial class OptionsItemText
    {
        public TextAlignModeGroup TextAlignMode { get; set; }
        public int TextToControlDistance { get; set; } = 5;
    }

    public partial class OptionsView
    {
        readonly LayoutControl owner;
        DefaultBoolean isReadOnly;
        internal OptionsView(LayoutControl owner) => this.owner = owner;
        /// <summary>True makes every editor of the layout read-only; False gives them back their own setting.</summary>
        public DefaultBoolean IsReadOnly { get => isReadOnly; set { isReadOnly = value; owner.ApplyReadOnly(); } }
    }

    /// <summary>An element of a layout: its requested Location/Size, its placed Bounds and its caption settings.</summary>
    public partial class BaseLayoutItem : Component, ISupportInitialize
    {
        Size size;
        Point location;
        string? text;
        bool textVisible = true;
        LayoutVisibility visibility;

        public string? Name { get; set; }
        public object? Tag { get; set; }
        public string Text { get => text ?? ""; set { text = value; Changed(); } }
        public bool TextVisible { get => textVisible; set { textVisible = value; Changed(); } }
        public Locations TextLocation { get; set; }
        public Size TextSize { get; set; }
        public TextAlignModeItem TextAlignMode { get; set; }
        public int TextToControlDistance { get; set; } = 5;
        public bool AllowHotTrack { get; set; }
        public AppearanceObject AppearanceItemCaption { get; } = new();
        public BaseLayoutItemOptionsToolTip OptionsToolTip { get; } = new();
        public OptionsTableLayoutItem OptionsTableLayoutItem { get; } = new();
        Size maxSize;
        public Size MinSize { get; set; }
        /// <summary>The set maximum; unset, an item whose editor has a fixed height reports that height (DevExpress's default constraints).</summary>
        public Size MaxSize { get => maxSize.IsEmpty && fixedHeight > 0 ? new Size(0, fixedHeight) : maxSize; set => maxSize = value; }
        internal int naturalY, fixedHeight;
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Utils.Padding Padding { get; set; } = new(2);
        /// <summary>
        /// Spacing is stored but never read by the layout in this stub, unlike DevExpress, which
        /// keeps it as outer space around the item.
        /// </summary>
        public Utils.Padding Spacing { get; set; }
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; Changed(); } }
        public LayoutGroup? Parent { get; internal set; }
        public virtual LayoutControl? Owner => Parent?.Owner;
        public virtual bool IsGroup => false;
        public bool IsInTabbedGroup => Parent is TabbedGroup;
        /// <summary>
        /// Only Never hides an item in this stub, so OnlyInCustomization items still show at
        /// runtime; in DevExpress those items appear only in customization mode.
        /// </summary>
        public bool Visible => visibility != LayoutVisibility.Never;

        /// <summary>The requested position; items of a group with equal Y form a row, ordered by X.</summary>
        public Point Location { get => location; set { location = value; Changed(); } }
        /// <summary>The requested size: the widths of a row's items share the row in proportion.</summary>
        public Size Size { get => size; set { size = value; Changed(); } }
        public int Width { get => Bounds.Width > 0 ? Bounds.Width : size.Width; set => Size = new Size(value, size.Height); }
        public int Height { get => Bounds.Height > 0 ? Bounds.Height : size.Height; set => Size = new Size(size.Width, value); }
        /// <summary>The placed rectangle, relative to the control that hosts the item.</summary>
        public Rectangle Bounds { get; internal set; }
        public int X => Bounds.Width > 0 ? Bounds.X : location.X;
        /// <summary>The top of the item where the items take their own heights, before spare height is shared out to stretching items.</summary>
        public int Y => Bounds.Width > 0 ? naturalY : location.Y;

        protected void Changed() => Owner?.RequestLayout();
        public void BeginInit() => Owner?.BeginUpdate();
        public void EndInit() => Owner?.EndUpdate();

        /// <summary>Moves this item next to another one: into its row (Left/Right) or into a new row (Top/Bottom).</summary>
        public BaseLayoutItem Move(BaseLayoutItem target, InsertType type)
        {
            var group = target.Parent ?? throw new InvalidOperationException("The target is not in a group.");
            if (Parent != null && Parent != group) Parent.Items.Remove(this);
            if (Parent != group) group.Items.Add(this);
            group.Place(this, target, type);
            return this;
        }

        internal virtual void Hide() { }
    }

    /// <summary>An item that shows a control with a caption.</summary>
    public partial class LayoutItem : BaseLayoutItem { }

    public partial class LayoutControlItem : LayoutItem
    {
        Control? control;
        internal Label? Label;
        public LayoutControlItem() { }
        public LayoutControlItem(LayoutControl layout, Control control) { Control = control; layout.Root.Add(this); }
        public Control? Control
        {
            get => control;
            set { control = value; Changed(); }
        }
        public VertAlignment ContentVertAlignment { get; set; }
        public bool ContentVisible { get; set; } = true;
        internal override void Hide() { if (control != null) control.Visible = false; if (Label != null) Label.Visible = false; }
        protected override void Dispose(bool disposing) { if (disposing) Label?.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>Blank space; takes its share of a row and, alone in a row, of spare height.</summary>
    public partial class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem() => TextVisible = false;
        public EmptySpaceItem(LayoutControlGroup parent) : this() => parent.Add(this);
    }

    public partial class ColumnDefinition
    {
        public ColumnDefinition() { }
        public ColumnDefinition(LayoutGroup group, double width, SizeType sizeType) { Width = width; SizeType = sizeType; }
        public double Width { get; set; } = 50;
        public SizeType SizeType { get; set; } = SizeType.Percent;
    }

    public partial class RowDefinition
    {
        public RowDefinition() { }
        public RowDefinition(LayoutGroup group, double height, SizeType sizeType) { Height = height; SizeType = sizeType; }
        public double Height { get; set; } = 24;
        public SizeType SizeType { get; set; } = SizeType.AutoSize;
    }

    public partial class ColumnDefinitions : Collection<ColumnDefinition> { public void AddRange(IEnumerable<ColumnDefinition> items) { foreach (var i in items) Add(i); } }
    public partial class RowDefinitions : Collection<RowDefinition> { public void AddRange(IEnumerable<RowDefinition> items) { foreach (var i in items) Add(i); } }

    public partial class OptionsTableLayoutGroup
    {
        public ColumnDefinitions ColumnDefinitions { get; } = new();
        public RowDefinitions RowDefinitions { get; } = new();
        public ColumnDefinition AddColumn() { var c = new ColumnDefinition(); ColumnDefinitions.Add(c); return c; }
        public RowDefinition AddRow() { var r = new RowDefinition(); RowDefinitions.Add(r); return r; }
    }

    public partial class LayoutGroupItemCollection : Collection<BaseLayoutItem>
    {
        readonly LayoutGroup group;
        internal LayoutGroupItemCollection(LayoutGroup group) => this.group = group;
        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            if (Contains(item)) return;
            item.Parent?.Items.Remove(item);
            item.Parent = group;
            base.InsertItem(index, item);
            group.Owner?.RequestLayout();
        }
        protected override void RemoveItem(int index)
        {
            var item = this[index];
            item.Parent = null;
            item.Hide();
            base.RemoveItem(index);
            group.Owner?.RequestLayout();
        }
        protected override void ClearItems() { foreach (var i in this) { i.Parent = null; i.Hide(); } base.ClearItems(); group.Owner?.RequestLayout(); }
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
    }

    /// <summary>A group of items laid out in rows (or a table when LayoutMode is Table).</summary>
    public partial class LayoutGroup : BaseLayoutItem
    {
        LayoutControl? owner;
        LayoutMode layoutMode;
        public LayoutGroup() => Items = new LayoutGroupItemCollection(this);
        public LayoutGroupItemCollection Items { get; }
        public override LayoutControl? Owner => owner ?? Parent?.Owner;
        internal void SetOwner(LayoutControl? o) => owner = o;
        public override bool IsGroup => true;
        public bool GroupBordersVisible { get; set; } = true;
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public LayoutType DefaultLayoutType { get; set; }
        public OptionsItemText OptionsItemText { get; } = new();
        public OptionsTableLayoutGroup OptionsTableLayoutGroup { get; } = new();
        internal GroupBox? Frame;
        internal override void Hide()
        {
            if (Frame != null) Frame.Visible = false;
            foreach (var i in Items) i.Hide();
            if (this is TabbedGroup { Tabs: { } tabs } t) { tabs.Visible = false; foreach (var p in t.TabPages) p.Hide(); }
        }

        public LayoutMode LayoutMode
        {
            get => layoutMode;
            set
            {
                layoutMode = value;
                if (value == LayoutMode.Table && OptionsTableLayoutGroup.ColumnDefinitions.Count == 0)
                {
                    OptionsTableLayoutGroup.ColumnDefinitions.AddRange(new[] { new ColumnDefinition(), new ColumnDefinition() });
                    OptionsTableLayoutGroup.RowDefinitions.AddRange(new[] { new RowDefinition(), new RowDefinition() });
                }
                Changed();
            }
        }

        public void BeginUpdate() => Owner?.BeginUpdate();
        public void EndUpdate() => Owner?.EndUpdate();

        /// <summary>Adds an item after the existing ones: in a new row, or at the row's end in a horizontal group.</summary>
        public BaseLayoutItem Add(BaseLayoutItem item)
        {
            var visible = Items.Where(i => i != item).ToList();
            if (DefaultLayoutType == LayoutType.Horizontal && visible.Count > 0)
                item.Location = new Point(visible.Max(i => i.Location.X + Math.Max(i.Size.Width, 1)), visible.Min(i => i.Location.Y));
            else
                item.Location = new Point(0, visible.Count == 0 ? 0 : visible.Max(i => i.Location.Y + Math.Max(i.Size.Height, 1)));
            Items.Add(item);
            return item;
        }

        public LayoutControlItem AddItem() => (LayoutControlItem)Add(new LayoutControlItem());
        public LayoutControlItem AddItem(string text) { var i = AddItem(); i.Text = text; return i; }
        public LayoutControlItem AddItem(string text, Control control) { var i = AddItem(text); i.Control = control; return i; }
        public BaseLayoutItem AddItem(BaseLayoutItem item) => Add(item);
        public LayoutControlItem AddItem(LayoutControlItem item) => (LayoutControlItem)Add(item);
        public BaseLayoutItem AddItem(BaseLayoutItem item, BaseLayoutItem baseItem, InsertType insertType) { Add(item); Place(item, baseItem, insertType); return item; }
        public void Remove(BaseLayoutItem item) => Items.Remove(item);

        /// <summary>Rows of the visible items: equal requested Y, ordered by X.</summary>
        internal List<List<BaseLayoutItem>> Rows() =>
            Items.Where(i => i.Visible).GroupBy(i => i.Location.Y).OrderBy(g => g.Key)
                .Select(g => g.OrderBy(i => i.Location.X).ToList()).ToList();

        /// <summary>Puts an item beside a target: Left/Right share the target's row and width, Top/Bottom open a new row.</summary>
        internal void Place(BaseLayoutItem item, BaseLayoutItem target, InsertType type)
        {
            var rows = Items.Where(i => i != item).GroupBy(i => i.Location.Y).OrderBy(g => g.Key).Select(g => g.OrderBy(i => i.Location.X).ToList()).ToList();
            var r = rows.FindIndex(row => row.Contains(target));
            if (r < 0) return;
            if (type is InsertType.Left or InsertType.Right)
            {
                var weight = Math.Max(target.Size.Width, 2);
                if (item.Size.Width <= 0) { item.Size = new Size(weight / 2, target.Size.Height); target.Size = new Size(weight - weight / 2, target.Size.Height); }
                var c = rows[r].IndexOf(target);
                rows[r].Insert(type == InsertType.Right ? c + 1 : c, item);
            }
            else rows.Insert(type == InsertType.Bottom ? r + 1 : r, new List<BaseLayoutItem> { item });
            var y = 0;
            foreach (var row in rows)
            {
                var x = 0;
                foreach (var i in row) { i.Location = new Point(x, y); x += Math.Max(i.Size.Width, 1); }
                y += Math.Max(row.Max(i => Math.Max(i.Size.Height, 1)), 1);
            }
        }
    }

    public partial class LayoutControlGroup : LayoutGroup
    {
        public LayoutControlGroup() { }
        public LayoutControlGroup(LayoutControl owner) => SetOwner(owner);
    }

    public partial class LayoutGroupCollection : Collection<LayoutGroup>
    {
        readonly TabbedGroup owner;
        internal LayoutGroupCollection(TabbedGroup owner) => this.owner = owner;
        protected override void InsertItem(int index, LayoutGroup item) { item.Parent = owner; base.InsertItem(index, item); owner.Owner?.RequestLayout(); }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); owner.Owner?.RequestLayout(); }
        public void AddRange(LayoutGroup[] groups) { foreach (var g in groups) Add(g); }
    }

    /// <summary>Groups shown as pages of a tab control.</summary>
    public partial class TabbedGroup : LayoutGroup
    {
        internal TabControl? Tabs;
        int selected;
        public TabbedGroup() => TabPages = new LayoutGroupCollection(this);
        public LayoutGroupCollection TabPages { get; }
        public int SelectedTabPageIndex { get => Tabs?.SelectedIndex ?? selected; set { selected = value; if (Tabs != null && value < Tabs.TabCount) Tabs.SelectedIndex = value; } }
        public LayoutGroup? SelectedTabPage { get => SelectedTabPageIndex >= 0 && SelectedTabPageIndex < TabPages.Count ? TabPages[SelectedTabPageIndex] : null; set => SelectedTabPageIndex = value == null ? -1 : TabPages.IndexOf(value); }
        public LayoutControlGroup AddTabPage(string text) { var g = new LayoutControlGroup { Text = text, GroupBordersVisible = false }; TabPages.Add(g); return g; }
    }

    public partial class TabbedControlGroup : TabbedGroup { }

    /// <summary>All items of a layout, depth first from the root.</summary>
    public partial class ReadOnlyItemCollection : IEnumerable<BaseLayoutItem>
    {
        readonly LayoutControl owner;
        internal ReadOnlyItemCollection(LayoutControl owner) => this.owner = owner;
        IEnumerable<BaseLayoutItem> All()
        {
            if (owner.Root == null) yield break;
            var stack = new Stack<BaseLayoutItem>();
            stack.Push(owner.Root);
            while (stack.Count > 0)
            {
                var i = stack.Pop();
                yield return i;
                var children = i is TabbedGroup t ? t.TabPages.Cast<BaseLayoutItem>() : i is LayoutGroup g ? g.Items : Enumerable.Empty<BaseLayoutItem>();
                foreach (var c in children.Reverse()) stack.Push(c);
            }
        }
        public int Count => All().Count();
        public BaseLayoutItem this[int index] => All().ElementAt(index);
        public IEnumerator<BaseLayoutItem> GetEnumerator() => All().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Places the controls of its items: rows of a group share the width, captions sit left (or above) of the controls, groups get a frame, tabbed groups a TabControl.</summary>
    public partial class LayoutControl : ContainerControl, ISupportInitialize
    {
        LayoutControlGroup? root;
        int updating;
        bool inLayout;
        readonly HashSet<BaseEdit> madeReadOnly = new();
        const int CaptionHeight = 20, TabHeader = 24;

        public LayoutControl()
        {
            Items = new ReadOnlyItemCollection(this);
            OptionsView = new OptionsView(this);
            AutoScroll = true;
            Root = new LayoutControlGroup { Name = "Root", GroupBordersVisible = false, TextVisible = false };
        }

        public LayoutControlGroup Root
        {
            get => root!;
            set { root?.SetOwner(null); root = value; root.SetOwner(this); RequestLayout(); }
        }
        public ReadOnlyItemCollection Items { get; }
        public OptionsView OptionsView { get; }
        /// <summary>
        /// MenuManager is only stored in this stub; DevExpress hands it to the hosted editors for
        /// their menus.
        /// </summary>
        public object? MenuManager { get; set; }

        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; RequestLayout(); } }
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();

        public LayoutControlItem AddItem() => Root.AddItem();
        public LayoutControlItem AddItem(string text, Control control) { if (control.Parent != this) Controls.Add(control); return Root.AddItem(text, control); }
        public BaseLayoutItem AddItem(BaseLayoutItem item) { if (item is LayoutControlItem { Control: { } c } && c.Parent == null) Controls.Add(c); return Root.Add(item); }
        public LayoutControlItem AddItem(LayoutControlItem item) => (LayoutControlItem)AddItem((BaseLayoutItem)item);

        internal void RequestLayout() { if (updating == 0 && !inLayout) { ApplyReadOnly(); DoLayout(); } }
        protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); if (updating == 0 && !inLayout) DoLayout(); }
        protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); if (updating == 0 && e.Control is not (Label or GroupBox or TabControl)) RequestLayout(); }

        internal void ApplyReadOnly()
        {
            foreach (var e in Items.OfType<LayoutControlItem>().Select(i => i.Control).OfType<BaseEdit>())
            {
                if (OptionsView.IsReadOnly == DefaultBoolean.True && !e.Properties.ReadOnly) { e.Properties.ReadOnly = true; madeReadOnly.Add(e); }
                else if (OptionsView.IsReadOnly != DefaultBoolean.True && madeReadOnly.Remove(e)) e.Properties.ReadOnly = false;
            }
        }

        /// <summary>Places every item for the current size; scrolls when the items need more height.</summary>
        public void DoLayout()
        {
            if (root == null || inLayout) return;
            inLayout = true;
            SuspendLayout();
            try
            {
                var width = Math.Max(ClientSize.Width, 10);
                var need = Measure(root, width);
                if (need > ClientSize.Height && ClientSize.Height > 0)
                {
                    width = Math.Max(width - SystemInformation.VerticalScrollBarWidth, 10);
                    need = Measure(root, width);
                    AutoScrollMinSize = new Size(0, need);
                }
                else AutoScrollMinSize = Size.Empty;
                var offset = AutoScrollPosition;
                // First at the items' own heights, to note where each one starts, then at the full height.
                Arrange(root, new Rectangle(offset.X, offset.Y, width, need), this);
                foreach (var i in Items)
                {
                    i.naturalY = i.Bounds.Y;
                    i.fixedHeight = i is LayoutControlItem { Control: { } c } && FixedHeight(c) ? i.Bounds.Height : 0;
                }
                if (ClientSize.Height > need) Arrange(root, new Rectangle(offset.X, offset.Y, width, ClientSize.Height), this);
            }
            finally { ResumeLayout(false); inLayout = false; }
        }

        static bool FixedHeight(Control c) => c is TextEdit and not MemoEdit || c is CheckEdit or SimpleButton or LabelControl or Label or Button or TextBox { Multiline: false } or ComboBox or DateTimePicker;

        static bool Stretches(BaseLayoutItem i) => i switch
        {
            LayoutControlItem { Control: { } c } => !FixedHeight(c),
            TabbedGroup => true,
            LayoutGroup g => g.LayoutMode != LayoutMode.Table && g.Rows().Any(r => r.Any(Stretches)),
            _ => false
        };

        /// <summary>The caption width shared by the items of an alignment scope (root, tab page or framed group, through borderless groups).</summary>
        int TextWidth(LayoutGroup g)
        {
            while (g.Parent is LayoutGroup p && g.Parent is not TabbedGroup && !g.GroupBordersVisible) g = p;
            var w = 0;
            void Scan(LayoutGroup group)
            {
                foreach (var i in group.Items.Where(i => i.Visible))
                {
                    if (i is LayoutControlItem ci && ci.TextVisible && ci.TextLocation is Locations.Default or Locations.Left && ci.TextAlignMode != TextAlignModeItem.CustomSize)
                        w = Math.Max(w, TextRenderer.MeasureText(ci.Text, Font).Width);
                    else if (i is LayoutGroup { GroupBordersVisible: false } inner and not TabbedGroup) Scan(inner);
                }
            }
            Scan(g);
            return w;
        }

        /// <summary>A table group aligns the captions of each column on their own, as of items one under another.</summary>
        int ColumnTextWidth(LayoutControlItem ci) => ci.Parent!.Items.OfType<LayoutControlItem>()
            .Where(i => i.Visible && i.TextVisible && i.TextLocation is Locations.Default or Locations.Left && i.OptionsTableLayoutItem.ColumnIndex == ci.OptionsTableLayoutItem.ColumnIndex)
            .Select(i => TextRenderer.MeasureText(i.Text, Font).Width).DefaultIfEmpty(0).Max();

        /// <summary>The caption mode a group passes to its items: its own, else its nearest parent's that sets one.</summary>
        static TextAlignModeGroup GroupTextMode(LayoutGroup? g)
        {
            for (; g != null; g = g.Parent) if (g.OptionsItemText.TextAlignMode != TextAlignModeGroup.UseParentOptions) return g.OptionsItemText.TextAlignMode;
            return TextAlignModeGroup.UseParentOptions;
        }

        static Rectangle Inner(Rectangle r, Utils.Padding p) => new(r.X + p.Left, r.Y + p.Top, Math.Max(r.Width - p.Width, 0), Math.Max(r.Height - p.Height, 0));

        /// <summary>The group's chrome: a caption and frame when it has borders.</summary>
        static Utils.Padding Chrome(LayoutGroup g) =>
            g is TabbedGroup ? new Utils.Padding(0, 0, TabHeader, 0)
            : g.GroupBordersVisible ? new Utils.Padding(6 + g.Padding.Left, 6 + g.Padding.Right, (g.TextVisible ? CaptionHeight : 8) + g.Padding.Top, 6 + g.Padding.Bottom)
            : g.Padding;

        int Measure(BaseLayoutItem item, int width)
        {
            switch (item)
            {
                case TabbedGroup t:
                    return TabHeader + 8 + (t.TabPages.Count == 0 ? 0 : t.TabPages.Max(p => Measure(p, width - 8)));
                case LayoutGroup g:
                    var chrome = Chrome(g);
                    var inner = width - chrome.Width;
                    if (g.LayoutMode == LayoutMode.Table) return chrome.Height + TableRows(g, inner).Sum();
                    return chrome.Height + g.Rows().Sum(row => RowWidths(row, inner).Select((w, k) => Measure(row[k], w)).DefaultIfEmpty(0).Max());
                case LayoutControlItem { Control: { } c } ci:
                    var h = FixedHeight(c) ? Math.Max(c.GetPreferredSize(Size.Empty).Height, Math.Max(c.MinimumSize.Height, 20))
                        : Math.Max(Math.Max(ci.Size.Height - ci.Padding.Height, c.MinimumSize.Height), Math.Max(c.Height, 20));
                    if (c is TextEdit and not MemoEdit) h = Math.Max(c.MinimumSize.Height, 22);
                    if (ci.TextVisible && ci.TextLocation == Locations.Top) h += Font.Height + 2;
                    return h + ci.Padding.Height;
                default:
                    return item.Size.Height > 0 ? Math.Min(item.Size.Height, 20) : 10;
            }
        }

        /// <summary>Widths of a row's items: fixed where MaxSize says so, the rest in proportion to the requested widths.</summary>
        List<int> RowWidths(List<BaseLayoutItem> row, int width)
        {
            var result = new int[row.Count];
            var free = width;
            var flex = new List<int>();
            for (var k = 0; k < row.Count; k++)
            {
                var i = row[k];
                var max = i.MaxSize.Width;
                if (max > 0 && (i.SizeConstraintsType == SizeConstraintsType.Custom || i.MinSize.Width == max)) { result[k] = Math.Min(max, free); free -= result[k]; }
                else flex.Add(k);
            }
            var total = flex.Sum(k => (double)Math.Max(row[k].Size.Width, 1));
            var used = 0;
            for (var n = 0; n < flex.Count; n++)
            {
                var k = flex[n];
                var w = n == flex.Count - 1 ? free - used : (int)(free * Math.Max(row[k].Size.Width, 1) / total);
                if (row[k].MaxSize.Width > 0) w = Math.Min(w, row[k].MaxSize.Width);
                result[k] = Math.Max(w, 0);
                used += result[k];
            }
            KeepMinimums(result, flex, k => MinWidth(row[k]));
            return result.ToList();
        }

        /// <summary>The width an item keeps for its left caption and some editor.</summary>
        int MinWidth(BaseLayoutItem i) =>
            i is LayoutControlItem { TextVisible: true, TextLocation: Locations.Default or Locations.Left } ci ? TextRenderer.MeasureText(ci.Text, Font).Width + 90 : 0;

        /// <summary>Flexible parts below their minimum width take it from the others' spare width.</summary>
        static void KeepMinimums(int[] widths, List<int> parts, Func<int, int> min)
        {
            foreach (var k in parts)
                foreach (var o in parts.Where(o => o != k))
                {
                    var take = Math.Min(min(k) - widths[k], widths[o] - min(o));
                    if (take > 0) { widths[k] += take; widths[o] -= take; }
                }
        }

        List<int> TableRows(LayoutGroup g, int width)
        {
            var opts = g.OptionsTableLayoutGroup;
            var items = g.Items.Where(i => i.Visible).ToList();
            var rowCount = Math.Max(opts.RowDefinitions.Count, items.Select(i => i.OptionsTableLayoutItem.RowIndex + Math.Max(i.OptionsTableLayoutItem.RowSpan, 1)).DefaultIfEmpty(0).Max());
            var cols = TableColumns(g, width);
            var heights = new List<int>();
            for (var r = 0; r < rowCount; r++)
            {
                var def = r < opts.RowDefinitions.Count ? opts.RowDefinitions[r] : null;
                // Percent rows are sized like AutoSize ones in this stub, by their tallest item,
                // while DevExpress shares the height left after the other rows among the percent
                // rows.
                if (def is { SizeType: SizeType.Absolute }) { heights.Add((int)def.Height); continue; }
                heights.Add(items.Where(i => i.OptionsTableLayoutItem.RowIndex == r && i.OptionsTableLayoutItem.RowSpan <= 1)
                    .Select(i => Measure(i, SpanWidth(cols, i))).DefaultIfEmpty(def == null ? 0 : 24).Max());
            }
            return heights;
        }

        static int SpanWidth(List<int> cols, BaseLayoutItem i)
        {
            var o = i.OptionsTableLayoutItem;
            return cols.Skip(o.ColumnIndex).Take(Math.Max(o.ColumnSpan, 1)).Sum();
        }

        List<int> TableColumns(LayoutGroup g, int width)
        {
            var defs = g.OptionsTableLayoutGroup.ColumnDefinitions.ToList();
            var need = g.Items.Where(i => i.Visible).Select(i => i.OptionsTableLayoutItem.ColumnIndex + Math.Max(i.OptionsTableLayoutItem.ColumnSpan, 1)).DefaultIfEmpty(0).Max();
            while (defs.Count < need) defs.Add(new ColumnDefinition());
            var fixedW = defs.Where(d => d.SizeType == SizeType.Absolute).Sum(d => (int)d.Width);
            var pct = defs.Where(d => d.SizeType != SizeType.Absolute).Sum(d => d.Width);
            // AutoSize columns are sized like Percent ones by their Width in this stub, while
            // DevExpress fits them to their content.
            var cols = defs.Select(d => d.SizeType == SizeType.Absolute ? (int)d.Width : (int)((width - fixedW) * (pct > 0 ? d.Width / pct : 0))).ToArray();
            var items = g.Items.Where(i => i.Visible && i.OptionsTableLayoutItem.ColumnSpan <= 1).ToList();
            KeepMinimums(cols, Enumerable.Range(0, defs.Count).Where(c => defs[c].SizeType != SizeType.Absolute).ToList(),
                c => items.Where(i => i.OptionsTableLayoutItem.ColumnIndex == c).Select(MinWidth).DefaultIfEmpty(0).Max());
            return cols.ToList();
        }

        void Arrange(BaseLayoutItem item, Rectangle rect, Control host)
        {
            item.Bounds = rect;
            switch (item)
            {
                case TabbedGroup t: ArrangeTabs(t, rect, host); break;
                case LayoutGroup g: ArrangeGroup(g, rect, host); break;
                case LayoutControlItem ci: ArrangeItem(ci, rect, host); break;
            }
        }

        void ArrangeGroup(LayoutGroup g, Rectangle rect, Control host)
        {
            if (g.GroupBordersVisible && g != root)
            {
                g.Frame ??= new GroupBox();
                if (g.Frame.Parent != host) { host.Controls.Add(g.Frame); }
                g.Frame.Text = g.TextVisible ? g.Text : "";
                g.Frame.Bounds = rect;
                g.Frame.Visible = true;
                g.Frame.SendToBack();
            }
            else if (g.Frame != null) g.Frame.Visible = false;
            var area = Inner(rect, Chrome(g));
            // Flow mode is laid out as regular rows in this stub, while DevExpress wraps Flow
            // items onto the next line when the width runs out.
            if (g.LayoutMode == LayoutMode.Table) { ArrangeTable(g, area, host); return; }
            var rows = g.Rows();
            var widths = rows.Select(r => RowWidths(r, area.Width)).ToList();
            var heights = rows.Select((r, n) => r.Select((i, k) => Measure(i, widths[n][k])).DefaultIfEmpty(0).Max()).ToList();
            var spare = area.Height - heights.Sum();
            var stretch = rows.Select(r => r.Any(Stretches) || r.All(i => i is EmptySpaceItem)).ToList();
            if (spare > 0 && !stretch.Any(s => s) && rows.Count > 0 && rows[rows.Count - 1].All(i => i is EmptySpaceItem)) stretch[rows.Count - 1] = true;
            var stretchRows = stretch.Count(s => s);
            var y = area.Y;
            for (var n = 0; n < rows.Count; n++)
            {
                var h = heights[n] + (spare > 0 && stretch[n] ? spare / stretchRows : 0);
                var x = area.X;
                for (var k = 0; k < rows[n].Count; k++)
                {
                    Arrange(rows[n][k], new Rectangle(x, y, widths[n][k], h), host);
                    x += widths[n][k];
                }
                y += h;
            }
            foreach (var hidden in g.Items.Where(i => !i.Visible)) hidden.Hide();
        }

        void ArrangeTable(LayoutGroup g, Rectangle area, Control host)
        {
            var cols = TableColumns(g, area.Width);
            var rows = TableRows(g, area.Width);
            foreach (var i in g.Items.Where(i => i.Visible))
            {
                var o = i.OptionsTableLayoutItem;
                var x = area.X + cols.Take(o.ColumnIndex).Sum();
                var y = area.Y + rows.Take(o.RowIndex).Sum();
                var h = rows.Skip(o.RowIndex).Take(Math.Max(o.RowSpan, 1)).Sum();
                Arrange(i, new Rectangle(x, y, SpanWidth(cols, i), h), host);
            }
        }

        void ArrangeTabs(TabbedGroup t, Rectangle rect, Control host)
        {
            t.Tabs ??= new DevExpress.XtraTab.EmptyTabs();
            if (t.Tabs.Parent != host) host.Controls.Add(t.Tabs);
            t.Tabs.Bounds = rect;
            var pages = t.TabPages.Where(p => p.Visible).ToList();
            t.Tabs.Visible = pages.Count > 0; // Mono's tab control without pages throws on mouse messages
            while (t.Tabs.TabPages.Count > pages.Count) t.Tabs.TabPages.RemoveAt(t.Tabs.TabPages.Count - 1);
            while (t.Tabs.TabPages.Count < pages.Count) t.Tabs.TabPages.Add(new TabPage { UseVisualStyleBackColor = true });
            for (var n = 0; n < pages.Count; n++)
            {
                var page = t.Tabs.TabPages[n];
                page.Text = pages[n].Text;
                var area = page.ClientRectangle;
                if (area.Width <= 0) area = new Rectangle(0, 0, Math.Max(rect.Width - 8, 10), Math.Max(rect.Height - TabHeader - 8, 10));
                Arrange(pages[n], area, page);
            }
        }

        void ArrangeItem(LayoutControlItem ci, Rectangle rect, Control host)
        {
            var r = Inner(rect, ci.Padding);
            var c = ci.Control;
            var showText = ci.TextVisible && !string.IsNullOrEmpty(ci.Text);
            if (showText)
            {
                ci.Label ??= new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
                if (ci.Label.Parent != host) host.Controls.Add(ci.Label);
                ci.Label.Text = ci.Text;
                ci.Label.Visible = true;
                ci.AppearanceItemCaption.ApplyTo(ci.Label);
                if (ci.Label.Tag as string != ci.OptionsToolTip.ToolTip && !string.IsNullOrEmpty(ci.OptionsToolTip.ToolTip))
                {
                    ci.Label.Tag = ci.OptionsToolTip.ToolTip;
                    new ToolTip().SetToolTip(ci.Label, ci.OptionsToolTip.ToolTip);
                }
                var textW = ci.TextAlignMode == TextAlignModeItem.CustomSize ? ci.TextSize.Width
                    : ci.Parent != null && ci.TextAlignMode != TextAlignModeItem.AutoSize && GroupTextMode(ci.Parent) != TextAlignModeGroup.AutoSize ? ci.Parent.LayoutMode == LayoutMode.Table ? ColumnTextWidth(ci) : TextWidth(ci.Parent)
                    : TextRenderer.MeasureText(ci.Text, Font).Width;
                var lineH = Math.Min(r.Height, 22);
                switch (ci.TextLocation)
                {
                    case Locations.Top:
                        ci.Label.Bounds = new Rectangle(r.X, r.Y, r.Width, Font.Height + 2);
                        r = new Rectangle(r.X, r.Y + Font.Height + 2, r.Width, Math.Max(r.Height - Font.Height - 2, 0));
                        break;
                    case Locations.Right:
                        ci.Label.Bounds = new Rectangle(r.Right - textW, r.Y, textW, lineH);
                        r = new Rectangle(r.X, r.Y, Math.Max(r.Width - textW - ci.TextToControlDistance, 0), r.Height);
                        break;
                    default:
                        ci.Label.Bounds = new Rectangle(r.X, r.Y, textW, lineH);
                        r = new Rectangle(r.X + textW + ci.TextToControlDistance, r.Y, Math.Max(r.Width - textW - ci.TextToControlDistance, 0), r.Height);
                        break;
                }
            }
            else if (ci.Label != null) ci.Label.Visible = false;
            if (c == null) return;
            if (c.Parent != host) host.Controls.Add(c);
            if (FixedHeight(c))
            {
                var h = c is TextEdit and not MemoEdit ? Math.Max(c.MinimumSize.Height, 22) : Math.Min(Math.Max(c.GetPreferredSize(Size.Empty).Height, 20), r.Height);
                var y = ci.ContentVertAlignment == VertAlignment.Center ? r.Y + (r.Height - h) / 2 : ci.ContentVertAlignment == VertAlignment.Bottom ? r.Bottom - h : r.Y;
                var w = c is SimpleButton sb && sb.AutoWidthInLayoutControl ? Math.Min(r.Width, sb.GetPreferredSize(Size.Empty).Width + 16) : r.Width;
                if (c.MaximumSize.Width > 0) w = Math.Min(w, c.MaximumSize.Width);
                r = new Rectangle(r.X, y, w, h);
            }
            c.Bounds = r;
            c.Visible = ci.ContentVisible;
        }
    }
}

namespace DevExpress.XtraLayout.Customization
{
    internal class CustomizationPlaceholder { }
}
