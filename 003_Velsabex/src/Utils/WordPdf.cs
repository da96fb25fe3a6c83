/*
 * Converts DOCX files to PDF by driving a late-bound Word instance over COM, and splits a finished
 * case PDF into per-section parts with DevExpress. Both conversions go through RunAsync, which
 * serializes calls on Gate and hands WithWord to StaThread.RunAsync. WithWord starts Word, records
 * its PID and opens the document hidden and read-only. It then runs a body delegate and finally
 * closes or restores Word. A guard timer inside WithWord kills the recorded Word process after
 * Timeout, and RunAsync stops waiting one minute later. Section page counts from ConvertCaseAsync
 * are meant for SplitPdf, which requires their sum to equal the PDF's page count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Pdf;

namespace Velsabex.Utils;

/// <summary>
/// PDF из DOCX через установленный Microsoft Word. Word вызывается из
/// отдельного STA-потока, PDF делаются по очереди под замком, а Word, не
/// уложившийся в срок, снимается по своему PID, не трогая чужие документы.
/// </summary>
public static class WordPdf
{
    /// <summary>
    /// Word and Office enumeration values are kept as plain ints because every call goes through
    /// dynamic late binding, so no interop enums are available.
    /// </summary>
    private const int WdExportFormatPdf = 17;
    private const int WdDoNotSaveChanges = 0;
    private const int WdActiveEndPageNumber = 3;
    private const int WdStatisticPages = 2;
    private const int WdFindStop = 0;
    private const int WdReplaceAll = 2;
    private const int WdAlertsNone = 0;
    private const int MsoAutomationSecurityForceDisable = 3;
    /// <summary>
    /// Upper bound of the story-type loop in Stories; types from 1 up to this value are probed one
    /// by one.
    /// </summary>
    private const int LastStoryType = 17;

    // Колонтитулы: от wdEvenPagesHeaderStory до wdFirstPageFooterStory.
    private const int FirstHeaderFooterStory = 6;
    private const int LastHeaderFooterStory = 11;

    /// <summary>Срок на закрытие Word после работы с документом.</summary>
    private static readonly TimeSpan CloseTimeout;

    /// <summary>PID Word, поднятого текущим обращением; 0 — такого нет.</summary>
    private static volatile int _currentPid;

    // wdFieldNumPages, wdFieldPage, wdFieldSectionPages
    private static readonly int[] PageFieldTypes = { 26, 33, 66 };

    /// <summary>
    /// A single slot, so only one conversion talks to Word at a time across all callers.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>Срок, за который Word должен сделать PDF; после него процесс снимается.</summary>
    public static TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Процесс уходит — а Word, поднятый нами, нет: его снимаем вместе с ним.
    /// </summary>
    static WordPdf()
    {
        CloseTimeout = TimeSpan.FromMinutes(1);
        // _currentPid is volatile because this handler and the guard timer read it from threads
        // other than the one that sets it; when it is 0, KillOwn returns at once.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => KillOwn(_currentPid);
    }
    
    /// <summary>
    /// Only checks that the Word ProgID is registered; no Word process is started.
    /// </summary>
    public static bool IsInstalled =>
        Type.GetTypeFromProgID("Word.Application") != null;

    /// <summary>
    /// The fields are updated between two repaginations because new PAGE or NUMPAGES values can
    /// change line breaks, so the page count and the export both follow the final layout.
    /// </summary>
    public static Task<int> ConvertAsync(string docxPath, string pdfPath) =>
        RunAsync(docxPath, doc =>
        {
            doc.Repaginate();
            UpdatePageFields(doc);
            doc.Repaginate();
            var pages = (int)doc.ComputeStatistics(WdStatisticPages);
            doc.ExportAsFixedFormat(pdfPath, WdExportFormatPdf);
            return pages;
        });

    /// <summary>
    /// PDF дела с числом листов по разделам, посчитанным самим Word.
    ///
    /// Метки описи заменяются по листам, которые Word насчитал до замены.
    /// Если после замены раскладка изменилась или метки остались в тексте —
    /// ошибка здесь же.
    /// </summary>
    /// <param name="pdfPath">Куда записать PDF дела.</param>
    /// <param name="tokenPrefix">Префикс меток описи: если после замены они
    /// остались в тексте дела — ошибка. Пустой или <see langword="null"/> —
    /// проверки нет.</param>
    public static Task<int[]> ConvertCaseAsync(string docxPath, string pdfPath,
        int sections, Func<int[], IReadOnlyDictionary<string, string>> replacements,
        string? tokenPrefix = null) =>
        RunAsync(docxPath, doc =>
        {
            // Sections are counted from a fresh layout so that the replacements callback receives
            // the pages Word would print right now.
            doc.Repaginate();
            int[] pages = PagesPerSection(doc);
            if (pages.Length != sections)
                throw new Exception($"Word видит в деле {pages.Length} разделов, а склейка дала {sections}: " +
                                  "листы документов в описи не посчитать");

            // Замены считаются по листам, которые Word насчитал только что.
            foreach (var (from, to) in replacements(pages))
                ReplaceEverywhere(doc, from, to);

            // The leftover-token check runs before fields are updated, so an unfilled inventory
            // mark fails the call without a PDF being written.
            if (!string.IsNullOrEmpty(tokenPrefix) && ContainsAnywhere(doc, tokenPrefix))
                throw new Exception("В деле остались незаполненные метки описи");

            UpdatePageFields(doc);
            doc.Repaginate();

            // Подмена текста не должна сдвинуть листы разделов.
            int[] after = PagesPerSection(doc);
            // For example, if replacing a short token with a longer title pushes a line over, [3,
            // 4, 1] might become [3, 5, 1], and the inventory would list wrong sheets.
            if (!pages.SequenceEqual(after))
                throw new Exception("После заполнения описи Word разложил дело по-другому: листы " +
                                  string.Join(", ", pages) + " стали " + string.Join(", ", after));

            doc.ExportAsFixedFormat(pdfPath, WdExportFormatPdf);
            // Equal to pages at this point; SplitPdf uses these counts to cut the exported PDF.
            return after;
        });

    /// <summary>
    /// Делит PDF дела на части по числу листов в разделах; каждая часть
    /// собирается копией страниц исходного файла.
    /// </summary>
    public static List<byte[]> SplitPdf(string pdfPath, IReadOnlyList<int> pages)
    {
        // Sections are cut by consecutive page ranges: for counts [3, 4, 1], the parts take source
        // pages 0–2, 3–6 and 7.
        using var sourceProcessor = new PdfDocumentProcessor();
        sourceProcessor.LoadDocument(pdfPath, true);
        var sourcePages = sourceProcessor.Document.Pages;
        
        // A mismatch means the PDF and the section counts disagree, and every later part would
        // start on the wrong page.
        if (sourcePages.Count != pages.Sum())
            throw new Exception(
                $"В PDF дела {sourcePages.Count} листов, а по разделам Word — {pages.Sum()}");

        var parts = new List<byte[]>();
        var start = 0;
        foreach (var count in pages)
        {
            using var targetProcessor = new PdfDocumentProcessor();
            targetProcessor.CreateEmptyDocument();
            
            for (var i = start; i < start + count; i++)
            {
                // Pages are added from the loaded source document, so sourceProcessor has to stay
                // alive until every part is saved.
                targetProcessor.Document.Pages.Add(sourcePages[i]);
            }

            using var stream = new MemoryStream();
            targetProcessor.SaveDocument(stream);
            parts.Add(stream.ToArray());
            start += count;
        }
        
        return parts;
    }

    // --- внутренности ---

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string className, string windowName);

    /// <summary>
    /// Used with FindWindow to turn Word's top-level window into a process id.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    static async Task<T> RunAsync<T>(string docxPath, Func<dynamic, T> body)
    {
        // Checked before waiting on Gate, so a missing file fails without queuing behind another
        // conversion.
        if (!File.Exists(docxPath))
            throw new FileNotFoundException("Нет документа для PDF", docxPath);

        await Gate.WaitAsync();
        try
        {
            // The class summary says Word calls are made on an STA thread; WithWord and its COM
            // objects stay on that thread.
            var work = StaThread.RunAsync(() => WithWord(docxPath, body), "Velsabex.WordPdf");
            // The extra minute lets WithWord's own guard fire at Timeout, kill Word and report
            // first. With a 10-minute Timeout, the guard fires at 10 minutes and this wait gives
            // up at 11.
            if (await Task.WhenAny(work, Task.Delay(Timeout + TimeSpan.FromMinutes(1))) != work)
                throw new TimeoutException($"Word не ответил за {Timeout.TotalMinutes:0} мин.");
            return await work;
        }
        finally
        {
            // The gate is released even when the wait above timed out, so the next caller can
            // start.
            Gate.Release();
        }
    }

    static T WithWord<T>(string docxPath, Func<dynamic, T> body)
    {
        var type = Type.GetTypeFromProgID("Word.Application")
            ?? throw new Exception("На этом компьютере нет Microsoft Word — PDF для подписи делает Word");

        // The filter is registered on the current thread, so Word's retry-later rejections are
        // retried by MessageFilter instead of failing the call.
        MessageFilter.Register();
        dynamic? app = null;
        dynamic? doc = null;
        // pid stays 0 until ProcessIdOf succeeds, so a guard that fires earlier makes KillOwn do
        // nothing.
        var pid = 0;
        var timedOut = false;
        var restored = false;
        // Nullable so that the finally block restores only settings that were actually read.
        int? displayAlerts = null;
        int? security = null;

        // One-shot timer: it fires once after Timeout and then is re-armed or disarmed by the
        // finally block.
        using var guard = new System.Threading.Timer(_ =>
        {
            timedOut = true;
            KillOwn(pid); // срок вышел: снимаем свой Word
        }, null, Timeout, System.Threading.Timeout.InfiniteTimeSpan);

        try
        {
            app = Activator.CreateInstance(type)!;
            pid = ProcessIdOf(app);
            _currentPid = pid;
            app.Visible = false;
            app.ScreenUpdating = false;
            // The previous values are saved before they are changed, in case Word is shared with
            // documents opened by someone else and must be given back.
            displayAlerts = (int)app.DisplayAlerts;
            app.DisplayAlerts = WdAlertsNone;
            try
            {
                security = (int)app.AutomationSecurity;
                app.AutomationSecurity = MsoAutomationSecurityForceDisable;
            }
            catch (COMException)
            {
                // нет прав — работаем с тем, что есть
            }
            var noParams = Missing.Value;
            // Positional Documents.Open arguments: ConfirmConversions false, ReadOnly true,
            // AddToRecentFiles false, Missing for the unused middle ones, and Visible false as the
            // twelfth.
            doc = app.Documents.Open(docxPath, false, true, false,
                noParams, noParams, noParams, noParams, noParams, noParams, noParams,
                false);

            return body(doc);
        }
        catch (Exception) when (timedOut)
        {
            // Only exceptions thrown after the guard fired are turned into a timeout; earlier
            // failures pass through unchanged.
            throw new TimeoutException(
                $"Word не ответил за {Timeout.TotalMinutes:0} мин., его процесс снят");
        }
        finally
        {
            // Re-arms the guard so that closing and quitting get their own CloseTimeout deadline
            // before the process is killed.
            guard.Change(CloseTimeout, System.Threading.Timeout.InfiniteTimeSpan);

            if (doc != null)
            {
                try { doc.Close(WdDoNotSaveChanges); } catch (Exception ex) { Program.Log.Error(ex); }
                Release(doc);
            }

            if (app != null)
            {
                try
                {
                    // Zero remaining documents means only ours was open, so quitting cannot close
                    // anything else.
                    if ((int)app.Documents.Count == 0)
                    {
                        app.Quit(WdDoNotSaveChanges);
                        // Only after Quit is the process expected to exit by itself; WaitOrKillOwn
                        // below relies on this flag.
                        restored = true;
                    }
                    else
                    {
                        // В Word открыты чужие документы: Quit закрыл бы и их,
                        // поэтому возвращаем ему прежние настройки.
                        if (displayAlerts.HasValue)
                            app.DisplayAlerts = displayAlerts.Value;
                        if (security.HasValue)
                        {
                            try
                            {
                                app.AutomationSecurity = security.Value;
                            }
                            catch (COMException)
                            {
                            }
                        }
                        // Word is made visible and handed to the user because it stays running
                        // with the other documents.
                        app.ScreenUpdating = true;
                        app.Visible = true;
                        app.UserControl = true;
                    }
                }
                catch (Exception ex) { Program.Log.Error(ex); }

                Release(app);
            }

            // Disarmed before the GC passes and the final wait, so the guard cannot kill Word
            // after the call has already returned.
            guard.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            MessageFilter.Revoke();
            // Collect, wait for finalizers, collect again: this releases runtime-callable wrappers
            // for intermediate objects such as app.Documents that were never passed to Release.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The wait is bounded at 15 seconds, after which the process is killed if it is still
            // there.
            if (restored)
                WaitOrKillOwn(pid, TimeSpan.FromSeconds(15));

            _currentPid = 0;
        }
    }

    /// <summary>
    /// Листы каждого раздела — по номеру страницы, на которой раздел кончается.
    /// Сумма по разделам сверяется с числом листов документа.
    /// </summary>
    private static int[] PagesPerSection(dynamic document)
    {
        // Sections are 1-based in Word, hence the loop from 1 to count.
        var sections = document.Sections;
        var count = (int)sections.Count;
        var result = new int[count];
        var total = 0;
        for (var i = 1; i <= count; i++)
        {
            var end = (int)sections.Item(i).Range.End;
            // A collapsed range just before the section's end character stands for the last
            // position in that section.
            object range = document.Range(end - 1, end - 1);
            // Information — свойство с параметром, читается через отражение
            var lastPage = Convert.ToInt32(range.GetType().InvokeMember("Information",
                BindingFlags.GetProperty, null, range, new object[] { WdActiveEndPageNumber }));
            // Section length is this section's last page minus the previous section's last page.
            // For section ends on pages 3, 7 and 8, the result is [3, 4, 1].
            result[i - 1] = lastPage - total;

            // Zero or less happens when a section ends on the same page as the one before it, so
            // it has no sheet of its own.
            if (result[i - 1] <= 0)
                throw new Exception($"Раздел {i} дела в Word без листов — раскладка не сошлась");

            total = lastPage;
        }
        
        var words = (int)document.ComputeStatistics(WdStatisticPages);
        // The sum of the differences equals the last section's end page, which must match Word's
        // own page statistic.
        if (total != words)
            throw new Exception($"По разделам в деле {total} листов, а Word насчитал {words}");
        return result;
    }

    // Диапазоны основного текста, колонтитулов и надписей в колонтитулах:
    // подмена только в основном тексте колонтитулов бы не коснулась.
    static List<object> Stories(dynamic document)
    {
        var result = new List<object>();
        try
        {
            // The value read here is discarded, and a COMException from the lookup is ignored, so
            // a document without that header still goes on to the story walk.
            _ = (int)document.Sections.Item(1).Headers.Item(1).Range.StoryType;
        }
        catch (COMException)
        {
        }
        
        var storyRanges = document.StoryRanges;
        for (var type = 1; type <= LastStoryType; type++)
        {
            dynamic story;
            try
            {
                // Item throws COMException for story types the document does not have; those types
                // are skipped.
                story = storyRanges.Item(type);
            }
            catch (COMException)
            {
                continue;
            }

            while (story != null)
            {
                result.Add(story);
                if (type is >= FirstHeaderFooterStory and <= LastHeaderFooterStory)
                    result.AddRange(HeaderShapeTexts(story));
                // Stories of one type are chained, for example one header per section; the chain
                // ends with null.
                story = story.NextStoryRange;
            }
        }

        return result;
    }
    
    /// <summary>Текст надписей, стоящих в колонтитуле.</summary>
    static List<object> HeaderShapeTexts(dynamic headerStory)
    {
        var result = new List<object>();
        try
        {
            var shapes = headerStory.ShapeRange;

            var n = (int)shapes.Count;
            for (var i = 1; i <= n; i++)
            {
                try
                {
                    // Reading TextFrame or HasText throws for shapes without a text frame; the
                    // per-shape catch skips just that shape.
                    var text = shapes.Item(i).TextFrame;
                    if ((int)text.HasText != 0)
                    {
                        result.Add(text.TextRange);
                    }
                }
                catch (COMException)
                {
                }
            }
        }
        catch (COMException)
        {
        }
        return result;
    }

    static void ReplaceEverywhere(dynamic doc, string from, string to)
    {
        foreach (dynamic range in Stories(doc))
        {
            var find = range.Find;
            // Formatting is cleared on both sides so that settings left from an earlier search
            // cannot restrict matches.
            find.ClearFormatting();
            find.Replacement.ClearFormatting();
            // Arguments in order: match case, no whole-word, wildcard, sounds-like or word-form
            // matching, forward, stop at the range end, ignore formatting, replacement text,
            // replace all.
            find.Execute(from, true, false, false, false, false, true, WdFindStop, false, to, WdReplaceAll);
        }
    }

    static bool ContainsAnywhere(dynamic doc, string text)
    {
        foreach (dynamic range in Stories(doc))
            if (((string)range.Text ?? "").Contains(text, StringComparison.Ordinal))
                return true;

        return false;
    }

    /// <summary>
    /// Поля номеров страниц (PAGE, NUMPAGES, SECTIONPAGES) во всех частях
    /// документа, включая колонтитулы, обновляются явно.
    /// </summary>
    static void UpdatePageFields(dynamic doc)
    {
        foreach (dynamic range in Stories(doc))
        {
            var fields = range.Fields;
            
            var count = (int)fields.Count;
            for (var i = 1; i <= count; i++)
            {
                var field = fields.Item(i);
                // Only PAGE, NUMPAGES and SECTIONPAGES fields are updated; other fields keep their
                // current results.
                if (PageFieldTypes.Contains((int)field.Type))
                    field.Update();
            }
        }
    }

    /// <summary>
    /// PID процесса Word: окно класса OpusApp ищется по временному заголовку.
    /// Не нашлось — 0.
    /// </summary>
    static int ProcessIdOf(dynamic application)
    {
        try
        {
            // A fresh GUID in the caption makes the window title unique, so FindWindow cannot
            // match another Word window.
            var token = $"Velsabex-{Guid.NewGuid():N}";
            var previous = (string)application.Caption;
            application.Caption = token;

            var window = FindWindow("OpusApp", token);

            // The previous caption is restored before the result is checked, so the temporary
            // title does not stay visible.
            application.Caption = previous;

            if (window == IntPtr.Zero)
                return 0;
            GetWindowThreadProcessId(window, out var pid);
            return (int)pid;
        }
        catch (Exception ex) { Program.Log.Error(ex); return 0; }
    }

    /// <summary>
    /// Снять свой Word по PID, если это действительно процесс Word.
    /// </summary>
    static void KillOwn(int pid)
    {
        if (pid <= 0)
            return;
        try
        {
            using var process = Process.GetProcessById(pid);
            // The name check guards against the PID having been reused by another process after
            // Word exited.
            if (process.ProcessName.Equals("WINWORD", StringComparison.OrdinalIgnoreCase))
                process.Kill();
        }
        catch (Exception ex) { Program.Log.Error(ex); }
    }

    /// <summary>
    /// Подождать, пока Word закроется сам, а если не закрылся — снять его.
    /// </summary>
    static void WaitOrKillOwn(int pid, TimeSpan wait)
    {
        if (pid <= 0)
            return;
        try
        {
            using var process = Process.GetProcessById(pid);
            // An ArgumentException from GetProcessById means no process has that id any more, so
            // Word has already exited and the catch ignores it.
            if (!process.WaitForExit((int)wait.TotalMilliseconds))
                KillOwn(pid);
        }
        catch (ArgumentException)
        {
        }
        catch (Exception ex) { Program.Log.Error(ex); }
    }

    static void Release(object comObject)
    {
        if (comObject == null)
            return;
        try
        {
            // FinalReleaseComObject drops every reference the wrapper holds; objects that are not
            // COM wrappers are left alone.
            if (Marshal.IsComObject(comObject))
                Marshal.FinalReleaseComObject(comObject);
        }
        catch (Exception ex) { Program.Log.Error(ex); }
    }

    /// <summary>
    /// OLE-фильтр сообщений: вызов, отклонённый занятым Word, повторяется
    /// в течение минуты.
    /// </summary>
    private sealed class MessageFilter : IOleMessageFilter
    {
        private const int ServerCallRetryLater = 2;

        public static void Register()
        {
            // The previous filter returned through out is discarded, and Revoke later sets none
            // rather than restoring it.
            CoRegisterMessageFilter(new MessageFilter(), out _);
        }

        public static void Revoke()
        {
            CoRegisterMessageFilter(null, out _);
        }
        
        public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // Returning 0 lets every incoming call be handled.
            return 0;
        }

        public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // A call that Word rejects as busy is retried every 200 ms until 60 seconds have
            // passed since it was first made; -1 cancels it.
            return dwRejectType == ServerCallRetryLater && dwTickCount < 1000 * 60 ? 200 : -1;
        }

        public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // The same constant value 2 is returned here as the pending-message reply.
            return ServerCallRetryLater;
        }
    }

    /// <summary>
    /// Managed declaration of the COM IOleMessageFilter interface; PreserveSig makes the returned
    /// ints reach COM as they are.
    /// </summary>
    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IOleMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }

    /// <summary>
    /// Passing null as newFilter removes the filter from the current thread; Revoke uses this.
    /// </summary>
    [DllImport("ole32.dll")]
    private static extern int CoRegisterMessageFilter(IOleMessageFilter? newFilter, out IOleMessageFilter? oldFilter);
}
