// Stand-in for DevExpress.XtraSplashScreen, DevExpress.Images, DevExpress.Xpo.DB.Exceptions and the
// namespaces the code only names (DevExpress can't be had): splash and wait forms, overlays, stock images.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraSplashScreen
{
    public partial interface IOverlaySplashScreenHandle : IDisposable
    {
        void Close();
    }

    /// <summary>A wait form; SendCommand reaches <see cref="ProcessCommand"/>.</summary>
    public partial class WaitForm : XtraForm
    {
        protected readonly Label CaptionLabel = new() { Dock = DockStyle.Top, Height = 24, Font = new Font(Control.DefaultFont, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter, Text = "Пожалуйста, подождите" };
        protected readonly Label DescriptionLabel = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Загрузка..." };
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 70);
            Controls.Add(DescriptionLabel);
            Controls.Add(CaptionLabel);
        }
        public virtual void SetCaption(string caption) => CaptionLabel.Text = caption;
        public virtual void SetDescription(string description) => DescriptionLabel.Text = description;
        public virtual void ProcessCommand(Enum cmd, object? arg) => SetDescription(Convert.ToString(arg) ?? "");
    }

    /// <summary>Shows a splash or wait form on the UI thread (repainted on every command) and overlays over busy controls.</summary>
    public partial class SplashScreenManager : System.ComponentModel.Component
    {
        readonly Form? parent;
        readonly Type? formType;
        Form? form;

        public SplashScreenManager() { }
        /// <summary>
        /// Here useFadeIn and useFadeOut are dropped, so the form appears and closes at once.
        /// DevExpress can animate a fade at either end.
        /// </summary>
        public SplashScreenManager(Form? parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut) { parent = parentForm; formType = splashFormType; }
        public SplashScreenManager(XtraForm? parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut) : this((Form?)parentForm, splashFormType, useFadeIn, useFadeOut) { }

        /// <summary>The manager of the form shown by the static ShowForm (or the last instance that showed one).</summary>
        public static SplashScreenManager? Default { get; private set; }
        /// <summary>
        /// ClosingDelay is only stored and never read, so CloseWaitForm closes the form at once.
        /// DevExpress uses this value to delay the closing of the splash form.
        /// </summary>
        public int ClosingDelay { get; set; }
        public bool IsSplashFormVisible => form is { IsDisposed: false, Visible: true };

        public void ShowWaitForm()
        {
            if (IsSplashFormVisible || formType == null) return;
            form = (Form)Activator.CreateInstance(formType)!;
            form.StartPosition = parent != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            form.TopMost = true;
            form.ShowInTaskbar = false;
            form.Show();
            form.Refresh();
            Application.DoEvents();
            Default = this;
        }

        public void CloseWaitForm()
        {
            form?.Close();
            form?.Dispose();
            form = null;
            if (Default == this) Default = null;
        }

        public static void ShowForm(Type type) => ShowForm(null, type, true, true);
        public static void ShowForm(Form? parent, Type type, bool useFadeIn, bool useFadeOut) => ShowForm(parent, type, useFadeIn, useFadeOut, false);
        /// <summary>
        /// In this stub throwExceptionIfAlreadyOpened is ignored: a form that is already open is
        /// closed and replaced by the new one. DevExpress throws in that case when the argument is
        /// true.
        /// </summary>
        public static void ShowForm(Form? parent, Type type, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened)
        {
            Default?.CloseWaitForm();
            new SplashScreenManager(parent, type, useFadeIn, useFadeOut).ShowWaitForm();
        }
        public static void CloseForm() => Default?.CloseWaitForm();
        /// <summary>
        /// In this stub the argument is ignored, so no exception comes when no form is open.
        /// DevExpress throws in that case when the argument is true.
        /// </summary>
        public static void CloseForm(bool throwExceptionIfAlreadyClosed) => CloseForm();

        /// <summary>Passes a command to the shown form's ProcessCommand and repaints it.</summary>
        public void SendCommand(Enum cmd, object? arg)
        {
            if (form == null || form.IsDisposed) return;
            if (form is WaitForm w) w.ProcessCommand(cmd, arg);
            else form.GetType().GetMethod("ProcessCommand")?.Invoke(form, new[] { cmd, arg });
            form.Refresh();
            Application.DoEvents();
        }

        sealed class Overlay : IOverlaySplashScreenHandle
        {
            readonly Panel panel;
            public Overlay(Control control)
            {
                panel = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.ControlLight, Cursor = Cursors.WaitCursor };
                panel.Controls.Add(new Label { Text = "Загрузка...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Control.DefaultFont.FontFamily, 11f) });
                control.Controls.Add(panel);
                panel.BringToFront();
                panel.Refresh();
            }
            public void Close() { if (!panel.IsDisposed) { panel.Parent?.Controls.Remove(panel); panel.Dispose(); } }
            public void Dispose() => Close();
        }

        /// <summary>Covers a control with a "loading" panel until <see cref="CloseOverlayForm"/>.</summary>
        public static IOverlaySplashScreenHandle ShowOverlayForm(Control owner) => new Overlay(owner);
        public static void CloseOverlayForm(IOverlaySplashScreenHandle? handle) => handle?.Close();

        protected override void Dispose(bool disposing) { if (disposing) CloseWaitForm(); base.Dispose(disposing); }
    }
}

namespace DevExpress.Images
{
    /// <summary>The stock images by key ("images/actions/add_16x16.png"): an image of the size the key names showing
    /// the name's first letter, so a button with only an image can still be found.</summary>
    public partial class ImageResourceCache
    {
        readonly Dictionary<string, Image> cache = new();
        public static ImageResourceCache Default { get; } = new();

        public Image GetImage(string key)
        {
            lock (cache)
            {
                if (cache.TryGetValue(key, out var image)) return image;
                var m = System.Text.RegularExpressions.Regex.Match(key, @"_(\d+)x(\d+)");
                var size = m.Success ? new Size(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)) : new Size(16, 16);
                image = new Bitmap(size.Width, size.Height);
                var name = System.IO.Path.GetFileName(key.TrimEnd('/'));
                if (name.Length > 0)
                    using (var g = Graphics.FromImage(image))
                    using (var font = new Font(FontFamily.GenericSansSerif, size.Height * 0.55f, FontStyle.Bold, GraphicsUnit.Pixel))
                        TextRenderer.DrawText(g, char.ToUpperInvariant(name[0]).ToString(), font, new Rectangle(Point.Empty, size), Color.DimGray,
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                cache[key] = image;
                return image;
            }
        }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    /// <summary>Raised when a record was changed by someone else (optimistic locking).</summary>
    public partial class LockingException : Exception
    {
        public LockingException() : base("The record was modified or deleted by another user.") { }
        public LockingException(string message) : base(message) { }
    }
}

namespace DevExpress.Data.Filtering
{
    internal class FilteringPlaceholder { }
}

namespace DevExpress.Data.Filtering.Helpers
{
    internal class FilteringHelpersPlaceholder { }
}

namespace DevExpress.Services.Implementation
{
    internal class ServicesPlaceholder { }
}
