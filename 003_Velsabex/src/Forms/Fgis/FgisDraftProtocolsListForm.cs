using System.Diagnostics;
using System.Text.RegularExpressions;
using Velsabex.Controls;
using Velsabex.Forms.Utils;
using JalriTo;
using Velsabex.Properties;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Fgis;
using JalriTo.Fgis.Mapping;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using FgisLibV2;
using FgisLibV2.Models.Bi;
using FgisLibV2.Models.File;
using FgisLibV2.Models.Protocol;
using FgisLibV2.Utils;
using Dapper;
using System.Data.SqlClient;

namespace Velsabex.Forms.Fgis;

public partial class FgisDraftProtocolsListForm : BaseListForm<FgisDraftProtocolModel>
{
    /// <summary>
    /// Toolbar button that opens the FGIS sync dialog; it is created in SetToolbar, not by the
    /// designer.
    /// </summary>
    protected BarLargeButtonItem SyncBtn;

    /// <summary>
    /// Creates drafts only; it shares its click handler with SendAndSignBtn, which tells them apart
    /// by Name.
    /// </summary>
    protected BarLargeButtonItem SendBtn;

    /// <summary>
    /// Creates drafts and then sends them; the shared handler detects this button by its Name.
    /// </summary>
    protected BarLargeButtonItem SendAndSignBtn;

    /// <summary>
    /// Opens the FGIS pages of the protocols already recorded for the selected claims.
    /// </summary>
    protected BarLargeButtonItem OpenProtocolsBtn;

    /// <summary>
    /// Lower bound of the pause between FGIS calls, in seconds; read from system options at the
    /// start of each batch, 0 when options are missing.
    /// </summary>
    private int _pauseFromSec;

    /// <summary>
    /// Upper bound of the pause between FGIS calls, in seconds; together with _pauseFromSec it is
    /// passed to FgisPause.Seconds for every item.
    /// </summary>
    private int _pauseToSec;

    /// <summary>
    /// Момент последнего обращения к ФГИС; UTC.
    /// </summary>
    private DateTime? _lastFgisCallAt;

    /// <summary>
    /// Stores the link between a claim and the FGIS id of its created protocol; the Open button
    /// reads the same records back.
    /// </summary>
    private readonly IBaseCrudService<FgisProtocolModel> _fgisProtocolsService = UiExts.GetCrudService<FgisProtocolModel>();

    /// <summary>
    /// Lab lanes are looked up both when building the protocol and when loading indicators, to find
    /// the lane's laboratory address.
    /// </summary>
    private readonly IBaseCrudService<LaboratoryLaneModel> _labLaneCrud = UiExts.GetCrudService<LaboratoryLaneModel>();

    /// <summary>
    /// Claim parameters keyed by claim Id, so a claim queued for two protocol types is evaluated
    /// only once per batch.
    /// </summary>
    private readonly Dictionary<int, ParametersResultModel> _claimsParametersCache = new();

    /// <summary>
    /// Norm documents keyed by laboratory Id; filled lazily by CreateProtocolBiAsync and cleared
    /// before and after each batch.
    /// </summary>
    private readonly Dictionary<int, List<IdNameBiModel>> _labNormDocsCache = new();

    /// <summary>
    /// Test addresses keyed by "lab_address_type", because the query result depends on all three
    /// values.
    /// </summary>
    private readonly Dictionary<string, List<IdNameBiModel>> _labAddressCache = new();

    /// <summary>
    /// The list is read-only: no copy, edit or view form, and the period filter applies to the
    /// ClaimDated column.
    /// </summary>
    public FgisDraftProtocolsListForm()
        : base(new BaseListFormOptions<FgisDraftProtocolModel>
        {
            CrudService = new FgisDraftProtocolsService(),
            AllowCopy = false,
            Editable = false,
            ViewEnabled = false,
            PeriodProperty = "ClaimDated"
        })
    {
    }

    protected override void SetToolbar()
    {
        // Base buttons must be added first, because the new buttons are inserted at fixed
        // positions 9 to 12 of the existing link list.
        base.SetToolbar();
        
        // BeginInit/BeginUpdate batch the four insertions into one layout pass; they are matched
        // by EndUpdate/EndInit at the end of the method.
        BarMng.BeginInit();
        Toolbar.BeginUpdate();
        
        SyncBtn = new BarLargeButtonItem(BarMng, "Синхронизация")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "SyncBtn"
        };
        // Small-icon mode uses 16px images with captions on the right; large mode uses 32px images
        // with captions below, the same rule for all four buttons.
        SyncBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.logo_16 : Resources.logo_32;
        SyncBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        SyncBtn.ItemClick += SyncBtnOnItemClick;
        // The second argument starts a new group, so a separator is drawn before this button.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(SyncBtn, true));
        
        SendBtn = new BarLargeButtonItem(BarMng, "Черновик")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "SendBtn"
        };
        SendBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.draft_16 : Resources.draft_32;
        SendBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        SendBtn.ItemClick += SendBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(10, new LinkPersistInfo(SendBtn, true));
        
        SendAndSignBtn = new BarLargeButtonItem(BarMng, "Отправить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "SendAndSignBtn"
        };
        SendAndSignBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.signed_16 : Resources.signed_32;
        SendAndSignBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        // Wired to the same handler as SendBtn; the handler reads item.Name to decide whether to
        // send after creating the draft.
        SendAndSignBtn.ItemClick += SendBtnOnItemClick;
        // Inserted without the group flag, so it sits in the same group as the draft button.
        Toolbar.LinksPersistInfo.Insert(11, new LinkPersistInfo(SendAndSignBtn));
        
        OpenProtocolsBtn = new BarLargeButtonItem(BarMng, "Открыть")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "OpenProtocolsBtn"
        };
        OpenProtocolsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.protocol_16 : Resources.protocol_32;
        OpenProtocolsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        OpenProtocolsBtn.ItemClick += OpenProtocolsBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(12, new LinkPersistInfo(OpenProtocolsBtn, true));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    /// <summary>
    /// async void because it is an event handler; every exception is caught here and shown, since
    /// none could reach a caller.
    /// </summary>
    private async void OpenProtocolsBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        GridVw.ShowLoadingPanel();
        try
        {
            // Uses all selected rows, or the focused row; nothing happens when there are none.
            var models = GridVw.GetSelectedFocusedRowsData<FgisDraftProtocolModel>();
            if (models == null || models.Count == 0)
            {
                return;
            }

            models = models.Distinct().ToList();
            var ids = models.Select(s => s.Id);
            var protocols = await _fgisProtocolsService.GetListAsync($" {nameof(FgisProtocolModel.DocClaimId)} in ({string.Join(',', ids)})  ");

            // One page per stored protocol, so a claim with both protocol types opens two pages.
            var urls = protocols.Select(s => $"https://fgis.fsa.gov.ru/rpi/view/{s.FgisId}/requisites");
            foreach (var url in urls)
            {
                // ShellStart.Of wraps the address so the operating system's default handler opens
                // it.
                Process.Start(ShellStart.Of(url));
            }
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on every path, including the early return for an empty selection.
            GridVw.HideLoadingPanel();
        }
    }

    private async void SyncBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        // The sync dialog is modal; the grid is reloaded only after it closes.
        var f = new FgisSyncForm();
        f.ShowDialog();
        
        var selectedItem = GridVw.GetFocusedRowData<FgisDraftProtocolModel>();
        // Reloading with the previously focused Id puts focus back on the same row; a null Id is
        // passed when no row was focused.
        await LoadDataAsync(selectedItem?.Id);
    }

    private async void SendBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (e.Item is not BarLargeButtonItem item)
        {
            return;
        }

        // True only for the send button; the draft button leads to the create-only action below.
        var send = item.Name == nameof(SendAndSignBtn);
        var models = GridVw.GetSelectedFocusedRowsData<FgisDraftProtocolModel>();
        if (models == null || models.Count == 0)
        {
            return;
        }

        // Duplicate row objects are dropped so a claim is not queued twice.
        models = [..models.Distinct()];
        var docClaimsService = new DocClaimsService();
        // Caches are emptied before the batch so values from an earlier run are never reused.
        _claimsParametersCache.Clear();
        _labNormDocsCache.Clear();
        _labAddressCache.Clear();
        try
        {
            GridVw.ShowLoadingPanel();
            // Each returned item is one claim and one protocol type, so a single claim can appear
            // once per type.
            var items = await docClaimsService.GetFgisDocClaimsAsync(models.Select(ss => ss.Id).ToList());

            //
            // 20260623 - не дублируем запись
            //
            var toRemove = new List<(int Id, FgisProtocolType Type)>();
            // Each claim/type that already has an FGIS protocol needs an answer: Yes keeps it, No
            // drops that claim/type pair, Cancel stops the whole batch.
            foreach (var item1 in items.Where(w => w.HasProtocol))
            {
                var answer = XtraMessageBox.Show($"Существуют протоколы ФГИС '{item1.ProtocolType.GetDisplayName()}' по заявке '{item1.Name}'. Выгрузить повторно?",
                    @"Дубли протоколов ФГИС",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (answer == DialogResult.Cancel)
                {
                    // Returning inside try still runs finally, so the loading panel is hidden and
                    // the caches are cleared.
                    return;
                }

                if (answer == DialogResult.No)
                {
                    toRemove.Add((item1.Id, item1.ProtocolType));
                }
            }

            if (toRemove.Count > 0)
            {
                // Removal matches on both Id and type, so answering No for one type of a claim
                // still keeps its other type.
                items.RemoveAll(c => c.HasProtocol && toRemove.Any(r => r.Id == c.Id && r.Type == c.ProtocolType));
            }

            var processForm = new ProcessForm<FgisDocClaimModel>(
                items.ToDictionary(k => k, _ =>
                    send ? ToDoActionEnum.ВыгрузитьИОтправитьВоФгис : ToDoActionEnum.ВыгрузитьВоФгис),
                typeof(ParametersValuesService),
                new ProcessFormParametersModel<FgisDocClaimModel>(),
                false);
            processForm.Text = send ? @"Отправка протоколов во ФГИС" : @"Создание черновиков протоколов во ФГИС";
            // The form's stop token is passed into every call, so stopping the form cancels a
            // pending pause before the next FGIS request.
            processForm.ToDoAction += (item, serviceType, parameters, result) => ToDoAction(item, serviceType, parameters, result, processForm.StopToken);
            var options = await new SysOptionsCrudService().GetCurrentAsync();
            // Missing options give a 0..0 range for the pause.
            _pauseFromSec = options?.FgisPauseFromSec ?? 0;
            _pauseToSec = options?.FgisPauseToSec ?? 0;
            // Reset so the last call of an earlier batch does not affect the pauses in this one.
            _lastFgisCallAt = null;
            // Modal: control returns only after all items are processed or the form is closed, so
            // the caches stay filled for the whole batch.
            processForm.ShowDialog();
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
            // Cleared again after the batch so cached parameters and lookups are not kept after
            // the dialog closes.
            _claimsParametersCache.Clear();
            _labNormDocsCache.Clear();
            _labAddressCache.Clear();
        }
    }

    /// <summary>
    /// Handles one queue entry and reports only through formResult: errors are caught and turned
    /// into an Error result instead of being thrown. Parameter errors stop the item before FGIS is
    /// called; warnings and notes from the protocol builder still let the draft be created, but the
    /// final result is Warning instead of Ok. answerFromFgis records whether an FGIS request was
    /// attempted, so that only such items restart the pause clock.
    /// </summary>
    private async Task ToDoAction(KeyValuePair<FgisDocClaimModel, ToDoActionEnum> payload, Type parametersValuesServiceType,
        ProcessFormParametersModel<FgisDocClaimModel> parameters, ProcessItemModel formResult, CancellationToken stop)
        {
            var answerFromFgis = false;
            try
            {
# region INIT FORM RESULT MODEL

                // Called at the start of every item, before any request for this claim.
                Program.FgisBiApi.ClearSkippedLaboratoryRegNumbers();
                formResult.Name = payload.Key.Name;
                // Marks the item as in progress and clears text left by an earlier run of the same
                // row.
                formResult.Result = ProcessItemResult.Process;
                formResult.ProtocolTypeName = payload.Key.ProtocolType.GetDisplayName();
                formResult.ErrorMessage = "";

#endregion

                if (payload.Value != ToDoActionEnum.ВыгрузитьВоФгис && payload.Value != ToDoActionEnum.ВыгрузитьИОтправитьВоФгис)
                {
                    // Any other action falls into the general catch and ends as an Error result.
                    throw new Exception($"Необработанная команда {payload.Value:G}");
                }
            
#region ЗАГРУЖАЕМ ДАННЫЕ ПАРАМЕТРОВ МОДЕЛИ

                ParametersResultModel claimsParametersResult;
                // Cache hit example: claim 17 queued for both protocol types runs
                // ParametersValuesService only for the first of the two items.
                if (!_claimsParametersCache.TryGetValue(payload.Key.Id, out claimsParametersResult!))
                {
                    var parametersValuesService = new ParametersValuesService(payload.Key.Id);
                    claimsParametersResult = await parametersValuesService.ExecuteAsync();
                    
                    _claimsParametersCache.Add(payload.Key.Id, claimsParametersResult);
                }

                // Any parameter error ends the item with all error texts joined line by line; no
                // FGIS call is made and the pause clock is not touched.
                if (claimsParametersResult.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error).ToList() is var errors && errors.Any())
                {
                    formResult.Result = ProcessItemResult.Error;
                    formResult.ErrorMessage = string.Join("\r\n", errors.Select(s => s.Message));
        
                    return;
                }
                var warningMessages = claimsParametersResult.Messages.Where(w => w.MessageType == ParameterResultMessageType.Warning).ToList();
                var warnings = warningMessages.Any();
                if (warnings)
                {
                    // Warnings are kept in the row message and only lower the final result to
                    // Warning.
                    formResult.ErrorMessage = AppendMessage(
                        formResult.ErrorMessage,
                        string.Join(Environment.NewLine, warningMessages.Select(s => s.Message)));
                }
                
                #endregion
                
#region ОПИСЫВАЕМ БАЗОВУЮ МОДЕЛЬ ПРОТОКОЛА

                var biList = new List<string>();

                // biList collects notes from the builder; any note counts as a warning for the
                // final result.
                var protocolBiModel = await CreateProtocolBiAsync(payload.Key, claimsParametersResult, biList);

                if (biList.Count > 0)
                {
                    warnings = true;
                    formResult.ErrorMessage = AppendMessage(formResult.ErrorMessage, string.Join(Environment.NewLine, biList));
                }

                #endregion

                //
                // Мы запросы к ФГИС разносим по времени.
                //
                await PauseBeforeFgisAsync(formResult, stop);
                // Set before the call, so a request that throws or returns nothing still restarts
                // the pause clock in finally.
                answerFromFgis = true;
                var protocolApi = await Program.FgisBiApi.MakeProtocolAsync(protocolBiModel);
                
                #region СОЗДАЕМ ЧЕРНОВИК ПРОТОКОЛА ВО ФГИС

                // A null result means no token was available; the item ends as Skipped and no
                // record is stored.
                if (protocolApi == null)
                {
                    Program.Log.Info($"Протокол {protocolBiModel.ProtocolNumber} #{protocolBiModel.Id} пропускаем, " +
                                       "так как нет токена");

                    formResult.Result = ProcessItemResult.Skipped;
                    formResult.ErrorMessage = AppendMessage(
                        formResult.ErrorMessage,
                        "Пропущен - не указан токен");
                    return;
                }
                else
                {
                    // Interim state shown while FGIS creates the draft.
                    formResult.Result = ProcessItemResult.ApproveDocumentSet;

                    // Item1 gives the API client and Item2 the request payload built from
                    // protocolBiModel.
                    var createdModel = await protocolApi.Item1.Api.Protocols.CreateAsync(protocolApi.Item2);
                    if (createdModel?.Id == null)
                    {
                        throw new FgisException("ФГИС не вернул идентификатор созданного протокола");
                    }

                    // The FGIS id replaces the model Id so the local record and the later send
                    // both use it.
                    protocolBiModel.Id = createdModel.Id.Value;
                }

                // This record links claim and protocol type to the FGIS id; the duplicate check
                // and the Open button depend on it.
                await _fgisProtocolsService.InsertAsync(new FgisProtocolModel
                {
                    DocClaimId = payload.Key.Id,
                    FgisId = protocolBiModel.Id,
                    Type = payload.Key.ProtocolType
                });

                #endregion

                formResult.Result = warnings
                    ? ProcessItemResult.Warning
                    : ProcessItemResult.Ok;
                // The draft id is appended to any warnings already in the message.
                formResult.ErrorMessage = AppendMessage(formResult.ErrorMessage,
                    $"Создан черновик протокола во ФГИС #{protocolBiModel.Id}");

                #region ОТПРАВЛЯЕМ ПРОТОКОЛ ВО ФГИС

                // Only the send-and-sign action continues; the draft action ends here with Ok or
                // Warning.
                if (payload.Value == ToDoActionEnum.ВыгрузитьИОтправитьВоФгис)
                {
                    // Interim state while sending; send follows creation at once, with no second
                    // pause.
                    formResult.Result = ProcessItemResult.FullApprove;

                    var resultSendToFgis = await protocolApi.Item1.Api.Protocols.SendAsync(protocolBiModel.Id);
                       formResult.Result = warnings ? ProcessItemResult.Warning : ProcessItemResult.Ok;
                    // The send time comes from the FGIS answer; if the answer is null the time
                    // part is left blank.
                    formResult.ErrorMessage = AppendMessage( formResult.ErrorMessage,
                        $"Отправлен протокол во ФГИС. Время: {resultSendToFgis?.SendDate:dd.MM.yyyy HH:mm:ss}");
                }

                #endregion
            }
            catch (OperationCanceledException oce) when (oce.CancellationToken == stop)
            {
                formResult.Result = ProcessItemResult.Skipped;
                formResult.ErrorMessage = AppendMessage(formResult.ErrorMessage, "Остановлено до обращения к ФГИС");
            }
            catch (Exception exception)
            {
                Program.Log.Error(exception);

                // The exception text goes in front of the collected warnings, and leading or
                // trailing CR/LF are trimmed so an empty accumulation leaves no blank line.
                formResult.ErrorMessage = string.Concat(exception.Message, "\r\n", formResult.ErrorMessage)
                    .Trim('\n', '\r');
                formResult.Result = ProcessItemResult.Error;
            }
            finally
            {
                //
                // Что касается паузы: она нужна только для того, чтобы ФГИС не воспринял
                // массовую выгрузку протоколов как ДОС-атаку
                //
                if (answerFromFgis)
                {
                    // Because this runs in finally, a failed request still delays the next item by
                    // the full pause.
                    _lastFgisCallAt = DateTime.UtcNow; // после любого ответа, удачного так и неудачного, чтобы не долбить повторно 
                }
            }
        }

        private async Task PauseBeforeFgisAsync(ProcessItemModel formResult, CancellationToken stop)
        {
            // Checked first, so a stop requested during the previous item skips this one even when
            // no wait is due.
            stop.ThrowIfCancellationRequested();

            // Pause length is drawn once per item from the configured range, so the wait before
            // each item varies.
            var seconds = FgisPause.Seconds(_pauseFromSec, _pauseToSec, Random.Shared);
            // No wait needed, so the row's state is left untouched.
            if (FgisPause.Left(_lastFgisCallAt, seconds, DateTime.UtcNow) <= TimeSpan.Zero)
            {
                return;
            }

            //
            // На время паузы показываем состояние ожидания, затем возвращаем прежнее.
            //
            var result = formResult.Result;
            var message = formResult.ErrorMessage;
            formResult.Result = ProcessItemResult.Wait;
            try
            {
                // The remaining time is recomputed from the clock on each pass, so delays that run
                // long do not add up.
                for (var left = FgisPause.Left(_lastFgisCallAt, seconds, DateTime.UtcNow);
                     left > TimeSpan.Zero;
                     left = FgisPause.Left(_lastFgisCallAt, seconds, DateTime.UtcNow))
                {
                    // Example: with 2.4 s left the row shows 3 s, then 2 s at 1.4 s left, then 1 s
                    // at 0.4 s left.
                    formResult.ErrorMessage = AppendMessage(message,
                        $"Пауза перед ФГИС: {Math.Ceiling(left.TotalSeconds):0} с");

                    // Steps of at most one second keep the countdown current; the last step waits
                    // only the remainder, such as 0.4 s.
                    await Task.Delay(left < TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1), stop);
                }
            }
            finally
            {
                // Restores the state held before the pause, including when the delay was
                // cancelled.
                formResult.Result = result;
                formResult.ErrorMessage = message;
            }
        }

        /// <summary>
        /// Описываем базовую модель протокола для выгрузки во ФГИС
        /// </summary>
        private async Task<ProtocolBiModel> CreateProtocolBiAsync(FgisDocClaimModel claim, ParametersResultModel parameters, List<string> notes)
        {
            // Runs before every check below, so it happens even when a later check throws.
            var protocolScan = await GetProtocolScanAsync(claim, notes);
            if (!_labNormDocsCache.TryGetValue(claim.LaboratoryId, out var normDocs))
            {
                normDocs = await GetLabNormDocsAsync(claim.LaboratoryId);
                _labNormDocsCache.Add(claim.LaboratoryId, normDocs);
            }

            // An empty list is also cached, so later claims of the same laboratory fail the same
            // way without another query.
            if (normDocs.Count == 0)
            {
                throw new Exception("Отсутствуют нормативные документы к объекту в " +
                                             $"настройках лаборатории '{claim.LaboratoryName}' #{claim.LaboratoryId}");
            }

            if (!claim.CheckListId.HasValue)
            {
                throw new Exception($"Не указан чек лист для заявки #{claim.Id}");
            }

            // The checklist supplies the lab lane, which decides the test address, and the
            // signers.
            var checkList = await new DocChecklistsCrudService().GetAsync(claim.CheckListId.Value);
            if (checkList == null)
            {
                throw new Exception($"Не найден чек #{claim.CheckListId.Value} лист для заявки #{claim.Id}");
            }

            var labLane = await _labLaneCrud.GetAsync(checkList.LaboratoryLaneId);

            if (labLane == null)
            {
                throw new Exception($"Не найдена линия #{checkList.LaboratoryLaneId}");
            }

            // Example: lab 12 and address 3 give the key "12_3_" followed by the numeric protocol
            // type.
            var labAddressCacheKey = $"{claim.LaboratoryId}_{labLane.LaboratoryAddressId}_{claim.ProtocolType:D}";
            if (!_labAddressCache.TryGetValue(labAddressCacheKey, out var labAddress))
            {
                labAddress = await GetLabAddressAsync(claim.LaboratoryId, labLane.LaboratoryAddressId, claim.ProtocolType);
                _labAddressCache.Add(labAddressCacheKey, labAddress);
            }

            if (labAddress.Count == 0)
            {
                throw new Exception($"Отсутствуют адреса проведения испытаний " +
                                             $" в настройках лаборатории '{claim.LaboratoryName}' #{claim.LaboratoryId}");
            }
            
            // Number is built from the claim number, the protocol type and the claim's number
            // mask.
            var protocolNumber = FgisDraftProtocolData.ProtocolNumber(claim.No, claim.ProtocolType, claim.NumberMask);
            var protocolDate = claim.Dated;
            var consumerType = claim.GetConsumerBiType();
            AddressBiModel? consumerAddress = null;
            var consumerEmails = new List<string>();
            // Only a legal-entity consumer sends an address and e-mails; other types keep a null
            // address and an empty e-mail list.
            if (consumerType == ConsumerBiType.ЮрЛицо)
            {
                consumerAddress = FgisDraftProtocolData.ConsumerAddress(claim.ClientAddress)
                           ?? throw new Exception($"В заявке #{claim.Id} не указан адрес заявителя");

                //
                // Несколько e-mail'ов через ';' — каждый отдельным адресом, как телефоны.
                //
                consumerEmails = FgisDraftProtocolData.ConsumerEmails(claim.Email);
            }

            // Every date field is set to the claim date, and one sample is always reported.
            var protocolBiModel = new ProtocolBiModel
            {
                BiId = claim.Id,
                LaboratoryRegNumber = claim.LaboratoryRegNumber,
                ProtocolNumber = protocolNumber,
                ProtocolDate = protocolDate,
                ResearchStartDate = protocolDate,
                ResearchEndDate = protocolDate,
                StatementDate = protocolDate,
                ConsumerType = consumerType,
                ConsumerName = claim.Client,
                ConsumerOgrn = claim.Ogrn,
                ConsumerAddress = consumerAddress,
                ConsumerEmails = consumerEmails,
                SamplesCount = 1,
                ModelGetDate = protocolDate,
                ProtocolScan = protocolScan,
                ConsumerPhones =
                [
                    new ConsumerPhoneBiModel
                    {
                        // A single phone, flagged as a Russian number with no extension.
                        Number = claim.FgisPhone,
                        Annex = null,
                        IsRf = true
                    }
                ],
                //20201211 - описание сделали штатным
                FullName = FgisDraftProtocolData.ProductDescription(
                    ProtocolValue(parameters, "v_brand", "марка"),
                    ProtocolValue(parameters, "v_model", "коммерческое наименование"),
                    ProtocolValue(parameters, "v_category", "категория"),
                    ProtocolValue(parameters, "v_vin", "VIN")),
                
                DocNames = normDocs,
                ResearchAddress = labAddress,

                //
                // Оборудование выгружаем только для протокола испытаний
                //
                Equipments = claim.ProtocolType == FgisProtocolType.ПИ
                    ? await GetEquipmentsAsync(claim, parameters)
                    : [],

                ApprovedUsers = await GetApprovedUsersAsync(claim, checkList),
                ResearchObjInfo = await GetResearchObjInfoAsync(claim, parameters)
            };

            return protocolBiModel;
        }

        /// <summary>
        /// Получаем имена файлов для выгрузки во ФГИС 
        /// </summary>
        private List<string> GetProtocolFilenames(List<string> filenames, string protocolNo, bool tek = false)
        {
            if (string.IsNullOrWhiteSpace(protocolNo))
            {
                return [];
            }

            if (filenames == null || filenames.Count == 0)
            {
                return [];
            }

            var prefix = tek ? "ПТЭ" : "ПИ";
            var patterns = new List<string>
            {
                $@"^{prefix}.* {protocolNo}\.pdf$",
                $@"^{prefix}.*\({protocolNo}\)\.pdf$"
            };

            return filenames
                .Where(path =>
                {
                    // Only the file name is matched, so folder names cannot produce a match.
                    var fileName = Path.GetFileName(path);

                    return patterns.Any(pattern =>
                        System.Text.RegularExpressions.Regex.IsMatch(
                            fileName,
                            pattern,
                            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                })
                .ToList();
        }

        /// <summary>
        /// Returns the first parameter with the given tag as text; what is the human-readable name
        /// used in the error when the value is missing or blank.
        /// </summary>
        private static string? ProtocolValue(ParametersResultModel parameters, string tag, string what)
        {
            var value = Convert.ToString(parameters.Parameters.FirstOrDefault(f => f.Tag == tag)?.Value);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            throw new Exception($"Для описания товара не заполнен параметр {tag} ({what})");
        }

        /// <summary>
        /// Список задействованных НД у лаборатории
        /// </summary>
        private async Task<List<IdNameBiModel>> GetLabNormDocsAsync(int labId)
        {
            await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);

            var rows = await connection.QueryAsync<IdNameBiModel>(
                "SELECT d.FgisId AS Id, d.[Name]\r\n" +
                "                        FROM fgis_norm_docs d\r\n" +
                "                        WHERE     isnull (d.FgisId, 0) > 0\r\n" +
                "                              AND EXISTS\r\n" +
                "                                     (SELECT NULL\r\n" +
                "                                      FROM map_norm_docs md\r\n" +
                "                                      WHERE md.FgisNormDocId = d.Id AND md.LaboratoryId = @labId)",
                new { labId });

            return rows.ToList();
        }

        /// <summary>
        /// Адреса проведения испытаний лаборатории для типа протокола
        /// </summary>
        private async Task<List<IdNameBiModel>> GetLabAddressAsync(int labId, int? labAddressId, FgisProtocolType protocolType)
        {
            await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);

            var rows = await connection.QueryAsync<IdNameBiModel>(
                "SELECT a.FgisId AS Id, a.[Name]\r\n" +
                "                FROM fgis_address a\r\n" +
                "                WHERE a.LaboratoryId = @labId AND isnull (a.FgisId, 0) > 0\r\n" +
                "                AND (a.LaboratoryAddressId is null or isnull(@labAddressId, 0) = 0 or (isnull(@labAddressId, 0) <> 0 AND a.LaboratoryAddressId = @labAddressId))\r\n" +
                "                and a." + (protocolType == FgisProtocolType.ПИ ? "UsePi" : "UsePte") + " = 1",
                new { labId, labAddressId });

            return rows.ToList();
        }

        /// <summary>
        /// Оборудование лаборатории для протокола. Ненайденное оборудование — поимённый отказ.
        /// </summary>
        private async Task<List<IdNameBiModel>> GetEquipmentsAsync(FgisDocClaimModel claim, ParametersResultModel parameters)
        {
            var gaugesIds = parameters.Parameters
                .Where(w => w.SourceType == SourceType.SourceParam && w.MasterName == "Оборудование")
                .Select(ss => ss.MasterId).Distinct().ToList();
            
            if (!gaugesIds.Any())
            {
                throw new Exception("Отсутствует оборудование (лаб.) для выгрузки во ФГИС");
            }

            var gauges = (await UiExts.GetCrudService<GaugeModel>().GetListAsync(
                $" x.Id in ({string.Join(',', gaugesIds)}) ")).ToList();
            
            var unknown = gaugesIds.Where(id => gauges.All(g => g.Id != id)).ToList();
            if (unknown.Count > 0)
            {
                throw new Exception($"Не найдено оборудование протокола #{string.Join(", #", unknown)}");
            }
            
            var equipments = (await new FgisEquipmentsService().GetListAsync(
                @$" x.{nameof(FgisEquipmentModel.LaboratoryId)} = @LaboratoryId
                        and isnull(x.{nameof(FgisEquipmentModel.FgisId)}, 0) > 0
                        and x.{nameof(FgisEquipmentModel.GaugeId)} in ({string.Join(',', gaugesIds)}) ", claim)).ToList();

            // Gauges are passed in the order of gaugesIds; the unknown check above ensures First
            // finds each one.
            return FgisDraftProtocolData.Equipments(gaugesIds.Select(id => gauges.First(g => g.Id == id)).ToList(), equipments);
        }

        /// <summary>
        /// Подписанты протокола из чек-листа, выгруженные во ФГИС.
        /// </summary>
        private static async Task<List<ApprovedUserBiModel>> GetApprovedUsersAsync(FgisDocClaimModel claim,
            DocChecklistModel checklist)
        {
            //
            // Мы берем всех доступных сотрудников из списка выбора подписи протокола
            //
            var signers = FgisDraftProtocolData.Signers(checklist);

            //
            // Мы берем выбранных по идентификаторам штатных единиц
            //
            var staffIds = signers.Select(s => s.StaffId).Distinct().ToList();
            await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);

            //
            // Типы штатных единиц, для которых функции выгружены во ФГИС
            //
            var uploadedTypes = (await connection.QueryAsync<int>(
                    "SELECT DISTINCT t.StaffType\r\n" +
                    "                  FROM map_staff_type_fgis_functions t\r\n" +
                    "                       INNER JOIN fgis_employee_functions f ON f.Id = t.FgisEmployeeFunctionId\r\n" +
                    "                  WHERE isnull (f.FgisId, 0) > 0"))
                .Select(t => (StaffPlanType)t).ToList();

            // Dapper expands @staffIds into a list of values; a row needs FGIS ids on role,
            // employee and function, and the employee must belong to the claim's laboratory.
            var uploadedRoles = (await connection.QueryAsync<FgisEmployeeRoleFunctionModel>(
                "SELECT x.StaffId,\r\n                         x.StaffType,\r\n                         e.FgisId AS EmployeeFgisId,\r\n                         e.[Name] AS EmployeeFgisName,\r\n                         x.FgisId AS PositionFgisId,\r\n                         x.[Name] AS PositionFgisName,\r\n                         f.FgisId AS FunctionFgisId,\r\n                         f.[Name] AS FunctionFgisName\r\n                  FROM fgis_employee_roles x\r\n                       INNER JOIN fgis_employees e ON e.Id = x.FgisEmployeeId\r\n                       INNER JOIN map_staff_type_fgis_functions t ON t.StaffType = x.StaffType\r\n                       INNER JOIN fgis_employee_functions f ON f.Id = t.FgisEmployeeFunctionId\r\n                  WHERE     isnull (x.FgisId, 0) > 0\r\n                        AND isnull (e.FgisId, 0) > 0\r\n                        AND isnull (f.FgisId, 0) > 0\r\n                        AND e.LaboratoryId = @LaboratoryId\r\n                        AND x.StaffId IN @staffIds",
                new { claim.LaboratoryId, staffIds })).ToList();

            return FgisDraftProtocolData.ApprovedUsers(signers, uploadedTypes, uploadedRoles);
        }

        /// <summary>
        /// Показатели испытаний для протокола, сверенные с таблицей показателей протокола.
        /// </summary>
        private async Task<List<ResearchObjInfoBiModel>> GetResearchObjInfoAsync(FgisDocClaimModel claim,
            ParametersResultModel parameters)
        {
            // Loaded again here, so this method also works without CreateProtocolBiAsync.
            if (claim.CheckListId == null)
            {
                throw new Exception($"Не указан чек лист для заявки #{claim.Id}");
            }
            var checklistCrudService = UiExts.GetCrudService<DocChecklistModel>();
            var checklist = await checklistCrudService.GetAsync(claim.CheckListId.Value);
            
            if (checklist == null)
            {
                throw new Exception($"Не найден чек-лист #{claim.CheckListId.Value}");
            }

            var labLane = await _labLaneCrud.GetAsync(checklist.LaboratoryLaneId);
            if (labLane == null)
            {
                throw new Exception($"Не найдена линия #{checklist.LaboratoryLaneId}");
            }

            // ПИ maps to ProtocolOfMeasurement and every other type to TestProtocol; mappings
            // marked Both apply to either.
            var measureProtocolType = claim.ProtocolType == FgisProtocolType.ПИ
                ? MeasureProtocolType.ProtocolOfMeasurement
                : MeasureProtocolType.TestProtocol;

            // Parameter names come from nameof and match the anonymous object's properties below.
            // ClaimTypes holds comma-separated numbers: "1,3" becomes the JSON array [1,3], so
            // claim types 1 and 3 match, and a blank value matches every type. An open EndDate
            // counts as valid through 9999-12-31. The Lost flags mark mappings whose reference row
            // exists but has no FGIS id.
            var sql =
                /* ReSharper disable once StringLiteralTypo */
                $@"SELECT 
                           mm.Id,
                           fm.FgisId AS MeasuredPropertyId,
                           fm.[Name] AS MeasuredPropertyName,
                           u.FgisId AS MarkId,
                           u.[Name] AS MarkName,
                           nd.FgisId AS IdMethodId,
                           nd.[Name] AS IdMethodName,
                           mm.[Value],
                           mm.HasCustomNormDoc AS MissingDocument,
                           mm.CustomNormDoc AS Method,
                           /* 20250903 */
                           mm.CustomMeasure AS MeasuredPropertyText,
                           mm.HasCustomMeasure AS MissingMeasuredPropertyDocument,
                           mm.CustomMethodik AS Methodik,
                           md.FgisId AS IdMethodik,
                           md.[Name] AS IdMethodikName,
                           mm.HasCustomMethodik AS MissingMethodikDocument,
                           mm.HasCustomMark AS MissingMark,
                           mm.CustomMark AS MarkText,
                           mm.IndicatorId,
                           /* 20261013: выпавшее из справочника ФГИС — ошибка с причиной, а не молчаливый пропуск записи */
                           CAST(CASE WHEN mm.FgisMeasureId IS NOT NULL AND isnull (fm.FgisId, 0) = 0 THEN 1 ELSE 0 END AS BIT) AS LostMeasure,
                           CAST(CASE WHEN mm.FgisUnitId IS NOT NULL AND isnull (u.FgisId, 0) = 0 THEN 1 ELSE 0 END AS BIT) AS LostMark,
                           CAST(CASE WHEN mm.FgisNormDocId IS NOT NULL AND isnull (nd.FgisId, 0) = 0 THEN 1 ELSE 0 END AS BIT) AS LostMethod,
                           CAST(CASE WHEN mm.FgisMethodikId IS NOT NULL AND isnull (md.FgisId, 0) = 0 THEN 1 ELSE 0 END AS BIT) AS LostMethodik
                    FROM map_measures mm
                         LEFT OUTER JOIN fgis_measures fm ON fm.Id = mm.FgisMeasureId
                         LEFT OUTER JOIN fgis_units u ON u.Id = mm.FgisUnitId
                         LEFT OUTER JOIN fgis_norm_docs nd ON nd.Id = mm.FgisNormDocId
                         LEFT OUTER JOIN fgis_testing_methods md ON md.Id = mm.FgisMethodikId
                    WHERE     mm.LaboratoryAddressId = @{nameof(labLane.LaboratoryAddressId)}
                          AND mm.ProtocolType IN ({MeasureProtocolType.Both:D}, {measureProtocolType:D})
                          AND @{nameof(claim.Dated)} BETWEEN mm.{nameof(MapMeasureModel.StartDate)}
                                         AND isnull
                                             (mm.{nameof(MapMeasureModel.EndDate)}, CONVERT (DATE, '9999-12-31', 120))
                          AND (isnull(trim(mm.ClaimTypes), '') = '' OR (isnull(trim(mm.ClaimTypes), '') <> '' 
                            AND EXISTS (
                                SELECT null
                                FROM OPENJSON(concat('[',mm.ClaimTypes, ']')) 
                                WHERE CAST([value] AS INT) = @{nameof(claim.ClaimType)}
                            )))
                    ORDER BY mm.Id";
            
            await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
            var fgisMeasures = (await connection.QueryAsync<FgisDraftMeasureValueModel>(
                    sql, new
                    {
                        claim.Dated,
                        LaboratoryAddressId = labLane.LaboratoryAddressId,
                        claim.ClaimType
                    }))
                .ToList();

            // Lazy match, so "{{a}} and {{b}}" gives two tags; Singleline lets a tag span line
            // breaks.
            var regex = new Regex(@"{{(.*?)}}", RegexOptions.Singleline);

            //
            // Для протокола испытаний показатели сверяем с таблицей показателей протокола
            //
            var onlyPi = claim.ProtocolType == FgisProtocolType.ПИ;
            // Protocol rows come from the indicator table's document view; a missing table gives
            // an empty list.
            var protocolRows = parameters.IndicatorsTable?.ForDocument(false).Rows ?? [];

            var list = fgisMeasures.ToList();
            // Without a table, ПИ claims and mappings bound to a protocol indicator have nothing
            // to match against, so the claim is stopped.
            if (parameters.IndicatorsTable == null)
            {
                if (onlyPi || list.Any(dm => dm.IndicatorId != null))
                {
                    throw new Exception($"Для заявки #{claim.Id} не построена таблица показателей протокола — " +
                                        "показатели по протоколу выгрузить не из чего");
                }
            }
            if (onlyPi && protocolRows.Count == 0)
            {
                throw new Exception($"В протоколе испытаний заявки #{claim.Id} нет показателей: в области аккредитации " +
                                    $"лаборатории на {claim.Dated:dd.MM.yyyy} нет показателей, применимых к этой машине, — " +
                                    "выгружать во ФГИС нечего");
            }

            //
            // Сверка записей справочника с показателями протокола
            //
            var check = FgisMeasuresCheck.Match(protocolRows, list, onlyPi);
            var errors = new List<string>();

            //
            // Несопоставленные строки протокола — со всеми кандидатами из справочника
            //
            if (onlyPi && check.Unmapped.Count > 0)
            {
                const string candidatesSql =
                    "SELECT mm.Id, mm.IndicatorId, mm.LaboratoryAddressId, la.[Name] AS AddressName,\r\n" +
                    "                         mm.ProtocolType, mm.StartDate, mm.EndDate, mm.ClaimTypes\r\n                  FROM map_measures mm\r\n" +
                    "                       LEFT OUTER JOIN laboratories_address la ON la.Id = mm.LaboratoryAddressId\r\n" +
                    "                  WHERE mm.IndicatorId IN @ids\r\n                  ORDER BY mm.Id";

                var candidates = (await connection.QueryAsync<FgisMeasuresCheck.Candidate>(candidatesSql, new { ids = check.Unmapped.Select(r => r.IndicatorId).Distinct().ToList() })).ToList();
                var laboratoryAddressName = await connection.ExecuteScalarAsync<string?>(
                    "SELECT [Name] FROM laboratories_address WHERE Id = @id", new { id = labLane.LaboratoryAddressId });
                errors.Add(FgisMeasuresCheck.UnmappedMessage(check.Unmapped, protocolRows.Count, candidates, new(labLane.LaboratoryAddressId, laboratoryAddressName, measureProtocolType, claim.Dated, claim.ClaimType)));
            }
            if (check.Errors.Count > 0)
            {
                errors.Add(FgisMeasuresCheck.ListMessage("Показатели не сходятся с протоколом (справочник «Выгружаемые показатели испытаний»):", check.Errors));
            }
            // Both reports go into one exception, separated by blank lines, so all problems show
            // at once.
            if (errors.Count > 0)
            {
                throw new Exception(
                    $"Заявка #{claim.Id}, {claim.ProtocolType.GetDisplayName()}: во ФГИС не выгружаем.\n" +
                    string.Join("\n\n", errors));
            }
            
            var researchObjInfoItems = new List<ResearchObjInfoBiModel>();
            foreach (var (row, m) in check.Items)
            {
                // Only a protocol row can mark an indicator as not applicable; rows without one
                // are always treated as applicable.
                var notApplicable = row is not null && FgisMeasuresCheck.IsNotApplicable(row);

                // Each part sends either a catalog reference or free text: when the Missing flag
                // is false, the FGIS id is taken with Value and so must be present.
                var researchObjInfoItem = new ResearchObjInfoBiModel
                {
                    MeasuredProperty = !m.MissingMeasuredPropertyDocument
                        ? new IdNameBiModel
                        {
                            Id = m.MeasuredPropertyId!.Value,
                            Name = m.MeasuredPropertyName!
                        }
                        : null,
                    MissingMeasuredPropertyDocument = m.MissingMeasuredPropertyDocument,
                    MeasuredPropertyText = m.MissingMeasuredPropertyDocument ? m.MeasuredPropertyText : null,
                    //
                    // Для неприменимого показателя единица измерения не выгружается
                    //
                    Mark = !notApplicable && m.MarkId != null
                        ? new IdNameBiModel
                        {
                            Id = m.MarkId.Value,
                            Name = m.MarkName!
                        }
                        : null,
                    MissingMark = !notApplicable && m.MissingMark,
                    MarkText = notApplicable ? null : m.MarkText,
                    IdMethod = !m.MissingDocument
                        ? new IdNameBiModel
                        {
                            Id = m.IdMethodId!.Value,
                            Name = m.IdMethodName!
                        }
                        : null,
                    MissingMethodDocument = m.MissingDocument,
                    Method = m.MissingDocument ? m.Method : null,
                    IdMethodik = !m.MissingMethodikDocument
                        ? new IdNameBiModel
                        {
                            Id = m.IdMethodik!.Value,
                            Name = m.IdMethodikName!
                        }
                        : null,
                    MissingMethodikDocument = m.MissingMethodikDocument,
                    Methodik = m.MissingMethodikDocument ? m.Methodik : null
                };

                // Protocol-bound indicators take their value from the protocol row, and the
                // mapping value is ignored.
                if (row is not null)
                {
                    //
                    // Значение показателя берём из строки протокола
                    //
                    researchObjInfoItem.FactValue = FgisResearchValue.FromIndicatorRow(row);
                    researchObjInfoItems.Add(researchObjInfoItem);
                }
                else
                {
                    // Показатели, которых нет в протоколе, выгружаем со значением записи,
                    // подставляя значения тэгов
                    var matches = regex.Matches(m.Value ?? "");
                    if (matches.Count == 0)
                    {
                        researchObjInfoItem.FactValue = m.Value;
                    }
                    else
                    {
                        researchObjInfoItem.FactValue = m.Value;
                        foreach (Match match in matches)
                        {
                            // Braces are removed and spaces trimmed, so "{{ v_vin }}" becomes the
                            // tag "v_vin".
                            var tag = match.Value.Replace("{", "", StringComparison.OrdinalIgnoreCase).Replace("}", "", StringComparison.OrdinalIgnoreCase).Trim();
                            var item = parameters.Parameters.FirstOrDefault(f => f.Tag == tag);
                            // A tag known but empty gets the parameter warnings as its reason; a
                            // tag not known at all is reported as unknown.
                            if (item == null)
                            {
                                throw new Exception($"Для записи 'Выгружаемые показатели испытаний' #{m.Id} " +
                                                    (parameters.EmptyParameters?.Any(e => e.Tag == tag) == true
                                                        ? $"у тэга '{tag}' нет значения: " + string.Join("; ", parameters.Messages.Where(m => m.MessageType == ParameterResultMessageType.Warning).Select(s => s.Message))
                                                        : $"в значении указан неизвестный тэг '{tag}'"));
                            }
            
                            var value = Convert.ToString(item.Value) ?? "";
                            // Replace changes every copy of the placeholder, so a repeated tag is
                            // fully substituted on its first match.
                            researchObjInfoItem.FactValue = researchObjInfoItem.FactValue!.Replace(match.Value, value);
                        }
                    }
                    researchObjInfoItems.Add(researchObjInfoItem);
                }
            }

            return researchObjInfoItems;
        }
        
        /// <summary>
        /// Joins messages with a newline, skipping a blank new message. Example: ("a", "b") gives
        /// "a" newline "b"; ("", "b") gives "b"; ("a", " ") gives "a" unchanged.
        /// </summary>
        private static string AppendMessage(string? accumulated, string? message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return accumulated!;
            }

            return string.IsNullOrWhiteSpace(accumulated) 
                ? message
                : accumulated + Environment.NewLine + message;
            
        }
}
