// Stand-in for DevExpress.XtraBars (DevExpress can't be had): bar manager, bars, bar items and popup
// menus, shown as WinForms MenuStrip/ToolStrip/StatusStrip items and ContextMenuStrips.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Nothing reads SvgImage here and it holds a plain Image, so an item shows only Image or
    /// LargeImage, whereas DevExpress draws an item's SvgImage.
    /// </summary>
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    [Flags] public enum BarCanDockStyle { None = 0, Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime, OnlyInMenu = 4 }
    public enum BarItemCaptionAlignment { Default, Left, Top, Right, Bottom }
    public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }

    public partial class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink? link) { Item = item; Link = link; }
        public BarItem Item { get; }
        public BarItemLink? Link { get; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public partial class BarItemImageOptions
    {
        internal event EventHandler? Changed;
        Image? image, largeImage;
        public Image? Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Image? LargeImage { get => largeImage; set { largeImage = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Image? SvgImage { get; set; }
    }

    public partial class BarItemAppearances
    {
        public AppearanceObject Normal { get; } = new();
        public AppearanceObject Hovered { get; } = new();
        public AppearanceObject Pressed { get; } = new();
        public AppearanceObject Disabled { get; } = new();
    }

    /// <summary>A command of a bar manager. Each place it is linked to shows a ToolStripItem made by <see cref="CreateView"/>; property changes reach every view.</summary>
    public partial class BarItem : Component
    {
        readonly List<ToolStripItem> views = new();
        string? caption, hint;
        bool enabled = true;
        BarItemVisibility visibility;

        public BarItem() => ImageOptions.Changed += (_, _) => UpdateViews();
        public BarItem(BarManager manager, string caption) : this() { Manager = manager; this.caption = caption; manager.Items.Add(this); }

        public BarManager? Manager { get; set; }
        public string? Name { get; set; }
        public int Id { get; set; }
        public object? Tag { get; set; }
        public string? Caption { get => caption; set { caption = value; UpdateViews(); } }
        public string? Hint { get => hint; set { hint = value; UpdateViews(); } }
        public bool Enabled { get => enabled; set { enabled = value; UpdateViews(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; UpdateViews(); } }
        public BarItemPaintStyle PaintStyle { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new();
        /// <summary>
        /// Appearance and ItemAppearance are only stored: no view reads them, so fonts and colours
        /// set on them never show, whereas DevExpress paints the item with them.
        /// </summary>
        public AppearanceObject Appearance { get; } = new();
        public BarItemAppearances ItemAppearance { get; } = new();
        public BarItemCaptionAlignment CaptionAlignment { get; set; }
        public int Width { get; set; }

        public event ItemClickEventHandler? ItemClick;

        /// <summary>Raises ItemClick as a click on the item does.</summary>
        public void PerformClick() => OnClick(null);
        protected virtual void OnClick(BarItemLink? link)
        {
            if (!enabled) return;
            var e = new ItemClickEventArgs(this, link);
            ItemClick?.Invoke(this, e);
            Manager?.RaiseItemClick(e);
        }

        /// <summary>Makes the ToolStripItem that shows this item in a menu (inMenu) or on a tool bar.</summary>
        internal ToolStripItem CreateView(BarItemLink link, bool inMenu, bool statusBar)
        {
            var view = CreateViewCore(link, inMenu, statusBar);
            view.Tag = this;
            views.Add(view);
            view.Disposed += (_, _) => views.Remove(view);
            UpdateView(view, inMenu);
            return view;
        }

        protected virtual ToolStripItem CreateViewCore(BarItemLink link, bool inMenu, bool statusBar)
        {
            ToolStripItem v = inMenu ? new ToolStripMenuItem() : new ToolStripButton();
            v.Click += (_, _) => OnClick(link);
            return v;
        }

        protected void UpdateViews() { foreach (var v in views.ToList()) UpdateView(v, v is ToolStripMenuItem); }

        protected virtual void UpdateView(ToolStripItem view, bool inMenu)
        {
            view.Text = caption?.Replace("\n", inMenu ? " " : "\n") ?? "";
            view.ToolTipText = hint ?? "";
            view.Enabled = enabled;
            view.Visible = visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime || visibility == BarItemVisibility.OnlyInMenu && inMenu;
            var large = !inMenu && this is BarLargeButtonItem;
            var image = large ? ImageOptions.LargeImage ?? ImageOptions.Image : ImageOptions.Image ?? ImageOptions.LargeImage;
            view.Image = image;
            if (inMenu) return;
            view.ImageScaling = ToolStripItemImageScaling.None;
            // An image with nothing drawn on it (the program's own icons are blank placeholders here) shows the caption.
            view.DisplayStyle = image == null || IsBlank(image) ? ToolStripItemDisplayStyle.Text
                : PaintStyle == BarItemPaintStyle.CaptionGlyph || large && PaintStyle == BarItemPaintStyle.Standard || PaintStyle == BarItemPaintStyle.Caption ? ToolStripItemDisplayStyle.ImageAndText
                : ToolStripItemDisplayStyle.Image;
            view.TextImageRelation = CaptionAlignment switch
            {
                BarItemCaptionAlignment.Right => TextImageRelation.ImageBeforeText,
                BarItemCaptionAlignment.Left => TextImageRelation.TextBeforeImage,
                BarItemCaptionAlignment.Top => TextImageRelation.TextAboveImage,
                BarItemCaptionAlignment.Bottom => TextImageRelation.ImageAboveText,
                _ => large ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText
            };
            if (view.Owner is { } strip and not (MenuStrip or StatusStrip or ToolStripDropDown)) FitHeight(strip);
        }

        static bool IsBlank(Image image) =>
            image is Bitmap b && Enumerable.Range(0, b.Width * b.Height).All(p => b.GetPixel(p % b.Width, p / b.Width).A == 0);

        /// <summary>A tool bar with captions of several lines is as high as its highest item (Mono's tool strips keep
        /// one text line's height; a strip made higher draws its overflowing items, so only such bars grow).</summary>
        internal static void FitHeight(ToolStrip strip)
        {
            if (!strip.Items.Cast<ToolStripItem>().Any(i => i.Available && i.Text.Contains('\n'))) return;
            strip.AutoSize = false;
            strip.Height = Math.Max(25, strip.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.GetPreferredSize(Size.Empty).Height + i.Margin.Vertical).DefaultIfEmpty(0).Max() + strip.Padding.Vertical + 2);
        }

        internal IEnumerable<ToolStripItem> Views => views;
    }

    public partial class BarBaseButtonItem : BarItem
    {
        bool down;
        BarButtonStyle buttonStyle;
        public BarBaseButtonItem() { }
        public BarBaseButtonItem(BarManager manager, string caption) : base(manager, caption) { }
        public BarButtonStyle ButtonStyle { get => buttonStyle; set { buttonStyle = value; UpdateViews(); } }
        public bool Down { get => down; set { down = value; UpdateViews(); } }
        public bool AllowAllUp { get; set; }
        public int GroupIndex { get; set; }
        public bool ActAsDropDown { get; set; }
        public PopupMenu? DropDownControl { get; set; }
        public bool DropDownEnabled { get; set; } = true;
        public event EventHandler? DownChanged;

        protected override void OnClick(BarItemLink? link)
        {
            if (ButtonStyle is BarButtonStyle.Check or BarButtonStyle.CheckDropDown && Enabled)
            {
                // Inside a group, only this button's Down changes here: DevExpress also releases
                // the other down buttons with the same GroupIndex, but here several group members
                // can stay down at once.
                Down = !Down || (GroupIndex != 0 && !AllowAllUp);
                DownChanged?.Invoke(this, EventArgs.Empty);
            }
            base.OnClick(link);
        }

        protected override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu, bool statusBar)
        {
            var menu = ButtonStyle is BarButtonStyle.DropDown or BarButtonStyle.CheckDropDown ? DropDownControl : null;
            if (menu == null) return base.CreateViewCore(link, inMenu, statusBar);
            if (inMenu)
            {
                var mi = new ToolStripMenuItem();
                menu.AttachTo(mi.DropDown);
                if (!ActAsDropDown) mi.Click += (_, _) => { if (!mi.HasDropDownItems) OnClick(link); };
                return mi;
            }
            if (ActAsDropDown)
            {
                var dd = new ToolStripDropDownButton { ShowDropDownArrow = true };
                menu.AttachTo(dd.DropDown);
                return dd;
            }
            var split = new ToolStripSplitButton();
            menu.AttachTo(split.DropDown);
            split.ButtonClick += (_, _) => OnClick(link);
            return split;
        }

        protected override void UpdateView(ToolStripItem view, bool inMenu)
        {
            base.UpdateView(view, inMenu);
            if (view is ToolStripButton b) b.Checked = down;
            else if (view is ToolStripMenuItem m) m.Checked = down && ButtonStyle is BarButtonStyle.Check or BarButtonStyle.CheckDropDown;
        }
    }

    public partial class BarButtonItem : BarBaseButtonItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    public partial class BarLargeButtonItem : BarBaseButtonItem
    {
        public BarLargeButtonItem() { }
        public BarLargeButtonItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    /// <summary>Text shown on a bar (a label; on the status bar a status label).</summary>
    public partial class BarStaticItem : BarItem
    {
        public BarStaticItem() { }
        public BarStaticItem(BarManager manager, string caption) : base(manager, caption) { }
        protected override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu, bool statusBar) =>
            statusBar ? new ToolStripStatusLabel() : inMenu ? new ToolStripMenuItem() : new ToolStripLabel();
    }

    /// <summary>An editor on a bar: an editor made from the repository item, hosted in the tool strip.</summary>
    public partial class BarEditItem : BarItem
    {
        object? editValue;
        public BarEditItem() { }
        public BarEditItem(BarManager manager, RepositoryItem edit) : this() { Manager = manager; Edit = edit; manager.Items.Add(this); }
        public RepositoryItem? Edit { get; set; }
        public event EventHandler? EditValueChanged;
        public object? EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                foreach (var host in Views.OfType<ToolStripControlHost>()) if (host.Control is BaseEdit be) be.EditValue = value;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu, bool statusBar)
        {
            var editor = Edit?.CreateEditor() ?? new TextEdit();
            editor.EditValue = editValue;
            editor.Width = Width > 0 ? Width : 150;
            editor.EditValueChanged += (_, _) => EditValue = editor.EditValue;
            var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty };
            panel.Controls.Add(new Label { Text = Caption ?? "", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 0) });
            panel.Controls.Add(editor);
            panel.Size = panel.GetPreferredSize(Size.Empty); // Mono's host takes the panel's size before it has laid out
            return new ToolStripControlHost(panel) { AutoSize = true };
        }

        protected override void UpdateView(ToolStripItem view, bool inMenu)
        {
            view.Enabled = Enabled;
            view.Visible = Visibility != BarItemVisibility.Never;
            if (view is ToolStripControlHost { Control: FlowLayoutPanel p } && p.Controls.Count > 0) p.Controls[0].Text = Caption ?? "";
        }
    }

    /// <summary>A link of an item in a bar, sub-menu or popup menu.</summary>
    public partial class BarItemLink
    {
        public BarItemLink(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
        public string? Caption => Item.Caption;
    }

    public partial class LinkPersistInfo : BarItemLink
    {
        public LinkPersistInfo(BarItem item) : base(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) : base(item, beginGroup) { }
    }

    /// <summary>The persisted links of a container; changes rebuild its views.</summary>
    public partial class LinksInfo : Collection<LinkPersistInfo>
    {
        internal event EventHandler? Changed;
        void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        protected override void InsertItem(int index, LinkPersistInfo item) { base.InsertItem(Math.Min(index, Count), item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, LinkPersistInfo item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
        public void AddRange(IEnumerable<LinkPersistInfo> links) { foreach (var l in links) Add(l); }
    }

    /// <summary>The links of a container as BarItemLinks (the same list as its LinksPersistInfo).</summary>
    public partial class BarItemLinkCollection : IEnumerable<BarItemLink>
    {
        readonly LinksInfo links;
        internal BarItemLinkCollection(LinksInfo links) => this.links = links;
        public int Count => links.Count;
        public BarItemLink this[int index] => links[index];
        public BarItemLink Add(BarItem item) => Add(item, false);
        public BarItemLink Add(BarItem item, bool beginGroup) { var l = new LinkPersistInfo(item, beginGroup); links.Add(l); return l; }
        public void Insert(int index, BarItem item) => links.Insert(index, new LinkPersistInfo(item));
        public void Remove(BarItemLink link) { if (link is LinkPersistInfo l) links.Remove(l); }
        public void Clear() => links.Clear();
        public IEnumerator<BarItemLink> GetEnumerator() => links.Cast<BarItemLink>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An item holding links: a sub-menu on menus, a drop-down button on tool bars.</summary>
    public partial class BarCustomContainerItem : BarItem
    {
        int updating;
        public BarCustomContainerItem() { LinksPersistInfo.Changed += (_, _) => OnLinksChanged(); ItemLinks = new BarItemLinkCollection(LinksPersistInfo); }
        public BarCustomContainerItem(BarManager manager, string caption) : base(manager, caption) { LinksPersistInfo.Changed += (_, _) => OnLinksChanged(); ItemLinks = new BarItemLinkCollection(LinksPersistInfo); }
        public LinksInfo LinksPersistInfo { get; } = new();
        public BarItemLinkCollection ItemLinks { get; }
        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);
        public void AddItems(BarItem[] items) { foreach (var i in items) AddItem(i); }
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; OnLinksChanged(); } }
        void OnLinksChanged() { if (updating == 0) foreach (var v in Views.ToList()) FillDropDown(v); }

        protected override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu, bool statusBar)
        {
            ToolStripDropDownItem v = inMenu ? new ToolStripMenuItem() : new ToolStripDropDownButton();
            BarManager.KeepOnScreen(v.DropDown);
            FillDropDown(v);
            return v;
        }

        void FillDropDown(ToolStripItem view)
        {
            if (view is not ToolStripDropDownItem dd) return;
            foreach (var old in dd.DropDownItems.Cast<ToolStripItem>().ToList()) old.Dispose();
            BarManager.AddLinks(dd.DropDownItems, LinksPersistInfo, true, false);
        }
    }

    public partial class BarSubItem : BarCustomContainerItem
    {
        public BarSubItem() { }
        public BarSubItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    public partial class BarOptionsBar
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawBorder { get; set; }
        public bool DrawDragBorder { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>A bar: the main menu (a MenuStrip), the status bar (a StatusStrip) or a tool bar (a ToolStrip).</summary>
    public partial class Bar
    {
        int updating;
        public Bar() { LinksPersistInfo.Changed += (_, _) => OnChanged(); ItemLinks = new BarItemLinkCollection(LinksPersistInfo); }
        public BarManager? Manager { get; set; }
        public string? BarName { get; set; }
        public string? Text { get; set; }
        /// <summary>
        /// CanDockStyle is only stored, and tool strips get hidden grips, so the user can't drag,
        /// redock or float a bar as in DevExpress.
        /// </summary>
        public BarCanDockStyle CanDockStyle { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>
        /// No strip reads these options: every strip stretches across its row whatever UseWholeRow
        /// holds, and MultiLine never wraps items onto more rows as DevExpress does.
        /// </summary>
        public BarOptionsBar OptionsBar { get; } = new();
        public LinksInfo LinksPersistInfo { get; } = new();
        public BarItemLinkCollection ItemLinks { get; }
        public ToolStrip? Strip { get; internal set; }
        public void AddItem(BarItem item) => ItemLinks.Add(item);
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; OnChanged(); } }
        void OnChanged() { if (updating == 0) Manager?.Rebuild(); }
    }

    public partial class Bars : Collection<Bar>
    {
        readonly BarManager manager;
        internal Bars(BarManager manager) => this.manager = manager;
        protected override void InsertItem(int index, Bar item) { item.Manager = manager; base.InsertItem(index, item); manager.Rebuild(); }
        public void AddRange(Bar[] bars) { foreach (var b in bars) Add(b); }
        public Bar? this[string name] => this.FirstOrDefault(b => b.BarName == name);
    }

    public partial class BarItems : Collection<BarItem>
    {
        readonly BarManager manager;
        internal BarItems(BarManager manager) => this.manager = manager;
        protected override void InsertItem(int index, BarItem item) { if (Contains(item)) return; item.Manager = manager; base.InsertItem(index, item); }
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
        public BarItem? this[string name] => this.FirstOrDefault(i => i.Name == name);
    }

    /// <summary>The area at a form's edge where bars are placed.</summary>
    public partial class BarDockControl : Panel
    {
        public BarDockControl() { Size = Size.Empty; }
        public BarManager? Manager { get; set; }
    }

    public partial class BarDockControls : Collection<BarDockControl>
    {
        readonly BarManager manager;
        internal BarDockControls(BarManager manager) => this.manager = manager;
        protected override void InsertItem(int index, BarDockControl item) { item.Manager = manager; base.InsertItem(index, item); }
    }

    /// <summary>Owns the bars and items of a form and places the bars' strips into the form's dock controls.</summary>
    public partial class BarManager : Component, ISupportInitialize
    {
        int init;
        Control? form;
        bool built;

        public BarManager() { Bars = new Bars(this); Items = new BarItems(this); DockControls = new BarDockControls(this); }
        public BarManager(IContainer container) : this() => container.Add(this);

        public Bars Bars { get; }
        public BarItems Items { get; }
        public BarDockControls DockControls { get; }
        public Bar? MainMenu { get; set; }
        public Bar? StatusBar { get; set; }
        public int MaxItemId { get; set; }
        public event ItemClickEventHandler? ItemClick;
        internal void RaiseItemClick(ItemClickEventArgs e) => ItemClick?.Invoke(this, e);

        public Control? Form
        {
            get => form;
            set
            {
                form = value;
                if (form != null) form.HandleCreated += (_, _) => { if (!built) Rebuild(); };
                Rebuild();
            }
        }

        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; Rebuild(); } }
        public void BeginUpdate() => BeginInit();
        public void EndUpdate() => EndInit();

        /// <summary>Rebuilds every bar's strip from its links and places them in the dock controls.</summary>
        public void Rebuild()
        {
            if (init > 0 || form == null) return;
            built = true;
            form.SuspendLayout();
            foreach (var bar in Bars)
            {
                bar.Strip?.Dispose();
                bar.Strip = null;
                // A bar with DockStyle None gets no strip here and so is not shown, whereas
                // DevExpress shows such a bar floating.
                if (!bar.Visible || bar.DockStyle == BarDockStyle.None) continue;
                var strip = bar == MainMenu ? new MenuStrip() : bar == StatusBar ? new StatusStrip { SizingGrip = false } : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
                strip.Dock = DockStyle.None;
                strip.AutoSize = true;
                strip.Stretch = true;
                strip.CanOverflow = true;
                strip.ShowItemToolTips = true;
                if (bar.LinksPersistInfo.Any(l => l.Item is BarLargeButtonItem && l.Item.ImageOptions.LargeImage == null && l.Item.ImageOptions.Image?.Width >= 24))
                    strip.ImageScalingSize = new Size(32, 32);
                AddLinks(strip.Items, bar.LinksPersistInfo, bar == MainMenu, bar == StatusBar);
                if (bar != MainMenu && bar != StatusBar) BarItem.FitHeight(strip);
                bar.Strip = strip;
            }
            foreach (var group in Bars.Where(b => b.Strip != null).GroupBy(b => b.DockStyle))
            {
                var dock = DockFor(group.Key);
                // A Standalone bar gets a strip but no dock control here, so it is never placed on
                // the form.
                if (dock == null) continue;
                var bars = group.OrderBy(b => b.DockRow).ThenBy(b => b.DockCol).ToList();
                // Docked strips stack from the last added, so they are added bottom row first.
                foreach (var bar in Enumerable.Reverse(bars)) { bar.Strip!.Dock = DockStyle.Top; dock.Controls.Add(bar.Strip); }
                if (group.Key is not (BarDockStyle.Top or BarDockStyle.Bottom)) continue;
                // The dock keeps the strips' height, also when later images or captions change it.
                void Fit() => dock.Height = bars.Sum(b => b.Strip!.AutoSize ? b.Strip.GetPreferredSize(new Size(Math.Max(form.ClientSize.Width, 200), 0)).Height : b.Strip.Height);
                Fit();
                foreach (var bar in bars) bar.Strip!.SizeChanged += (_, _) => Fit();
            }
            foreach (var dock in DockControls.Where(d => d.Dock is DockStyle.Left or DockStyle.Right)) dock.Width = 0;
            form.ResumeLayout(true);
        }

        BarDockControl? DockFor(BarDockStyle style)
        {
            var dock = style switch { BarDockStyle.Top => DockStyle.Top, BarDockStyle.Bottom => DockStyle.Bottom, BarDockStyle.Left => DockStyle.Left, BarDockStyle.Right => DockStyle.Right, _ => DockStyle.None };
            if (dock == DockStyle.None) return null;
            var control = DockControls.FirstOrDefault(d => d.Dock == dock);
            if (control == null)
            {
                control = new BarDockControl { Dock = dock, Manager = this };
                DockControls.Add(control);
                form!.Controls.Add(control);
            }
            if (control.Parent == null) form!.Controls.Add(control);
            return control;
        }

        /// <summary>Mono opens a drop-down at its button even where it runs off the screen; .NET moves it back on.</summary>
        internal static void KeepOnScreen(ToolStripDropDown dropDown) => dropDown.Opened += (_, _) =>
        {
            var area = Screen.FromControl(dropDown).WorkingArea;
            if (dropDown.Right > area.Right) dropDown.Left = Math.Max(area.Left, area.Right - dropDown.Width);
        };

        /// <summary>Adds the views of links to a strip's or drop-down's items; a link that begins a group gets a separator.</summary>
        internal static void AddLinks(ToolStripItemCollection target, IEnumerable<BarItemLink> links, bool inMenu, bool statusBar)
        {
            foreach (var link in links)
            {
                if (link.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(link.Item.CreateView(link, inMenu, statusBar));
            }
        }
    }

    public partial class PopupMenuBase : Component { }

    /// <summary>A context menu of bar items; shown as a ContextMenuStrip or as a button's drop-down.</summary>
    public partial class PopupMenu : PopupMenuBase, ISupportInitialize
    {
        int init;
        readonly List<ToolStripDropDown> attached = new();
        public PopupMenu() { LinksPersistInfo.Changed += (_, _) => Refill(); ItemLinks = new BarItemLinkCollection(LinksPersistInfo); }
        public PopupMenu(BarManager manager) : this() => Manager = manager;
        public BarManager? Manager { get; set; }
        public string? Name { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new();
        public BarItemLinkCollection ItemLinks { get; }
        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);
        public void AddItems(BarItem[] items) { foreach (var i in items) AddItem(i); }
        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; Refill(); } }

        /// <summary>Makes a drop-down show this menu's items.</summary>
        internal void AttachTo(ToolStripDropDown dropDown)
        {
            attached.Add(dropDown);
            BarManager.KeepOnScreen(dropDown);
            dropDown.Disposed += (_, _) => attached.Remove(dropDown);
            Fill(dropDown);
        }

        void Fill(ToolStripDropDown dropDown)
        {
            foreach (var old in dropDown.Items.Cast<ToolStripItem>().ToList()) old.Dispose();
            BarManager.AddLinks(dropDown.Items, LinksPersistInfo, true, false);
        }

        void Refill() { if (init == 0) foreach (var d in attached.ToList()) Fill(d); }

    }
}
