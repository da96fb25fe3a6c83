// Stand-in for DevExpress.XtraEditors.Controls (DevExpress can't be had): editor buttons, item
// collections of the list editors and the event arguments of the editors.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Glyph, Ellipsis, Combo, Delete, Clear, OK, Close, Plus, Minus, Redo, Undo, Right, Left, Up, Down, DropDown, Search, SpinUp, SpinDown, SpinRight, SpinLeft, Separator }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum ShowDropDown { SingleClick, DoubleClick, Never }
    public enum EditValueChangedFiringMode { Default, Buffered }
    public enum BestFitMode { None, BestFit, BestFitResizePopup }
    public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze, StretchHorizontal, StretchVertical }
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

    public partial class EditorButtonImageOptions
    {
        public Image? Image { get; set; }
        public ImageAlignToText Location { get; set; }
    }

    /// <summary>A button of a button editor; the editor rebuilds its buttons when one changes.</summary>
    public partial class EditorButton
    {
        ButtonPredefines kind;
        bool enabled = true, visible = true;
        string? caption, toolTip;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) => this.kind = kind;
        /// <summary>
        /// The appearance arguments, superTip and toolTipAnchor are dropped in this stub, unlike
        /// DevExpress, where the button keeps them and uses them to draw itself and show its tip.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions? imageOptions, KeyShortcut? shortcut, SerializableAppearanceObject? appearance,
            SerializableAppearanceObject? appearanceHovered, SerializableAppearanceObject? appearancePressed,
            SerializableAppearanceObject? appearanceDisabled, string? toolTip, object? tag, SuperToolTip? superTip, ToolTipAnchor toolTipAnchor)
        {
            this.kind = kind; this.caption = caption; Width = width; this.enabled = enabled; this.visible = visible; IsLeft = isLeft;
            if (imageOptions != null) ImageOptions = imageOptions;
            Shortcut = shortcut; this.toolTip = toolTip; Tag = tag;
        }

        internal event EventHandler? Changed;
        void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public ButtonPredefines Kind { get => kind; set { kind = value; OnChanged(); } }
        public string? Caption { get => caption; set { caption = value; OnChanged(); } }
        public bool Enabled { get => enabled; set { enabled = value; OnChanged(); } }
        public bool Visible { get => visible; set { visible = value; OnChanged(); } }
        public string? ToolTip { get => toolTip; set { toolTip = value; OnChanged(); } }
        public int Width { get; set; } = -1;
        public bool IsLeft { get; set; }
        public object? Tag { get; set; }
        public KeyShortcut? Shortcut { get; set; }
        public EditorButtonImageOptions ImageOptions { get; private set; } = new();
        public Image? Image { get => ImageOptions.Image; set { ImageOptions.Image = value; OnChanged(); } }
        public int Index { get; internal set; }
        internal bool IsDefaultButton { get; set; }

        public event EventHandler? Click;
        internal void RaiseClick(object sender) => Click?.Invoke(sender, EventArgs.Empty);

        /// <summary>The text on the button: its caption, else a sign for its kind.</summary>
        public string DisplayCaption => !string.IsNullOrEmpty(caption) ? caption! : kind switch
        {
            ButtonPredefines.Ellipsis => "…",
            ButtonPredefines.Combo or ButtonPredefines.DropDown or ButtonPredefines.Down or ButtonPredefines.SpinDown => "▾",
            ButtonPredefines.Up or ButtonPredefines.SpinUp => "▴",
            ButtonPredefines.Delete or ButtonPredefines.Clear or ButtonPredefines.Close => "✕",
            ButtonPredefines.OK => "✓",
            ButtonPredefines.Plus => "+",
            ButtonPredefines.Minus => "−",
            ButtonPredefines.Right or ButtonPredefines.SpinRight => "›",
            ButtonPredefines.Left or ButtonPredefines.SpinLeft => "‹",
            ButtonPredefines.Search => "⌕",
            ButtonPredefines.Redo => "↷",
            ButtonPredefines.Undo => "↶",
            _ => ""
        };
    }

    public partial class EditorButtonCollection : Collection<EditorButton>
    {
        public event EventHandler? Changed;
        void OnChanged() { for (var i = 0; i < Count; i++) this[i].Index = i; Changed?.Invoke(this, EventArgs.Empty); }
        void Hook(EditorButton b) => b.Changed += ItemChanged;
        void ItemChanged(object? s, EventArgs e) => Changed?.Invoke(this, EventArgs.Empty);
        protected override void InsertItem(int index, EditorButton item) { base.InsertItem(index, item); Hook(item); OnChanged(); }
        protected override void SetItem(int index, EditorButton item) { this[index].Changed -= ItemChanged; base.SetItem(index, item); Hook(item); OnChanged(); }
        protected override void RemoveItem(int index) { this[index].Changed -= ItemChanged; base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { foreach (var b in this) b.Changed -= ItemChanged; base.ClearItems(); OnChanged(); }
        internal Func<bool>? IsLoading;
        /// <summary>Adds the buttons; while the settings are being initialised they replace the default button.</summary>
        public void AddRange(IEnumerable<EditorButton?> buttons)
        {
            if (IsLoading?.Invoke() == true) foreach (var d in this.Where(x => x.IsDefaultButton).ToList()) Remove(d);
            foreach (var b in buttons) if (b != null) Add(b);
        }
        public EditorButton? this[ButtonPredefines kind] => this.FirstOrDefault(b => b.Kind == kind);
    }

    public partial class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) => Button = button;
        public EditorButton Button { get; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public partial class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object? oldValue, object? newValue) { OldValue = oldValue; NewValue = newValue; }
        public object? OldValue { get; }
        public object? NewValue { get; set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public partial class ConvertEditValueEventArgs : EventArgs
    {
        public ConvertEditValueEventArgs(object? value) => Value = value;
        public object? Value { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);

    public partial class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object? value, string displayText) { Value = value; DisplayText = displayText; }
        public object? Value { get; }
        public string DisplayText { get; set; }
    }
    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public partial class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(PopupCloseMode closeMode) => CloseMode = closeMode;
        public PopupCloseMode CloseMode { get; }
    }
    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    public partial class AddNewValueEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public object? NewValue { get; set; }
    }
    public delegate void AddNewValueEventHandler(object sender, AddNewValueEventArgs e);
}
