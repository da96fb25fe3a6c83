// Stand-in for DevExpress.XtraEditors plain controls (DevExpress can't be had): label, button, panels,
// split containers, message and input boxes, the error provider and format rules, over WinForms.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public partial class BaseStyleControl : BaseControl
    {
        public BaseStyleControl() => Appearance.Changed += (_, _) => ApplyAppearance();
        public AppearanceObject Appearance { get; } = new();
        protected virtual void ApplyAppearance() { Appearance.ApplyTo(this); Invalidate(); }
        public BorderStyles BorderStyle { get; set; }
    }

    /// <summary>A text label (a Label inside).</summary>
    public partial class LabelControl : BaseStyleControl
    {
        readonly Label label = new() { Dock = DockStyle.Fill, AutoSize = false, BackColor = Color.Transparent };
        LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
        public LabelControl()
        {
            Controls.Add(label);
            label.Click += (_, e) => OnClick(e);
            label.DoubleClick += (_, e) => OnDoubleClick(e);
            FitSize();
        }
        public override string Text { get => label.Text; set { label.Text = value; FitSize(); } }
        public LabelAutoSizeMode AutoSizeMode { get => autoSizeMode; set { autoSizeMode = value; FitSize(); } }
        protected override IEnumerable<Control> ToolTipTargets() => new Control[] { this, label };

        protected override void ApplyAppearance()
        {
            Appearance.ApplyTo(label);
            if (Appearance.Options.UseBackColor) BackColor = Appearance.BackColor;
            // Vertical alignment counts here only when the horizontal one is near, and then only
            // centring is used; DevExpress applies both alignments in all their combinations.
            label.TextAlign = (Appearance.TextOptions.HAlignment, Appearance.TextOptions.VAlignment) switch
            {
                (HorzAlignment.Center, _) => ContentAlignment.MiddleCenter,
                (HorzAlignment.Far, _) => ContentAlignment.MiddleRight,
                (_, VertAlignment.Center) => ContentAlignment.MiddleLeft,
                _ => ContentAlignment.TopLeft
            };
            FitSize();
        }

        void FitSize()
        {
            // The Vertical mode leaves the size alone in this stub, unlike DevExpress, which wraps
            // the text at the set width and grows the height to fit it.
            if (autoSizeMode is LabelAutoSizeMode.None or LabelAutoSizeMode.Vertical) return;
            var size = TextRenderer.MeasureText(string.IsNullOrEmpty(label.Text) ? " " : label.Text, label.Font);
            Size = new Size(size.Width + Padding.Horizontal + 2, size.Height + Padding.Vertical);
        }
        protected override void OnPaddingChanged(EventArgs e) { base.OnPaddingChanged(e); FitSize(); }
    }

    public partial class SimpleButtonImageOptions
    {
        readonly Button button;
        public SimpleButtonImageOptions(Button button) => this.button = button;
        public Image? Image { get => button.Image; set { button.Image = value; button.TextImageRelation = TextImageRelation.ImageBeforeText; } }
        /// <summary>
        /// ImageToTextAlignment and ImageSize are only stored here, and setting Image always puts
        /// the image before the text; DevExpress places and sizes the image by these settings.
        /// </summary>
        public ImageAlignToText ImageToTextAlignment { get; set; }
        public Size ImageSize { get; set; }
    }

    public partial class BaseButton : BaseStyleControl { }

    /// <summary>A push button (a Button inside).</summary>
    public partial class SimpleButton : BaseButton, IButtonControl
    {
        readonly Button button = new() { Dock = DockStyle.Fill, UseVisualStyleBackColor = true };
        public SimpleButton()
        {
            Controls.Add(button);
            button.Click += (_, e) => OnClick(e);
            ImageOptions = new SimpleButtonImageOptions(button);
            Size = new Size(75, 23);
        }
        public SimpleButtonImageOptions ImageOptions { get; }
        public Image? Image { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public override string Text { get => button.Text; set => button.Text = value; }
        public bool AutoWidthInLayoutControl { get; set; }
        public DialogResult DialogResult { get; set; }
        public void NotifyDefault(bool value) => button.NotifyDefault(value);
        public void PerformClick() => OnClick(EventArgs.Empty);
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (DialogResult != DialogResult.None && FindForm() is { } f) f.DialogResult = DialogResult;
        }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); button.Enabled = Enabled; }
        protected override IEnumerable<Control> ToolTipTargets() => new Control[] { this, button };
        protected override void ApplyAppearance() { Appearance.ApplyTo(button); }
        public override Size GetPreferredSize(Size proposedSize) => button.GetPreferredSize(proposedSize);
    }

    /// <summary>A plain container panel.</summary>
    public partial class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl() { }
        /// <summary>
        /// This Appearance is never applied to the panel in this stub, unlike DevExpress, where its
        /// colours and font show on the panel.
        /// </summary>
        public AppearanceObject Appearance { get; } = new();
        /// <summary>
        /// Any style but NoBorder becomes a single line and reads back as Default in this stub;
        /// DevExpress keeps and draws the style that was set.
        /// </summary>
        public new BorderStyles BorderStyle { get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default; set => base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
    }

    /// <summary>A panel with a caption (a GroupBox look).</summary>
    public partial class GroupControl : PanelControl
    {
        public GroupControl() { Padding = new Padding(2, 20, 2, 2); }
        public bool ShowCaption { get; set; } = true;
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowCaption) return;
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, 0, 0, Width, 18);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(4, 2), ForeColor);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
    }

    public partial class SplitGroupPanel : PanelControl { }


    /// <summary>Two panels with a movable splitter (a SplitContainer); Horizontal puts them side by side.</summary>
    public partial class SplitContainerControl : ContainerControl, ISupportInitialize
    {
        readonly SplitContainer split = new() { Dock = DockStyle.Fill };
        int position = -1;
        public SplitContainerControl()
        {
            Controls.Add(split);
            split.Panel1.Controls.Add(Panel1);
            split.Panel2.Controls.Add(Panel2);
            split.SplitterMoved += (_, _) => { if (!applying) position = split.SplitterDistance; };
            Horizontal = true;
        }
        public SplitGroupPanel Panel1 { get; } = new() { Dock = DockStyle.Fill };
        public SplitGroupPanel Panel2 { get; } = new() { Dock = DockStyle.Fill };
        public bool Horizontal { get => split.Orientation == Orientation.Vertical; set { split.Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }
        public int SplitterPosition { get => position >= 0 ? position : split.SplitterDistance; set { position = value; ApplyPosition(); } }
        int Extent => split.Orientation == Orientation.Vertical ? split.Width : split.Height;
        bool applying;

        void ApplyPosition()
        {
            if (position < 0 || Extent <= 0) return;
            var d = Math.Max(split.Panel1MinSize, Math.Min(position, Extent - split.Panel2MinSize - split.SplitterWidth));
            if (d <= 0) return;
            applying = true;
            try { split.SplitterDistance = d; } catch (ArgumentException) { } finally { applying = false; }
        }

        protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); ApplyPosition(); }
        public void BeginInit() => SuspendLayout();
        public void EndInit() { ResumeLayout(true); ApplyPosition(); }
    }

    /// <summary>A splitter that resizes the docked control before it.</summary>
    public partial class SplitterControl : Splitter { }

    /// <summary>Message boxes (the WinForms MessageBox).</summary>
    public static partial class XtraMessageBox
    {
        /// <summary>
        /// Each overload hands over to the plain WinForms MessageBox in this stub, unlike
        /// DevExpress, whose box is drawn in the application's skin.
        /// </summary>
        public static DialogResult Show(string text) => MessageBox.Show(text);
        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(text, caption, buttons, icon, defaultButton);
        public static DialogResult Show(IWin32Window? owner, string text) => MessageBox.Show(owner, text);
        public static DialogResult Show(IWin32Window? owner, string text, string caption) => MessageBox.Show(owner, text, caption);
        public static DialogResult Show(IWin32Window? owner, string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(owner, text, caption, buttons);
        public static DialogResult Show(IWin32Window? owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, text, caption, buttons, icon);
        public static DialogResult Show(IWin32Window? owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
    }

    public partial class XtraInputBoxArgs
    {
        public string? Caption { get; set; }
        public string? Prompt { get; set; }
        public object? DefaultResponse { get; set; }
        public BaseEdit? Editor { get; set; }
        public int DefaultButtonIndex { get; set; }
        public IWin32Window? Owner { get; set; }
    }

    /// <summary>A small modal dialog hosting an editor; returns its value, or null when cancelled.</summary>
    public static partial class XtraInputBox
    {
        public static string? Show(string prompt, string title, string defaultResponse) =>
            Show(new XtraInputBoxArgs { Prompt = prompt, Caption = title, DefaultResponse = defaultResponse }) as string;

        public static object? Show(XtraInputBoxArgs args)
        {
            var editor = args.Editor ?? new TextEdit();
            using var form = new XtraForm
            {
                Text = args.Caption ?? "",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false,
                ClientSize = new Size(420, 110)
            };
            var prompt = new Label { Text = args.Prompt ?? "", Location = new Point(10, 10), AutoSize = true };
            editor.Location = new Point(10, 32);
            editor.Width = 400;
            editor.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 74), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(335, 74), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            form.Controls.AddRange(new Control[] { prompt, editor, ok, cancel });
            form.ClientSize = new Size(420, Math.Max(110, editor.Bottom + 44));
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            if (args.DefaultResponse != null) editor.EditValue = args.DefaultResponse;
            // DefaultButtonIndex only moves the focus here, and OK stays the accept button
            // whatever the index; in DevExpress the index picks the default button.
            form.Shown += (_, _) => (args.DefaultButtonIndex == 1 ? cancel : (Control)editor).Focus();
            var result = form.ShowDialog(args.Owner);
            form.Controls.Remove(editor);
            return result == DialogResult.OK ? editor.EditValue : null;
        }
    }

    /// <summary>A value rule for conditional formatting: rows/cells whose value meets it take its appearance.</summary>
    public partial class FormatConditionRuleValue
    {
        public FormatCondition Condition { get; set; }
        public object? Value1 { get; set; }
        public object? Value2 { get; set; }
        public AppearanceObject Appearance { get; } = new();

        public bool IsFit(object? value)
        {
            int Cmp(object? other) => value is IComparable c && other != null ? c.CompareTo(Convert.ChangeType(other, value.GetType())) : 0;
            // Any other condition is never met in this stub, unlike DevExpress, which also
            // evaluates its remaining conditions, such as the or-equal comparisons and NotBetween.
            return Condition switch
            {
                FormatCondition.Equal => Repository.ListSource.SameKey(value, Value1),
                FormatCondition.NotEqual => !Repository.ListSource.SameKey(value, Value1),
                FormatCondition.Less => Cmp(Value1) < 0,
                FormatCondition.Greater => Cmp(Value1) > 0,
                FormatCondition.Between => Cmp(Value1) >= 0 && Cmp(Value2) <= 0,
                _ => false
            };
        }
    }

}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>Shows an error icon next to a control (an ErrorProvider).</summary>
    public partial class DXErrorProvider : Component
    {
        readonly ErrorProvider provider = new() { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        public DXErrorProvider() { }
        public DXErrorProvider(IContainer container) : this() => container.Add(this);
        public void SetError(Control control, string? text) => provider.SetError(control, text ?? "");
        protected override void Dispose(bool disposing) { if (disposing) provider.Dispose(); base.Dispose(disposing); }
    }
}

namespace DevExpress.XtraEditors.Container
{
    internal class ContainerPlaceholder { }
}

namespace DevExpress.XtraEditors.TextEditController
{
    internal class TextEditControllerPlaceholder { }
}
