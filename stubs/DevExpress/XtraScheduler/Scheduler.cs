// Stand-in for DevExpress.XtraScheduler and DevExpress.XtraScheduler.Drawing (DevExpress can't be
// had): appointments read from a data source through field mappings, a month grid that paints them
// in their label colours and tells which one lies under a point, and a month calendar to move about.
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraScheduler.Drawing;

namespace DevExpress.XtraScheduler
{
    public enum SchedulerViewType { Day, Week, WorkWeek, Month, Timeline, Agenda }
    public enum UsedAppointmentType { None, Recurring, NonRecurring, All, Custom }
    public enum AllowDisplayAppointmentForm { Auto, Always, Never }

    public class Appointment
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Subject { get; set; } = "";
        public string? Description { get; set; }
        public object? LabelKey { get; set; }
        public CustomFieldCollection CustomFields { get; } = new();
    }

    public class CustomFieldCollection
    {
        readonly Dictionary<string, object?> values = new();
        public object? this[string name] { get => values.TryGetValue(name, out var v) ? v : null; set => values[name] = value; }
    }

    public class AppointmentCustomFieldMapping
    {
        public AppointmentCustomFieldMapping(string name, string member) { Name = name; Member = member; }
        public string Name { get; }
        public string Member { get; }
    }

    public class AppointmentCustomFieldMappingCollection : List<AppointmentCustomFieldMapping> { }

    /// <summary>Names of the data source's members that hold each appointment field.</summary>
    public class AppointmentMappingInfo
    {
        public string? Start { get; set; }
        public string? End { get; set; }
        public string? AllDay { get; set; }
        public string? Subject { get; set; }
        public string? Description { get; set; }
        public string? Label { get; set; }
    }

    public class AppointmentLabel
    {
        public object? Id { get; set; }
        public string DisplayName { get; set; } = "";
        public string MenuCaption { get; set; } = "";
        public Color Color { get; set; }
    }

    public class AppointmentLabelDataStorage : List<AppointmentLabel>
    {
        public AppointmentLabel CreateNewLabel(object id, string displayName, string menuCaption, Color color)
            => new() { Id = id, DisplayName = displayName, MenuCaption = menuCaption, Color = color };
    }

    public class AppointmentDataStorage
    {
        object? dataSource;
        internal event Action? Changed;
        public AppointmentMappingInfo Mappings { get; } = new();
        public AppointmentCustomFieldMappingCollection CustomFieldMappings { get; } = new();
        public AppointmentLabelDataStorage Labels { get; } = new();
        internal List<Appointment> Items { get; } = new();

        /// <summary>A list of records; each becomes an appointment through <see cref="Mappings"/>.</summary>
        public object? DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                Items.Clear();
                if (value is System.Collections.IEnumerable rows)
                    foreach (var row in rows)
                    {
                        object? Get(string? member) => member == null ? null : row.GetType().GetProperty(member)?.GetValue(row);
                        var a = new Appointment
                        {
                            Start = Get(Mappings.Start) as DateTime? ?? default,
                            End = Get(Mappings.End) as DateTime? ?? default,
                            AllDay = Get(Mappings.AllDay) as bool? ?? false,
                            Subject = Convert.ToString(Get(Mappings.Subject)) ?? "",
                            Description = Convert.ToString(Get(Mappings.Description)),
                            LabelKey = Get(Mappings.Label),
                        };
                        foreach (var m in CustomFieldMappings)
                            a.CustomFields[m.Name] = Get(m.Member);
                        Items.Add(a);
                    }
                Changed?.Invoke();
            }
        }

        internal Color ColorOf(Appointment a) => Labels.FirstOrDefault(l => Equals(l.Id, a.LabelKey))?.Color ?? Color.LightSteelBlue;
    }

    public class SchedulerDataStorage : Component
    {
        public AppointmentDataStorage Appointments { get; } = new();
    }

    /// <summary>
    /// In this stub these values are only stored and nothing reads them; the control offers no
    /// creating, editing, dragging, resizing, copying, deleting or in-place editing of appointments
    /// and shows no appointment form, unlike DevExpress, where these options allow or forbid those
    /// actions.
    /// </summary>
    public class SchedulerOptionsCustomization
    {
        public UsedAppointmentType AllowAppointmentCreate { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowAppointmentEdit { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowAppointmentDelete { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowAppointmentDrag { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowAppointmentResize { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowAppointmentCopy { get; set; } = UsedAppointmentType.All;
        public UsedAppointmentType AllowInplaceEditor { get; set; } = UsedAppointmentType.All;
        public AllowDisplayAppointmentForm AllowDisplayAppointmentForm { get; set; }
    }

    public class SchedulerViewBase
    {
        internal SchedulerViewBase(SchedulerControl control) => ViewInfo = new SchedulerViewInfoBase(control);
        public SchedulerViewInfoBase ViewInfo { get; }
    }

    /// <summary>A month grid of the appointments of its storage (the month view is the one view).</summary>
    public class SchedulerControl : Control
    {
        SchedulerDataStorage? storage;
        DateTime start = DateTime.Today;
        readonly ToolTip tip = new();
        Appointment? tipFor;
        const int TitleHeight = 28, DaysHeight = 20;

        public SchedulerControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            ActiveView = new SchedulerViewBase(this);
            ResizeRedraw = true;
        }

        public SchedulerViewBase ActiveView { get; }
        /// <summary>
        /// In this stub the view type is only stored and the control always paints the month grid,
        /// unlike DevExpress, where setting it switches the scheduler to the day, week, timeline or
        /// other chosen view.
        /// </summary>
        public SchedulerViewType ActiveViewType { get; set; } = SchedulerViewType.Month;
        public SchedulerOptionsCustomization OptionsCustomization { get; } = new();
        internal event Action? StartChanged;

        public SchedulerDataStorage? DataStorage
        {
            get => storage;
            set
            {
                if (storage != null) storage.Appointments.Changed -= Changed;
                storage = value;
                if (storage != null) storage.Appointments.Changed += Changed;
                Changed();
            }
        }

        public DateTime Start
        {
            get => start;
            set { start = value.Date; Changed(); }
        }

        internal IEnumerable<Appointment> Appointments => storage?.Appointments.Items ?? Enumerable.Empty<Appointment>();
        void Changed() { Invalidate(); StartChanged?.Invoke(); }

        /// <summary>The days of the shown month, six weeks from the week of its first day, and their boxes.</summary>
        internal List<(DateTime Day, Rectangle Box)> Days(Rectangle area) => MonthDays(start, new Rectangle(area.X, area.Y + TitleHeight + DaysHeight, area.Width, area.Height - TitleHeight - DaysHeight));

        internal static List<(DateTime Day, Rectangle Box)> MonthDays(DateTime month, Rectangle grid)
        {
            var first = new DateTime(month.Year, month.Month, 1);
            first = first.AddDays(-(((int)first.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
            float w = grid.Width / 7f, h = grid.Height / 6f;
            return Enumerable.Range(0, 42).Select(i => (first.AddDays(i), Rectangle.Round(new RectangleF(grid.X + i % 7 * w, grid.Y + i / 7 * h, w, h)))).ToList();
        }

        /// <summary>Each painted appointment and its box.</summary>
        internal List<(Appointment Item, Rectangle Box)> Layout(Rectangle area, Font font)
        {
            var result = new List<(Appointment, Rectangle)>();
            int line = font.Height + 4;
            var items = Appointments.OrderBy(a => a.Start).ThenBy(a => a.Subject).ToList();
            foreach (var (day, box) in Days(area))
            {
                var today = items.Where(a => a.Start.Date <= day && (a.End > day || a.Start.Date == day)).ToList();
                int fit = Math.Max(0, (box.Height - line) / line);
                for (int i = 0; i < today.Count && i < fit; i++)
                    result.Add((today[i], new Rectangle(box.X + 2, box.Y + line + i * line, box.Width - 4, line - 2)));
            }
            return result;
        }

        internal void PaintMonth(Graphics g, Rectangle area, Font font)
        {
            var culture = CultureInfo.CurrentCulture;
            using var bold = new Font(font, FontStyle.Bold);
            var title = new Rectangle(area.X, area.Y, area.Width, TitleHeight);
            TextRenderer.DrawText(g, "◀", bold, new Rectangle(area.X, area.Y, 40, TitleHeight), Color.DimGray);
            TextRenderer.DrawText(g, "▶", bold, new Rectangle(area.Right - 40, area.Y, 40, TitleHeight), Color.DimGray);
            TextRenderer.DrawText(g, culture.TextInfo.ToTitleCase(start.ToString("MMMM yyyy", culture)), bold, title, Color.Black);
            var days = Days(area);
            for (int i = 0; i < 7; i++)
                TextRenderer.DrawText(g, culture.DateTimeFormat.GetAbbreviatedDayName(days[i].Day.DayOfWeek), font,
                    new Rectangle(days[i].Box.X, area.Y + TitleHeight, days[i].Box.Width, DaysHeight), Color.DimGray);
            int line = font.Height + 4;
            foreach (var (day, box) in days)
            {
                if (day == DateTime.Today)
                    g.FillRectangle(Brushes.LightYellow, box);
                g.DrawRectangle(Pens.Silver, box);
                TextRenderer.DrawText(g, day.Day.ToString(), day.Month == start.Month ? bold : font, new Rectangle(box.X, box.Y, box.Width - 4, line),
                    day.Month == start.Month ? Color.Black : Color.Gray, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                int count = Appointments.Count(a => a.Start.Date <= day && (a.End > day || a.Start.Date == day));
                int fit = Math.Max(0, (box.Height - line) / line);
                if (count > fit)
                    TextRenderer.DrawText(g, $"+{count - fit}", font, new Rectangle(box.X + 2, box.Y, box.Width, line), Color.DarkRed, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            foreach (var (item, box) in Layout(area, font))
            {
                var color = storage!.Appointments.ColorOf(item);
                using var brush = new SolidBrush(color);
                g.FillRectangle(brush, box);
                g.DrawRectangle(Pens.Gray, box);
                TextRenderer.DrawText(g, item.Subject, font, box, color.GetBrightness() < 0.45f ? Color.White : Color.Black,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintMonth(e.Graphics, new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1), Font);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Y < TitleHeight && (e.X < 40 || e.X > ClientSize.Width - 40))
                Start = new DateTime(start.Year, start.Month, 1).AddMonths(e.X < 40 ? -1 : 1);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Start = new DateTime(start.Year, start.Month, 1).AddMonths(e.Delta > 0 ? -1 : 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var item = (ActiveView.ViewInfo.CalcHitInfo(e.Location, false).ViewInfo as AppointmentViewInfo)?.Appointment;
            if (item == tipFor) return;
            tipFor = item;
            if (item == null) tip.Hide(this);
            else tip.Show(item.Subject + Environment.NewLine + item.Description, this, e.X + 12, e.Y + 18, 8000);
        }

        /// <summary>Shows the month as a page to print.</summary>
        public void ShowPrintPreview()
        {
            using var document = new PrintDocument { DefaultPageSettings = { Landscape = true } };
            document.PrintPage += (_, e) => PaintMonth(e.Graphics, e.MarginBounds, Font);
            using var preview = new PrintPreviewDialog { Document = document, Width = 1000, Height = 700 };
            preview.ShowDialog(FindForm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { tip.Dispose(); DataStorage = null; }
            base.Dispose(disposing);
        }
    }

    /// <summary>A small month of the scheduler's date: a picked day moves the scheduler there; days with appointments are bold.</summary>
    public class DateNavigator : Control
    {
        SchedulerControl? scheduler;
        const int Title = 24;

        public DateNavigator()
        {
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
            Size = new Size(210, 200);
        }

        public SchedulerControl? SchedulerControl
        {
            get => scheduler;
            set
            {
                if (scheduler != null) scheduler.StartChanged -= Invalidate;
                scheduler = value;
                if (scheduler != null) scheduler.StartChanged += Invalidate;
                Invalidate();
            }
        }

        DateTime Start => scheduler?.Start ?? DateTime.Today;
        Rectangle Grid => new(4, Title + 18, Width - 8, Math.Min(Height - Title - 22, 6 * 22));
        new void Invalidate() => base.Invalidate();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var culture = CultureInfo.CurrentCulture;
            using var bold = new Font(Font, FontStyle.Bold);
            TextRenderer.DrawText(g, "◀", Font, new Rectangle(0, 0, 24, Title), Color.DimGray);
            TextRenderer.DrawText(g, "▶", Font, new Rectangle(Width - 24, 0, 24, Title), Color.DimGray);
            TextRenderer.DrawText(g, culture.TextInfo.ToTitleCase(Start.ToString("MMMM yyyy", culture)), bold, new Rectangle(0, 0, Width, Title), Color.Black);
            var days = SchedulerControl.MonthDays(Start, Grid);
            for (int i = 0; i < 7; i++)
                TextRenderer.DrawText(g, culture.DateTimeFormat.GetShortestDayName(days[i].Day.DayOfWeek), Font, new Rectangle(days[i].Box.X, Title, days[i].Box.Width, 18), Color.DimGray);
            var busy = new HashSet<DateTime>(scheduler?.Appointments.Select(a => a.Start.Date) ?? Enumerable.Empty<DateTime>());
            foreach (var (day, box) in days)
            {
                if (day == Start) g.FillRectangle(SystemBrushes.Highlight, box);
                else if (day == DateTime.Today) g.DrawRectangle(Pens.OrangeRed, box.X, box.Y, box.Width - 1, box.Height - 1);
                TextRenderer.DrawText(g, day.Day.ToString(), busy.Contains(day) ? bold : Font, box,
                    day == Start ? SystemColors.HighlightText : day.Month == Start.Month ? Color.Black : Color.Gray);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (scheduler == null) return;
            if (e.Y < Title && (e.X < 24 || e.X > Width - 24))
                scheduler.Start = new DateTime(Start.Year, Start.Month, 1).AddMonths(e.X < 24 ? -1 : 1);
            else if (SchedulerControl.MonthDays(Start, Grid).FirstOrDefault(d => d.Box.Contains(e.Location)) is { Box.IsEmpty: false } hit)
                scheduler.Start = hit.Day;
        }
    }
}

namespace DevExpress.XtraScheduler.Drawing
{
    public class AppointmentViewInfo
    {
        internal AppointmentViewInfo(Appointment appointment, Rectangle bounds) { Appointment = appointment; Bounds = bounds; }
        public Appointment Appointment { get; }
        public Rectangle Bounds { get; }
    }

    public class SchedulerHitInfo
    {
        internal SchedulerHitInfo(object? viewInfo) => ViewInfo = viewInfo;
        /// <summary>An <see cref="AppointmentViewInfo"/> over an appointment, otherwise the day (DateTime) or null.</summary>
        public object? ViewInfo { get; }
    }

    public class SchedulerViewInfoBase
    {
        readonly SchedulerControl control;
        internal SchedulerViewInfoBase(SchedulerControl control) => this.control = control;

        public SchedulerHitInfo CalcHitInfo(Point point, bool layoutOnly)
        {
            var area = new Rectangle(0, 0, control.ClientSize.Width - 1, control.ClientSize.Height - 1);
            foreach (var (item, box) in control.Layout(area, control.Font))
                if (box.Contains(point))
                    return new SchedulerHitInfo(new AppointmentViewInfo(item, box));
            var day = control.Days(area).FirstOrDefault(d => d.Box.Contains(point));
            return new SchedulerHitInfo(day.Box.IsEmpty ? null : day.Day);
        }
    }
}
