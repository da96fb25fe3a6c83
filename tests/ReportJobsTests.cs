/*
 * Tests that open query-report forms against the database and compare the rows they build with
 * data seeded just before. Ui.Run puts its own SynchronizationContext on the test thread, then
 * pumps posted callbacks and WinForms messages until the async work and an optional condition
 * finish. While it runs, a timer closes message boxes and records their texts. Ui.Member reaches
 * non-public members by reflection. Ui.Report uses it to copy an anonymous object's properties
 * onto the form's Parameters, run BuildReportAsync under Run with no message box allowed, and read
 * back Data.
 */
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using JalriTo.Blanks;
using JalriTo.Documents;
using JalriTo.Laboratory;
using Velsabex.Reports.QueryReports.BlanksAddQueryReport;
using Velsabex.Reports.QueryReports.BlanksQueryReport;
using Velsabex.Reports.QueryReports.DocClaimsAddQueryReport;
using Velsabex.Reports.QueryReports.DocClaimsQueryReport;
using Velsabex.Reports.QueryReports.GaugeChecksQueryReport;
using Velsabex.Services.Blanks;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

/// <summary>Forms on the test thread, with a message loop while their work runs.</summary>
public static class Ui
{
    /// <summary>
    /// Runs the work with a WinForms message loop on this thread until it ends and done() holds;
    /// message boxes shown meanwhile are closed with the answer, and their texts are returned;
    /// other dialogs are handed to dialog() once.
    /// </summary>
    public static List<string> Run(Func<Task> work, Func<bool>? done = null, Action<Form>? dialog = null, DialogResult answer = DialogResult.None)
    {
        // Kept so the finally block can restore it; otherwise later code on this thread would post
        // to a Loop nobody drains.
        var context = SynchronizationContext.Current;
        var loop = new Loop();
        SynchronizationContext.SetSynchronizationContext(loop);
        var boxes = new List<string>();
        var answered = new HashSet<Form>();
        // One 30-second deadline, shared by the wait loop and by Tick, which closes leftover
        // dialogs.
        var end = DateTime.Now.AddSeconds(30);
        void Tick(object? sender, EventArgs e)
        {
            // Boxes are found by type name and their text is read from a private field; if that
            // field is absent, the ?. yields null and only the caption and ": " are recorded.
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(box));
                box.DialogResult = answer;
                box.Close();
            }
            // answered.Add is false for a form already seen, so each modal dialog reaches dialog()
            // once; ToList collects them before any callback runs.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name != "MessageBoxForm" && answered.Add(f)).ToList())
                dialog?.Invoke(form);
            // A dialog the work left open ends the run, as it would hold the work for good.
            if (DateTime.Now > end)
                foreach (var form in answered.Where(f => !f.IsDisposed).ToList())
                    form.Dispose();
            // Draining here lets continuations run even while a modal loop keeps the outer while
            // loop from advancing.
            Drain();
        }
        // The awaits of the work go on here, and inside any modal loop one of them opens: a spare
        // timer keeps answering while a callback runs, since a busy timer does not tick.
        void Drain()
        {
            using var spare = new System.Windows.Forms.Timer { Interval = 20 };
            spare.Tick += Tick;
            spare.Start();
            // TryTake never blocks, and callbacks posted by a callback are taken in the same pass,
            // in FIFO order.
            while (loop.Queue.TryTake(out var posted))
                posted.Callback(posted.State);
        }
        using var timer = new System.Windows.Forms.Timer { Interval = 20 };
        timer.Tick += Tick;
        timer.Start();
        try
        {
            // Started after the context is set, so the work's awaits capture Loop and resume on
            // this thread.
            var task = work();
            // Stops when the task is complete and done() holds (true when omitted), or at the
            // deadline; the calendar test, for instance, waits for its legend to fill.
            while (!(task.IsCompleted && (done?.Invoke() ?? true)) && DateTime.Now < end)
            {
                Drain();
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // This fails only when the deadline came first; a finished task whose done() never
            // held still passes here.
            Assert.True(task.IsCompleted, "The work did not end in 30 s");
            // Rethrows any exception of the work, failing the test with it.
            task.GetAwaiter().GetResult();
        }
        finally
        {
            timer.Stop();
            SynchronizationContext.SetSynchronizationContext(context);
        }
        return boxes;
    }

    /// <summary>Carries the awaits of the work back to the thread that runs it.</summary>
    private sealed class Loop : SynchronizationContext
    {
        /// <summary>
        /// Post may come from any thread; Send is not overridden, so it keeps the base behaviour.
        /// </summary>
        public readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback Callback, object? State)> Queue = new();
        public override void Post(SendOrPostCallback d, object? state) => Queue.Add((d, state));
    }

    /// <summary>A member of the form that only its class reaches.</summary>
    public static object? Member(object form, string name, params object[] args)
    {
        // DeclaredOnly with a walk to the base types finds private members declared on base
        // classes; the most derived type wins, and at each level a property comes before a field
        // and a field before a method.
        for (var type = form.GetType(); type != null; type = type.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (type.GetProperty(name, flags) is { } property) return property.GetValue(form);
            if (type.GetField(name, flags) is { } field) return field.GetValue(form);
            // Overloaded names make GetMethod throw AmbiguousMatchException.
            if (type.GetMethod(name, flags) is { } method) return method.Invoke(form, args);
        }
        throw new MissingMemberException(form.GetType().Name, name);
    }

    /// <summary>Builds a query report with the given parameters and returns its rows.</summary>
    public static List<TModel> Report<TModel>(Form form, object parameters)
    {
        // Each property of the anonymous object must exist on Parameters under the same name, or
        // the null-forgiving GetProperty fails with NullReferenceException.
        var target = Member(form, "Parameters")!;
        foreach (var p in parameters.GetType().GetProperties())
            target.GetType().GetProperty(p.Name)!.SetValue(target, p.GetValue(parameters));
        // Any message box during the build, such as an error, fails the test.
        Assert.Empty(Run(() => (Task)Member(form, "BuildReportAsync")!));
        return (List<TModel>)Member(form, "Data")!;
    }
}

/// <summary>
/// Tests in one xUnit collection do not run in parallel with each other.
/// </summary>
[Collection("Program")]
public class ReportJobsTests
{
    [Fact]
    public void J41_J42_ClaimReports_ListTheCommittedClaimsOfTheAddress()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.CommittedClaim(lab);
        // A second claim for the same laboratory, which the Single() below must leave out of both
        // reports.
        Docs.Claim(lab, null);
        var period = new { LaboratoryAddressId = lab.AddressId, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today };
        using var fgis = new DocClaimsQueryReportForm();
        var row = Ui.Report<DocClaimsQueryReportModel>(fgis, period).Single();
        // No is formatted to five digits, so 42 would appear as "00042".
        Assert.Equal((claim.Id, claim.No.ToString("00000"), claim.Vin), (row.Id, row.No, row.Vin));
        using var extended = new DocClaimsAddQueryReportForm();
        Assert.Equal(claim.Id, Ui.Report<DocClaimsAddQueryReportModel>(extended, period).Single().Id);
    }

    [Fact]
    public void J43_J44_BlankReports_ShowReceiptAndDisposal()
    {
        var lab = Seed.NewLaboratory();
        var incomes = new List<int>();
        // One receipt of blank number 501 for each blank type, committed so it counts in the
        // reports.
        foreach (var type in new[] { BlankType.Основные, BlankType.Дополнительные })
        {
            var income = Seed.Id(new DocBlankIncomeModel { LaboratoryId = lab.Id, BlankType = type, Dated = DateTime.Today });
            Seed.Id(new DocBlankIncomeItemModel { MasterId = income, Value = 501 });
            new DocBlanksIncomeService().CommitAsync(income).GetAwaiter().GetResult();
            incomes.Add(income);
        }
        // Only the main-type 501 is disposed, so the two reports differ.
        var disposal = Seed.Id(new DocBlankDisposeModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Dated = DateTime.Today, Reason = BlankDisposedReason.Аннулирован });
        Seed.Id(new DocBlankDisposeItemModel { MasterId = disposal, Value = 501 });
        new DocBlanksDisposeService().CommitAsync(disposal).GetAwaiter().GetResult();
        var period = new { LaboratoryId = lab.Id, StartDate = DateTime.Today, EndDate = DateTime.Today };

        using var main = new BlanksQueryReportForm();
        var blank = Ui.Report<BlanksQueryReportModel>(main, period).Single();
        // The main report's single row carries the disposal reason and document id, and DocIncome
        // names the first receipt.
        Assert.Equal((501L, BlankDisposedReason.Аннулирован, (int?)disposal), (blank.No, blank.Reason, blank.DocDisposeId));
        Assert.Equal(Seed.Get<DocBlankIncomeModel>(incomes[0]).Name, blank.DocIncome);
        using var additional = new BlanksAddQueryReportForm();
        var added = Ui.Report<BlanksAddQueryReportModel>(additional, period).Single();
        // The additional-type 501 was never disposed, so DisposeDated is null.
        Assert.Equal((501L, null), (added.No, added.DisposeDated));
    }

    [Fact]
    public void J45_J46_GaugeChecks_ReportAndCalendarShowTheLatestCheck()
    {
        var lab = Seed.NewLaboratory();
        var gauge = Seed.Id(new GaugeModel { Tag = "g_" + Seed.Next(), GaugeName = "Манометр", InvNo = "17", GaugeCategory = GaugeCategory.СредствоИзмерения, HasChecks = true, IsActive = true, Sort = 1 });
        Seed.Id(new GaugeLaneModel { GaugeId = gauge, LaboratoryLaneId = lab.LaneId });
        Seed.Id(new GaugesCheckModel { GaugeId = gauge, Document = "С-1", Start = DateTime.Today.AddYears(-2), Expired = DateTime.Today.AddYears(-1) });
        // The latest check, expiring in 10 days, is the one the report must pick over the expired
        // one.
        Seed.Id(new GaugesCheckModel { GaugeId = gauge, Document = "С-2", Start = DateTime.Today.AddYears(-1), Expired = DateTime.Today.AddDays(10) });
        // A gauge and its check recorded in one transaction.
        using (var db = new SqlConnection(Program.LocalSettings!.ConnectionString))
        {
            db.Open();
            using var trn = db.BeginTransaction();
            var spare = UiExts.GetCrudService<GaugeModel>().InsertAsync(new GaugeModel { Tag = "g_" + Seed.Next(), GaugeName = "Весы", InvNo = "18", GaugeCategory = GaugeCategory.СредствоИзмерения, HasChecks = true, IsActive = true, Sort = 2 }, trn).GetAwaiter().GetResult();
            Assert.True(UiExts.GetCrudService<GaugesCheckModel>().InsertAsync(new GaugesCheckModel { GaugeId = spare, Document = "С-3", Start = DateTime.Today, Expired = DateTime.Today.AddYears(1) }, trn).GetAwaiter().GetResult() > 0);
        }
        using var report = new GaugeChecksQueryReportForm();
        var row = Ui.Report<GaugeChecksQueryReportModel>(report, new { LaboratoryId = lab.Id, OnDate = DateTime.Today }).Single();
        // DaysLeft 10 follows from Expired being today plus 10.
        Assert.Equal(("С-2", 10, 1), (row.Document, row.DaysLeft, row.StateId));

        // BuildItems is static, so the calendar item is checked without showing the form; its
        // Start is the expiry date.
        var item = GaugeChecksCalendarForm.BuildItems([row]).Single();
        Assert.Equal((DateTime.Today.AddDays(10), "Поверка: Манометр, инв. № 17"), (item.Start, item.Subject));
        using var calendar = new GaugeChecksCalendarForm();
        // Showing the form is synchronous; done() keeps pumping until _legend has child controls,
        // and no message box may appear.
        Assert.Empty(Ui.Run(() => { calendar.Show(); return Task.CompletedTask; },
            () => ((Control)Ui.Member(calendar, "_legend")!).Controls.Count > 0));
    }
}
