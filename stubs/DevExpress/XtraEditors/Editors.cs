// Stand-in for DevExpress.XtraEditors editors (DevExpress can't be had): memo, date, spin, check,
// combo, image combo, radio group, picture, checked combo and lookup editors with their repository items.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A multi-line text editor.</summary>
    public partial class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            textBox.Multiline = true;
            textBox.AcceptsReturn = true;
            textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            Size = new Size(100, 60);
        }
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();
        protected override void OnPropertiesChanged()
        {
            textBox.WordWrap = Properties.WordWrap;
            textBox.AcceptsReturn = Properties.AcceptsReturn;
            textBox.ScrollBars = Properties.ScrollBars;
            base.OnPropertiesChanged();
        }
    }

    /// <summary>A text box showing the first line, with a drop-down multi-line editor.</summary>
    public partial class MemoExEdit : PopupBaseEdit
    {
        public new RepositoryItemMemoExEdit Properties => (RepositoryItemMemoExEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoExEdit();
        protected override PopupBaseForm CreatePopupForm() => new MemoPopupForm(this);

        sealed class MemoPopupForm : PopupBaseForm
        {
            readonly TextBox memo = new() { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            public MemoPopupForm(MemoExEdit owner) : base(owner)
            {
                var ok = new Button { Text = "OK", Dock = DockStyle.Right };
                var cancel = new Button { Text = "Отмена", Dock = DockStyle.Right };
                ok.Click += (_, _) => Accept();
                cancel.Click += (_, _) => OwnerEdit.CancelPopup();
                var bottom = new Panel { Dock = DockStyle.Bottom, Height = 26 };
                bottom.Controls.Add(ok); bottom.Controls.Add(cancel);
                Controls.Add(memo); Controls.Add(bottom);
                memo.ReadOnly = owner.Properties.ReadOnly;
            }
            public override Size DefaultPopupSize => new(400, 200);
            public override object? ResultValue { get => memo.Text; set => memo.Text = Convert.ToString(value) ?? ""; }
            protected override bool ProcessDialogKey(Keys keyData) => keyData == Keys.Enter ? false : base.ProcessDialogKey(keyData);
            protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.Enter && !e.Control) return; base.OnKeyDown(e); }
        }

        protected override void UpdateDisplay()
        {
            base.UpdateDisplay();
        }
    }

    /// <summary>A date editor: typed text or a MonthCalendar in the drop-down.</summary>
    public partial class DateEdit : PopupBaseEdit
    {
        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();
        public DateTime DateTime { get => EditValue is DateTime d ? d : DateTime.MinValue; set => EditValue = value; }
        protected override PopupBaseForm CreatePopupForm() => new CalendarPopupForm(this);

        sealed class CalendarPopupForm : PopupBaseForm
        {
            readonly MonthGrid calendar = new() { Location = new Point(1, 1) };
            object? value;
            public CalendarPopupForm(DateEdit owner) : base(owner)
            {
                var today = new Button { Text = "Сегодня", Dock = DockStyle.Left, Width = 90 };
                var clear = new Button { Text = "Очистить", Dock = DockStyle.Right, Width = 90 };
                today.Click += (_, _) => { value = DateTime.Today; Accept(); };
                clear.Click += (_, _) => { value = null; Accept(); };
                clear.Visible = owner.Properties.AllowNullInput != DefaultBoolean.False;
                var bottom = new Panel { Dock = DockStyle.Bottom, Height = 26 };
                bottom.Controls.Add(today); bottom.Controls.Add(clear);
                Controls.Add(calendar); Controls.Add(bottom);
                calendar.DatePicked += (_, _) => { value = KeepTime(calendar.Date); Accept(); };
            }
            DateTime KeepTime(DateTime date) => value is DateTime old ? date.Date + old.TimeOfDay : date.Date;
            public override Size DefaultPopupSize => new(calendar.Width + 2, calendar.Height + 30);
            public override bool MatchEditorWidth => false;
            public override object? ResultValue
            {
                get => value;
                set { this.value = value; calendar.Date = value is DateTime d && d != DateTime.MinValue ? d.Date : DateTime.Today; }
            }
        }

        /// <summary>A painted month: a title with month arrows, weekday names and the days; a click picks a day.</summary>
        sealed class MonthGrid : Control
        {
            DateTime date = DateTime.Today, month = new(DateTime.Today.Year, DateTime.Today.Month, 1);
            const int Cell = 28, Title = 24;
            public MonthGrid() { Size = new Size(Cell * 7, Title + Cell * 7); DoubleBuffered = true; BackColor = SystemColors.Window; }
            public event EventHandler? DatePicked;
            public DateTime Date { get => date; set { date = value.Date; month = new DateTime(date.Year, date.Month, 1); Invalidate(); } }
            /// <summary>
            /// The grid always starts its weeks on Monday, whatever the current culture. For
            /// example, if the month's first day is a Sunday, (0 + 6) % 7 gives 6, so the grid
            /// starts six days earlier. The DevExpress calendar takes its first weekday from a
            /// setting that follows the culture by default.
            /// </summary>
            DateTime First => month.AddDays(-(((int)month.DayOfWeek + 6) % 7));

            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics;
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                TextRenderer.DrawText(g, "‹", Font, new Rectangle(0, 0, Cell, Title), ForeColor);
                TextRenderer.DrawText(g, "›", Font, new Rectangle(Width - Cell, 0, Cell, Title), ForeColor);
                TextRenderer.DrawText(g, month.ToString("MMMM yyyy", culture), new Font(Font, FontStyle.Bold), new Rectangle(Cell, 0, Width - 2 * Cell, Title), ForeColor);
                for (var c = 0; c < 7; c++)
                    TextRenderer.DrawText(g, culture.DateTimeFormat.AbbreviatedDayNames[(c + 1) % 7], Font, new Rectangle(c * Cell, Title, Cell, Cell), SystemColors.GrayText);
                for (var n = 0; n < 42; n++)
                {
                    var day = First.AddDays(n);
                    var r = new Rectangle(n % 7 * Cell, Title + Cell + n / 7 * Cell, Cell, Cell);
                    if (day == date) g.FillRectangle(SystemBrushes.Highlight, r);
                    else if (day == DateTime.Today) g.DrawRectangle(Pens.Red, r.X, r.Y, r.Width - 1, r.Height - 1);
                    TextRenderer.DrawText(g, day.Day.ToString(), Font, r, day == date ? SystemColors.HighlightText : day.Month == month.Month ? ForeColor : SystemColors.GrayText);
                }
            }

            protected override void OnMouseClick(MouseEventArgs e)
            {
                base.OnMouseClick(e);
                if (e.Y < Title) { month = month.AddMonths(e.X < Cell ? -1 : e.X >= Width - Cell ? 1 : 0); Invalidate(); return; }
                if (e.Y < Title + Cell) return;
                date = First.AddDays((e.Y - Title - Cell) / Cell * 7 + e.X / Cell);
                Invalidate();
                DatePicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A numeric editor with up/down buttons.</summary>
    public partial class BaseSpinEdit : ButtonEdit
    {
        protected override void EnsureDefaultButton()
        {
            if (Properties.Buttons.Count == 0) { Properties.Buttons.Add(new EditorButton(ButtonPredefines.SpinUp)); Properties.Buttons.Add(new EditorButton(ButtonPredefines.SpinDown)); }
        }
    }

    public partial class SpinEdit : BaseSpinEdit
    {
        public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSpinEdit();
        public decimal Value { get => EditValue == null || EditValue is DBNull ? 0 : Convert.ToDecimal(EditValue); set => EditValue = value; }

        protected override void OnButtonClick(ButtonPressedEventArgs e)
        {
            if (Properties.ReadOnly) return;
            if (e.Button.Kind == ButtonPredefines.SpinUp) Value = Properties.Clamp(Value + Properties.Increment);
            else if (e.Button.Kind == ButtonPredefines.SpinDown) Value = Properties.Clamp(Value - Properties.Increment);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Properties.AllowMouseWheel && !Properties.ReadOnly) Value = Properties.Clamp(Value + Math.Sign(e.Delta) * Properties.Increment);
        }
    }

    /// <summary>A check box editor: EditValue is the checked/unchecked value (bool by default).</summary>
    public partial class CheckEdit : BaseEdit
    {
        readonly CheckBox box = new() { Dock = DockStyle.Fill };
        bool showing;
        public CheckEdit()
        {
            Controls.Add(box);
            box.CheckStateChanged += (_, _) =>
            {
                if (showing) return;
                SetEditValueFromUser(box.Checked);
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            };
            EditValue = false;
        }
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();
        public event EventHandler? CheckedChanged;
        public bool Checked { get => box.Checked; set => EditValue = value; }
        public CheckState CheckState { get => box.CheckState; set => Checked = value == CheckState.Checked; }
        public override string Text { get => box.Text; set => Properties.Caption = value; }
        protected override void UpdateDisplay()
        {
            showing = true;
            try
            {
                box.Text = Properties.Caption ?? "";
                box.AutoCheck = !Properties.ReadOnly;
                box.CheckAlign = Properties.ContentAlignment == HorzAlignment.Center ? ContentAlignment.MiddleCenter : Properties.ContentAlignment == HorzAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
                box.Checked = EditValue is true;
            }
            finally { showing = false; }
        }
    }

    /// <summary>A drop-down list editor showing a ListBox of the item's entries.</summary>
    public partial class PopupBaseAutoSearchEdit : PopupBaseEdit { }

    public partial class ComboBoxEdit : PopupBaseAutoSearchEdit
    {
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();
        public event EventHandler? SelectedIndexChanged;
        public int SelectedIndex
        {
            get => Properties.IndexOfValue(EditValue);
            set => EditValue = value >= 0 && value < Properties.ItemCount ? Properties.ValueAt(value) : null;
        }
        public object? SelectedItem { get => SelectedIndex >= 0 ? Properties.ItemAt(SelectedIndex) : null; set => SelectedIndex = Properties.IndexOfItem(value); }
        protected override void OnEditValueChanged() { base.OnEditValueChanged(); SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }
        protected override PopupBaseForm CreatePopupForm() => new ListPopupForm(this);

        /// <summary>The drop-down list; the chosen entry's value becomes the EditValue.</summary>
        internal sealed class ListPopupForm : PopupBaseForm
        {
            readonly ListBox list = new() { Dock = DockStyle.Fill, IntegralHeight = false };
            readonly ComboBoxEdit edit;
            public ListPopupForm(ComboBoxEdit owner) : base(owner)
            {
                edit = owner;
                Controls.Add(list);
                list.Click += (_, _) => Accept();
            }
            public override Size DefaultPopupSize => new(200, Math.Min(Math.Max(edit.Properties.ItemCount, 1), edit.Properties.DropDownRows) * list.ItemHeight + 12);
            public override void BeforeShow()
            {
                list.Items.Clear();
                for (var i = 0; i < edit.Properties.ItemCount; i++) list.Items.Add(edit.Properties.DisplayAt(i));
                list.SelectedIndex = edit.SelectedIndex < list.Items.Count ? edit.SelectedIndex : -1;
            }
            public override object? ResultValue
            {
                get => list.SelectedIndex >= 0 ? edit.Properties.ValueAt(list.SelectedIndex) : edit.EditValue;
                set { }
            }
        }
    }

    public partial class ImageComboBoxEdit : ComboBoxEdit
    {
        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemImageComboBox();
    }

    /// <summary>Radio buttons, one per item; EditValue is the chosen item's value.</summary>
    public partial class RadioGroup : BaseEdit
    {
        readonly TableLayoutPanel panel = new() { Dock = DockStyle.Fill, AutoSize = false };
        bool showing;
        public RadioGroup() { Controls.Add(panel); Size = new Size(200, 60); }
        public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemRadioGroup();
        public event EventHandler? SelectedIndexChanged;
        public int SelectedIndex
        {
            get => Properties.Items.GetItemIndexByValue(EditValue);
            set => EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null;
        }
        protected override void OnEditValueChanged() { base.OnEditValueChanged(); SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }

        protected override void OnPropertiesChanged()
        {
            panel.SuspendLayout();
            foreach (Control c in panel.Controls.Cast<Control>().ToList()) c.Dispose();
            var items = Properties.Items;
            var cols = Properties.Columns > 0 ? Properties.Columns : Math.Max(items.Count, 1);
            panel.ColumnCount = cols;
            panel.ColumnStyles.Clear();
            for (var i = 0; i < cols; i++) panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / cols));
            for (var i = 0; i < items.Count; i++)
            {
                var index = i;
                var rb = new RadioButton { Text = items[i].Description, AutoSize = true, Enabled = items[i].Enabled, AutoCheck = !Properties.ReadOnly };
                rb.CheckedChanged += (_, _) => { if (!showing && rb.Checked) SetEditValueFromUser(Properties.Items[index].Value); };
                panel.Controls.Add(rb, i % cols, i / cols);
            }
            panel.ResumeLayout();
            base.OnPropertiesChanged();
        }

        protected override void UpdateDisplay()
        {
            showing = true;
            try
            {
                var index = SelectedIndex;
                var buttons = panel.Controls.OfType<RadioButton>().ToList();
                for (var i = 0; i < buttons.Count; i++) buttons[i].Checked = i == index;
            }
            finally { showing = false; }
        }
    }

    /// <summary>An image editor (a PictureBox); EditValue is an Image or the bytes of one.</summary>
    public partial class PictureEdit : BaseEdit
    {
        readonly PictureBox box = new() { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        public PictureEdit() { Controls.Add(box); }
        public new RepositoryItemPictureEdit Properties => (RepositoryItemPictureEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPictureEdit();
        public Image? Image { get => box.Image; set => EditValue = value; }
        protected override void UpdateDisplay()
        {
            box.SizeMode = Properties.SizeMode switch
            {
                PictureSizeMode.Clip => PictureBoxSizeMode.Normal,
                PictureSizeMode.Stretch => PictureBoxSizeMode.StretchImage,
                _ => PictureBoxSizeMode.Zoom
            };
            box.Image = EditValue switch
            {
                Image i => i,
                byte[] { Length: > 0 } b => Image.FromStream(new MemoryStream(b)),
                _ => null
            };
        }
    }

    /// <summary>A popup whose content is supplied by the caller.</summary>
    public partial class PopupContainerEdit : PopupBaseEdit { }

    /// <summary>A drop-down of check boxes; EditValue is the checked values joined by the separator.</summary>
    public partial class CheckedComboBoxEdit : PopupContainerEdit
    {
        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckedComboBoxEdit();
        protected override PopupBaseForm CreatePopupForm() => new CheckedPopupForm(this);


        protected override void OnEditValueChanged()
        {
            Properties.SyncChecks(EditValue);
            base.OnEditValueChanged();
        }

        sealed class CheckedPopupForm : PopupBaseForm
        {
            readonly CheckedListBox list = new() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            readonly CheckedComboBoxEdit edit;
            List<CheckedListBoxItem> items = new();
            bool filling;
            public CheckedPopupForm(CheckedComboBoxEdit owner) : base(owner)
            {
                edit = owner;
                var ok = new Button { Text = "OK", Dock = DockStyle.Right };
                var cancel = new Button { Text = "Отмена", Dock = DockStyle.Right };
                ok.Click += (_, _) => Accept();
                cancel.Click += (_, _) => OwnerEdit.CancelPopup();
                var bottom = new Panel { Dock = DockStyle.Bottom, Height = 26 };
                bottom.Controls.Add(ok); bottom.Controls.Add(cancel);
                Controls.Add(list); Controls.Add(bottom);
                list.ItemCheck += OnItemCheck;
            }
            bool HasSelectAll => edit.Properties.SelectAllItemVisible && edit.Properties.AllowMultiSelect;
            public override Size DefaultPopupSize => new(250, Math.Min(edit.Properties.GetItems().Count() + 1, 12) * 18 + 40);

            public override void BeforeShow()
            {
                filling = true;
                items = edit.Properties.GetItems().ToList();
                edit.Properties.SyncChecks(edit.EditValue);
                list.Items.Clear();
                if (HasSelectAll) list.Items.Add(edit.Properties.SelectAllItemCaption ?? "(Выделить все)", items.Count > 0 && items.All(i => i.CheckState == CheckState.Checked));
                foreach (var i in items) list.Items.Add(i.Description ?? Convert.ToString(i.Value) ?? "", i.CheckState == CheckState.Checked);
                filling = false;
            }

            void OnItemCheck(object? sender, ItemCheckEventArgs e)
            {
                if (filling) return;
                var offset = HasSelectAll ? 1 : 0;
                filling = true;
                if (HasSelectAll && e.Index == 0)
                {
                    for (var i = 1; i < list.Items.Count; i++) list.SetItemChecked(i, e.NewValue == CheckState.Checked);
                }
                else if (!edit.Properties.AllowMultiSelect && e.NewValue == CheckState.Checked)
                {
                    for (var i = offset; i < list.Items.Count; i++) if (i != e.Index) list.SetItemChecked(i, false);
                }
                filling = false;
            }

            public override object? ResultValue
            {
                get
                {
                    var offset = HasSelectAll ? 1 : 0;
                    for (var i = 0; i < items.Count; i++) items[i].CheckState = list.GetItemChecked(i + offset) ? CheckState.Checked : CheckState.Unchecked;
                    return edit.Properties.JoinChecked();
                }
                set { }
            }
        }
    }

    /// <summary>A drop-down over a data source: ValueMember is stored, DisplayMember is shown.</summary>
    public partial class LookUpEditBase : PopupBaseEdit
    {
        public new RepositoryItemLookUpEditBase Properties => (RepositoryItemLookUpEditBase)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEditBase();
        public object? GetSelectedDataRow() => Properties.GetRowByKeyValue(EditValue);
    }

    public partial class LookUpEdit : LookUpEditBase
    {
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();
        protected override PopupBaseForm CreatePopupForm() => new LookUpPopupForm(this);

        sealed class LookUpPopupForm : PopupBaseForm
        {
            /// <summary>
            /// The drop-down here is a plain one-column list of each row's display value, with no
            /// header. The DevExpress lookup popup shows the rows as a table of columns.
            /// </summary>
            readonly ListBox list = new() { Dock = DockStyle.Fill, IntegralHeight = false };
            readonly LookUpEdit edit;
            List<object> rows = new();
            public LookUpPopupForm(LookUpEdit owner) : base(owner) { edit = owner; Controls.Add(list); list.Click += (_, _) => Accept(); }
            public override void BeforeShow()
            {
                rows = edit.Properties.GetRows().ToList();
                list.Items.Clear();
                foreach (var r in rows) list.Items.Add(edit.Properties.GetDisplayValue(r));
                list.SelectedIndex = rows.FindIndex(r => Equals(edit.Properties.GetKeyValue(r), edit.EditValue));
            }
            public override object? ResultValue
            {
                get => list.SelectedIndex >= 0 ? edit.Properties.GetKeyValue(rows[list.SelectedIndex]) : edit.EditValue;
                set { }
            }
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        bool wordWrap = true, acceptsReturn = true;
        ScrollBars scrollBars = ScrollBars.Vertical;
        public bool WordWrap { get => wordWrap; set { wordWrap = value; OnPropertiesChanged(); } }
        public bool AcceptsReturn { get => acceptsReturn; set { acceptsReturn = value; OnPropertiesChanged(); } }
        public ScrollBars ScrollBars { get => scrollBars; set { scrollBars = value; OnPropertiesChanged(); } }
        public int LinesCount { get; set; }
        protected override BaseEdit CreateEditorCore() => new MemoEdit();
    }

    public partial class RepositoryItemBlobBaseEdit : RepositoryItemPopupBase
    {
        public bool ShowIcon { get; set; } = true;
    }

    public partial class RepositoryItemMemoExEdit : RepositoryItemBlobBaseEdit
    {
        public bool WordWrap { get; set; } = true;
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        protected override BaseEdit CreateEditorCore() => new MemoExEdit();
        protected override string FormatValue(object? value)
        {
            var text = base.FormatValue(value);
            var nl = text.IndexOfAny(new[] { '\r', '\n' });
            return nl >= 0 ? text.Substring(0, nl) + " …" : text;
        }
    }

    public partial class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public DefaultBoolean AllowNullInput { get; set; }
        public object? NullDate { get; set; }
        public DateTime MinValue { get; set; }
        public DateTime MaxValue { get; set; }
        protected override BaseEdit CreateEditorCore() => new DateEdit();

        protected override string FormatValue(object? value)
        {
            if (value is DateTime d)
            {
                if (d == (NullDate is DateTime nd ? nd : DateTime.MinValue)) return NullText ?? "";
                var fmt = !string.IsNullOrEmpty(DisplayFormat.FormatString) ? DisplayFormat.FormatString : !string.IsNullOrEmpty(Mask.EditMask) ? Mask.EditMask : "d";
                return fmt!.Contains("{0") ? string.Format(fmt, d) : d.ToString(fmt);
            }
            return base.FormatValue(value);
        }

        protected override object? ParseTextCore(string text, object? oldValue)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            return DateTime.TryParse(text, out var d) ? d : oldValue;
        }
    }

    public partial class RepositoryItemBaseSpinEdit : RepositoryItemButtonEdit
    {
        protected override void CreateDefaultButton() { }
    }

    public partial class RepositoryItemSpinEdit : RepositoryItemBaseSpinEdit
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal Increment { get; set; } = 1;
        public bool IsFloatValue { get; set; } = true;
        protected override BaseEdit CreateEditorCore() => new SpinEdit();

        /// <summary>Keeps a value within MinValue..MaxValue (no limits when both are 0).</summary>
        public decimal Clamp(decimal value)
        {
            if (MinValue == 0 && MaxValue == 0) return value;
            return Math.Min(Math.Max(value, MinValue), MaxValue);
        }

        protected override string FormatValue(object? value)
        {
            if (value is IFormattable f && value is not string && string.IsNullOrEmpty(DisplayFormat.FormatString) && !string.IsNullOrEmpty(Mask.EditMask))
                return f.ToString(Mask.EditMask, null);
            return base.FormatValue(value);
        }

        protected override object? ParseTextCore(string text, object? oldValue)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var t = text.Replace(" ", "").Replace('.', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
            if (!decimal.TryParse(t, out var d)) return oldValue;
            d = Clamp(d);
            return IsFloatValue ? d : Math.Truncate(d);
        }
    }

    public partial class RepositoryItemCheckEdit : RepositoryItem
    {
        public string? Caption { get; set; }
        public HorzAlignment ContentAlignment { get; set; }
        protected override BaseEdit CreateEditorCore() => new CheckEdit();
        protected override string FormatValue(object? value) => value is true ? "Да" : value is false ? "Нет" : "";
    }

    /// <summary>Base of the list editors' items: values with their display texts.</summary>
    public partial class RepositoryItemComboBox : RepositoryItemPopupBaseAutoSearchEdit
    {
        public RepositoryItemComboBox() { Items.CollectionChanged += (_, _) => OnPropertiesChanged(); TextEditStyle = TextEditStyles.Standard; }
        public ComboBoxItemCollection Items { get; } = new();
        public int DropDownRows { get; set; } = 7;
        protected override BaseEdit CreateEditorCore() => new ComboBoxEdit();
        internal virtual int ItemCount => Items.Count;
        internal virtual object? ItemAt(int i) => Items[i];
        internal virtual object? ValueAt(int i) => Items[i];
        internal virtual string DisplayAt(int i) => Convert.ToString(Items[i]) ?? "";
        internal int IndexOfItem(object? item) { for (var i = 0; i < ItemCount; i++) if (Equals(ItemAt(i), item)) return i; return -1; }
        internal int IndexOfValue(object? value) { for (var i = 0; i < ItemCount; i++) if (Equals(ValueAt(i), value)) return i; return -1; }
        protected override string FormatValue(object? value)
        {
            var i = IndexOfValue(value);
            return i >= 0 ? DisplayAt(i) : base.FormatValue(value);
        }
        protected override object? ParseTextCore(string text, object? oldValue)
        {
            for (var i = 0; i < ItemCount; i++) if (DisplayAt(i) == text) return ValueAt(i);
            return text;
        }
    }

    public partial class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public RepositoryItemImageComboBox() { Items.CollectionChanged += (_, _) => OnPropertiesChanged(); TextEditStyle = TextEditStyles.DisableTextEditor; }
        public new ImageComboBoxItemCollection Items { get; } = new();
        protected override BaseEdit CreateEditorCore() => new ImageComboBoxEdit();
        internal override int ItemCount => Items.Count;
        internal override object? ItemAt(int i) => Items[i];
        internal override object? ValueAt(int i) => Items[i].Value;
        internal override string DisplayAt(int i) => Items[i].Description ?? Convert.ToString(Items[i].Value) ?? "";
        protected override object? ParseTextCore(string text, object? oldValue) => oldValue;
    }

    public partial class RepositoryItemRadioGroup : RepositoryItem
    {
        int columns;
        public RepositoryItemRadioGroup() => Items.CollectionChanged += (_, _) => OnPropertiesChanged();
        public RadioGroupItemCollection Items { get; } = new();
        public int Columns { get => columns; set { columns = value; OnPropertiesChanged(); } }
        protected override BaseEdit CreateEditorCore() => new RadioGroup();
        public void AddEnum<T>() where T : struct, Enum => AddEnum(typeof(T));
        public void AddEnum<T>(Converter<T, string> display) where T : struct, Enum
        {
            foreach (T v in EnumDisplay.Values(typeof(T))) Items.Add(new RadioGroupItem(v, display(v)));
        }
        public void AddEnum(Type enumType)
        {
            foreach (var v in EnumDisplay.Values(enumType)) Items.Add(new RadioGroupItem(v, EnumDisplay.Text(v)));
        }
        protected override string FormatValue(object? value)
        {
            var i = Items.GetItemIndexByValue(value);
            return i >= 0 ? Items[i].Description : base.FormatValue(value);
        }
    }

    public partial class RepositoryItemPictureEdit : RepositoryItem
    {
        public PictureSizeMode SizeMode { get; set; } = PictureSizeMode.Zoom;
        protected override BaseEdit CreateEditorCore() => new PictureEdit();
        protected override string FormatValue(object? value) => "";
    }

    public partial class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase { }

    /// <summary>Items of a checked drop-down: from Items or from DataSource/DisplayMember/ValueMember.</summary>
    public partial class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupContainerEdit
    {
        object? dataSource;
        List<CheckedListBoxItem>? sourceItems;
        public RepositoryItemCheckedComboBoxEdit() => TextEditStyle = TextEditStyles.DisableTextEditor;
        public CheckedListBoxItemCollection Items { get; } = new();
        public object? DataSource { get => dataSource; set { dataSource = value; sourceItems = null; OnPropertiesChanged(); } }
        public string? DisplayMember { get; set; }
        public string? ValueMember { get; set; }
        public char SeparatorChar { get; set; } = ',';
        public bool SelectAllItemVisible { get; set; } = true;
        public string? SelectAllItemCaption { get; set; }
        public bool AllowMultiSelect { get; set; } = true;
        protected override BaseEdit CreateEditorCore() => new CheckedComboBoxEdit();

        internal IEnumerable<CheckedListBoxItem> GetItems()
        {
            if (dataSource == null) return Items;
            if (sourceItems == null)
            {
                sourceItems = new();
                foreach (var row in ListSource.Rows(dataSource))
                    sourceItems.Add(new CheckedListBoxItem(ListSource.Member(row, ValueMember), Convert.ToString(ListSource.Member(row, DisplayMember))));
            }
            return sourceItems;
        }

        internal string JoinChecked() => string.Join(SeparatorChar + " ", GetItems().Where(i => i.CheckState == CheckState.Checked).Select(i => Convert.ToString(i.Value)));

        internal void SyncChecks(object? editValue)
        {
            var values = (Convert.ToString(editValue) ?? "").Split(SeparatorChar).Select(s => s.Trim()).Where(s => s.Length > 0).ToHashSet();
            foreach (var i in GetItems()) i.CheckState = values.Contains(Convert.ToString(i.Value) ?? "") ? CheckState.Checked : CheckState.Unchecked;
        }

        protected override string FormatValue(object? value)
        {
            var values = (Convert.ToString(value) ?? "").Split(SeparatorChar).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            if (values.Count == 0) return NullText ?? "";
            var items = GetItems().ToList();
            return string.Join(SeparatorChar + " ", values.Select(v => items.FirstOrDefault(i => Convert.ToString(i.Value) == v)?.Description ?? v));
        }
    }

    /// <summary>A lookup's data: rows of DataSource, keyed by ValueMember and shown by DisplayMember.</summary>
    public partial class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        object? dataSource;
        public RepositoryItemLookUpEditBase() => TextEditStyle = TextEditStyles.DisableTextEditor;
        public object? DataSource { get => dataSource; set { dataSource = value; OnPropertiesChanged(); } }
        public string? DisplayMember { get; set; }
        public string? ValueMember { get; set; }
        public BestFitMode BestFitMode { get; set; }
        public event AddNewValueEventHandler? AddNewValue;
        public bool RaiseAddNewValue(object sender, AddNewValueEventArgs e) { AddNewValue?.Invoke(sender, e); return AddNewValue != null; }
        public IEnumerable<object> GetRows() => ListSource.Rows(dataSource);
        public object? GetKeyValue(object row) => string.IsNullOrEmpty(ValueMember) ? row : ListSource.Member(row, ValueMember);
        public object? GetDisplayValue(object row) => string.IsNullOrEmpty(DisplayMember) ? row : ListSource.Member(row, DisplayMember);
        public object? GetRowByKeyValue(object? key) => key == null ? null : GetRows().FirstOrDefault(r => ListSource.SameKey(GetKeyValue(r), key));
        protected override string FormatValue(object? value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            var row = GetRowByKeyValue(value);
            return row != null ? Convert.ToString(GetDisplayValue(row)) ?? "" : Convert.ToString(value) ?? "";
        }
        protected override object? ParseTextCore(string text, object? oldValue) => oldValue;
    }

    public partial class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        protected override BaseEdit CreateEditorCore() => new LookUpEdit();
    }

    /// <summary>Reads rows and members of a list data source (lists, BindingSource, DataTable).</summary>
    public static class ListSource
    {
        public static IEnumerable<object> Rows(object? source)
        {
            switch (source)
            {
                case null: return Enumerable.Empty<object>();
                case BindingSource bs: return bs.List.Cast<object>();
                case System.Data.DataTable t: return t.DefaultView.Cast<object>();
                case IListSource ls: return ls.GetList().Cast<object>();
                case IEnumerable e and not string: return e.Cast<object>();
                default: return new[] { source };
            }
        }

        public static object? Member(object? row, string? member)
        {
            if (row == null || string.IsNullOrEmpty(member)) return row;
            var p = TypeDescriptor.GetProperties(row).Find(member!, true);
            return p?.GetValue(row);
        }

        /// <summary>Keys match across numeric types (an int key against a long value, a boxed nullable).</summary>
        public static bool SameKey(object? a, object? b)
        {
            if (Equals(a, b)) return true;
            if (a == null || b == null || a is DBNull || b is DBNull) return false;
            if (a is IConvertible && b is IConvertible && a is not string && b is not string)
                try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); } catch { return false; }
            return Convert.ToString(a) == Convert.ToString(b);
        }
    }

    /// <summary>The text of an enum member: its [Display(Name)] or [Description], else its name.</summary>
    public static class EnumDisplay
    {
        /// <summary>Each value once (a value with several names is listed once).</summary>
        public static IEnumerable<Enum> Values(Type enumType) => Enum.GetValues(enumType).Cast<Enum>().Distinct();

        public static string Text(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            foreach (var a in field.GetCustomAttributes(true))
            {
                if (a.GetType().Name == "DisplayAttribute" && a.GetType().GetMethod("GetName")?.Invoke(a, null) is string n && n.Length > 0) return n;
                if (a is DescriptionAttribute d) return d.Description;
            }
            return value.ToString();
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    using DevExpress.XtraEditors.Repository;

    public partial class ComboBoxItemCollection : ObservableCollection<object>
    {
        /// <summary>
        /// In this stub BeginUpdate and EndUpdate do nothing, so every Add, including each item
        /// added by AddRange, raises CollectionChanged and runs OnPropertiesChanged on its own. In
        /// DevExpress these calls batch the changes into a single update.
        /// </summary>
        public void AddRange(IEnumerable items) { foreach (var i in items) Add(i); }
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public partial class ImageComboBoxItem
    {
        public ImageComboBoxItem() { }
        public ImageComboBoxItem(object? value) => Value = value;
        public ImageComboBoxItem(string description, object? value) { Description = description; Value = value; }
        public ImageComboBoxItem(string description, object? value, int imageIndex) : this(description, value) => ImageIndex = imageIndex;
        public string? Description { get; set; }
        public object? Value { get; set; }
        public int ImageIndex { get; set; } = -1;
        public override string ToString() => Description ?? Convert.ToString(Value) ?? "";
    }

    public partial class ImageComboBoxItemCollection : ObservableCollection<ImageComboBoxItem>
    {
        public void Add(string description, object? value, int imageIndex = -1) => Add(new ImageComboBoxItem(description, value, imageIndex));
        public void AddRange(IEnumerable<ImageComboBoxItem> items) { foreach (var i in items) Add(i); }
        public void AddEnum(Type enumType) { foreach (var v in EnumDisplay.Values(enumType)) Add(new ImageComboBoxItem(EnumDisplay.Text(v), v)); }
        public void AddEnum<T>() where T : struct, Enum => AddEnum(typeof(T));
        public ImageComboBoxItem? GetItem(object? value) => this.FirstOrDefault(i => Equals(i.Value, value));
        /// <summary>
        /// These are empty here as well, so each added item refreshes the editor separately. In
        /// DevExpress, changes made between BeginUpdate and EndUpdate are applied once, at
        /// EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public partial class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object? value, string description) { Value = value; Description = description; }
        public object? Value { get; set; }
        public string Description { get; set; } = "";
        public bool Enabled { get; set; } = true;
    }

    public partial class RadioGroupItemCollection : ObservableCollection<RadioGroupItem>
    {
        public void AddRange(IEnumerable<RadioGroupItem> items) { foreach (var i in items) Add(i); }
        public int GetItemIndexByValue(object? value)
        {
            for (var i = 0; i < Count; i++) if (Equals(this[i].Value, value)) return i;
            return -1;
        }
    }

    public partial class CheckedListBoxItem
    {
        public CheckedListBoxItem() { }
        public CheckedListBoxItem(object? value, string? description) { Value = value; Description = description; }
        public CheckedListBoxItem(object? value, string? description, CheckState state) : this(value, description) => CheckState = state;
        public object? Value { get; set; }
        public string? Description { get; set; }
        public CheckState CheckState { get; set; }
        public bool Enabled { get; set; } = true;
        public override string ToString() => Description ?? Convert.ToString(Value) ?? "";
    }

    public partial class CheckedListBoxItemCollection : Collection<CheckedListBoxItem>
    {
        public void Add(object? value, string? description) => Add(new CheckedListBoxItem(value, description));
        public void Add(object? value, string? description, CheckState state, bool enabled) => Add(new CheckedListBoxItem(value, description, state) { Enabled = enabled });
        public void AddRange(IEnumerable<CheckedListBoxItem> items) { foreach (var i in items) Add(i); }
    }
}
