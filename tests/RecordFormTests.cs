/*
 * UI tests that open record cards the way the program's lists and menus do, change them, and check
 * both the card and the database rows behind it. Seed creates the rows each test needs, and
 * Ui.Member reaches a control's named members or calls its named methods. Ui.Run performs an
 * action, waits for a condition, and returns the message texts shown meanwhile as "caption: text",
 * answering each with the given DialogResult; an empty result therefore means no message appeared.
 * Tests that create a MainForm set the static Program.MainForm and clear it in finally, and the
 * xUnit «Program» collection keeps these tests from running in parallel with the others that share
 * that state.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using Dapper;
using DevExpress.XtraBars;
using DevExpress.XtraDataLayout;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Editors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Velsabex.Controls;
using Velsabex.Forms;
using Velsabex.Forms.Fgis;
using Velsabex.Forms.Refs;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

/// <summary>Record cards as the user opens them: defaults, attached files, single-row settings.</summary>
[Collection("Program")]
public class RecordFormTests
{
    /// <summary>
    /// The laboratory id reaches the card in two ways: through DefaultValues for a new record, and
    /// inside a server-made copy. Each time it must still be there after a one-second wait, when
    /// any of the user's own defaults would already have been applied.
    /// </summary>
    [Fact]
    public void NewDetailRecordAndCopy_KeepTheirLaboratoryOverTheUsersDefaults()
    {
        // The seeded laboratory supplies the master id, and later AddressId, the existing address
        // that gets copied.
        var lab = Seed.NewLaboratory();
        // As the laboratory's «Адреса» list opens «Создать»: the master id comes in the card's defaults.
        using var form = UiExts.GetRecordForm<LaboratoryAddressModel>(null, UiExts.GetCrudService<LaboratoryAddressModel>(),
            new BaseRecordFormOptions { DefaultValues = { [nameof(LaboratoryAddressModel.LaboratoryId)] = lab.Id } })!;
        // A second more lets any late read of the user's defaults come back.
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.Delay(1000); }, () => form.Text.EndsWith("новая запись")));
        // The record is read only after the title shows a new record and the delay has passed, so
        // a default applied late would already have overwritten LaboratoryId.
        Assert.Equal(lab.Id, form.Record!.LaboratoryId);

        // «Скопировать» opens the server-made copy with the source's id as InitialRecord.
        var crud = UiExts.GetCrudService<LaboratoryAddressModel>();
        // GetCopyAsync runs synchronously outside Ui.Run; the copy becomes the card's record,
        // while InitialRecord carries the source address id.
        using var copy = UiExts.GetRecordForm<LaboratoryAddressModel>(null, crud, crud.GetCopyAsync(lab.AddressId).GetAwaiter().GetResult(),
            new BaseRecordFormOptions { InitialRecord = lab.AddressId })!;
        Assert.Empty(Ui.Run(() => { copy.Show(); return Task.Delay(1000); }, () => copy.Text.EndsWith("новая запись")));
        // The copy's title also ends with «новая запись», so it counts as unsaved even though its
        // fields came from an existing address.
        Assert.Equal(lab.Id, copy.Record!.LaboratoryId);
    }

    [Fact]
    public void NewChecklist_OnTheUsersDefaultLane_TakesItsSignersFromTheStaffPlan()
    {
        var lab = Seed.NewLaboratory();
        // The expected signers are the head and the expert that the staff plan gives this
        // laboratory for today, cast to int? to match the card's nullable ids.
        var signers = ((int?)Docs.Staff(lab, StaffPlanType.Руководитель, DateTime.Today), (int?)Docs.Staff(lab, StaffPlanType.Эксперт, DateTime.Today));
        // The lane set in «Настройки → Значения по умолчанию» (the user's one row, put back after).
        var defaults = UiExts.GetCrudService<UsersDefaultValueModel>();
        // Only the current user's first defaults row is used; if there is none, a blank model is
        // created so the test can insert one.
        var mine = defaults.GetListAsync("x.UserId = @Id", new { Program.CurrentUser!.Id }).GetAwaiter().GetResult().FirstOrDefault() ?? new UsersDefaultValueModel();
        // -1 records that no row existed, so cleanup deletes the row instead of restoring a lane.
        var before = mine.Id > 0 ? mine.LaboratoryLaneId : -1;
        mine.LaboratoryLaneId = lab.LaneId;
        // An existing row is updated; a new one is inserted through Seed.Id, and the finally block
        // later deletes it by mine.Id.
        if (mine.Id > 0) defaults.UpdateAsync(mine).GetAwaiter().GetResult(); else Seed.Id(mine);
        try
        {
            // As the checklists' list opens «Добавить».
            using var form = UiExts.GetRecordForm<DocChecklistModel>(null, UiExts.GetCrudService<DocChecklistModel>(), new BaseRecordFormOptions())!;
            // The wait ends once ExpertId is filled; the lane and both signers are then compared
            // together in one tuple.
            Assert.Empty(Ui.Run(() => { form.Show(); return Task.CompletedTask; }, () => form.Record!.ExpertId != null));
            Assert.Equal((lab.LaneId, signers), (form.Record!.LaboratoryLaneId, (form.Record.BossId, form.Record.ExpertId)));
            // Filled with the defaults, the untouched card closes without asking to save.
            Assert.Empty(Ui.Run(() => { form.Close(); return Task.CompletedTask; }, () => form.IsDisposed));
        }
        finally
        {
            // Cleanup runs even when an assert fails, so this user's defaults do not carry over
            // into other tests.
            if (before == -1) defaults.DeleteAsync(mine.Id).GetAwaiter().GetResult();
            else
            {
                // The row is reloaded from the database before the old lane is put back, so the
                // update starts from the stored row and not from the instance changed above.
                mine = Seed.Get<UsersDefaultValueModel>(mine.Id);
                mine.LaboratoryLaneId = before;
                defaults.UpdateAsync(mine).GetAwaiter().GetResult();
            }
        }
    }

    [Fact]
    public void NewChecklist_FramePickedFirst_FillsBrandModelAndEngineAndKeepsTheFrame()
    {
        var frame = Seed.Frame();
        // As the checklists' list opens «Добавить»; the user picks «Кузов» from the full list first.
        using var form = UiExts.GetRecordForm<DocChecklistModel>(null, UiExts.GetCrudService<DocChecklistModel>(), new BaseRecordFormOptions())!;
        // The frame lookup is found by field name on the card's layout; its IsDataLoaded is part
        // of the wait, so the pick does not race the list load.
        var frames = ((DataLayoutControl)Ui.Member(form, "DataLayout")!).GetLookup<VehicleFrameModel>(nameof(DocChecklistModel.FrameId))!;
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.Delay(1000); }, () => form.Text.EndsWith("новая запись") && frames.IsDataLoaded));
        // Setting EditValue stands for the user's pick; the one-second delay gives the card time
        // to fill the related fields.
        Assert.Empty(Ui.Run(() => { frames.EditValue = frame.Id; return Task.Delay(1000); }));
        var record = form.Record!;
        // The brand is read through the frame's model, because the frame itself holds only ModelId
        // and EngineId; FrameId must remain the picked id.
        Assert.Equal((Seed.Get<VehicleModelModel>(frame.ModelId).BrandId, frame.ModelId, (int?)frame.Id, (int?)frame.EngineId),
            (record.BrandId, record.ModelId, record.FrameId, record.EngineId));
    }

    [Fact]
    public void AttachedFile_IsDeletedWithItsLink()
    {
        var inspection = Seed.Id(new InspectionModel { LaboratoryId = Seed.Laboratory().Id, Vin = "XTA210990Y2765433" });
        var file = Seed.Id(new FileModel { Type = FileType.Прочее, Filename = "акт.txt", MimeType = "text/plain", Data = [1] });
        Seed.Id(new FileSourceModel { Source = "inspections", SourceId = inspection, FileId = file });
        // The inspection card is opened directly by the inspection's id.
        using var form = new InspectionRecordForm(inspection);
        object Files() => Ui.Member(form, "FilesCtrl")!;
        // The user opens the «Присоединенные файлы» tab, and its grid lists the file.
        Assert.Empty(Ui.Run(() =>
        {
            form.Show();
            ((XtraTabControl)Ui.Member(form, "TabCtrl")!).SelectedTabPage = (XtraTabPage)Ui.Member(form, "TabFilesPage")!;
            return Task.CompletedTask;
        }, () => ((GridView)Ui.Member(Files(), "GridVw")!).RowCount == 1));
        // Left counts the file row plus its links on a fresh connection; zero means both are gone.
        int Left()
        {
            using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
            return db.ExecuteScalar<int>("SELECT (SELECT count(*) FROM files WHERE Id = @file) + (SELECT count(*) FROM files_sources WHERE FileId = @file)", new { file });
        }
        // The storage path is taken before the delete, because afterwards the file row can no
        // longer be read.
        var stored = FilesCrudService.GetStorageFilePath(Seed.Get<FileModel>(file))!;
        // Calling the handler with a null sender and null args stands in for the toolbar click;
        // the single confirmation is answered Yes.
        Assert.Equal(["Удаление: Удалить запись?"], Ui.Run(() => { Ui.Member(Files(), "DeleteBtn_ItemClick", null!, null!); return Task.CompletedTask; },
            () => Left() == 0, answer: DialogResult.Yes));
        // The file on disk must be removed together with its row.
        Assert.False(File.Exists(stored));

        // A noise-meter file (.dcr) added to the grid («Добавить» or a drop hand it over) is stored as «Файл результат шумомера».
        var dcr = Path.Combine(Path.GetTempPath(), "шум " + Seed.Next() + ".dcr");
        // One byte is enough for the file's content; what matters here is the .dcr extension.
        File.WriteAllBytes(dcr, [1]);
        // AddFilesAsync is invoked by name, and its Task is awaited inside Ui.Run.
        Assert.Empty(Ui.Run(() => (Task)Ui.Member(Files(), "AddFilesAsync", new List<string> { dcr })!));
        using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        // QuerySingleOrDefault allows at most one link for this inspection, which holds because
        // the first file and its link were deleted above.
        Assert.Equal(FileType.Decibelmeter, (FileType?)db.QuerySingleOrDefault<int?>(
            "SELECT f.Type FROM files f JOIN files_sources s ON s.FileId = f.Id WHERE s.Source = 'inspections' AND s.SourceId = @inspection", new { inspection }));

        // Two files deleted together, the second still held by a claims import: the delete is rolled back, and the first keeps its body.
        int Attach(byte body)
        {
            // Each body is one distinct byte, so the final check can tell whose data survived.
            var id = Seed.Id(new FileModel { Type = FileType.Прочее, Filename = "акт.txt", MimeType = "text/plain", Data = [body] });
            Seed.Id(new FileSourceModel { Source = "inspections", SourceId = inspection, FileId = id });
            return id;
        }
        var (kept, held) = (Attach(2), Attach(3));
        using (var imports = new SqlConnection(Program.LocalSettings!.ConnectionString))
            imports.Execute("INSERT INTO claims_excel (FileId, RowIndex) VALUES (@held, 1)", new { held });
        var grid = (GridView)Ui.Member(Files(), "GridVw")!;
        // The refresh is needed to show the two new files beside the .dcr one: three rows.
        Ui.Run(() => ((FileGridControl)Files()).RefreshAsync(), () => grid.RowCount == 3);
        // Sorting by Id fixes the row order, so kept is selected before held.
        grid.Columns[nameof(FileModel.Id)].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
        grid.SelectRow(grid.LocateByValue("Id", kept));
        grid.SelectRow(grid.LocateByValue("Id", held));
        // Loading looks for a visible label named loadingPanel on the grid control, so the wait
        // does not end while a reload is still on screen.
        bool Loading() => grid.GridControl!.Controls.OfType<Label>().Any(l => l.Name == "loadingPanel" && l.Visible);
        // Only the number of messages is checked here, two, not their texts; the wait ends when
        // the grid has two rows and no loading panel.
        Assert.Equal(2, Ui.Run(() => { Ui.Member(Files(), "DeleteBtn_ItemClick", null!, null!); return Task.CompletedTask; },
            () => grid.RowCount == 2 && !Loading(), answer: DialogResult.Yes).Count);
        // [2] is the body written by Attach(2), so kept's data is unchanged after the rolled-back
        // delete.
        Assert.Equal([2], new FilesCrudService().GetWithBodyAsync(kept).GetAwaiter().GetResult().Data);
    }

    [Fact]
    public void Lookups_EmptiedFromTheirDropDown_SaveNullOrAreRefusedWhenRequired()
    {
        var lab = Seed.NewLaboratory();
        // The record starts with both lookups set, so emptying each one is a real change.
        var id = Seed.Id(new FgisAddressModel { LaboratoryId = lab.Id, LaboratoryAddressId = lab.AddressId, Name = "Адрес ФГИС " + Seed.Next() });
        using var form = new FgisAddressRecordForm(id);
        var layout = (DataLayoutControl)Ui.Member(form, "DataLayout")!;
        var address = layout.GetLookup<LaboratoryAddressModel>(nameof(FgisAddressModel.LaboratoryAddressId))!;
        // The user opens the lookup, presses the drop-down's button that empties it, then «Сохранить».
        List<string> EmptyAndSave(GridLookUpEditBase lookup) => Ui.Run(() =>
        {
            lookup.ShowPopup();
            // The popup is built by ShowPopup; the clear button is searched for among the buttons
            // one level below the SearchEditLookUpPopup and matched by its caption.
            var popup = lookup.PopupForm!.Controls.OfType<SearchEditLookUpPopup>().Single();
            popup.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).Single(b => b.Text == "Очистить значение").PerformClick();
            // SaveAsync is invoked directly; any message it shows is answered OK, and EmptyAndSave
            // returns the collected messages.
            return (Task)Ui.Member(form, "SaveAsync")!;
        }, answer: DialogResult.OK);
        // The lookup's data must be loaded before its popup is opened.
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.CompletedTask; }, () => address.IsDataLoaded));
        Assert.Empty(EmptyAndSave(address));
        using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        // Read back through SQL, the emptied optional lookup is stored as NULL.
        Assert.Null(db.QuerySingle<int?>("SELECT LaboratoryAddressId FROM fgis_address WHERE Id = @id", new { id }));
        // «Лаборатория» is required: emptied the same way, the save is refused with the program's own message.
        Assert.Equal(["Ошибки ввода: Поле Лаборатория # является обязательным"], EmptyAndSave(layout.GetLookup<LaboratoryModel>(nameof(FgisAddressModel.LaboratoryId))!));
    }

    [Fact]
    public void SystemSettings_FromTheMainMenu_EditTheSettingsRow()
    {
        // The current settings are read first so the card can be compared with the stored
        // GaugeChecksDays.
        var current = new SysOptionsCrudService().GetCurrentAsync().GetAwaiter().GetResult()!;
        using var main = new MainForm();
        Program.MainForm = main;
        try
        {
            Assert.Empty(Ui.Run(() => { main.Show(); return Task.CompletedTask; }));
            ((BarManager)Ui.Member(main, "BarMng")!).Items.Cast<BarItem>().Single(i => i.Caption == "Системные настройки").PerformClick();
            // The menu item opens the card as an MDI child of the main window, and Single requires
            // exactly one.
            var form = main.MdiChildren.OfType<ABaseRecordForm<SysOptionModel>>().Single();
            Assert.Empty(Ui.Run(() => Task.CompletedTask, () => form.Text.StartsWith("Системные настройки")));
            // The card must show the settings row with Id 1 and its stored values.
            Assert.Equal((1, current.GaugeChecksDays), (form.Record!.Id, form.Record.GaugeChecksDays));
            // Delete is hidden on this card.
            Assert.Equal(BarItemVisibility.Never, ((BarItem)Ui.Member(form, "DeleteBtn")!).Visibility);
        }
        finally
        {
            Program.MainForm = null;
            // The main form's scheduler may be null, so it is shut down only when present.
            main.Scheduler?.Shutdown().GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void ParameterCard_EveryOfferedTypeReadsInRussianAndCanBeChosen()
    {
        // As the parameters' list opens «Добавить».
        using var form = UiExts.GetRecordForm<ParameterModel>(null, UiExts.GetCrudService<ParameterModel>(), new BaseRecordFormOptions())!;
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.CompletedTask; }, () => form.Text.EndsWith("новая запись")));
        var layout = (DataLayoutControl)Ui.Member(form, "DataLayout")!;
        var type = (ImageComboBoxEdit)layout.GetControlByFieldName(nameof(ParameterModel.Type))!;
        // Every description may contain only Cyrillic letters, digits and spaces.
        Assert.All(type.Properties.Items, i => Assert.Matches("^[А-Яа-яЁё0-9 ]+$", i.Description));
        // Assigning every offered value in turn exercises each item; an exception thrown by any of
        // them fails the test.
        foreach (var item in type.Properties.Items)
            type.EditValue = item.Value;
        // The card follows the chosen type: a number has a range, a text has none.
        var rangeFrom = layout.GetControlByFieldName(nameof(ParameterModel.RangeFrom))!;
        // Text disables the range and Decimal enables it again, so the switch is checked in both
        // directions.
        type.EditValue = ParameterType.Text;
        Assert.False(rangeFrom.Enabled);
        type.EditValue = ParameterType.Decimal;
        Assert.True(rangeFrom.Enabled);
    }

    [Fact]
    public void ChangedCard_ClosedWithYes_SavesAndThenCloses()
    {
        // The customer is the one the seeded laboratory points to, loaded fresh.
        var customer = Seed.Get<CustomerModel>(Seed.NewLaboratory().CustomerId);
        using var main = new MainForm();
        Program.MainForm = main;
        try
        {
            // As the contractors' list opens «Редактировать»: the card is a tab of the main window.
            var form = UiExts.GetRecordForm<CustomerModel>(null, UiExts.GetCrudService<CustomerModel>(), customer, new BaseRecordFormOptions())!;
            // OpenForm is called by name to place the card as a tab of the main window; the wait
            // ends once the title shows the customer's name.
            Assert.Empty(Ui.Run(() => { main.Show(); Ui.Member(main, "OpenForm", form, "card", false, null!); return Task.CompletedTask; },
                () => form.Text.Contains(customer.Name!)));
            // The field is changed on the record itself, and closing the card must then ask
            // whether to save.
            form.Record!.Phone = "+7 495 000-00-01";
            Assert.Equal(["Запись изменена: Сохранить запись?"], Ui.Run(() => { form.Close(); return Task.CompletedTask; },
                () => form.IsDisposed, answer: DialogResult.Yes));
            // Read back from the database: answering Yes saved the phone before the card closed.
            Assert.Equal("+7 495 000-00-01", Seed.Get<CustomerModel>(customer.Id).Phone);
        }
        finally
        {
            Program.MainForm = null;
            main.Scheduler?.Shutdown().GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void AddedCard_SavedTwice_LeavesItsListRowCurrentForTheNextEdit()
    {
        using var main = new MainForm();
        Program.MainForm = main;
        // «Добавить» (a detail list's «Создать»), «Сохранить» twice, «Закрыть»; then «Изменить» on the
        // row, a field changed, «Сохранить»: saved, not refused as changed by someone else.
        void SaveTwiceThenEdit<T>(GridView grid, Action add, Action edit, Action<T> fill, string field) where T : BaseModel
        {
            // Card finds the single open card of type T among the main window's MDI children, or
            // null once it is closed.
            ABaseRecordForm<T>? Card() => main.MdiChildren.OfType<ABaseRecordForm<T>>().SingleOrDefault();
            Task Save() => (Task)Ui.Member(Card()!, "SaveAsync")!;
            Assert.Empty(Ui.Run(() => { add(); return Task.CompletedTask; }, () => Card()?.Text.EndsWith("новая запись") == true));
            fill(Card()!.Record!);
            // The list shows the new row once it is saved.
            Assert.Empty(Ui.Run(Save, () => grid.LocateByValue("Id", Card()!.Record!.Id) >= 0));
            var id = Card()!.Record!.Id;
            // Saved again, its row takes the saved values and version.
            Card()!.Record!.SetValue(field, "второе сохранение");
            // After the second save, the list row must hold the new value, matched through the is
            // pattern.
            Assert.Empty(Ui.Run(Save, () => (grid.GetRow(grid.LocateByValue("Id", id)) as T)?.GetValue(field) is "второе сохранение"));
            Assert.Empty(Ui.Run(() => { Card()!.Close(); return Task.CompletedTask; }, () => Card() == null));
            // Focusing the saved row makes «Изменить» open that record.
            grid.FocusedRowHandle = grid.LocateByValue("Id", id);
            Assert.Empty(Ui.Run(() => { edit(); return Task.CompletedTask; }, () => Card()?.Record?.Id == id));
            Card()!.Record!.SetValue(field, "после «Изменить»");
            // The empty result means no message appeared, so the save was not refused.
            Assert.Empty(Ui.Run(Save, answer: DialogResult.OK));
            // The stored value shows that the save made after «Изменить» reached the database.
            Assert.Equal("после «Изменить»", Seed.Get<T>(id).GetValue(field));
        }
        try
        {
            // Справочники → Контрагенты: the list and its cards are tabs of the main window.
            Assert.Empty(Ui.Run(() => { main.Show(); return Task.CompletedTask; }));
            ((BarManager)Ui.Member(main, "BarMng")!).Items.Cast<BarItem>().Single(i => i.Caption == "Контрагенты").PerformClick();
            var list = main.MdiChildren.OfType<BaseListForm<CustomerModel>>().Single();
            // Seed.Next() keeps the name different from run to run; Phone is the field that is
            // changed on each save.
            SaveTwiceThenEdit<CustomerModel>((GridView)Ui.Member(list, "GridVw")!, () => Ui.Member(list, "AddBtnOnItemClick", null!, null!),
                () => Ui.Member(list, "EditBtnOnItemClick", null!, null!), c => (c.Name, c.BossBasis) = ("ООО Повтор " + Seed.Next(), "Устава"), nameof(CustomerModel.Phone));

            // A laboratory's card, its «Адреса» list.
            var lab = Seed.NewLaboratory();
            // The laboratory card is given a record loaded fresh from the database.
            var card = UiExts.GetRecordForm<LaboratoryModel>(null, UiExts.GetCrudService<LaboratoryModel>(), Seed.Get<LaboratoryModel>(lab.Id), new BaseRecordFormOptions())!;
            // Addresses finds the address detail list among the card's RecordAdds, and returns
            // null until that list has been built.
            DetailListControl<LaboratoryAddressModel>? Addresses() => ((IEnumerable<object>)Ui.Member(card, "RecordAdds")!).OfType<DetailListControl<LaboratoryAddressModel>>().SingleOrDefault();
            // The wait lasts until the detail list exists and shows the seeded laboratory's one
            // address.
            Assert.Empty(Ui.Run(() => { Ui.Member(main, "OpenForm", card, "card", false, null!); return Task.CompletedTask; },
                () => Addresses() is { } detail && ((GridView)Ui.Member(detail, "GridVw")!).RowCount == 1));
            var addresses = Addresses()!;
            var grid = (GridView)Ui.Member(addresses, "GridVw")!;
            // In the detail list, «Создать» is CreateBtn_Click and editing goes through
            // KeyEnterAction on the focused row.
            SaveTwiceThenEdit<LaboratoryAddressModel>(grid, () => Ui.Member(addresses, "CreateBtn_Click", null!, null!),
                () => Ui.Member(addresses, "KeyEnterAction"), a => (a.Name, a.Address1) = ("Адрес " + Seed.Next(), "Тула"), nameof(LaboratoryAddressModel.Address1));
        }
        finally
        {
            Program.MainForm = null;
            // The same cleanup as the other main-window tests: clear the static form and stop its
            // scheduler.
            main.Scheduler?.Shutdown().GetAwaiter().GetResult();
        }
    }
}
