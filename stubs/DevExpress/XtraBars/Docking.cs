// Stand-in for DevExpress.XtraBars.Alerter, .Docking and .Docking2010 (DevExpress can't be had):
// toast alerts, floating dock panels and the tabbed document manager over MDI children.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars.Alerter
{
    public partial class AlertButton
    {
        public AlertButton() { }
        public AlertButton(Image image) => Image = image;
        public Image? Image { get; set; }
        public string? Hint { get; set; }
        public string? Name { get; set; }
    }

    public partial class AlertButtonCollection : Collection<AlertButton> { }

    /// <summary>The small window of one alert.</summary>
    public partial class AlertFormCore : Form
    {
        public AlertFormCore()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(340, 120);
        }
    }

    public partial class AlertClickEventArgs : EventArgs
    {
        public AlertClickEventArgs(AlertFormCore form) => AlertForm = form;
        public AlertFormCore AlertForm { get; }
    }
    public delegate void AlertClickEventHandler(object sender, AlertClickEventArgs e);

    public partial class AlertButtonClickEventArgs : EventArgs
    {
        public AlertButtonClickEventArgs(AlertButton button, AlertFormCore form) { Button = button; AlertForm = form; }
        public AlertButton Button { get; }
        public string? ButtonName => Button.Name;
        public AlertFormCore AlertForm { get; }
    }
    public delegate void AlertButtonClickEventHandler(object sender, AlertButtonClickEventArgs e);

    /// <summary>Shows alerts as small windows in the screen's lower right corner, closed after a delay.</summary>
    public partial class AlertControl : Component
    {
        public AlertControl() { }
        public AlertControl(IContainer container) : this() => container.Add(this);
        public AlertButtonCollection Buttons { get; } = new();
        /// <summary>
        /// ShowPinButton is only stored: no pin button is made, and an alert stays open only while
        /// the cursor is over it, whereas DevExpress shows a pin that keeps the alert open.
        /// </summary>
        public bool ShowPinButton { get; set; } = true;
        public event AlertClickEventHandler? AlertClick;
        public event AlertButtonClickEventHandler? ButtonClick;

        public void Show(Form? owner, string caption, string text) => Show(owner, caption, text, null);
        public void Show(Form? owner, string caption, string text, Image? image)
        {
            var form = new AlertFormCore { Text = caption };
            var body = new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(4), Cursor = Cursors.Hand };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 26, FlowDirection = FlowDirection.RightToLeft };
            var tips = new ToolTip();
            foreach (var b in Buttons)
            {
                var button = new Button { Image = b.Image, Text = b.Image == null ? b.Hint : "", Size = new Size(26, 22), FlatStyle = FlatStyle.Flat };
                tips.SetToolTip(button, b.Hint);
                var ab = b;
                button.Click += (_, _) => ButtonClick?.Invoke(this, new AlertButtonClickEventArgs(ab, form));
                buttons.Controls.Add(button);
            }
            form.Controls.Add(body);
            if (image != null) form.Controls.Add(new PictureBox { Image = image, Dock = DockStyle.Left, Width = image.Width + 8, SizeMode = PictureBoxSizeMode.CenterImage });
            form.Controls.Add(buttons);
            body.Click += (_, _) => AlertClick?.Invoke(this, new AlertClickEventArgs(form));
            var area = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1024, 768);
            // Every alert is placed in the same corner, so alerts shown together cover one
            // another, whereas DevExpress stacks the visible alerts.
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - form.Height - 8);
            var timer = new System.Windows.Forms.Timer { Interval = 7000 };
            timer.Tick += (_, _) => { timer.Stop(); if (!form.IsDisposed && !form.Bounds.Contains(Cursor.Position)) form.Close(); else timer.Start(); };
            form.FormClosed += (_, _) => { timer.Dispose(); tips.Dispose(); form.Dispose(); };
            form.Show(owner);
            timer.Start();
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
    public enum DockVisibility { Visible, Hidden, AutoHide }

    public partial class DockPanelOptions
    {
        public bool AllowDockAsTabbedDocument { get; set; }
        public bool AllowDockBottom { get; set; } = true;
        public bool AllowDockFill { get; set; } = true;
        public bool AllowDockLeft { get; set; } = true;
        public bool AllowDockRight { get; set; } = true;
        public bool AllowDockTop { get; set; } = true;
        /// <summary>
        /// ShowAutoHideButton is not read and no auto-hide button is made.
        /// </summary>
        public bool ShowAutoHideButton { get; set; }
        public bool ShowCloseButton { get; set; } = true;
    }

    public partial class ControlContainer : Panel { }

    /// <summary>A floating panel: lives in an owned tool window shown while Visibility is Visible.</summary>
    public partial class DockPanel : Panel
    {
        readonly DockManager manager;
        Form? window;
        DockVisibility visibility = DockVisibility.Hidden;
        internal DockPanel(DockManager manager)
        {
            this.manager = manager;
            Dock = DockStyle.Fill;
            Controls.Add(ControlContainer);
        }
        public ControlContainer ControlContainer { get; } = new() { Dock = DockStyle.Fill };
        public DockPanelOptions Options { get; } = new();
        public Point FloatLocation { get; set; }
        public Size FloatSize { get; set; } = new(300, 300);
        public override string Text { get => base.Text; set { base.Text = value; if (window != null) window.Text = value; } }

        public DockVisibility Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                // Only Visible shows the window: AutoHide takes the else branch and hides the
                // panel like Hidden, whereas DevExpress collapses an auto-hide panel to a tab at
                // the form's edge.
                if (value == DockVisibility.Visible)
                {
                    if (window == null || window.IsDisposed)
                    {
                        window = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Text = Text, ControlBox = Options.ShowCloseButton };
                        window.Controls.Add(this);
                        window.FormClosing += (_, e) =>
                        {
                            if (e.CloseReason != CloseReason.UserClosing) return;
                            var args = new DockPanelCancelEventArgs(this);
                            manager.RaiseClosingPanel(args);
                            e.Cancel = true;
                            if (!args.Cancel) Visibility = DockVisibility.Hidden;
                        };
                    }
                    window.Location = FloatLocation;
                    window.Size = FloatSize;
                    window.Show(manager.Form as Form ?? manager.Form?.FindForm());
                }
                else if (window != null && !window.IsDisposed)
                {
                    FloatLocation = window.Location;
                    FloatSize = window.Size;
                    window.Hide();
                }
            }
        }

        protected override void Dispose(bool disposing) { if (disposing && window != null && !window.IsDisposed) { window.Controls.Remove(this); window.Dispose(); } base.Dispose(disposing); }
    }

    public partial class DockPanelCancelEventArgs : CancelEventArgs
    {
        public DockPanelCancelEventArgs(DockPanel panel) => Panel = panel;
        public DockPanel Panel { get; }
    }
    public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);

    /// <summary>Creates the floating panels of a form.</summary>
    public partial class DockManager : Component
    {
        public DockManager() { }
        public DockManager(IContainer container) : this() => container.Add(this);
        public Control? Form { get; set; }
        public List<DockPanel> Panels { get; } = new();
        public event DockPanelCancelEventHandler? ClosingPanel;
        internal void RaiseClosingPanel(DockPanelCancelEventArgs e) => ClosingPanel?.Invoke(this, e);
        /// <summary>
        /// The style argument is ignored: each panel lives in its own floating tool window, whereas
        /// DevExpress docks a panel to the edge or fill the style names.
        /// </summary>
        public DockPanel AddPanel(DockingStyle style)
        {
            var panel = new DockPanel(this);
            Panels.Add(panel);
            return panel;
        }
        protected override void Dispose(bool disposing) { if (disposing) foreach (var p in Panels) p.Dispose(); base.Dispose(disposing); }
    }
}

namespace DevExpress.XtraBars.Docking2010
{
    using DevExpress.XtraBars.Docking2010.Views;

    /// <summary>Shows the MDI children of <see cref="MdiParent"/> as documents of its <see cref="View"/>.</summary>
    public partial class DocumentManager : Component
    {
        Form? mdiParent;
        BaseView? view;
        public DocumentManager() { }
        public DocumentManager(IContainer container) : this() => container.Add(this);
        public Form? MdiParent { get => mdiParent; set { mdiParent = value; Attach(); } }
        public BaseView? View { get => view; set { view = value; Attach(); } }
        void Attach() { if (mdiParent != null && view != null) view.Attach(this, mdiParent); }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views
{
    using DevExpress.XtraBars.Docking2010.Views.Tabbed;

    /// <summary>A document: one MDI child form.</summary>
    public partial class BaseDocument : Component
    {
        public BaseDocument(Control control) => Control = control;
        public Control Control { get; }
    }

    public partial class BaseDocumentCollection : IEnumerable<BaseDocument>
    {
        internal readonly List<BaseDocument> List = new();
        public int Count => List.Count;
        public BaseDocument this[int index] => List[index];
        public IEnumerator<BaseDocument> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial interface IBaseViewController
    {
        bool Activate(BaseDocument document);
        bool Close(BaseDocument document);
    }

    /// <summary>Base of the document views: the documents and a controller acting on them.</summary>
    public abstract partial class BaseView : Component
    {
        public BaseDocumentCollection Documents { get; } = new();
        public abstract IBaseViewController Controller { get; }
        public DocumentManager? Manager { get; private set; }
        protected Form? MdiParent { get; private set; }
        public BaseDocument? ActiveDocument { get; protected set; }

        internal void Attach(DocumentManager manager, Form parent)
        {
            if (MdiParent == parent) return;
            Manager = manager;
            MdiParent = parent;
            parent.IsMdiContainer = true;
            OnAttached();
        }
        protected virtual void OnAttached() { }

        /// <summary>Makes a form an MDI child shown as a new document.</summary>
        public virtual BaseDocument AddDocument(Control control)
        {
            var existing = Documents.FirstOrDefault(d => d.Control == control);
            if (existing != null) return existing;
            var doc = CreateDocument(control);
            Documents.List.Add(doc);
            if (control is Form f)
            {
                if (MdiParent != null && f.MdiParent != MdiParent) f.MdiParent = MdiParent;
                f.FormClosed += (_, _) => RemoveDocument(doc);
                f.Activated += (_, _) => OnDocumentActivated(doc);
                f.TextChanged += (_, _) => OnDocumentsChanged();
            }
            OnDocumentAdded(doc);
            return doc;
        }
        protected virtual BaseDocument CreateDocument(Control control) => new BaseDocument(control);
        protected virtual void OnDocumentAdded(BaseDocument doc) { }
        protected virtual void OnDocumentsChanged() { }
        protected virtual void OnDocumentActivated(BaseDocument doc) => ActiveDocument = doc;
        internal virtual void RemoveDocument(BaseDocument doc) { Documents.List.Remove(doc); if (ActiveDocument == doc) ActiveDocument = null; }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views.Tabbed
{
    using DevExpress.XtraBars.Docking2010.Views;

    public partial class Document : BaseDocument
    {
        public Document(Control control) : base(control) { }
        public DocumentGroup? Parent { get; internal set; }
    }

    public partial class DocumentCollection : IEnumerable<Document>
    {
        internal readonly List<Document> List = new();
        public int Count => List.Count;
        public Document this[int index] => List[index];
        public bool Contains(Document doc) => List.Contains(doc);
        public IEnumerator<Document> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A group of documents: a tab strip over one column of the MDI area.</summary>
    public partial class DocumentGroup
    {
        public DocumentCollection Items { get; } = new();
        public string? AccessibleName { get; set; }
        Document? selected;
        public Document? SelectedDocument { get => selected; internal set { if (selected != value) Previous = selected; selected = value; } }
        /// <summary>The document selected before the current one; it is shown again when the current one leaves.</summary>
        internal Document? Previous { get; private set; }
        internal Document? Fallback => Previous != null && Items.List.Contains(Previous) ? Previous : Items.List.LastOrDefault();
        internal readonly ToolStrip Strip = new() { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Fill, CanOverflow = true, RenderMode = ToolStripRenderMode.System };
    }

    public partial class DocumentGroupCollection : IEnumerable<DocumentGroup>
    {
        internal readonly List<DocumentGroup> List = new();
        public int Count => List.Count;
        public DocumentGroup this[int index] => List[index];
        public IEnumerator<DocumentGroup> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial interface ITabbedViewController : IBaseViewController
    {
        bool CreateNewDocumentGroup(Document document, Orientation orientation);
        bool Dock(Document document, DocumentGroup group);
    }

    /// <summary>Tabbed documents: a tab strip per group above the MDI area; each group's selected form fills its column.</summary>
    public partial class TabbedView : BaseView, ITabbedViewController
    {
        readonly TableLayoutPanel header = new() { Dock = DockStyle.Top, Height = 27, RowCount = 1, Margin = Padding.Empty, Padding = Padding.Empty };
        MdiClient? client;

        public TabbedView() { }
        public DocumentGroupCollection DocumentGroups { get; } = new();
        public override IBaseViewController Controller => this;
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        protected override void OnAttached()
        {
            client = MdiParent!.Controls.OfType<MdiClient>().First();
            MdiParent.Controls.Add(header);
            header.BringToFront();
            client.Resize += (_, _) => Arrange();
            MdiParent.MdiChildActivate += (_, _) =>
            {
                if (!selecting && MdiParent.ActiveMdiChild is { Visible: true } f && Documents.FirstOrDefault(d => d.Control == f) is Document d && d.Parent?.SelectedDocument != d) Select(d);
            };
        }

        protected override BaseDocument CreateDocument(Control control) => new Document(control);

        protected override void OnDocumentAdded(BaseDocument doc)
        {
            var d = (Document)doc;
            if (d.Control is Form f)
            {
                f.FormBorderStyle = FormBorderStyle.None;
                f.ControlBox = false;
                // A docked document keeps the bounds the view gives it; a centred start would move it.
                f.StartPosition = FormStartPosition.Manual;
            }
            var group = DocumentGroups.List.LastOrDefault(g => g.Items.List.Contains(ActiveDocument as Document ?? d)) ?? DocumentGroups.List.FirstOrDefault() ?? NewGroup();
            AddToGroup(d, group);
            Select(d);
        }

        DocumentGroup NewGroup()
        {
            var g = new DocumentGroup();
            DocumentGroups.List.Add(g);
            LayoutHeader();
            return g;
        }

        void AddToGroup(Document d, DocumentGroup g)
        {
            d.Parent?.Items.List.Remove(d);
            if (d.Parent != null && d.Parent.SelectedDocument == d) d.Parent.SelectedDocument = d.Parent.Fallback;
            var old = d.Parent;
            d.Parent = g;
            g.Items.List.Add(d);
            if (old != null && old != g) { RemoveEmptyGroup(old); FillStrip(old); }
            FillStrip(g);
        }

        void RemoveEmptyGroup(DocumentGroup g)
        {
            if (g.Items.Count > 0 || DocumentGroups.Count <= 1) return;
            DocumentGroups.List.Remove(g);
            LayoutHeader();
        }

        void LayoutHeader()
        {
            header.SuspendLayout();
            header.Controls.Clear();
            header.ColumnStyles.Clear();
            header.ColumnCount = Math.Max(DocumentGroups.Count, 1);
            for (var i = 0; i < DocumentGroups.Count; i++)
            {
                header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / DocumentGroups.Count));
                header.Controls.Add(DocumentGroups[i].Strip, i, 0);
            }
            header.ResumeLayout();
            Arrange();
        }

        /// <summary>Rebuilds a group's tabs: a button per document, the selected one checked, and a close button.</summary>
        void FillStrip(DocumentGroup g)
        {
            foreach (var old in g.Strip.Items.Cast<ToolStripItem>().ToList()) old.Dispose();
            foreach (var d in g.Items.List)
            {
                var doc = d;
                var tab = new ToolStripButton(d.Control.Text) { Checked = g.SelectedDocument == d, CheckOnClick = false, ToolTipText = d.Control.Text };
                tab.MouseUp += (_, e) => { if (e.Button == MouseButtons.Middle) Close(doc); else Select(doc); };
                g.Strip.Items.Add(tab);
                var close = new ToolStripButton("✕") { Margin = new Padding(0, 1, 6, 2), ToolTipText = "Закрыть", Visible = g.SelectedDocument == d };
                close.Click += (_, _) => Close(doc);
                g.Strip.Items.Add(close);
            }
        }

        protected override void OnDocumentsChanged() { foreach (var g in DocumentGroups) FillStrip(g); }

        protected override void OnDocumentActivated(BaseDocument doc)
        {
            base.OnDocumentActivated(doc);
            if (!selecting && doc is Document { Control.Visible: true } d && d.Parent?.SelectedDocument != d) Select(d);
        }

        void Select(Document d)
        {
            var g = d.Parent;
            if (g == null || selecting) return;
            selecting = true;
            try
            {
                g.SelectedDocument = d;
                ActiveDocument = d;
                FillStrip(g);
                Arrange();
                if (d.Control is Form f && MdiParent?.ActiveMdiChild != f) f.Activate();
            }
            finally { selecting = false; }
        }
        bool selecting;

        /// <summary>Each group's selected form fills the group's column of the MDI area; the other forms are hidden.</summary>
        void Arrange()
        {
            if (client == null || DocumentGroups.Count == 0) return;
            var area = client.ClientRectangle;
            var width = area.Width / DocumentGroups.Count;
            for (var i = 0; i < DocumentGroups.Count; i++)
            {
                var g = DocumentGroups[i];
                var rect = new Rectangle(area.Left + i * width, area.Top, i == DocumentGroups.Count - 1 ? area.Width - i * width : width, area.Height);
                foreach (var d in g.Items.List)
                {
                    if (d.Control is not Form f || f.IsDisposed) continue;
                    if (d == g.SelectedDocument)
                    {
                        f.WindowState = FormWindowState.Normal;
                        f.Bounds = rect;
                        if (!f.Visible && f.IsHandleCreated) f.Visible = true;
                    }
                    else if (f.Visible) f.Visible = false;
                }
            }
        }

        internal override void RemoveDocument(BaseDocument doc)
        {
            base.RemoveDocument(doc);
            if (doc is not Document d || d.Parent == null) return;
            var g = d.Parent;
            g.Items.List.Remove(d);
            if (g.SelectedDocument == d) g.SelectedDocument = g.Fallback;
            d.Parent = null;
            RemoveEmptyGroup(g);
            FillStrip(g);
            if (g.SelectedDocument != null) Select(g.SelectedDocument); else Arrange();
        }

        public bool Activate(BaseDocument document)
        {
            if (document is not Document d) return false;
            Select(d);
            return true;
        }

        public bool Close(BaseDocument document)
        {
            if (document.Control is Form f) { f.Close(); return f.IsDisposed || !Documents.List.Contains(document); }
            RemoveDocument(document);
            return true;
        }

        public bool CreateNewDocumentGroup(Document document, Orientation orientation)
        {
            // Orientation is only stored: Arrange always splits the MDI area into side-by-side
            // columns, even for Vertical, where DevExpress stacks the groups top to bottom.
            Orientation = orientation;
            var g = NewGroup();
            AddToGroup(document, g);
            Select(document);
            return true;
        }

        public bool Dock(Document document, DocumentGroup group)
        {
            if (!DocumentGroups.List.Contains(group)) return false;
            AddToGroup(document, group);
            Select(document);
            return true;
        }
    }
}
