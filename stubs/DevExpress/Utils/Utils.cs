// Stand-in for DevExpress.Utils and DevExpress.Utils.Menu (DevExpress can't be had): appearance and
// options objects, tool tips, image collections and the popup menu items, over WinForms.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Locations { Default, Left, Top, Right, Bottom }
    public enum ToolTipAnchor { Default, Object, Cursor }

    public partial class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public partial class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    /// <summary>Colours, font and text options of a painted element; owners apply it when <see cref="Changed"/> fires.</summary>
    public partial class AppearanceObject
    {
        Color backColor, foreColor;
        Font? font;
        FontStyle fontStyleDelta;
        public event EventHandler? Changed;
        public AppearanceOptions Options { get; } = new();
        public TextOptions TextOptions { get; } = new();
        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = true; OnChanged(); } }
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = true; OnChanged(); } }
        public Font Font { get => font ?? Control.DefaultFont; set { font = value; Options.UseFont = true; OnChanged(); } }
        public FontStyle FontStyleDelta { get => fontStyleDelta; set { fontStyleDelta = value; OnChanged(); } }
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>Applies the set colours and font to a WinForms control.</summary>
        public void ApplyTo(Control control)
        {
            if (Options.UseBackColor && !backColor.IsEmpty) control.BackColor = backColor;
            if (Options.UseForeColor && !foreColor.IsEmpty) control.ForeColor = foreColor;
            var f = font ?? control.Font;
            if (font != null || fontStyleDelta != FontStyle.Regular) control.Font = new Font(f, f.Style | fontStyleDelta);
        }

        /// <summary>Applies colours and font to a grid cell style.</summary>
        public void ApplyTo(DataGridViewCellStyle style)
        {
            if (Options.UseBackColor && !backColor.IsEmpty) style.BackColor = backColor;
            if (Options.UseForeColor && !foreColor.IsEmpty) style.ForeColor = foreColor;
            if (font != null) style.Font = font;
            if (fontStyleDelta != FontStyle.Regular) { var f = style.Font ?? font ?? Control.DefaultFont; style.Font = new Font(f, f.Style | fontStyleDelta); }
            if (TextOptions.WordWrap == WordWrap.Wrap) style.WrapMode = DataGridViewTriState.True;
            if (TextOptions.HAlignment == HorzAlignment.Near) style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            else if (TextOptions.HAlignment == HorzAlignment.Center) style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            else if (TextOptions.HAlignment == HorzAlignment.Far) style.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        public void Assign(AppearanceObject other)
        {
            backColor = other.backColor; foreColor = other.foreColor; font = other.font; fontStyleDelta = other.fontStyleDelta;
            Options.UseBackColor = other.Options.UseBackColor; Options.UseForeColor = other.Options.UseForeColor; Options.UseFont = other.Options.UseFont;
            // VAlignment and Options.UseTextOptions are not copied in this stub, so after Assign
            // they keep their old values. DevExpress's Assign takes every appearance setting from
            // the source object.
            TextOptions.HAlignment = other.TextOptions.HAlignment; TextOptions.WordWrap = other.TextOptions.WordWrap;
            OnChanged();
        }
    }

    public partial class AppearanceObjectEx : AppearanceObject { }
    public partial class SerializableAppearanceObject : AppearanceObjectEx { }

    public partial class KeyShortcut
    {
        public KeyShortcut(Keys key) => Key = key;
        public Keys Key { get; }
    }

    public partial class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta) { }
    }

    /// <summary>A list of images of one size (an ImageList).</summary>
    public partial class ImageCollection : Component
    {
        public ImageList ImageList { get; } = new() { ColorDepth = ColorDepth.Depth32Bit };
        public Size ImageSize { get => ImageList.ImageSize; set => ImageList.ImageSize = value; }
        public ImageList.ImageCollection Images => ImageList.Images;
        public void AddImage(Image image) => ImageList.Images.Add(image);
        protected override void Dispose(bool disposing) { if (disposing) ImageList.Dispose(); base.Dispose(disposing); }
    }

    public partial class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public ToolTipControlInfo(object obj, string text, string title) : this(obj, text) => Title = title;
        public object Object { get; }
        public string Text { get; set; }
        public string? Title { get; set; }
    }

    public partial class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, Point position) { SelectedControl = control; ControlMousePosition = position; }
        public Control SelectedControl { get; }
        public Point ControlMousePosition { get; }
        public ToolTipControlInfo? Info { get; set; }
    }
    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    /// <summary>Shows tool tips over the controls it is set on: asks <see cref="GetActiveObjectInfo"/> what to show where the mouse rests.</summary>
    public partial class ToolTipController : Component
    {
        readonly ToolTip tip = new();
        readonly Dictionary<Control, object?> shown = new();
        public ToolTipController() { }
        public ToolTipController(IContainer container) : this() => container.Add(this);
        public event ToolTipControllerGetActiveObjectInfoEventHandler? GetActiveObjectInfo;

        /// <summary>Starts asking for tool tips over this control.</summary>
        public void Attach(Control control)
        {
            if (shown.ContainsKey(control)) return;
            shown[control] = null;
            control.MouseMove += (_, e) => Query(control, e.Location);
            control.MouseLeave += (_, _) => { tip.Hide(control); shown[control] = null; };
            control.Disposed += (_, _) => shown.Remove(control);
        }

        void Query(Control control, Point location)
        {
            var args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, location);
            GetActiveObjectInfo?.Invoke(this, args);
            var info = args.Info;
            if (info == null) { if (shown[control] != null) { tip.Hide(control); shown[control] = null; } return; }
            if (Equals(shown[control], info.Object)) return;
            shown[control] = info.Object;
            tip.ToolTipTitle = info.Title ?? "";
            // The tip shows on the first mouse move over a new object, with no initial delay. It
            // hides after a fixed five seconds. DevExpress waits for the controller's InitialDelay
            // before it shows a tip.
            tip.Show(info.Text, control, location.X + 12, location.Y + 18, 5000);
        }

        protected override void Dispose(bool disposing) { if (disposing) tip.Dispose(); base.Dispose(disposing); }
    }

    public partial class SuperToolTip { }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>A popup-menu item; becomes a ToolStripMenuItem when the menu is shown.</summary>
    public partial class DXMenuItem
    {
        public DXMenuItem() : this("") { }
        public DXMenuItem(string caption) => Caption = caption;
        public DXMenuItem(string caption, EventHandler click) : this(caption) => Click += click;
        public string Caption { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public Image? Image { get; set; }
        public object? Tag { get; set; }
        public event EventHandler? Click;
        public void OnClick() => Click?.Invoke(this, EventArgs.Empty);

        public virtual ToolStripItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this };
            item.Click += (_, _) => OnClick();
            return item;
        }
    }

    public partial class DXMenuItemCollection : System.Collections.ObjectModel.Collection<DXMenuItem> { }

    public partial class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem() { }
        public DXSubMenuItem(string caption) : base(caption) { }
        public DXMenuItemCollection Items { get; } = new();

        public override ToolStripItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this };
            AddItems(item.DropDownItems, Items);
            return item;
        }

        internal static void AddItems(ToolStripItemCollection target, IEnumerable<DXMenuItem> items)
        {
            foreach (var i in items)
            {
                if (i.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(i.CreateToolStripItem());
            }
        }
    }

    /// <summary>A context menu: shown as a ContextMenuStrip.</summary>
    public partial class DXPopupMenu : DXSubMenuItem
    {
        public DXPopupMenu() { }
        public DXPopupMenu(string caption) : base(caption) { }

        public virtual void ShowPopup(Control control, Point position)
        {
            var strip = new ContextMenuStrip();
            AddItems(strip.Items, Items);
            strip.Closed += (_, _) => control.BeginInvoke(new Action(strip.Dispose));
            strip.Show(control, position);
        }
    }
}
