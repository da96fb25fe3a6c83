// Stand-in for DevExpress.XtraTab (DevExpress can't be had): a tab control whose pages can be hidden
// (PageVisible) and reordered, over the WinForms TabControl.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public enum TabHeaderLocation { Top, Bottom, Left, Right }

    public partial class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage? prevPage, XtraTabPage? page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage? Page { get; }
        public XtraTabPage? PrevPage { get; }
    }
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    /// <summary>A page; hidden pages stay in the control's TabPages but leave the tab strip.</summary>
    public partial class XtraTabPage : TabPage
    {
        bool pageVisible = true, pageEnabled = true;
        public XtraTabPage() => UseVisualStyleBackColor = true;
        internal XtraTabControl? Owner { get; set; }
        public bool PageVisible { get => pageVisible; set { pageVisible = value; Owner?.SyncPages(); } }
        public bool PageEnabled { get => pageEnabled; set { pageEnabled = value; Enabled = value; } }
    }

    public partial class XtraTabPageCollection : Collection<XtraTabPage>
    {
        readonly XtraTabControl owner;
        internal XtraTabPageCollection(XtraTabControl owner) => this.owner = owner;
        protected override void InsertItem(int index, XtraTabPage item) { if (Contains(item)) return; item.Owner = owner; base.InsertItem(index, item); owner.SyncPages(); }
        protected override void RemoveItem(int index) { this[index].Owner = null; base.RemoveItem(index); owner.SyncPages(); }
        protected override void ClearItems() { foreach (var p in this) p.Owner = null; base.ClearItems(); owner.SyncPages(); }
        public void AddRange(XtraTabPage[] pages) { foreach (var p in pages) Add(p); }
        /// <summary>Moves a page to a new position.</summary>
        public void Move(int newIndex, XtraTabPage page)
        {
            if (!Contains(page)) return;
            Items.Remove(page);
            Items.Insert(Math.Max(0, Math.Min(newIndex, Count)), page);
            owner.SyncPages();
        }
    }

    /// <summary>A TabControl showing the visible pages of <see cref="TabPages"/> in their order.</summary>
    public partial class XtraTabControl : TabControl, ISupportInitialize
    {
        int init;
        bool syncing;
        XtraTabPage? previous;
        public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }
        public new XtraTabPageCollection TabPages { get; }
        public event TabPageChangedEventHandler? SelectedPageChanged;
        public TabHeaderLocation HeaderLocation
        {
            get => Alignment switch { TabAlignment.Bottom => TabHeaderLocation.Bottom, TabAlignment.Left => TabHeaderLocation.Left, TabAlignment.Right => TabHeaderLocation.Right, _ => TabHeaderLocation.Top };
            set => Alignment = value switch { TabHeaderLocation.Bottom => TabAlignment.Bottom, TabHeaderLocation.Left => TabAlignment.Left, TabHeaderLocation.Right => TabAlignment.Right, _ => TabAlignment.Top };
        }
        public XtraTabPage? SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set { if (value != null && base.TabPages.Contains(value)) SelectedTab = value; }
        }
        public int SelectedTabPageIndex { get => SelectedTabPage == null ? -1 : TabPages.IndexOf(SelectedTabPage); set { if (value >= 0 && value < TabPages.Count) SelectedTabPage = TabPages[value]; } }

        /// <summary>Puts the visible pages on the strip in collection order, keeping the selection.</summary>
        internal void SyncPages()
        {
            if (init > 0) return;
            var selected = SelectedTab;
            var visible = TabPages.Where(p => p.PageVisible).ToList();
            if (base.TabPages.Cast<TabPage>().SequenceEqual(visible)) return;
            syncing = true;
            try
            {
                SuspendLayout();
                base.TabPages.Clear();
                foreach (var p in visible) base.TabPages.Add(p);
                if (selected != null && visible.Contains(selected)) SelectedTab = selected;
                ResumeLayout();
            }
            finally { syncing = false; }
            OnSelectedIndexChanged(EventArgs.Empty);
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            if (!syncing && e.TabPage is XtraTabPage { PageEnabled: false }) e.Cancel = true;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var page = SelectedTabPage;
            if (page == previous) return;
            var prev = previous;
            previous = page;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prev, page));
        }

        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; SyncPages(); } }

        protected override void WndProc(ref Message m) { if (EmptyTabs.FocusWithoutTabs(this, m)) DefWndProc(ref m); else base.WndProc(ref m); }
        /// <summary>
        /// With no pages, this control raises no Enter or Leave event when focus moves in or out. A
        /// WinForms control normally raises both whatever its contents, so code hooked to Enter or
        /// Leave on an empty tab control never runs here.
        /// </summary>
        protected override void OnEnter(EventArgs e) { if (TabCount > 0) base.OnEnter(e); }
        protected override void OnLeave(EventArgs e) { if (TabCount > 0) base.OnLeave(e); }
    }

    /// <summary>Mono's tab control keeps its selected index when its pages go, then throws on focus messages and
    /// Enter/Leave; a tab control without pages lets these pass.</summary>
    internal sealed class EmptyTabs : TabControl
    {
        internal static bool FocusWithoutTabs(TabControl c, Message m) => c.TabCount == 0 && m.Msg is 0x0007 or 0x0008;
        protected override void WndProc(ref Message m) { if (FocusWithoutTabs(this, m)) DefWndProc(ref m); else base.WndProc(ref m); }
        protected override void OnEnter(EventArgs e) { if (TabCount > 0) base.OnEnter(e); }
        protected override void OnLeave(EventArgs e) { if (TabCount > 0) base.OnLeave(e); }
    }
}
