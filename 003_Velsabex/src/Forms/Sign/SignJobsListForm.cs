/*
 * Lists signing jobs read-only, with the highest Id first, and adds "cancel" and "enhance" buttons
 * to the toolbar. Each button handler takes the focused row, checks its status locally, and asks
 * the user to confirm with a message fitted to the job. It then calls SignJobsService through the
 * form's CrudService and reloads the list. A false result from the service means the server
 * refused the change, and the user is told to refresh. Any exception is logged and shown in an
 * error box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalriTo.Sign;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using DevExpress.Data;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Sign;

public class SignJobsListForm : BaseListForm<SignJobModel>
{
    /// <summary>
    /// Both buttons are created in SetToolbar, so they stay unset until the toolbar is built.
    /// </summary>
    protected BarLargeButtonItem CancelJobBtn = null!;
    protected BarLargeButtonItem EnhanceJobBtn = null!;
    
    public SignJobsListForm() : base(new BaseListFormOptions<SignJobModel>
    {
        CrudService = new SignJobsService(),
        Editable = false,
        ViewEnabled = true,
        AllowCopy = false,
        Sort = new Dictionary<string, ColumnSortOrder>
        {
            {"Id", ColumnSortOrder.Descending},
        }
    })
    {
    }

    protected override void SetToolbar()
    {
        // The base toolbar must be built first, because the new buttons are inserted among its
        // existing links by index.
        base.SetToolbar();
        
        // These begin calls are paired with EndUpdate and EndInit at the end of the method, in
        // reverse order.
        BarMng.BeginInit();
        Toolbar.BeginUpdate();
        
        CancelJobBtn = new BarLargeButtonItem(BarMng, "Отменить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = nameof(CancelJobBtn)
        };
        // The icon size follows ShowSmallIcons: 16px icons get the caption on the right, 32px
        // icons get it below.
        CancelJobBtn.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(
            Program.LocalSettings.ShowSmallIcons ? "images/actions/cancel_16x16.png" : "images/actions/cancel_32x32.png");
        CancelJobBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        CancelJobBtn.ItemClick += CancelJobBtnOnItemClick;
        
        // Cancel goes at index 1 and starts a new group. Enhance then goes at index 2, directly
        // after it in the same group.
        Toolbar.LinksPersistInfo.Insert(1, new LinkPersistInfo(CancelJobBtn, true));
        
        EnhanceJobBtn = new BarLargeButtonItem(BarMng, "Дозаверить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = nameof(EnhanceJobBtn)
        };
        EnhanceJobBtn.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(
            Program.LocalSettings.ShowSmallIcons ? "images/actions/apply_16x16.png" : "images/actions/apply_32x32.png");
        EnhanceJobBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        EnhanceJobBtn.ItemClick += EnhanceJobBtnOnItemClick;

        Toolbar.LinksPersistInfo.Insert(2, new LinkPersistInfo(EnhanceJobBtn));
        
        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private async void EnhanceJobBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        var row = GridVw.GetFocusedRowData<SignJobModel>();
        if (row == null)
            return;

        // Enhancing is offered only for a Completed job at the Simple level. Any other combination
        // gets an explanation instead of a request.
        if (row.Status != SignJobStatus.Completed || row.SignLevel != SignLevel.Simple)
        {
            XtraMessageBox.Show("Дозаверить можно дело или документ, подписанные простой подписью " +
                                "(состояние «Подписано», уровень «Простая»)",
                "Дозаверить", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // When a document type is set, the job's .sig for the result file type is overwritten.
        // Otherwise the whole case zip is overwritten.
        var target = row.DocumentType.HasValue
            ? "подпись «" + Services.SignQueueService.ResultFileType(row.DocumentType).GetDisplayName() +
              "» (.sig) в файлах заявки будет перезаписана (PDF не меняется)"
            : "zip дела в файлах заявки будет перезаписан";
        if (XtraMessageBox.Show($"Дозаверить «{row.DocClaimName}» до усиленной подписи (штамп времени)? Когда станция " +
                                $"дозаверит все подписи, {target}.",
                "Дозаверить", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;

        try
        {
            // If CrudService is not a SignJobsService, this throws, and the catch below shows the
            // message.
            if (Options.CrudService is not SignJobsService service)
                throw new Exception("Не удалось преобразовать crud");

            // A false result means the job changed after the list was loaded. The reload below
            // still runs, so the grid shows its current state.
            if (!await service.EnhanceAsync(row.Id))
                XtraMessageBox.Show("Задание изменилось — обновите список", "Дозаверить",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

            await LoadDataAsync(row.Id);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Дозаверить", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private async void CancelJobBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        var row = GridVw.GetFocusedRowData<SignJobModel>();
        if (row == null)
            return;

        // This relies on enum order: statuses after Processing count as finished, except
        // Enhancing, which can still be cancelled.
        if (row.Status > SignJobStatus.Processing && row.Status != SignJobStatus.Enhancing)
        {
            XtraMessageBox.Show("Задание уже закончено — «" + row.Status.GetDisplayName() + "»", "Отменить",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Only the Enhancing messages use this text.
        var target = row.DocumentType.HasValue ? "Документ «" + row.DocumentType.GetDisplayName() + "»" : "Дело";
        string question;
        switch (row.Status)
        {
            case SignJobStatus.Processing:
                question = $"«{row.DocClaimName}» сейчас подписывается (подписано шагов {row.StepsSigned} из {row.StepsCount}). " +
                           "Снять с подписи? Сделанные подписи к заявке не лягут.";
                break;
            case SignJobStatus.Enhancing:
                // With no result file yet, cancelling drops the signed output. With a result file,
                // only the enhancement stops and the simple signature stays.
                question = row.ResultFileId == null
                    ? $"«{row.DocClaimName}» подписано, но не дозаверено. Снять? {target} к заявке не ляжет."
                    : $"Отменить дозаверение «{row.DocClaimName}»? {target} останется подписанным простой подписью.";
                break;
            // This covers the statuses ordered before Processing.
            default:
                question = "Снять с подписи «" + row.DocClaimName + "»?";
                break;
        }

        if (XtraMessageBox.Show(question, "Отменить", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
            DialogResult.Yes)
            return;

        try
        {
            if (Options.CrudService is not SignJobsService service)
                throw new Exception("Не удалось преобразовать crud");

            // False means the job finished before the server handled the cancel request.
            if (!await service.CancelAsync(row.Id))
                XtraMessageBox.Show("Задание уже закончено — отменить нельзя", "Отменить",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

            await LoadDataAsync(row.Id);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Отменить", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
