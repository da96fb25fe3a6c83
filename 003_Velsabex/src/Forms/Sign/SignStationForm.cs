namespace Velsabex.Forms.Sign;

using Velsabex.Services;
using Velsabex.Utils;

using JalriTo.Sign;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Станция подписи: пока форма открыта, в своём потоке забирает задания очереди и выполняет их.
/// Запустить станцию может только администратор или руководитель.
/// </summary>
public class SignStationForm : XtraForm
{
    /// <summary>
    /// Как часто проверять очередь, когда заданий нет.
    /// </summary>
    private static readonly TimeSpan IdlePoll = TimeSpan.FromSeconds(30);

    /// <summary>
    /// После сбоя (не провалившегося документа, а ошибки на станции) ждём прежде, чем повторять.
    /// </summary>
    private static readonly TimeSpan FailurePause = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Сколько станция должна повторять, прежде чем ответственному придёт сообщение:
    /// мигнувшая сеть не стоит беспокойства, всё, что дольше, уже требует вмешательства.
    /// </summary>
    private static readonly TimeSpan FailureAlertAfter = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Напоминать об одном и том же сбое чаще, чем раз в час, незачем.
    /// </summary>
    private static readonly TimeSpan FailureAlertEvery = TimeSpan.FromHours(1);

    /// <summary>
    /// Блокировку может ещё держать только что погасшая станция — поэтому какое-то время
    /// повторяем попытку с интервалом, и только потом останавливаемся, сообщив причину.
    /// </summary>
    private static readonly TimeSpan LockRetryFor = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Retry interval while the lock is busy; with a two-minute window this gives about four
    /// attempts before the station stops.
    /// </summary>
    private static readonly TimeSpan LockRetryEvery = TimeSpan.FromSeconds(30);

    #region - Controls
    private readonly bool _autoStart;
    private readonly SimpleButton _startBtn;
    private readonly SimpleButton _stopBtn;
    private readonly LabelControl _stateLbl;
    private readonly MemoEdit _logMemo;
    #endregion

    #region - Fields
    /// <summary>
    /// Токен текущего запуска; <see langword="null"/> — станцию ещё не запускали.
    /// </summary>
    private CancellationTokenSource? _stop;
    /// <summary>
    /// The running loop; Start checks IsCompleted on it so a second loop is never started while the
    /// first one still finishes a signing.
    /// </summary>
    private Task? _loop;

    /// <summary>
    /// Форму закрывают, пока цикл доделывает текущую подпись, — тогда закрытие отменяется,
    /// а в конце цикла форма закрывается по этой причине.
    /// </summary>
    private CloseReason? _closeAfterStop;

    /// <summary>
    /// Цикл уже остановился — ждать его при закрытии формы не нужно.
    /// </summary>
    private volatile bool _stopped;
    #endregion

    /// <summary>
    /// With autoStart the station starts on Shown rather than in the constructor, so the handle
    /// exists before the loop posts anything to the form through OnUi.
    /// </summary>
    public SignStationForm(bool autoStart = false)
    {
        _autoStart = autoStart;

        Text = "Станция подписи";

        var panel = new PanelControl { Dock = DockStyle.Top, Height = 48 };
        _startBtn = new SimpleButton { Text = "Запустить", Left = 8, Top = 10, Width = 110 };
        _stopBtn = new SimpleButton { Text = "Остановить", Left = 126, Top = 10, Width = 110, Enabled = false };
        _stateLbl = new LabelControl { Left = 252, Top = 16, Text = "Остановлена" };
        panel.Controls.AddRange([_startBtn, _stopBtn, _stateLbl]);

        _logMemo = new MemoEdit { Dock = DockStyle.Fill };
        _logMemo.Properties.ReadOnly = true;
        _logMemo.Properties.ScrollBars = ScrollBars.Vertical;

        Controls.Add(_logMemo);
        Controls.Add(panel);

        _startBtn.Click += (_, _) => Start();
        _stopBtn.Click += (_, _) => RequestStop();
        Shown += (_, _) => { if (_autoStart) Start(); };
        FormClosing += OnFormClosing;
    }

    #region - Run
    private void Start()
    {
        // Уже идёт (или ещё доделывает подпись после остановки): второй цикл за теми же
        // заданиями только мешал бы первому.
        if (_loop is { IsCompleted: false }) return;

        // Each run gets a fresh token source, because a cancelled one cannot be reset; the close
        // reason from the previous run is cleared too.
        _stop = new CancellationTokenSource();
        _stopped = false;
        _closeAfterStop = null;
        _startBtn.Enabled = false;
        _stopBtn.Enabled = true;

        var token = _stop.Token;
        // The loop runs on a pool thread; all UI updates from it go through OnUi.
        _loop = Task.Run(() => RunLoopAsync(token));
    }

    /// <summary>
    /// Просит цикл остановиться; текущая подпись доделывается до конца.
    /// </summary>
    private void RequestStop()
    {
        // A second click or repeated close does nothing once cancellation is requested.
        if (_stop is null || _stop.IsCancellationRequested) return;
        _stopBtn.Enabled = false;
        State("Останавливается — дождитесь конца текущей подписи…");
        _stop.Cancel();
    }

    /// <summary>
    /// Пока цикл идёт, форма сразу не закрывается: сначала просим остановиться и закрываем
    /// её, когда цикл закончит. При завершении сеанса Windows или из диспетчера задач
    /// только отменяем цикл и закрываемся.
    /// </summary>
    private void OnFormClosing(object? sender, FormClosingEventArgs e)
    {
        // Цикла нет (не запускали) или он уже остановился — закрываем спокойно.
        if (_loop is null || _loop.IsCompleted || _stopped) return;

        // During session end Windows will not wait, so the close is not cancelled and the loop is
        // only told to stop.
        bool endingSession = MainForm.SessionEnding
            || e.CloseReason is CloseReason.WindowsShutDown or CloseReason.TaskManagerClosing;
        if (endingSession)
        {
            _stop?.Cancel();
            return;
        }

        RequestStop();
        // Цикл успел закончиться — закрываем без ожидания.
        if (_loop.IsCompleted || _stopped) return;

        // The close is postponed; the finally block of the loop closes the form with the
        // remembered reason.
        e.Cancel = true;
        _closeAfterStop = e.CloseReason;
    }

    private async Task RunLoopAsync(CancellationToken cancel)
    {
        // Stays null until acquired; the finally block disposes it only if it was taken.
        SignStationService.StationLock? stationLock = null;
        string? stopReason = null;
        bool started = false;

        try
        {
            // Станция забирает задания всех лабораторий — запускать её могут только
            // администратор и руководитель.
            if (!Program.CurrentUser.HasRight(JalriTo.UserType.SuperAdmin) && !Program.CurrentUser.HasRight(JalriTo.UserType.Chief))
            {
                Log("Станцию подписи запускает пользователь с ролью «Администратор» или «Руководитель» — ему видны все лаборатории");
                return;
            }

            // Готовность подписи проверяем в STA-потоке, до первого задания.
            var problem = await StaThread.RunAsync(SignExt.CadesProblem, "Velsabex.Sign");
            if (problem is not null)
            {
                Log(problem);
                return;
            }

            // Блокировка не даёт второй станции (на другом компьютере или в другом окне)
            // работать с теми же заданиями.
            try
            {
                stationLock = await SignStationService.StationLock.TryAcquireAsync();
                if (stationLock is null)
                {
                    Log("Станция подписи уже работает — на другом компьютере или в другом окне (только что закрытая станция держит блокировку ещё минуту-две — тогда запустите позже)");
                    return;
                }
                // started marks that the station really ran; only then is an unattended stop
                // reported by alert.
                started = true;
                Log("Станция запущена");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Program.Log.Error(ex);
                Log($"Блокировку станции не взять: {ex.Message} — повтор через минуту");
                // After an acquisition error the lock stays null and the loop below tries again to
                // take it on its first pass.
                await Task.Delay(FailurePause, cancel);
            }

            var service = new SignStationService();
            // failingSince holds the start of the current run of errors; failureAlertedAt holds
            // the last alert time, so alerts repeat no more than once an hour.
            DateTime? failingSince = null;
            DateTime? failureAlertedAt = null;
            DateTime? lockBusySince = null;

            while (!cancel.IsCancellationRequested)
            {
                SignJobModel? job = null;
                try
                {
                    // Соединение с базой могло прерваться — тогда блокировка потеряна, берём её заново.
                    if (stationLock is null || !await stationLock.IsHeldAsync())
                    {
                        if (stationLock is not null)
                        {
                            Log("Блокировка станции потеряна (соединение с базой прервалось) — беру заново");
                            await stationLock.DisposeAsync();
                            stationLock = null;
                        }

                        // Each busy attempt counts from lockBusySince; e.g. busy at 10:00:00,
                        // still busy at 10:02:00 ends the run because two minutes have passed.
                        stationLock = await SignStationService.StationLock.TryAcquireAsync();
                        if (stationLock is null)
                        {
                            var now = DateTime.Now;
                            lockBusySince ??= now;
                            if ((now - lockBusySince) < LockRetryFor)
                            {
                                State($"Блокировка станции занята — повтор в {now + LockRetryEvery:HH:mm:ss}");
                                await Task.Delay(LockRetryEvery, cancel);
                                continue;
                            }

                            stopReason = "блокировку станции держит другая станция (на другом компьютере или в другом окне)";
                            Log($"Станция остановлена: {stopReason}");
                            return;
                        }

                        // Reset so a later loss of the lock gets a full new retry window.
                        lockBusySince = null;
                        Log(started ? "Блокировка станции взята заново — работа продолжается" : "Станция запущена");
                        started = true;
                    }

                    // Called on every pass, including idle ones, so it runs about every 30 seconds
                    // while the queue is empty.
                    await service.WarnExpiringCertificatesAsync(Log);

                    job = await service.NextJobAsync();
                    if (job is null)
                    {
                        // Очередь прочитана без ошибки — отсчёт сбоя сбрасывается.
                        failureAlertedAt = failingSince = null;
                        State($"Ждёт заданий (проверка каждые {IdlePoll.TotalSeconds:0} с)");
                        await Task.Delay(IdlePoll, cancel);
                        continue;
                    }

                    State($"Задание #{job.Id}: {job.DocClaimName}");
                    Log($"Задание #{job.Id}: {job.DocClaimName} — {job.Kind.GetDisplayName()}" + (job.DocumentType is { } type ? $" ({type.GetDisplayName()})" : ""));

                    await service.RunAsync(job, Log, cancel, State);
                    // A job that runs without exception clears the error run, so the next error
                    // starts a new 15-minute count.
                    failureAlertedAt = failingSince = null;
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    // Cancellation during signing or a delay ends the loop; an
                    // OperationCanceledException without a stop request falls to the general
                    // handler and is retried.
                    return;
                }
                catch (SignStationService.StationStopException ex)
                {
                    // Ошибка, при которой станции дальше работать нельзя.
                    stopReason = ex.Message;
                    Log($"Станция остановлена: {ex.Message}");
                    return;
                }
                catch (Exception ex)
                {
                    Program.Log.Error(ex);

                    var now = DateTime.Now;
                    failingSince ??= now;
                    Log($"Ошибка: {ex.Message} — повтор через минуту");
                    State($"Ошибка с {failingSince:HH:mm}: {ex.Message} — повтор в {now + FailurePause:HH:mm}");

                    // Alert only after 15 minutes of continuous errors, then at most hourly; e.g.
                    // errors since 10:00 give alerts at 10:15, 11:15 and so on, as long as a send
                    // succeeds. A failed send leaves failureAlertedAt unchanged, so the next
                    // minute tries again.
                    if ((now - failingSince) >= FailureAlertAfter
                        && (failureAlertedAt is null || (now - failureAlertedAt) >= FailureAlertEvery)
                        && await SignStationService.AlertStationAsync($"Станция подписи не может работать с {failingSince:dd.MM HH:mm}" + (job is not null ? $" (задание #{job.Id}, «{job.DocClaimName}»)" : "") + $": {ex.Message}. Повторяет раз в минуту; задания очереди ждут", job?.DocClaimId))
                        failureAlertedAt = now;

                    // Cancellation during this pause surfaces as OperationCanceledException,
                    // caught by the outer handler.
                    await Task.Delay(FailurePause, cancel);
                }

                job = null;
            }
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            // Остановка по кнопке или при закрытии формы — всё остальное в finally.
        }
        catch (Exception ex)
        {
            // Сбой вне работы с заданиями — станция останавливается, причина уходит в сообщение.
            Program.Log.Error(ex);
            stopReason = ex.Message;
            Log($"Станция остановлена ошибкой: {ex.Message}");
        }
        finally
        {
            // Остановка не по кнопке — о ней сообщаем, иначе никто не узнает, что задания стоят.
            bool unattended = !cancel.IsCancellationRequested;
            // Set before the awaits below, so a close attempt during disposal or alerting does not
            // wait for the loop.
            _stopped = true;
            if (stationLock is not null) await stationLock.DisposeAsync();
            Log("Станция остановлена");
            State("Остановлена");
            // Alert only when the station had started, stopped for a reason, and nobody asked it
            // to stop.
            if (started && stopReason is not null && unattended)
                await SignStationService.AlertStationAsync($"Станция подписи остановлена: {stopReason}. Задания очереди ждут — запустите станцию снова", null);
            OnUi(() =>
            {
                _startBtn.Enabled = true;
                _stopBtn.Enabled = false;
                // The form closes only after the loop is completely finished, so the lock is
                // already released.
                if (_closeAfterStop is { } reason)
                {
                    _closeAfterStop = null;
                    // Закрывалась главная форма — закрываем её целиком.
                    if (reason == CloseReason.MdiFormClosing) Program.MainForm.Close();
                    else Close();
                }
            });
        }
    }
    #endregion

    #region - Логи и протокол
    private void OnUi(Action action)
    {
        // Without a handle BeginInvoke would throw; messages posted before the form is shown or
        // after disposal are dropped.
        if (IsDisposed || !IsHandleCreated) return;

        // Цикл идёт в фоновом потоке — в поток формы переходим через BeginInvoke.
        if (InvokeRequired)
        {
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // Форма уже закрывается — писать некуда.
            }
            return;
        }

        action();
    }

    private void State(string text) => OnUi(() => _stateLbl.Text = text);

    private void Log(string text)
    {
        Program.Log.Info($"Станция подписи: {text}");

        OnUi(() =>
        {
            var line = $"{DateTime.Now:dd.MM HH:mm:ss}  {text}\r\n" + _logMemo.Text;
            // Newest lines go on top; the text is cut at 100,000 characters, so the oldest entries
            // drop off the end.
            _logMemo.Text = line.Length > 100_000 ? line[..100_000] : line;
        });
    }
    #endregion
}
