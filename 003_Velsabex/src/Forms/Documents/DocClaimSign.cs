using Velsabex.Forms.Utils;
using JalriTo;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Sign;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;

namespace Velsabex.Forms.Documents;

/// <summary>Кнопка «Подписать» и диалог постановки дела в очередь подписи на станцию. Чистая механика очереди — <see cref="SignQueueService"/>.</summary>
public static partial class DocClaimSign
{
    /// <summary>Кнопка «Подписать» с выпадающим меню видов документов: протокол испытаний или первичную запись можно посмотреть или поставить на подпись отдельно.</summary>
    public static (DevExpress.XtraBars.BarLargeButtonItem, DevExpress.XtraBars.PopupMenu) CreateButton(BarManager barManager, ItemClickEventHandler handler)
    {
        var signBtn = new DevExpress.XtraBars.BarLargeButtonItem(barManager, "Подписать")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "SignBtn",
            Hint = "Вид документа — посмотреть PDF с отметками ЭП (протокол испытаний и первичную запись — или подписать отдельно); кнопка — поставить всё дело в очередь подписи"
        };
        signBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Properties.Resources.signed_pdf_16 : Properties.Resources.signed_pdf_32;
        signBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        signBtn.ButtonStyle = BarButtonStyle.DropDown;
        // With ActAsDropDown off, a click on the button body raises ItemClick (queue the whole
        // case), and only the arrow opens the menu.
        signBtn.ActAsDropDown = false;
        var signBtnPopup = new PopupMenu(barManager) { Name = "SignBtnPopUpMenu" };
        signBtn.DropDownControl = signBtnPopup;

        signBtn.ItemClick += handler;
        // No "Parameters and values" item here, so every menu item carries a FileType tag or none.
        DocClaimTemplateActions.PopulateTemplatePopup(signBtnPopup, "Sign", handler, parametersItem: false);
        // A user whose only role is station does not get the button: the station signs rather than
        // queues.
        if (Program.CurrentUser.Roles.Count == 1 && Program.CurrentUser.Roles.HasRight(UserType.Station))
            signBtn.Visibility = BarItemVisibility.Never;
        return (signBtn, signBtnPopup);
    }

    /// <summary>Выбор по документу, подписываемому отдельно: посмотреть PDF, поставить документ в очередь подписи или ничего не делать.</summary>
    public enum DocumentAction
    {
        Просмотр,
        Подписать,
        Отмена,
    }

    public static async Task OnDocumentAsync(List<DocClaimModel> rows, FileType fileType, Func<Task> preview)
    {
        // Протокол испытаний и первичная запись ставятся на подпись отдельно: спрашиваем, посмотреть документ или поставить его в очередь подписи.
        if (SignJobPlanner.SignTypeOf(fileType) is { } document && SignQueueService.SeparatelySigned.Contains(document))
        {
            DocumentAction action;
            try
            {
                action = AskDocumentAction(document, rows.Count);
            }
            catch (Exception exc)
            {
                Program.Log.Error(exc);
                XtraMessageBox.Show(exc.Message, "Подписать", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Просмотр has no case and falls through to the preview below.
            switch (action)
            {
                case DocumentAction.Подписать:
                    await EnqueueAsync(rows, document);
                    return;
                case DocumentAction.Отмена:
                    return;
            }
        }

        await preview();
    }

    /// <summary>Ставит документы выбранных заявок в очередь подписи на станцию: без <paramref name="document"/> — всё дело, с <paramref name="document"/> — только этот документ.
    /// У подписанной заявки спрашивает, переподписывать ли: новая подпись заменит прежний файл заявки.</summary>
    public static async Task EnqueueAsync(List<DocClaimModel> rows, SignDocumentType? document = null)
    {
        var input = new Dictionary<DocClaimModel, ToDoActionEnum>();
        // Keyed by claim id; only claims the user agreed to re-sign get an entry, and only those
        // have a previous file to replace.
        var previous = new Dictionary<int, int>();
        try
        {
            foreach (var row in rows)
            {
                var (question, previousFileId) = await ResignQuestionAsync(row, document);
                if (question is null)
                    input[row] = ToDoActionEnum.Подписать;
                else
                {
                    var answer = XtraMessageBox.Show(question + "\r\n\r\n«Да» — переподписать, «Нет» — пропустить эту заявку, «Отмена» — ничего не ставить.",
                        "Подписать", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    // Cancel drops every answer collected so far, including earlier rows, and
                    // nothing is queued.
                    if (answer == DialogResult.Cancel)
                        return;

                    // "No" leaves the row out of input, so that claim is skipped without touching
                    // the others.
                    if (answer == DialogResult.Yes)
                    {
                        input[row] = ToDoActionEnum.Переподписать;
                        // A question always comes with a file id from ResignQuestionAsync, so the
                        // value is present here.
                        previous[row.Id] = previousFileId!.Value;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Program.Log.Error(exc);
            XtraMessageBox.Show(exc.Message, "Подписать", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Every row was skipped with "No", so there is nothing to show progress for.
        if (input.Count == 0)
            return;

        var processForm = new ProcessForm<DocClaimModel>(input, typeof(ParametersValuesService));
        processForm.Text = document is null ? "Постановка дел на подпись" : "Постановка на подпись: " + document.Value.GetDisplayName();
        // The previous file is looked up per row; rows signed for the first time get null.
        processForm.ToDoAction += (item, _, _, result) => ToDoAction(item, result, document, previous.TryGetValue(item.Key.Id, out int previousFileId) ? previousFileId : null, processForm.StopToken);
        processForm.ShowDialog();
    }

    /// <summary>Без <paramref name="document"/> — есть ли у заявки подписанное дело; с <paramref name="document"/> — есть ли файл этого документа и подписан ли он станцией.
    /// Возвращает вопрос «переподписать?» и прежний файл, либо <c>null</c>, если спрашивать не о чем.</summary>
    private static async Task<(string? question, int? previousFileId)> ResignQuestionAsync(DocClaimModel row, SignDocumentType? document)
    {
        var resultType = SignQueueService.ResultFileType(document);
        // No result file for this claim means nothing would be replaced, so no question is asked.
        if (await SignQueueService.ClaimFileIdAsync(row.Id, resultType) is not { } fileId)
            return (null, null);

        // For the whole case the question is whether a protocol was already uploaded to FGIS,
        // since the new case will not reach FGIS on its own.
        var goesToFgis = GoesToFgis(document);
        if (goesToFgis)
            goesToFgis = await SignQueueService.HasFgisTestProtocolAsync(row.Id);
        var fgisNote = goesToFgis ? "\r\nПротокол испытаний уже выгружен во ФГИС — там останется прежний PDF; после подписи выгрузите заново." : "";

        if (document is not { } checkedDocument)
            return ($"У заявки «{row.Name}» уже есть подписанное дело. Переподписать?\r\nКогда станция подпишет новое, оно заменит прежнее (тот же файл в файлах заявки, без копии)."
                + fgisNote, fileId);

        // При подписанном деле во ФГИС уходит протокол из него.
        goesToFgis = GoesToFgis(checkedDocument);
        if (goesToFgis)
            goesToFgis = await SignQueueService.SignedCaseFileIdAsync(row.Id) is not null;
        if (goesToFgis)
            fgisNote = "\r\nУ заявки есть подписанное дело — во ФГИС уходит протокол из него.";

        // A zero first item means the existing file was not signed by the station, so it is
        // treated as a manually placed file.
        var alreadySigned = (await SignQueueService.StationSignedDocumentAsync(row.Id, fileId)).Item1 != 0;
        return ((alreadySigned
            ? $"У заявки «{row.Name}» документ «{checkedDocument.GetDisplayName()}» уже подписан. Переподписать?\r\n"
              + "Когда станция подпишет новый, он заменит прежний (те же файлы в файлах заявки, без копии)."
            : $"У заявки «{row.Name}» уже есть файл «{resultType.GetDisplayName()}» (положен вручную). "
              + "Заменить подписанным станцией?\r\nКогда станция подпишет, он заменит прежний файл (без копии).") + fgisNote, fileId);
    }

    /// <summary>Документ заявки уходит во ФГИС (для «всего дела» — протокол).</summary>
    private static bool GoesToFgis(SignDocumentType? document) => document is null or SignDocumentType.DelayReasonProtocol;

    /// <summary>Ставит документ заявки в очередь подписи и отмечает результат в строке формы прогресса.</summary>
    private static async Task ToDoAction(
        KeyValuePair<DocClaimModel, ToDoActionEnum> payload, ProcessItemModel formResult,
        SignDocumentType? document, int? previousFileId, CancellationToken stop)
    {
        formResult.Name = payload.Key.Name;
        // Starts as Skipped so the row shows a result even if the enqueue call throws before
        // reporting a stage.
        formResult.Result = ProcessItemResult.Skipped;
        formResult.ErrorMessage = "";
        try
        {
            var kind = payload.Value == ToDoActionEnum.Переподписать ? SignJobKind.Resign : SignJobKind.Sign;
            var (_, clientError) = await new SignQueueService().EnqueueAsync(payload.Key.Id, kind,
                kind == SignJobKind.Resign ? previousFileId : null,
                stage => formResult.Result = stage, stop, document);
            formResult.Result = ProcessItemResult.Success;
            // The enqueue may succeed but still return a client-side message, which is shown on
            // the row.
            formResult.ErrorMessage = clientError;

            // Выгруженный раньше во ФГИС протокол сам не обновится: если подписанного дела нет, напоминаем выгрузить заново.
            try
            {
                // Only a first signing of the protocol is checked; for a re-sign the user already
                // saw the FGIS note in the question.
                var outdated = document == SignDocumentType.DelayReasonProtocol && kind == SignJobKind.Sign;
                if (outdated)
                    outdated = await SignQueueService.HasFgisTestProtocolAsync(payload.Key.Id);
                if (outdated)
                    outdated = await SignQueueService.SignedCaseFileIdAsync(payload.Key.Id) is null;
                if (outdated)
                    formResult.ErrorMessage += "\r\nПротокол испытаний уже выгружен во ФГИС — после подписи выгрузите заново.";
            }
            catch (Exception exc)
            {
                Program.Log.Error(exc);
            }
        }
        catch (OperationCanceledException)
        {
            formResult.Result = ProcessItemResult.Interruption;
            // Cancellation through the form's stop token marks the row as interrupted, not failed.
            formResult.ErrorMessage = "Остановлено — в очередь не поставлено";
        }
        catch (Exception exc)
        {
            Program.Log.Error(exc);
            formResult.Result = ProcessItemResult.Error;
            formResult.ErrorMessage = exc.Message;
        }
    }
}
