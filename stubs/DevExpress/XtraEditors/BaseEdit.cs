// Stand-in for DevExpress.XtraEditors (DevExpress can't be had): forms, the editor base with a
// bindable EditValue, the text, button and popup editors, over WinForms controls.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// This enum has fewer values than DevExpress's PopupCloseMode, so a close mode from DevExpress
    /// that is missing here will not compile against this stub.
    /// </summary>
    public enum PopupCloseMode { Normal, Cancel, Immediate, CloseUpKey, ButtonClick }
    /// <summary>
    /// This enum has fewer values than DevExpress's ImageAlignToText, which also has alignments
    /// such as LeftBottom, RightTop and TopLeft.
    /// </summary>
    public enum ImageAlignToText { None, LeftCenter, LeftTop, RightCenter, TopCenter, BottomCenter }
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    /// <summary>
    /// This enum has fewer values than DevExpress's FormatCondition, which also has conditions such
    /// as NotBetween, GreaterOrEqual, LessOrEqual and Expression.
    /// </summary>
    public enum FormatCondition { None, Equal, NotEqual, Between, Less, Greater }

    public partial class FormIconOptions
    {
        readonly Form form;
        public FormIconOptions(Form form) => this.form = form;
        public Icon Icon { get => form.Icon; set => form.Icon = value; }
        /// <summary>
        /// The image is only stored here and is never shown on the form, unlike DevExpress, where
        /// IconOptions.Image becomes the form's icon.
        /// </summary>
        public Image? Image { get; set; }
        public bool ShowIcon { get => form.ShowIcon; set => form.ShowIcon = value; }
    }

    public partial class XtraForm : Form
    {
        public XtraForm() => IconOptions = new FormIconOptions(this);
        public FormIconOptions IconOptions { get; }
        /// <summary>
        /// These appearance settings are only held here and are never applied to the form, unlike
        /// DevExpress, where XtraForm.Appearance sets how the form is painted.
        /// </summary>
        public AppearanceObject Appearance { get; } = new();
    }

    public partial class XtraUserControl : UserControl { }

    /// <summary>Base of the painted controls: a tool tip, a style controller and a menu manager.</summary>
    public partial class BaseControl : Control
    {
        ToolTip? tip;
        string? toolTip;
        /// <summary>
        /// The style controller and menu manager are only stored in this stub, and nothing reads
        /// them; in DevExpress a style controller gives the control its appearance and a menu
        /// manager supplies its menus.
        /// </summary>
        public object? StyleController { get; set; }
        public object? MenuManager { get; set; }
        ToolTipController? toolTipController;
        public ToolTipController? ToolTipController { get => toolTipController; set { toolTipController = value; value?.Attach(this); } }
        public virtual string? ToolTip
        {
            get => toolTip;
            set { toolTip = value; tip ??= new ToolTip(); foreach (var c in ToolTipTargets()) tip.SetToolTip(c, value); }
        }
        protected virtual IEnumerable<Control> ToolTipTargets() => Controls.Cast<Control>().Prepend(this);
        protected override void Dispose(bool disposing) { if (disposing) { tip?.Dispose(); Unfollow(); } base.Dispose(disposing); }

        /// <summary>.NET's bindings to a plain object follow its INotifyPropertyChanged; Mono's don't, so a
        /// control bound to one reads the value again when the object reports the property changed.</summary>
        public BaseControl() => DataBindings.CollectionChanged += (_, e) =>
        {
            if (e.Action == CollectionChangeAction.Add && e.Element is Binding b) b.Parse += ParseToNullable;
            FollowSources();
        };

        /// <summary>.NET's bindings convert a value to a nullable property's underlying type (a spin editor's
        /// decimal to int?) and write an empty value as null there; Mono's cast fails and drops the value.
        /// An emptied lookup gives a key that can't be null its default (0, no row), which the program's
        /// required-field check refuses; the failed write would keep the old key behind the empty editor.</summary>
        static void ParseToNullable(object? sender, ConvertEventArgs e)
        {
            if (e.DesiredType == null) return;
            var t = Nullable.GetUnderlyingType(e.DesiredType);
            if (e.Value is DBNull && (t != null || !e.DesiredType.IsValueType)) e.Value = null;
            else if (e.Value is DBNull && sender is Binding { Control: LookUpEditBase }) e.Value = Activator.CreateInstance(e.DesiredType);
            else if (t is { IsEnum: false } && e.Value is IConvertible and not string && !t.IsInstanceOfType(e.Value)) e.Value = Convert.ChangeType(e.Value, t);
        }

        /// <summary>Mono skips the docking of a hidden control's children (an editor on a tab page not shown
        /// when it was sized), so it is done when the control is shown.</summary>
        protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); if (Visible) PerformLayout(); }
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> followed = new();

        void FollowSources()
        {
            Unfollow();
            foreach (Binding b in DataBindings)
            {
                if (b.DataSource is not INotifyPropertyChanged source || b.DataSource is IBindingList or BindingSource) continue;
                var binding = b;
                PropertyChangedEventHandler handler = (_, e) =>
                {
                    if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != binding.BindingMemberInfo.BindingField) return;
                    if (IsHandleCreated && InvokeRequired) BeginInvoke((Action)binding.ReadValue); else binding.ReadValue();
                };
                source.PropertyChanged += handler;
                followed.Add((source, handler));
            }
        }

        void Unfollow()
        {
            foreach (var (source, handler) in followed) source.PropertyChanged -= handler;
            followed.Clear();
        }
    }

    /// <summary>An editor: holds a bindable <see cref="EditValue"/> and its settings in <see cref="Properties"/>.</summary>
    public partial class BaseEdit : BaseControl
    {
        RepositoryItem? properties;
        object? editValue;
        bool inUpdate;

        public BaseEdit() => Size = new Size(100, 20);

        public RepositoryItem Properties => properties ?? AttachItem(CreateRepositoryItem());
        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItem();

        /// <summary>Makes this editor use a given repository item (an in-place editor of a grid cell shares its column's item).</summary>
        public void SetRepositoryItem(RepositoryItem item) { if (properties != null) properties.PropertiesChanged -= OnItemChanged; AttachItem(item); OnPropertiesChanged(); }

        RepositoryItem AttachItem(RepositoryItem item)
        {
            properties = item;
            item.PropertiesChanged += OnItemChanged;
            return item;
        }

        void OnItemChanged(object? sender, EventArgs e) => OnPropertiesChanged();
        protected virtual void OnPropertiesChanged() => UpdateDisplay();

        public event EventHandler? EditValueChanged;
        public event ChangingEventHandler? EditValueChanging;

        [Bindable(true)]
        public virtual object? EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                var args = new ChangingEventArgs(editValue, value);
                EditValueChanging?.Invoke(this, args);
                Properties.RaiseEditValueChanging(this, args);
                if (args.Cancel) { UpdateDisplay(); return; }
                editValue = args.NewValue;
                OnEditValueChanged();
            }
        }

        /// <summary>Sets the value without refreshing the inner control (the user typed it).</summary>
        protected void SetEditValueFromUser(object? value)
        {
            inUpdate = true;
            try { EditValue = value; } finally { inUpdate = false; }
        }

        protected virtual void OnEditValueChanged()
        {
            if (!inUpdate) UpdateDisplay();
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            Properties.RaiseEditValueChanged(this);
        }

        /// <summary>Shows <see cref="EditValue"/> in the inner controls.</summary>
        protected virtual void UpdateDisplay() => Invalidate();

        public virtual bool ReadOnly { get => Properties.ReadOnly; set => Properties.ReadOnly = value; }
        public virtual string DisplayText => Properties.GetDisplayText(this, EditValue);
        public AppearanceObject Appearance => Properties.Appearance;
        /// <summary>
        /// This flag is only stored here and nothing reads it, unlike DevExpress, where it lets an
        /// editor inside a layout control resize itself to fit its content.
        /// </summary>
        public bool AutoSizeInLayoutControl { get; set; }
    }

    /// <summary>A one-line text editor (a TextBox).</summary>
    public partial class TextEdit : BaseEdit
    {
        protected readonly TextBox textBox;
        bool showing;

        public TextEdit()
        {
            textBox = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(textBox);
            textBox.TextChanged += (_, _) => { if (!showing) OnTextEdited(); };
            textBox.KeyDown += (_, e) => OnKeyDown(e);
            textBox.KeyUp += (_, e) => OnKeyUp(e);
            textBox.KeyPress += (_, e) => OnEditorKeyPress(e);
            textBox.Enter += (_, _) => OnEnter(EventArgs.Empty);
            textBox.Leave += (_, _) => OnLeave(EventArgs.Empty);
            textBox.Click += (_, _) => OnClick(EventArgs.Empty);
            textBox.MouseUp += (_, e) => OnMouseUp(e);
        }

        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();
        internal void MaskPassword() => textBox.UseSystemPasswordChar = true;

        /// <summary>The typed text becomes the value, through the item's ParseEditValue handlers.</summary>
        protected virtual void OnTextEdited()
        {
            if (!Properties.IsTextEditable) return;
            SetEditValueFromUser(Properties.ParseText(textBox.Text, EditValue));
        }

        protected virtual void OnEditorKeyPress(KeyPressEventArgs e) => OnKeyPress(e);

        protected override void UpdateDisplay()
        {
            var text = EditValue == null && Properties.IsTextEditable && !Properties.ReadOnly ? "" : DisplayText;
            showing = true;
            try { if (textBox.Text != text) textBox.Text = text; } finally { showing = false; }
        }

        protected override void OnPropertiesChanged()
        {
            textBox.ReadOnly = Properties.ReadOnly || !Properties.IsTextEditable;
            if (Properties.MaxLength > 0) textBox.MaxLength = Properties.MaxLength;
            if (Properties.Appearance.TextOptions.HAlignment == HorzAlignment.Far) textBox.TextAlign = HorizontalAlignment.Right;
            else if (Properties.Appearance.TextOptions.HAlignment == HorzAlignment.Center) textBox.TextAlign = HorizontalAlignment.Center;
            else textBox.TextAlign = HorizontalAlignment.Left;
            Properties.Appearance.ApplyTo(textBox);
            base.OnPropertiesChanged();
        }

        protected override void OnHandleCreated(EventArgs e) { OnPropertiesChanged(); base.OnHandleCreated(e); }

        public override string Text { get => textBox.Text; set => EditValue = value; }
        public override ContextMenuStrip? ContextMenuStrip { get => textBox.ContextMenuStrip; set => textBox.ContextMenuStrip = value; }
        public void Select(int start, int length) => textBox.Select(start, length);
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); textBox.Focus(); }
        public override bool Focused => textBox.Focused || base.Focused;
    }

    /// <summary>A text editor with buttons at its right (Buttons of <see cref="RepositoryItemButtonEdit"/>).</summary>
    public partial class ButtonEdit : TextEdit
    {
        readonly FlowLayoutPanel buttonPanel = new() { Dock = DockStyle.Right, AutoSize = true, WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty };
        readonly ToolTip buttonTips = new();

        public ButtonEdit()
        {
            Controls.Add(buttonPanel);
            buttonPanel.SendToBack();
        }

        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();
        public event ButtonPressedEventHandler? ButtonClick;
        public event ButtonPressedEventHandler? ButtonPressed;

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            BuildButtons();
        }

        protected virtual void EnsureDefaultButton() { }

        void BuildButtons()
        {
            EnsureDefaultButton();
            buttonPanel.SuspendLayout();
            foreach (Control c in buttonPanel.Controls.Cast<Control>().ToList()) c.Dispose();
            foreach (var b in Properties.Buttons)
            {
                if (!b.Visible) continue;
                var caption = b.ImageOptions.Image == null ? b.DisplayCaption : "";
                var button = new Button
                {
                    Image = b.ImageOptions.Image,
                    Enabled = b.Enabled && !(Properties.ReadOnly && b.Kind is ButtonPredefines.Combo or ButtonPredefines.DropDown),
                    Width = b.Width > 0 ? b.Width : 22,
                    Height = Height,
                    Margin = Padding.Empty,
                    FlatStyle = FlatStyle.Flat,
                    TabStop = false,
                    Tag = b
                };
                button.FlatAppearance.BorderSize = 0;
                // The caption is drawn unclipped: Mono's button leaves out a line taller than its padded text area.
                if (caption.Length > 0)
                    button.Paint += (_, e) => TextRenderer.DrawText(e.Graphics, caption, button.Font, button.ClientRectangle, button.Enabled ? button.ForeColor : SystemColors.GrayText,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding | TextFormatFlags.NoClipping);
                if (!string.IsNullOrEmpty(b.ToolTip)) buttonTips.SetToolTip(button, b.ToolTip);
                var eb = b;
                button.Click += (_, _) => PerformClick(eb);
                buttonPanel.Controls.Add(button);
            }
            buttonPanel.ResumeLayout();
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); foreach (Control c in buttonPanel.Controls) c.Height = Height; }

        /// <summary>Raises the button's Click and the editor's ButtonClick, as a mouse click does.</summary>
        public virtual void PerformClick(EditorButton button)
        {
            if (!button.Enabled) return;
            var args = new ButtonPressedEventArgs(button);
            ButtonPressed?.Invoke(this, args);
            button.RaiseClick(this);
            ButtonClick?.Invoke(this, args);
            Properties.RaiseButtonClick(this, args);
            OnButtonClick(args);
        }

        protected virtual void OnButtonClick(ButtonPressedEventArgs e) { }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            var b = Properties.Buttons.FirstOrDefault(x => x.Shortcut != null && x.Shortcut.Key != Keys.None && x.Shortcut.Key == e.KeyData);
            if (b != null) { PerformClick(b); e.Handled = true; }
        }
    }

    /// <summary>An editor with a drop-down window (<see cref="PopupBaseForm"/>): ShowPopup/ClosePopup, QueryPopUp, Popup, Closed.</summary>
    public partial class PopupBaseEdit : ButtonEdit
    {
        PopupBaseForm? popupForm;
        bool closing;

        public new RepositoryItemPopupBase Properties => (RepositoryItemPopupBase)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPopupBase();

        public event CancelEventHandler? QueryPopUp;
        public event CancelEventHandler? QueryCloseUp;
        public event EventHandler? Popup;
        public event ClosedEventHandler? Closed;

        public bool IsPopupOpen => popupForm is { IsDisposed: false, Visible: true };
        public PopupBaseForm? PopupForm => popupForm;

        protected override void EnsureDefaultButton()
        {
            if (Properties.Buttons.Count == 0) Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo) { IsDefaultButton = true });
        }

        /// <summary>Builds the drop-down window; editors override it to put their content in.</summary>
        protected virtual PopupBaseForm CreatePopupForm() => new PopupBaseForm(this);

        public virtual void ShowPopup()
        {
            if (IsPopupOpen || Properties.ReadOnly || !Enabled) return;
            var args = new CancelEventArgs();
            QueryPopUp?.Invoke(this, args);
            Properties.RaiseQueryPopUp(this, args);
            if (args.Cancel) return;
            if (popupForm == null || popupForm.IsDisposed) popupForm = CreatePopupForm();
            popupForm.ResultValue = EditValue;
            var size = Properties.PopupFormSize.IsEmpty ? popupForm.DefaultPopupSize : Properties.PopupFormSize;
            popupForm.Size = new Size(popupForm.MatchEditorWidth ? Math.Max(size.Width, Width) : size.Width, size.Height);
            var screen = PointToScreen(new Point(0, Height));
            var area = Screen.FromControl(this).WorkingArea;
            if (screen.Y + popupForm.Height > area.Bottom)
            {
                // Above the editor when there is more room there; either way no taller than the room.
                var top = PointToScreen(Point.Empty).Y;
                if (top - area.Top > area.Bottom - screen.Y) { popupForm.Height = Math.Min(popupForm.Height, top - area.Top); screen.Y = top - popupForm.Height; }
                else popupForm.Height = area.Bottom - screen.Y;
            }
            if (screen.X + popupForm.Width > area.Right) screen.X = Math.Max(area.Left, area.Right - popupForm.Width);
            popupForm.Location = screen;
            popupForm.BeforeShow();
            var owner = FindForm();
            if (owner != null && owner.IsMdiChild) owner = owner.MdiParent;
            popupForm.Show(owner);
            popupForm.AfterShow();
            OnPopupShown();
            Popup?.Invoke(this, EventArgs.Empty);
            Properties.RaisePopup(this);
        }

        protected virtual void OnPopupShown() { }

        public void ClosePopup() => ClosePopup(PopupCloseMode.Normal);
        public void CancelPopup() => ClosePopup(PopupCloseMode.Cancel);

        /// <summary>Hides the drop-down; on a normal close its value becomes the EditValue.</summary>
        protected virtual void ClosePopup(PopupCloseMode closeMode)
        {
            if (!IsPopupOpen || closing) return;
            var accept = closeMode != PopupCloseMode.Cancel;
            if (accept)
            {
                var q = new CancelEventArgs();
                QueryCloseUp?.Invoke(this, q);
                if (q.Cancel) return;
            }
            closing = true;
            try
            {
                var value = popupForm!.ResultValue;
                popupForm.Hide();
                if (accept) EditValue = value;
                Closed?.Invoke(this, new ClosedEventArgs(closeMode));
                Properties.RaiseClosed(this, new ClosedEventArgs(closeMode));
                if (!IsDisposed && CanFocus) Focus();
            }
            finally { closing = false; }
        }

        internal void ClosePopupFromForm(PopupCloseMode mode) => ClosePopup(mode);
        internal void PopupTabKey(KeyEventArgs e) => ProcessPopupTabKey(e);

        protected virtual void ProcessPopupTabKey(KeyEventArgs e) => ClosePopup(PopupCloseMode.Normal);

        /// <summary>A printable key typed into a non-editable text box opens the list.</summary>
        protected virtual void ProcessAutoSearchChar(KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !IsPopupOpen) ShowPopup();
        }

        protected override void OnEditorKeyPress(KeyPressEventArgs e)
        {
            base.OnEditorKeyPress(e);
            if (!e.Handled && !Properties.IsTextEditable) ProcessAutoSearchChar(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down && e.Alt || e.KeyCode == Keys.F4) { ShowPopup(); e.Handled = true; return; }
            base.OnKeyDown(e);
        }

        protected override void OnButtonClick(ButtonPressedEventArgs e)
        {
            if (e.Button.Kind is ButtonPredefines.Combo or ButtonPredefines.DropDown)
            {
                if (IsPopupOpen) ClosePopup(PopupCloseMode.Cancel); else ShowPopup();
            }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (!textBoxClickHooked) { textBoxClickHooked = true; textBox.MouseDown += (_, _) => { if (!Properties.IsTextEditable && Properties.ShowDropDown == ShowDropDown.SingleClick) ShowPopup(); }; }
        }
        bool textBoxClickHooked;

        protected override void Dispose(bool disposing) { if (disposing) popupForm?.Dispose(); base.Dispose(disposing); }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>The drop-down window of a popup editor: borderless, owned, closes on Esc/Enter/Tab and when it loses focus.</summary>
    public partial class PopupBaseForm : Form
    {
        public PopupBaseForm(PopupBaseEdit ownerEdit)
        {
            OwnerEdit = ownerEdit;
            FormBorderStyle = FormBorderStyle.None;
            Padding = new Padding(1);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
        }

        public PopupBaseEdit OwnerEdit { get; }
        /// <summary>The value the popup would give to the editor on a normal close.</summary>
        public virtual object? ResultValue { get; set; }
        public virtual Size DefaultPopupSize => new(250, 200);
        /// <summary>Whether the popup is at least as wide as its editor.</summary>
        public virtual bool MatchEditorWidth => true;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        /// <summary>Called before the window shows: fill it from <see cref="ResultValue"/>.</summary>
        public virtual void BeforeShow() { }
        public virtual void AfterShow() { }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) { OwnerEdit.ClosePopupFromForm(PopupCloseMode.Cancel); e.Handled = true; }
            else if (e.KeyCode == Keys.Enter) { OwnerEdit.ClosePopupFromForm(PopupCloseMode.Normal); e.Handled = true; }
            else if (e.KeyCode == Keys.Tab) { OwnerEdit.PopupTabKey(e); e.Handled = true; }
            base.OnKeyDown(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData is Keys.Escape or Keys.Enter or Keys.Tab) { OnKeyDown(new KeyEventArgs(keyData)); return true; }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (Visible && !ContainsFocus) BeginInvoke(new Action(() => { if (Visible && !ContainsFocus && ActiveForm != this) OwnerEdit.ClosePopupFromForm(PopupCloseMode.Cancel); }));
        }

        /// <summary>Accepts the current value and closes.</summary>
        public void Accept() => OwnerEdit.ClosePopupFromForm(PopupCloseMode.Normal);
    }
}
