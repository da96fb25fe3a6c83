// Stand-in for DevExpress.XtraEditors.Repository (DevExpress can't be had): the repository items that
// hold an editor's settings and can create editors (grid cells share one item per column).
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor; editors created from it raise its events with themselves as sender.</summary>
    public partial class RepositoryItem : Component, ISupportInitialize
    {
        bool readOnly;
        string? nullText;
        public RepositoryItem() => Appearance.Changed += (_, _) => OnPropertiesChanged();

        /// <summary>Raised when a setting changes, so editors using this item refresh.</summary>
        public event EventHandler? PropertiesChanged;
        protected void OnPropertiesChanged() { if (initCount == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty); }
        int initCount;
        internal bool IsLoading => initCount > 0;
        public void BeginInit() => initCount++;
        public void EndInit() { if (--initCount <= 0) { initCount = 0; OnPropertiesChanged(); } }
        public void BeginUpdate() => BeginInit();
        public void EndUpdate() => EndInit();

        public string? Name { get; set; }
        public object? Tag { get; set; }
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnPropertiesChanged(); } }
        public string? NullText { get => nullText; set { nullText = value; OnPropertiesChanged(); } }
        public bool AllowMouseWheel { get; set; } = true;
        public bool AutoHeight { get; set; } = true;
        public int EditValueChangedDelay { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public AppearanceObject Appearance { get; } = new();
        public FormatInfo DisplayFormat { get; } = new();

        public event EventHandler? EditValueChanged;
        public event ChangingEventHandler? EditValueChanging;
        public event CustomDisplayTextEventHandler? CustomDisplayText;
        public event ConvertEditValueEventHandler? ParseEditValue;
        public event ConvertEditValueEventHandler? FormatEditValue;

        internal void RaiseEditValueChanged(BaseEdit editor) => EditValueChanged?.Invoke(editor, EventArgs.Empty);
        internal void RaiseEditValueChanging(BaseEdit editor, ChangingEventArgs e) => EditValueChanging?.Invoke(editor, e);

        /// <summary>Creates an editor that uses this item (for grid cells and editors built from an item).</summary>
        public virtual BaseEdit CreateEditor() { var e = CreateEditorCore(); e.SetRepositoryItem(this); return e; }
        protected virtual BaseEdit CreateEditorCore() => new BaseEdit();

        /// <summary>The text shown for a value: the item's formatting, then its CustomDisplayText handlers.</summary>
        public string GetDisplayText(object? value) => GetDisplayText(this, value);
        public virtual string GetDisplayText(object? sender, object? value)
        {
            var fv = new ConvertEditValueEventArgs(value);
            FormatEditValue?.Invoke(sender ?? this, fv);
            if (fv.Handled) value = fv.Value;
            var text = FormatValue(value);
            if (CustomDisplayText != null)
            {
                var e = new CustomDisplayTextEventArgs(value, text);
                CustomDisplayText(sender ?? this, e);
                text = e.DisplayText;
            }
            return text;
        }

        protected virtual string FormatValue(object? value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            // The format string is applied here whatever DisplayFormat.FormatType is, unlike
            // DevExpress, where a FormatType of None leaves the value unformatted.
            if (!string.IsNullOrEmpty(DisplayFormat.FormatString) && value is IFormattable f)
            {
                var fs = DisplayFormat.FormatString!;
                return fs.Contains("{0") ? string.Format(fs, value) : f.ToString(fs, null);
            }
            return Convert.ToString(value) ?? "";
        }

        /// <summary>Turns typed text into a value: ParseEditValue handlers first, then the item's own parsing.</summary>
        public virtual object? ParseText(string text, object? oldValue)
        {
            var e = new ConvertEditValueEventArgs(text);
            ParseEditValue?.Invoke(this, e);
            return e.Handled ? e.Value : ParseTextCore(text, oldValue);
        }
        protected virtual object? ParseTextCore(string text, object? oldValue) => text;
    }

    public partial class FormatInfo
    {
        public string? FormatString { get; set; }
        public FormatType FormatType { get; set; }
    }
    public enum FormatType { None, Numeric, DateTime, Custom }

    public partial class RepositoryItemTextEdit : RepositoryItem
    {
        TextEditStyles textEditStyle;
        int maxLength;
        public MaskProperties Mask { get; } = new();
        public string? EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }
        public TextEditStyles TextEditStyle { get => textEditStyle; set { textEditStyle = value; OnPropertiesChanged(); } }
        public int MaxLength { get => maxLength; set { maxLength = value; OnPropertiesChanged(); } }
        public bool IsTextEditable => TextEditStyle == TextEditStyles.Standard;
        protected override BaseEdit CreateEditorCore() => new TextEdit();

        protected override string FormatValue(object? value)
        {
            if (value is IFormattable f && value is not string && Mask.UseMaskAsDisplayFormat && !string.IsNullOrEmpty(Mask.EditMask))
                return f.ToString(Mask.EditMask, null);
            return base.FormatValue(value);
        }
    }

    public partial class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit()
        {
            Buttons.Changed += (_, _) => OnPropertiesChanged();
            Buttons.IsLoading = () => IsLoading;
            CreateDefaultButton();
        }
        /// <summary>A plain button editor starts with one ellipsis button.</summary>
        protected virtual void CreateDefaultButton() => Buttons.Add(new EditorButton { IsDefaultButton = true });
        public EditorButtonCollection Buttons { get; } = new();
        public event ButtonPressedEventHandler? ButtonClick;
        public event ButtonPressedEventHandler? ButtonPressed;
        /// <summary>
        /// This stub raises ButtonPressed and then ButtonClick together for one click, whereas
        /// DevExpress raises ButtonPressed when a button is pressed down and ButtonClick only when
        /// the click completes.
        /// </summary>
        internal void RaiseButtonClick(BaseEdit editor, ButtonPressedEventArgs e) { ButtonPressed?.Invoke(editor, e); ButtonClick?.Invoke(editor, e); }
        protected override BaseEdit CreateEditorCore() => new ButtonEdit();
    }

    public partial class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        /// <summary>
        /// An empty override, so popup editors built from this item start with no buttons in this
        /// stub, unlike DevExpress, where popup editors start with a drop-down button.
        /// </summary>
        protected override void CreateDefaultButton() { }
        public Size PopupFormSize { get; set; }
        public bool PopupSizeable { get; set; } = true;
        public ShowDropDown ShowDropDown { get; set; } = ShowDropDown.SingleClick;
        public event CancelEventHandler? QueryPopUp;
        public event EventHandler? Popup;
        public event ClosedEventHandler? Closed;
        internal void RaiseQueryPopUp(BaseEdit editor, CancelEventArgs e) => QueryPopUp?.Invoke(editor, e);
        internal void RaisePopup(BaseEdit editor) => Popup?.Invoke(editor, EventArgs.Empty);
        internal void RaiseClosed(BaseEdit editor, ClosedEventArgs e) => Closed?.Invoke(editor, e);
        protected override BaseEdit CreateEditorCore() => new PopupBaseEdit();
    }

    public partial class RepositoryItemPopupBaseAutoSearchEdit : RepositoryItemPopupBase { }

    /// <summary>The repository items of a grid (GridControl.RepositoryItems).</summary>
    public partial class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (var i in items) Add(i); }
        public RepositoryItem? this[string name] => this.FirstOrDefault(i => i.Name == name);
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, Numeric, DateTime, RegEx, Simple, Regular, DateTimeAdvancingCaret }

    public partial class MaskProperties
    {
        public string? EditMask { get; set; }
        public MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}
