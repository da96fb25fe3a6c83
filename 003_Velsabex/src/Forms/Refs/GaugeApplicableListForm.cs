/*
 * List form for GaugeApplicableModel rows that adds a bulk-operations drop-down with one item,
 * which sets the start date on every selected row. The handler collects the selected rows and asks
 * for a date in an XtraInputBox. It then calls GaugeApplicableService.SetStartDateAsync for each
 * row and updates the in-memory row only when the call returns true. A failure on one row is
 * logged and reported with that row's Id, and the loop goes on with the rest.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Laboratory;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System;
using System.Linq;
using System.Windows.Forms;
using Velsabex.Utils;
using Velsabex.Properties;

namespace Velsabex.Forms.Refs;

public class GaugeApplicableListForm(BaseListFormOptions<GaugeApplicableModel> options)
    : BaseListForm<GaugeApplicableModel>(options)
{
    protected BarLargeButtonItem BulkOperationsBtn;
    protected PopupMenu BulkOperationsBtnPopUpMenu;
    protected BarLargeButtonItem SetStartDatesBtn;

    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();

        BulkOperationsBtn = new BarLargeButtonItem(BarMng, "Операции")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "BulkOperationsBtn",
        };
        BulkOperationsBtn.ImageOptions.Image =
            Program.LocalSettings.ShowSmallIcons
                ? Resources.batch_processing_16
                : Resources.batch_processing_32;
        BulkOperationsBtn.CaptionAlignment =
            Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
        BulkOperationsBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        BulkOperationsBtn.ButtonStyle = BarButtonStyle.DropDown;
        // With ActAsDropDown true, clicking anywhere on the button opens the popup; no ItemClick
        // handler is attached to the button itself.
        BulkOperationsBtn.ActAsDropDown = true;
        BulkOperationsBtnPopUpMenu = new PopupMenu(BarMng)
        {
            Name = "BulkOperationsBtnPopUpMenu",
        };
        BulkOperationsBtn.DropDownControl = BulkOperationsBtnPopUpMenu;
        // Placed at index 9 of the toolbar after the base items, starting a new group.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(BulkOperationsBtn, true));

        SetStartDatesBtn = new BarLargeButtonItem(BarMng, "Изменить дату начала действия")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "SetStartDatesBtn",
        };
        SetStartDatesBtn.ImageOptions.Image =
            Program.LocalSettings.ShowSmallIcons
                ? ImageResourceCache.Default.GetImage("images/scheduling/calendar_16x16.png")
                : ImageResourceCache.Default.GetImage("images/scheduling/calendar_32x32.png");
        SetStartDatesBtn.CaptionAlignment =
            Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
        SetStartDatesBtn.ItemClick += SetStartDatesBtnOnItemClick;

        // The date item lives only inside the popup menu, not on the toolbar.
        BulkOperationsBtnPopUpMenu.AddItem(SetStartDatesBtn);

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private async void SetStartDatesBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        // A null or empty selection ends the handler before any prompt is shown.
        var rows = UiExts.GetSelectedFocusedRowsData<GaugeApplicableModel>(GridVw)?.ToList();
        if (rows == null || rows.Count == 0)
            return;
        // Distinct removes repeated rows, so the same record is not updated twice in one run.
        rows = [.. rows.Distinct()];
        if (rows.Any() == false)
            return;

        // The DateEdit editor makes the box return a DateTime; the default response is
        // DateTime.Now passed through Trunc.
        XtraInputBoxArgs args = new()
        {
            Caption = "Задать дату",
            Prompt = "Дата",
            DefaultButtonIndex = 0,
            Editor = new DateEdit(),
            DefaultResponse = DateTime.Now.Trunc()
        };
        var response = XtraInputBox.Show(args);
        // Cancelling the box yields null, and nothing is changed.
        if (response == null)
            return;

        // The bulk date call exists only on GaugeApplicableService, so a list opened with any
        // other crud service throws here.
        var crud = Options.CrudService as GaugeApplicableService ??
                   throw new Exception("Не удалось преобразовать crud");

        try
        {
            GridVw.ShowLoadingPanel();
            var dated = (DateTime) response;
            foreach (var row in rows)
            {
                try
                {
                    // A false result skips the row silently, leaving its grid values as they were.
                    if (await crud.SetStartDateAsync(row.Id, dated) == false)
                        continue;
                    row.DateBegin = dated;
                    // The row's lock counter is advanced together with the date; null is treated
                    // as 0, so null becomes 1 and 4 becomes 5.
                    row.OptimisticLockField = row.OptimisticLockField.GetValueOrDefault() + 1;
                }
                catch (Exception exception)
                {
                    Program.Log.Error(exception);
                    XtraMessageBox.Show($"#{row.Id}: {exception.Message}", "Ошибка изменения даты начала действия",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        finally
        {
            // Hidden after the whole loop, even if the loop is left by an exception.
            GridVw.HideLoadingPanel();
        }
    }
}
