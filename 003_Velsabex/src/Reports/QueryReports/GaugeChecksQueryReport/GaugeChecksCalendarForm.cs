/*
 * Shows each gauge's latest check expiry as a read-only, all-day appointment in a month calendar,
 * colored by check state, with a legend of per-state counts above it. LoadDataAsync runs the
 * report model's SQL, and BuildItems turns the rows into CalendarItem objects. ConfigureStorage
 * maps CalendarItem properties to appointment fields and state ids to colored labels. The static
 * helpers are shared with other code: Preload renders throwaway controls from one sample row, and
 * AppointmentAt resolves a double-clicked point to an appointment. That appointment's GaugeId is
 * passed to the report form's OpenGauge.
 */
namespace Velsabex.Reports.QueryReports.GaugeChecksQueryReport;

public class GaugeChecksCalendarForm : XtraForm
{
    /// <summary>
    /// One storage instance serves every reload; LoadDataAsync only replaces its appointment data
    /// source.
    /// </summary>
    private readonly SchedulerDataStorage _storage = new();
    private readonly SchedulerControl _scheduler = new() { Dock = DockStyle.Fill };
    private readonly FlowLayoutPanel _legend = new() { Dock = DockStyle.Fill, WrapContents = false };

    public GaugeChecksCalendarForm()
    {
        Text = "Календарь поверок";

        _scheduler.DataStorage = _storage;
        _scheduler.ActiveViewType = SchedulerViewType.Month;
        _scheduler.Start = DateTime.Today;
        // With every create, edit, delete, drag, resize, copy and in-place option set to None, and
        // the appointment form disabled, the calendar cannot change the query data.
        _scheduler.OptionsCustomization.AllowAppointmentCreate = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowAppointmentEdit = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowAppointmentDelete = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowAppointmentDrag = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowAppointmentResize = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowAppointmentCopy = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowInplaceEditor = UsedAppointmentType.None;
        _scheduler.OptionsCustomization.AllowDisplayAppointmentForm = AllowDisplayAppointmentForm.Never;
        // The pattern match skips empty cells and appointments whose GaugeId field is not an int,
        // so only real check appointments open a gauge card.
        _scheduler.MouseDoubleClick += (_, e) =>
        {
            if (AppointmentAt(_scheduler, e.Location)?.CustomFields["GaugeId"] is int gaugeId)
                GaugeChecksQueryReportForm.OpenGauge(gaugeId);
        };

        // Mappings and labels must exist before a data source is assigned, which first happens in
        // the Load handler.
        ConfigureStorage(_storage);

        var navigator = new DateNavigator { Dock = DockStyle.Left, SchedulerControl = _scheduler };

        var panel = new PanelControl { Dock = DockStyle.Top, Height = 40 };

        var toolbar = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            AutoSize = true,
            WrapContents = false
        };
        toolbar.Controls.Add(Button("Сегодня", () => _scheduler.Start = DateTime.Today));
        // The async lambda becomes an async void Action, so errors must be caught inside
        // LoadDataAsync, as they are.
        toolbar.Controls.Add(Button("Обновить", async () => await LoadDataAsync()));
        toolbar.Controls.Add(Button("Отчёт", () =>
            Program.MainForm.OpenForm(new GaugeChecksQueryReportForm(), nameof(GaugeChecksQueryReportForm))));
        toolbar.Controls.Add(Button("Печать", () => _scheduler.ShowPrintPreview()));

        // WinForms docks the last-added control first, so the toolbar takes the right edge before
        // the legend fills the rest. The top panel likewise docks before the navigator, and the
        // scheduler fills what remains.
        panel.Controls.Add(_legend);
        panel.Controls.Add(toolbar);

        Controls.Add(_scheduler);
        Controls.Add(navigator);
        Controls.Add(panel);

        // Data is loaded once the form loads; the refresh button reruns the same load.
        Load += async (_, _) => await LoadDataAsync();
    }

    private static SimpleButton Button(string text, Action click)
    {
        var b = new SimpleButton
        {
            Text = text,
            AutoWidthInLayoutControl = true,
            Margin = new Padding(4, 8, 4, 4)
        };
        b.Click += (_, _) => click();
        return b;
    }

    /// <summary>
    /// Прогрев контролов календаря: строит их на тестовых данных и отрисовывает в битмап,
    /// который сразу выбрасывается.
    /// </summary>
    public static void Preload()
    {
        using var storage = new SchedulerDataStorage();
        ConfigureStorage(storage);
        // One sample row with today's expiry gives the month view an appointment to lay out. Its
        // GaugeId and StateId stay 0, so it takes the in-force label.
        storage.Appointments.DataSource = BuildItems([new GaugeChecksQueryReportModel { CheckKind = "Поверка", GaugeName = "", Expired = DateTime.Today }]);

        using var scheduler = new SchedulerControl { DataStorage = storage, ActiveViewType = SchedulerViewType.Month, Start = DateTime.Today, Size = new Size(1000, 700) };
        using var navigator = new DateNavigator { SchedulerControl = scheduler, Size = new Size(250, 700) };
        // Both controls draw into the same bitmap, which is disposed with the controls when the
        // method returns.
        using var bitmap = new Bitmap(scheduler.Width, scheduler.Height);
        scheduler.DrawToBitmap(bitmap, new Rectangle(Point.Empty, scheduler.Size));
        navigator.DrawToBitmap(bitmap, new Rectangle(Point.Empty, navigator.Size));
    }

    /// <summary>Событие расписания под указанной точкой (для открытия карточки двойным кликом).</summary>
    public static Appointment? AppointmentAt(SchedulerControl scheduler, Point location)
        => scheduler.ActiveView?.ViewInfo?.CalcHitInfo(location, false)
            ?.ViewInfo is AppointmentViewInfo vi ? vi.Appointment : null;

    /// <summary>
    /// Because the mappings use CalendarItem property names, BuildItems output can be bound
    /// directly. LabelId then selects the label whose id equals the state id.
    /// </summary>
    public static void ConfigureStorage(SchedulerDataStorage storage)
    {
        AppointmentDataStorage storageAppointments = storage.Appointments;
        storageAppointments.Mappings.Start = nameof(CalendarItem.Start);
        storageAppointments.Mappings.End = nameof(CalendarItem.End);
        storageAppointments.Mappings.AllDay = nameof(CalendarItem.AllDay);
        storageAppointments.Mappings.Subject = nameof(CalendarItem.Subject);
        storageAppointments.Mappings.Description = nameof(CalendarItem.Description);
        storageAppointments.Mappings.Label = nameof(CalendarItem.LabelId);

        // ссылка на запись для открытия карточки поверки двойным кликом
        storageAppointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping(nameof(CalendarItem.GaugeId), nameof(CalendarItem.GaugeId)));

        // Default labels are cleared so the label ids are exactly the state ids, and each color
        // comes from GaugeCheckStates.
        storageAppointments.Labels.Clear();
        foreach (var state in GaugeCheckStates.All)
            storageAppointments.Labels.Add(storageAppointments.Labels.CreateNewLabel(state.Id, state.Name, state.Name, state.Color));
    }

    /// <summary>
    /// Rows without an expiry, such as gauges never checked, get no appointment. Each other row
    /// becomes one all-day event on the expiry day: an expiry of 15.03 gives Start 15.03 00:00 and
    /// End 16.03 00:00. The subject gets an inventory suffix only when InvNo is not blank. Blank
    /// document and lane parts become null and are dropped before joining, so such a row's
    /// description is two lines: state and validity period.
    /// </summary>
    public static List<CalendarItem> BuildItems(IEnumerable<GaugeChecksQueryReportModel> rows)
    {
        return rows
            .Where(r => r.Expired.HasValue)
            .Select(r => new CalendarItem
            {
                GaugeId = r.GaugeId,
                Start = r.Expired!.Value.Date,
                End = r.Expired.Value.Date.AddDays(1d),
                AllDay = true,
                Subject = $"{r.CheckKind}: {r.GaugeName}{(string.IsNullOrWhiteSpace(r.InvNo) ? "" : $", инв. № {r.InvNo}")}",
                Description = string.Join(Environment.NewLine,
                    new[]
                    {
                        r.State,
                        string.IsNullOrWhiteSpace(r.Document) ? null : $"Документ: {r.Document}",
                        $"Действует: {r.Start:dd.MM.yyyy} — {r.Expired:dd.MM.yyyy}",
                        string.IsNullOrWhiteSpace(r.LaboratoryLanesName) ? null : $"Линии: {r.LaboratoryLanesName}"
                    }.Where(s => s != null)),
                LabelId = r.StateId
            }).ToList();
    }

    /// <summary>
    /// Gets the SQL from the model's ReportSqlQuery attribute and runs it with laboratory 0 and
    /// today's date. The query skips its laboratory filter when the id is 0. Appointments and
    /// legend are rebuilt from the same row list; any failure is logged and shown, leaving the
    /// previous data in place.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            // тот же запрос, что и у отчёта «Поверки оборудования»
            var sql = typeof(GaugeChecksQueryReportModel).GetCustomAttribute<ReportSqlQueryAttribute>()!.Value;
            await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
            var rows = (await connection.QueryAsync<GaugeChecksQueryReportModel>(
                sql, new { LaboratoryId = 0, OnDate = DateTime.Today })).ToList();
            _storage.Appointments.DataSource = BuildItems(rows);
            FillLegend(rows);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Builds one colored label per state, even for states with no rows. Counts include rows
    /// without an expiry, so the no-check count can exceed what the calendar shows. Layout is
    /// suspended while labels are swapped.
    /// </summary>
    private void FillLegend(List<GaugeChecksQueryReportModel> rows)
    {
        _legend.SuspendLayout();
        _legend.Controls.Clear();
        foreach (var state in GaugeCheckStates.All)
        {
            var label = new LabelControl
            {
                Text = $"  {state.Name}: {rows.Count(r => r.StateId == state.Id)}  ",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Padding = new Padding(4),
                Margin = new Padding(4, 8, 4, 4)
            };
            label.Appearance.BackColor = state.Color;
            label.Appearance.Options.UseBackColor = true;
            _legend.Controls.Add(label);
        }
        _legend.ResumeLayout();
    }

    /// <summary>Модель события календаря.</summary>
    public sealed class CalendarItem
    {
        /// <summary>
        /// Carried through the GaugeId custom field mapping so a double-click can open the gauge.
        /// </summary>
        public int GaugeId { get; init; }
        public DateTime Start { get; init; }
        public DateTime End { get; init; }
        public bool AllDay { get; init; }
        public string Subject { get; init; } = null!;
        public string? Description { get; init; }
        /// <summary>
        /// Holds the state id, which ConfigureStorage also used as the label ids.
        /// </summary>
        public int LabelId { get; init; }
    }
}
