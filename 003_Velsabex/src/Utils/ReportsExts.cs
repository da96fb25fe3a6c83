/*
 * Fills a Word report template with parameter values and can also join finished reports into one
 * case document, all through the DevExpress RichEdit document server. FillFileTemplateAsync loads
 * the template and collects every {{tag}} spelling. It checks those tags against the filled and
 * empty parameters, then replaces text in the body, in headers and footers and in their text
 * boxes. Next it expands the gauges and indicators table placeholders, swaps template pictures,
 * drops #DELETE# cells, places signature marks or facsimiles, updates fields and saves a temporary
 * docx. The indicators table is first assembled as OOXML from a probe that the document builder
 * renders, and it falls back to that builder when assembly fails. GetMerged and
 * SetPagesCountAsInCase both go through Merge, which appends each report section by section and
 * records how many sections each report took, so pages can be counted per report.
 */
using DevExpress.Drawing.Printing;
using DevExpress.Office;
using DevExpress.Office.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;
using Velsabex.Reports;
using Velsabex.Services;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Parameters;
using JalriTo.Sign;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Velsabex.Utils
{
    /// <summary>
    /// Вспомогательные методы для работы с отчетами
    /// </summary>
    public static class ReportsExts
    {
        /// <summary>
        /// Символ заполненного чекбокса
        /// </summary>
        public const string CheckboxChecked = "☑";
        /// <summary>
        /// Символ пустого чекбокса
        /// </summary>
        public const string CheckboxUnchecked = "☐";
        /// <summary>
        /// Шрифт, который рисует <see cref="CheckboxChecked"/> и <see cref="CheckboxUnchecked"/> (Segoe UI Symbol).
        /// В Times New Roman этих глифов нет, и без смены шрифта чекбоксы остаются пустыми квадратами.
        /// </summary>
        private const string CheckboxFont = "Segoe UI Symbol";
        /// <summary>
        /// Ожидаемое значение чекбокса «применимо»
        /// </summary>
        public const string CheckboxApplicable = "*";

        /// <summary>
        /// Суффикс замещающего текста фигуры-места отметки ЭП в макете: «тег_mark» (например, «l_expert_sign_mark»)
        /// </summary>
        public const string MarkSlotSuffix = "_mark";

        /// <summary>
        /// Тег для замены в шаблоне документа на таблицу средств измерений
        /// </summary>
        private const string GaugesTablePlaceholder = "##gauges_table##";

        /// <summary>
        /// Тег таблицы средств измерений в макете первичного экземпляра
        /// </summary>
        private const string PrimaryGaugesTablePlaceholder = "##primary_gauges_table##";

        /// <summary>
        /// Тег для замены в шаблоне документа на таблицу характеристик/показателей
        /// </summary>
        private const string IndicatorsTablePlaceholder = "##indicators_table##";

        /// <summary>
        /// Тег таблицы показателей в макете первичного экземпляра
        /// </summary>
        private const string PrimaryIndicatorsTablePlaceholder = "##primary_indicators_table##";

        /// <summary>
        /// Отсылка в таблице показателей первичного экземпляра для пунктов, строки которых вынесены в макет
        /// </summary>
        public const string MovedToTableNote = "См. Таблицу 1";

        /// <summary>
        /// WordprocessingML main namespace URI; every element and attribute name in the probe
        /// package and in the generated indicators table is built from it through Wx.
        /// </summary>
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Число повторов группы строк эталона таблицы показателей
        /// </summary>
        private const int ProbeRepeats = 5;

        /// <summary>
        /// Число строк данных в эталоне таблицы показателей
        /// </summary>
        private const int ProbeDataRows = 25;

        /// <summary>
        /// Стиль ячейки HTML-таблицы средств измерений
        /// </summary>
        private const string CellStyle = "border:1px solid black;padding:3px;vertical-align:top;";

        /// <summary>
        /// Свойства абзаца, которые эталон может унаследовать от стиля
        /// </summary>
        private const ParagraphPropertiesMask StyleDerivableMask = ParagraphPropertiesMask.Alignment | ParagraphPropertiesMask.LeftIndent | ParagraphPropertiesMask.RightIndent
            | ParagraphPropertiesMask.SpacingBefore | ParagraphPropertiesMask.SpacingAfter | ParagraphPropertiesMask.LineSpacing | ParagraphPropertiesMask.FirstLineIndent
            | ParagraphPropertiesMask.SuppressHyphenation | ParagraphPropertiesMask.SuppressLineNumbers | ParagraphPropertiesMask.ContextualSpacing | ParagraphPropertiesMask.PageBreakBefore
            | ParagraphPropertiesMask.KeepWithNext | ParagraphPropertiesMask.KeepLinesTogether | ParagraphPropertiesMask.WidowOrphanControl | ParagraphPropertiesMask.OutlineLevel
            | ParagraphPropertiesMask.BackColor | ParagraphPropertiesMask.RightToLeft;

        /// <summary>
        /// Looser than IsMarkSlot: it matches alt text ending in an underscore, hyphen or
        /// whitespace followed by "mark" and any word characters, case-insensitively.
        /// ThrowIfMarkSlotsLeft uses it to catch slots that RemoveMarkSlots did not remove. For
        /// example "sign-mark" or "sign marks" match, while "remark" does not because no separator
        /// precedes "mark".
        /// </summary>
        private static readonly Regex LooksLikeMarkSlot = new("[_\\-\\s]mark\\w*\\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Строить таблицу показателей разметкой OOXML
        /// </summary>
        internal static bool IndicatorsTableViaMarkup = true;

        /// <summary>
        /// XNamespace form of W, so names are written as Wx + "tc".
        /// </summary>
        private static readonly XNamespace Wx = W;

        /// <summary>
        /// Порядок дочерних элементов tcPr по схеме OOXML
        /// </summary>
        private static readonly string[] CellPropsOrder = { "cnfStyle", "tcW", "gridSpan", "hMerge", "vMerge", "tcBorders", "shd", "noWrap", "tcMar", "textDirection", "tcFitText", "vAlign", "hideMark", "headers", "cellIns", "cellDel", "cellMerge", "tcPrChange" };

        /// <summary>
        /// Удаляет строки и ячейки таблиц, которые содержат тег #DELETE#
        /// </summary>
        /// <param name="document"></param>
        public static void DeleteMarkedCells(Document document)
        {
            // Search is case- and word-insensitive (SearchOptions.None); with no marks the method
            // returns before opening an update block.
            var marks = document.FindAll("#DELETE#", SearchOptions.None);
            if (marks.Length == 0)
                return;
            document.BeginUpdate();

            try
            {
                // Only tables that contain the start of some mark are processed, and the list is
                // materialized first so the loop does not walk the live table collection while
                // rows and cells are being removed.
                foreach (var t in document.Tables.Where(t => marks.Any(m => t.Range.Contains(m.Start))).ToList())
                {
                    try
                    {
                        t.BeginUpdate();
                        var rowsForDelete = new List<int>();
                        foreach (var row in t.Rows)//все ячейки должны быть помечены, чтобы удалилась вся строка
                        {
                            // A row qualifies only when every one of its cells contains the mark;
                            // a partly marked row is handled cell by cell in the later passes.
                            if (row.Cells.Select(cell => document.GetText(cell.Range)).All(text => text.Contains("#DELETE#")))
                                rowsForDelete.Add(row.Index);
                        }
                        var i = 0;
                        // Indices are sorted ascending and shifted by the number already deleted:
                        // with rows 2 and 5 marked, row 2 is deleted first, and the old row 5 is
                        // then found at index 4.
                        foreach (var rowForDeleteIndex in rowsForDelete.OrderBy(o => o))
                        {
                            t.Rows[rowForDeleteIndex - i++].Delete();//так как будут удалены строки, индекс строки для удаления должен уменьшаться каждый раз на единицу
                        }
                        // Second pass: every marked cell except the last of its row is deleted, so
                        // no row loses all of its cells.
                        foreach (var row in t.Rows)//помеченные ячейки удаляются, последняя ячейка строки должна остаться
                        {
                            foreach (var cell in row.Cells.ToList())//ячейки удаляются по копии списка: живой список при удалении сдвигается
                                if (document.GetText(cell.Range).Contains("#DELETE#") && cell != row.LastCell)
                                    cell.Delete();
                        }
                        // Third pass: a marked last cell cannot be deleted, so its text is cleared
                        // and it is merged with the nearest unmarked cell to its left, taking over
                        // that cell's width.
                        foreach (var row in t.Rows)//помеченная последняя ячейка очищается и объединяется с ближайшей непомеченной ячейкой слева
                        {
                            var rawCell = row.LastCell;
                            if (document.GetText(rawCell.Range).Contains("#DELETE#"))
                            {
                                // Clearing the range removes the mark text but keeps the cell
                                // itself in the row.
                                document.Delete(rawCell.Range);
                                var previousCell = row.LastCell.Previous;
                                // Any marked cells met while walking left are cleared too; the
                                // walk stops at the first unmarked cell, or at null when the row
                                // start is reached, in which case nothing is merged.
                                while (previousCell != null)
                                {
                                    var text = document.GetText(previousCell.Range);
                                    if (!text.Contains("#DELETE#"))
                                        break;
                                    document.Delete(previousCell.Range);
                                    previousCell = previousCell.Previous;
                                }
                                if (previousCell != null)
                                    t.MergeCells(previousCell, rawCell);
                            }
                        }

                    }
                    catch (InvalidOperationException exc)
                    {
                        // Table edit failures surface as InvalidOperationException; each one is
                        // logged and rethrown with a message asking the user to check the photo
                        // materials, since marked cells come from photo-parameter pictures.
                        Program.Log.Error(exc);
                        throw new Exception("Проверьте фотоматериалы", exc);
                    }
                    finally
                    {
                        // EndUpdate on the table can throw the same way, so it gets the same
                        // logging and message; a throw here replaces any exception from the try
                        // block.
                        try
                        {
                            t.EndUpdate();
                        }
                        catch (InvalidOperationException exc)
                        {
                            Program.Log.Error(exc);
                            throw new Exception("Проверьте фотоматериалы", exc);
                        }
                    }
                }
            }
            finally
            {
                // The outer document update block is always closed, even when a table edit throws.
                document.EndUpdate();
            }
        }

        /// <summary>
        /// Заполняет указанный файл данными объекта
        /// </summary>
        /// <param name="payload">Отчет</param>
        /// <param name="filex">Файл шаблона</param>
        /// <param name="parameters">Параметры объекта для заполнения</param>
        /// <param name="suffixTitle">Дополнительная часть имени файла</param>
        /// <param name="countPages">Правильное количество страниц в файле (долго генерируется)</param>
        /// <returns>Информация о результирующем файле и данные отчета</returns>
        /// <exception cref="Exception"></exception>
        public static async Task<ReportResultModel> FillFileTemplateAsync<T>(this T payload, FileModel filex, ParametersResultModel parameters, string? suffixTitle = null, bool countPages = true) where T : BaseModel
        {
            // The MIME type of the passed model is checked before the body is loaded; only .docx
            // and .doc templates are accepted.
            if (filex.MimeType is not ("application/vnd.openxmlformats-officedocument.wordprocessingml.document" or "application/msword"))
                throw new Exception("Файл шаблона документа должен быть в формате MS Word");

            var filesCrud = new FilesCrudService();
            // The model is fetched again by Id with its body, because the caller's model may have
            // no data attached.
            FileModel file = await filesCrud.GetWithBodyAsync(filex.Id);
            if (!file.Data.Any())
                throw new Exception($"Файл пуст {file.Filename} #{file.Id}");

            // The format comes from the reloaded file's MIME type: the wordprocessingml type opens
            // as OpenXml and anything else as Doc.
            var format = file.MimeType is "application/vnd.openxmlformats-officedocument.wordprocessingml.document" ? DocumentFormat.OpenXml : DocumentFormat.Doc;
            using RichEditDocumentServer wordProcessor = new();
            var document = wordProcessor.Document;
            if (!await wordProcessor.LoadDocumentAsync(file.Data, format))
                throw new Exception($"Не удалось открыть файл {file.Filename} #{file.Id} для заполнения");
            //теги шаблона и все способы их записи
            var tags = new Dictionary<string, HashSet<string>>();
            // Lazy and Singleline, so each {{...}} pair is matched separately even when a tag's
            // text spans a line break.
            var regex = new Regex($"{{{{(.*?)}}}}", RegexOptions.Singleline);
            var matches = regex.Matches(document.Text);
            foreach (Match match in matches)
            {
                //тег может быть записан несколькими способами, нужно найти все способы записи
                var key = match.Value.Replace("{", "", StringComparison.OrdinalIgnoreCase).Replace("}", "", StringComparison.OrdinalIgnoreCase).Trim();
                if (!tags.ContainsKey(key))
                    tags.Add(key, [match.Value]);
                else if (!tags[key].Contains(match.Value))
                    tags[key].Add(match.Value);
            }
            var tagsInDocument = tags.Keys.ToHashSet();
            //теги шаблона, для которых нет заполненных параметров
            var unknownEmpty = tagsInDocument.Select(CheckboxBaseTag).Distinct().Where(w => parameters.Parameters.All(a => a.Tag != w)).ToList();
            //незаполненные отметки анкеты ошибкой не считаются
            var unfilledChecklist = UnfilledChecklistTags(unknownEmpty, parameters.EmptyParameters);
            // A tag that has an empty, non-checklist parameter is reported as unfilled, and the
            // whole fill fails before any text is changed.
            var empty = parameters.EmptyParameters.Where(w => unknownEmpty.Contains(w.Tag) && !unfilledChecklist.Contains(w.Tag)).ToList();
            if (empty.Any())
                throw new Exception($"Незаполненные теги в файле шаблона {file.Filename} #{file.Id}: {string.Join(", ", empty.Select(s => s.Tag))}");
            // A tag with neither a filled nor an empty parameter is reported as unknown.
            var undefined = unknownEmpty.Where(w => parameters.EmptyParameters.All(a => a.Tag != w)).ToList();
            if (undefined.Any())
                throw new Exception($"Неизвестные теги в файле шаблона {file.Filename} #{file.Id}: {string.Join(", ", undefined)}");
            var placements = new HeaderFooterType[] { HeaderFooterType.First, HeaderFooterType.Odd, HeaderFooterType.Primary, HeaderFooterType.Even };//везде, где могут быть теги вне основного документа
            foreach (string tag in tagsInDocument)
            {
                // Lookup again uses the base tag; a null parameter gets through only for a
                // tolerated checklist tag, and its value is then treated as null.
                string baseTag = CheckboxBaseTag(tag);
                var parameter = parameters.Parameters.FirstOrDefault(f => f.Tag == baseTag);
                if (parameter == null && !unfilledChecklist.Contains(baseTag))
                    throw new Exception($"Неизвестный тег в файле шаблона {file.Filename} #{file.Id}: {baseTag}");
                //изображения и факсимиле подставляются отдельно
                if (parameter?.SourceType is SourceType.Image or SourceType.Facsimile)
                    continue;
                string stringValue = TagText(tag, parameter?.Value);
                // TryParseCheckbox sets alt even when it returns false, so any tag with "=" or
                // with "|" text counts here. Such tags are replaced by plain search instead of
                // whole-word search.
                bool applicabilityTag = TryParseCheckbox(tag, out _, out _, out var alt) || alt != null;
                //теги могут быть записаны несколькими способами, нужно применить каждый способ
                foreach (string word in tags[tag])
                {
                    // The same spelling is replaced in the main body and then in every existing
                    // header and footer of every section, including text boxes placed inside them.
                    ReplaceTag(document, word, stringValue, applicabilityTag);
                    //на каждой странице шаблона, во все доступные варианты колонтитулов
                    foreach (var section in document.Sections)
                    {
                        foreach (var placement in placements)
                        {
                            if (section.HasHeader(placement))
                            {
                                // Each BeginUpdateHeader is paired with EndUpdateHeader in
                                // finally, so a throw during replacement still releases the
                                // header.
                                var subDocument = section.BeginUpdateHeader(placement);
                                try
                                {
                                    ReplaceTag(subDocument, word, stringValue, applicabilityTag);
                                    if (subDocument.Shapes != null)
                                    {
                                        foreach (Shape shape in subDocument.Shapes)
                                        {
                                            if (shape?.ShapeFormat != null && (shape.ShapeFormat.HasText))
                                            {
                                                if (shape.ShapeFormat.TextBox?.Document != null)
                                                    ReplaceTag(shape.ShapeFormat.TextBox.Document, word, stringValue, applicabilityTag);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    section.EndUpdateHeader(subDocument);
                                }
                            }
                            if (section.HasFooter(placement))
                            {
                                // Footers are handled the same way as headers, with their own
                                // Begin/End pairing.
                                var subDocument = section.BeginUpdateFooter(placement);
                                try
                                {
                                    ReplaceTag(subDocument, word, stringValue, applicabilityTag);
                                    if (subDocument.Shapes != null)
                                    {
                                        foreach (Shape shape in subDocument.Shapes)
                                        {
                                            if (shape?.ShapeFormat != null && (shape.ShapeFormat.HasText))
                                            {
                                                if (shape.ShapeFormat.TextBox?.Document != null)
                                                    ReplaceTag(shape.ShapeFormat.TextBox.Document, word, stringValue, applicabilityTag);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    section.EndUpdateFooter(subDocument);
                                }
                            }
                        }
                    }
                }
            }
            // Table placeholders are expanded after tag replacement, so tags inside the table
            // models are not replaced. The indicators table gets the template's base tags, because
            // the primary layout drops rows whose data already sit in the template.
            InsertGaugesTable(document, parameters.GaugesTable);
            InsertIndicatorsTable(document, parameters.IndicatorsTable, tagsInDocument.Select(CheckboxBaseTag).ToHashSet());
            // This update block stays open through the picture, deletion, facsimile and mark-slot
            // steps and is closed just before fields are updated.
            document.BeginUpdate();
            //картинки шаблона, замещающий текст которых совпадает с тегом параметра-изображения, заменяются файлом параметра
            var imagesParameters = parameters.Parameters.Where(w => w.SourceType == SourceType.Image).ToList();
            foreach (var image in document.Images)
            {
                // The alt text is read by property name and serves as the tag of the picture;
                // pictures without one are skipped.
                var altText = image.GetValue("AltText") as string;
                if (string.IsNullOrWhiteSpace(altText))
                    continue;
                // Only an int Value is taken as a file id; an image parameter with any other value
                // leaves its picture for the next loop to remove.
                if (imagesParameters.FirstOrDefault(f => f.Tag == altText)?.Value is int imageFileId)
                {
                    var imageFile = await filesCrud.GetWithBodyAsync(imageFileId) ?? throw new Exception($"Файл #{imageFileId} не найден");
                    if (image.GetValue("Picture") is not OfficeImage _)
                        throw new Exception("Не удалось определить исходное изображение");
                    // Size and position are captured before deletion, because the new picture is
                    // inserted at the same position and fitted into the old size.
                    var size = image.Size;//новое изображение вписывается в размер шаблонной картинки с сохранением пропорций
                    var position = image.Range.Start;
                    document.Delete(image.Range);
                    using var ms = new MemoryStream(imageFile.Data);
                    var imageSource = DocumentImageSource.FromStream(ms) ?? throw new Exception("Не удалось загрузить файл изображения " + imageFile.Filename + ", проверьте расширение и содержимое файла.");
                    var documentImage = document.Images.Insert(position, imageSource);
                    // FitIntoFrame keeps the new picture's aspect ratio inside the template
                    // picture's box.
                    documentImage.Size = FitIntoFrame(size, documentImage.OriginalSize);
                }
            }
            //оставшиеся шаблонные картинки параметров-изображений заменяются на #DELETE# и удаляются вместе с ячейками
            foreach (var image in document.Images)
            {
                var altText = image.GetValue("AltText") as string;
                if (string.IsNullOrWhiteSpace(altText))
                    continue;
                if (imagesParameters.FirstOrDefault(f => f.Tag == altText) != null)
                {
                    document.InsertText(image.Range.Start, "#DELETE#");
                    document.Delete(image.Range);
                }
            }
            DeleteMarkedCells(document);
            // Facsimile parameters are keyed by tag; when several share a tag, the first one wins.
            var facsimileParameters = parameters.Parameters.Where(w => w.SourceType == SourceType.Facsimile && !string.IsNullOrWhiteSpace(w.Tag)).GroupBy(g => g.Tag!).ToDictionary(g => g.Key, g => g.First());
            //при наличии отметок ЭП они ставятся на места факсимиле
            var placedSignatureMarks = new List<SignatureMarkModel>();
            // A non-null SignatureMarks collection takes precedence: facsimiles are then not
            // placed at all, even if no mark matches any placeholder.
            if (parameters.SignatureMarks != null)
            {
                var marksImages = new Dictionary<string, byte[]?>();
                // Slot pictures (tag ending "_mark") are not looked up here; ApplySignatureMarks
                // uses them as destinations. A matched mark without an image stops the fill with
                // the mark's Problem text.
                foreach (var tag in FacsimilePlaceholders(document).Where(p => !IsMarkSlot(p.Tag)))
                    if (parameters.SignatureMarks.TryGetValue(tag.Tag, out var mark))
                    {
                        marksImages[tag.Tag] = mark.Png ?? throw new Exception($"Отметка ЭП «{tag.Tag}»: {mark.Problem}");
                        placedSignatureMarks.Add(mark);
                    }
                ApplySignatureMarks(document, marksImages);
            }
            else if (facsimileParameters.Count > 0)
            {
                var facsimiles = new Dictionary<string, byte[]?>();
                // Each distinct placeholder tag with a facsimile parameter is resolved; an int
                // value loads the file's bytes, and any other value yields null so that
                // ApplyFacsimiles removes the placeholder.
                foreach (var tag in FacsimilePlaceholders(document).Select(s => s.Tag).Distinct())
                    if (facsimileParameters.TryGetValue(tag, out var param))
                    {
                        byte[]? imageBytes = null;
                        if (param.Value is int imageFileId)
                            imageBytes = (await filesCrud.GetWithBodyAsync(imageFileId) ?? throw new Exception($"Файл факсимиле #{imageFileId} не найден")).Data;
                        facsimiles[tag] = imageBytes;
                    }
                ApplyFacsimiles(document, facsimiles);
            }
            //неиспользованные места отметок удаляются, нераспознанные — ошибка макета
            RemoveMarkSlots(document);
            // Anything still shaped like a mark slot after removal, such as a misspelled suffix or
            // a slot in a header, fails the fill with the file name in the message.
            ThrowIfMarkSlotsLeft(document, $"{file.Filename} #{file.Id}");
            document.EndUpdate();
            //вычисление номеров страниц дорогое
            if (countPages)
                UpdateFieldsAfterEdits(wordProcessor);
            else
                UpdateFields(wordProcessor);
            string filename = Exts.GetTempFilename("docx");
            // The result is always saved as OpenXml, even when the template was a .doc file.
            wordProcessor.SaveDocument(filename, DocumentFormat.OpenXml);
            // PagesCount is 0 when counting was skipped. The title is the template name, a space,
            // the suffix and ".docx": "Protocol.doc" with suffix "5" becomes "Protocol 5.docx".
            return new()
            {
                PagesCount = countPages ? wordProcessor.DocumentLayout.GetPageCount() : 0,
                FileType = file.Type,
                Filename = filename,
                MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                Title = Path.GetFileNameWithoutExtension(file.Filename) + " " + suffixTitle + ".docx",
                SourceId = payload.Id,
                PlacedSignatureMarks = placedSignatureMarks,
            };
        }

        /// <summary>
        /// Разбор тега в макете вида «тег=значение|альтернативный текст», где значение после знака «=» — ожидаемое значение параметра
        /// </summary>
        public static bool TryParseCheckbox(string tag, out string baseTag, out string? expected, out string? alt)
        {
            //после вертикальной черты может стоять альтернативный текст
            var pipe = tag.IndexOf('|');
            // The text after the first "|" is split off before "=" is searched, so an "=" inside
            // the alternative text is never read as the expected value.
            alt = pipe < 0 ? null : tag[(pipe + 1)..].Trim();
            if (pipe >= 0)
                tag = tag[..pipe];
            // "Result = Да | passed" gives baseTag "Result", expected "Да", alt "passed" and
            // returns true; "Date|—" gives baseTag "Date", expected null, alt "—" and returns
            // false.
            var i = tag.IndexOf('=');
            if (i < 0)
            {
                baseTag = tag.Trim();
                expected = null;
                return false;
            }
            baseTag = tag[..i].Trim();
            expected = tag[(i + 1)..].Trim();
            return true;
        }

        /// <summary>
        /// Разбор тега без альтернативного текста
        /// </summary>
        public static bool TryParseCheckbox(string tag, out string baseTag, out string? expected)
            => TryParseCheckbox(tag, out baseTag, out expected, out _);

        /// <summary>
        /// Базовый тег чекбокса
        /// </summary>
        private static string CheckboxBaseTag(string tag)
        { TryParseCheckbox(tag, out var baseTag, out _); return baseTag; }

        /// <summary>
        /// Признак, что значение пустое или равно «Не применяется»
        /// </summary>
        public static bool IsNotApplicable(object? value)
        {
            //неразрывный пробел приводится к обычному
            var text = Convert.ToString(value)?.Replace('\u00A0', ' ').Trim();
            // Convert.ToString(null) yields an empty string, so a null value also counts as not
            // applicable; the comparison ignores case after non-breaking spaces are normalized.
            return string.IsNullOrEmpty(text) || string.Equals(text, "Не применяется", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Текст тега в документе: для чекбокса — символ отметки или, при альтернативном тексте, этот текст для отмеченного значения; иначе значение параметра
        /// </summary>
        public static string TagText(string tag, object? value)
        {
            // Only an "=" tag reaches this branch, and expected is non-null there because
            // TryParseCheckbox returned true.
            if (TryParseCheckbox(tag, out _, out var expected, out var alt))
            {
                bool marked = IsCheckboxChecked(value, expected!);
                // Without alternative text the tag becomes the checked or unchecked symbol; with
                // it, a checked tag shows the text and an unchecked tag is replaced by an empty
                // string.
                return alt == null ? (marked ? CheckboxChecked : CheckboxUnchecked) : (marked ? alt : "");
            }
            //альтернативный текст без ожидаемого значения заменяет неприменимое значение
            var text = alt == null || !IsNotApplicable(value) ? Convert.ToString(value) ?? "" : alt;
            return text;
        }

        /// <summary>
        /// Значение для ячейки Excel: простые типы как есть, прочие — строкой
        /// </summary>
        public static object? CellValueOf(this object? value)
            => value == null || value is string or bool or DateTime or byte or short or int or long or float or double or decimal
                ? value
                : Convert.ToString(value);

        /// <summary>
        /// Теги без значения, которые относятся к незаполненным отметкам анкеты
        /// </summary>
        public static HashSet<string> UnfilledChecklistTags(IEnumerable<string> tagsWithoutValue, IEnumerable<ParameterModel> emptyParameters)
        {
            // Checklist membership is decided by the Source property of the empty parameters; the
            // result contains only those of the given tags that appear among them.
            var checklistTags = emptyParameters
                .Where(p => p.Source == SourceType.Checklist)
                .Select(p => p.Tag)
                .ToHashSet();
            return tagsWithoutValue.Where(checklistTags.Contains).ToHashSet();
        }

        /// <summary>
        /// Совпадает ли заполненное значение с ожидаемым словом (тег вида Tag=Да): значением параметра может быть перечисление, булево значение, строка или число
        /// </summary>
        public static bool IsCheckboxChecked(object? value, string expected)
        {
            // A null value or a blank expected word never counts as checked.
            if (value == null || string.IsNullOrWhiteSpace(expected))
                return false;
            // The "*" expectation means "has any applicable value": any value other than empty or
            // "Не применяется" marks the box.
            if (expected == CheckboxApplicable)
                return !IsNotApplicable(value);
            // Every candidate name is compared with the expected word after non-breaking spaces
            // are normalized and both sides trimmed, ignoring case.
            return CheckboxNames(value).Any(n => n != null && string.Equals(n.Replace('\u00A0', ' ').Trim(), expected.Replace('\u00A0', ' ').Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Имена, которыми может быть записано значение
        /// </summary>
        private static IEnumerable<string?> CheckboxNames(object value)
        {
            // Gives several spellings per value so a template may write the expected word in
            // either language or as a display name.
            switch (value)
            {
                case Enum e:
                    // An enum matches by its member name or by the Name of its DisplayAttribute or
                    // MobileDisplayAttribute; an absent attribute gives a null entry, which the
                    // caller skips.
                    return [e.ToString(), e.GetAttribute<DisplayAttribute>()?.Name, e.GetAttribute<MobileDisplayAttribute>()?.Name];
                case bool b:
                    // Booleans and strings "true"/"false" (in either language, any case) map to
                    // the same triples, so "Result=Да" matches both true and "True".
                    return b ? ["Да", "истина", "true"] : ["Нет", "ложь", "false"];
                case string s when s.Trim().ToLowerInvariant() is "истина" or "true":
                    return ["Да", "истина", "true"];
                case string s when s.Trim().ToLowerInvariant() is "ложь" or "false":
                    return ["Нет", "ложь", "false"];
                default:
                    return [Convert.ToString(value)];
            }
        }

        /// <summary>
        /// Заменяет тег word на строку value в переданном документе
        /// </summary>
        public static void ReplaceTag(SubDocument document, string word, string value, bool checkbox)
        {
            // Plain tags are replaced everywhere with whole-word search; checkbox and
            // alternative-text tags use plain search and are handled one occurrence at a time.
            if (!checkbox)
                document.ReplaceAll(word, value, SearchOptions.WholeWord);
            else
            {
                //замена с конца, чтобы не пересчитывать позиции
                foreach (var docValue in Enumerable.Reverse(document.FindAll(word, SearchOptions.None)))
                {
                    // Occurrences are replaced from the last one back, so earlier positions stay
                    // valid. The start is saved before replacement because the range is rebuilt
                    // from it and the new text's length.
                    var start = docValue.Start.ToInt();
                    document.Replace(docValue, value);
                    //символам чекбокса нужен шрифт, в котором они есть
                    if (value == CheckboxChecked || value == CheckboxUnchecked)
                    {
                        // Every script slot of the font is set, so the symbols render whichever
                        // font slot the document uses for them.
                        var p = document.BeginUpdateCharacters(document.CreateRange(start, value.Length));
                        p.FontName = CheckboxFont;
                        p.FontNameAscii = CheckboxFont;
                        p.FontNameHighAnsi = CheckboxFont;
                        p.FontNameEastAsia = CheckboxFont;
                        p.FontNameComplexScript = CheckboxFont;
                        document.EndUpdateCharacters(p);
                    }
                }
            }
        }

        /// <summary>
        /// Вычисляет новый размер вставляемого изображения с сохранением его пропорций
        /// </summary>
        /// <param name="frame">Требуемый размер (фрейм)</param>
        /// <param name="original">Исходный размер вставляемого изображения</param>
        public static SizeF FitIntoFrame(SizeF frame, SizeF original)
        {
            // The fit fills the frame on one side: frame 100×50 and source 400×100 (aspect 4)
            // gives 100/4 = 25 ≤ 50, so 100×25; source 100×400 (aspect 0.25) gives 400 > 50, so
            // 12.5×50.
            var aspect = original.Width / original.Height;
            return (frame.Width / aspect) <= frame.Height
                ? new(frame.Width, frame.Width / aspect)
                : new(frame.Height * aspect, frame.Height);
        }

        /// <summary>
        /// Изображения-плейсхолдеры в макете: картинки с непустым замещающим текстом (AltText), который считается тегом
        /// </summary>
        public static List<(Shape Shape, string Tag)> FacsimilePlaceholders(Document document)
            => document.Shapes
                .Where(s => s.Type == ShapeType.Picture && !string.IsNullOrWhiteSpace(s.AltText))
                .Select(s => (s, s.AltText.Trim()))
                .ToList();

        /// <summary>
        /// Подстановка факсимиле в места изображений-плейсхолдеров: изображение вписывается в габариты плейсхолдера,
        /// а если изображения нет — плейсхолдер удаляется
        /// </summary>
        /// <param name="facsimiles">Тег плейсхолдера и байты изображения (null — изображения нет)</param>
        public static void ApplyFacsimiles(Document document, IReadOnlyDictionary<string, byte[]?> facsimiles)
        {
            // FacsimilePlaceholders returns a list, so removing shapes inside the loop does not
            // disturb the iteration.
            foreach (var placeholder in FacsimilePlaceholders(document))
            {
                // Placeholders whose tag has no entry are left in the document untouched.
                if (!facsimiles.TryGetValue(placeholder.Tag, out var data))
                    continue;
                if (data == null)
                    document.Shapes.Remove(placeholder.Shape);
                else
                {
                    // The placeholder's box is read before the picture is swapped and is used as
                    // the frame for scaling and centering.
                    var size = placeholder.Shape.Size;//вписывается в габарит плейсхолдера с сохранением пропорций
                    using (var stream = new MemoryStream(data))
                        placeholder.Shape.PictureFormat.SetPicture(DocumentImageSource.FromStream(stream)
                            ?? throw new Exception($"Не удалось загрузить факсимиле для «{placeholder.Tag}», проверьте, что файл — картинка png или jpeg."));
                    var original = placeholder.Shape.OriginalSize;
                    // The smaller ratio wins and the picture may also be enlarged: frame 200×100
                    // with a 400×400 picture gives factor min(0.5, 0.25) = 0.25, so 100×100.
                    var factor = Math.Min(size.Width / original.Width, size.Height / original.Height);
                    var newSize = new SizeF(original.Width * factor, original.Height * factor);
                    placeholder.Shape.Size = newSize;
                    //плавающее изображение центрируется в прежнем габарите
                    if (placeholder.Shape.TextWrapping != TextWrappingType.InLineWithText)
                        placeholder.Shape.Offset = new(placeholder.Shape.Offset.X + (size.Width - newSize.Width) / 2f,
                            placeholder.Shape.Offset.Y + (size.Height - newSize.Height) / 2f);
                    placeholder.Shape.AltText = ""; //чтобы не распознавался повторно как плейсхолдер
                }
            }
        }

        /// <summary>
        /// Вставка изображений отметок ЭП в плейсхолдеры макета. Если для тега есть место отметки «тег_mark»,
        /// изображение ставится туда, а исходный плейсхолдер удаляется. Отметка имеет размер 6,0 × 2,4 см,
        /// уменьшаемый под габарит места; неиспользованные места отметок удаляются.
        /// </summary>
        public static void ApplySignatureMarks(Document document, IReadOnlyDictionary<string, byte[]?> marks)
        {
            // The mark's size is converted into document units; in DocumentUnit.Document this is
            // 300 units per inch, so 6 cm becomes about 708.7 units.
            var compactSize = new SizeF(FromCm(document, 6.0f), FromCm(document, 2.4f));
            var placeholders = FacsimilePlaceholders(document);
            // Slot pictures are grouped by their tag without the suffix, so "l_expert_sign_mark"
            // is a slot for "l_expert_sign". Each group is a queue in document order, so repeated
            // placeholders of one tag fill successive slots.
            var slots = placeholders
                .Where(p => IsMarkSlot(p.Tag))
                .GroupBy(p => p.Tag[..(p.Tag.Length - MarkSlotSuffix.Length)])
                .ToDictionary(g => g.Key, g => new Queue<Shape>(g.Select(p => p.Shape)));
            foreach (var placeholder in placeholders.Where(p => !IsMarkSlot(p.Tag)))
            {
                // Placeholders without an entry in marks stay as they are.
                if (!marks.TryGetValue(placeholder.Tag, out var data))
                    continue;
                var target = placeholder.Shape;
                bool inSlot = false;
                // When a slot is free, the mark goes into the slot and the placeholder picture is
                // removed; otherwise it replaces the placeholder in place.
                if (slots.TryGetValue(placeholder.Tag, out var queue) && queue.Count > 0)
                {
                    target = queue.Dequeue();
                    document.Shapes.Remove(placeholder.Shape);
                    inSlot = true;
                }
                var frame = target.Size;
                using (var stream = new MemoryStream(data!))
                    target.PictureFormat.SetPicture(DocumentImageSource.FromStream(stream));
                bool floating = target.TextWrapping != TextWrappingType.InLineWithText;
                // A floating placeholder outside a slot keeps the full mark size, factor 1. Inline
                // placeholders and slots shrink the mark to fit but never enlarge it: a 3×2.4 cm
                // frame gives min(1, min(0.5, 1)) = 0.5, so 3×1.2 cm.
                var factor = floating && !inSlot ? 1f : Math.Min(1f, Math.Min(frame.Width / compactSize.Width, frame.Height / compactSize.Height));
                var newSize = new SizeF(compactSize.Width * factor, compactSize.Height * factor);
                target.Size = newSize;
                // The mark is centered on the old frame. When it is larger than the frame the
                // offset moves left or up: a floating 4×2 cm placeholder gets a 6×2.4 cm mark and
                // shifts by −1 cm and −0.2 cm.
                if (floating)
                    target.Offset = new(target.Offset.X + (frame.Width - newSize.Width) / 2f,
                        target.Offset.Y + (frame.Height - newSize.Height) / 2f);
                // Clearing the alt text takes the picture out of later placeholder scans. A filled
                // slot thus loses its "_mark" text and survives RemoveMarkSlots, which only
                // removes unfilled slots.
                target.AltText = "";
            }
            RemoveMarkSlots(document);
        }

        /// <summary>
        /// Является ли тег местом отметки ЭП (оканчивается на <see cref="MarkSlotSuffix"/>)
        /// </summary>
        public static bool IsMarkSlot(this string? tag)
            => tag is not null && tag.EndsWith(MarkSlotSuffix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Ошибка, если в документе (включая колонтитулы) остались картинки, похожие на места отметок ЭП
        /// </summary>
        public static void ThrowIfMarkSlotsLeft(Document document, string filename)
        {
            var left = new List<string>();
            // Only pictures whose alt text matches LooksLikeMarkSlot are collected; a null shape
            // collection is skipped.
            void Check(IEnumerable<Shape>? shapes)
            {
                if (shapes == null)
                    return;
                left.AddRange(shapes.Where(s => s != null && s.Type == ShapeType.Picture && !string.IsNullOrWhiteSpace(s.AltText) && LooksLikeMarkSlot.IsMatch(s.AltText)).Select(s => s.AltText.Trim()));
            }
            // The main body and every header and footer type of every section are checked, so a
            // slot placed in a header, which RemoveMarkSlots never touches, is reported.
            Check(document.Shapes);
            foreach (var section in document.Sections)
                foreach (HeaderFooterType type in Enum.GetValues(typeof(HeaderFooterType)))
                {
                    if (section.HasHeader(type))
                    {
                        var sub = section.BeginUpdateHeader(type);
                        Check(sub.Shapes);
                        section.EndUpdateHeader(sub);
                    }
                    if (section.HasFooter(type))
                    {
                        var sub = section.BeginUpdateFooter(type);
                        Check(sub.Shapes);
                        section.EndUpdateFooter(sub);
                    }
                }
            // The message lists each distinct leftover alt text once and tells the layout author
            // the expected "tag_mark" form and where the slot must sit.
            if (left.Count > 0)
                throw new Exception($"Место отметки ЭП не распознано в макете {filename}: «{string.Join("», «", left.Distinct())}». " +
                    $"Замещающий текст места — «тег{MarkSlotSuffix}» (например, l_expert_sign_mark), место — в основном тексте, не в колонтитуле и не в надписи.");
        }

        /// <summary>
        /// Удаление мест отметок ЭП, которые не были использованы
        /// </summary>
        public static void RemoveMarkSlots(Document document)
        {
            // Only shapes of the main document are removed; the list is materialized before
            // removal.
            foreach (var placeholder in FacsimilePlaceholders(document).Where(p => IsMarkSlot(p.Tag)).ToList())
                document.Shapes.Remove(placeholder.Shape);
        }

        /// <summary>
        /// Переводит сантиметры в единицы измерения документа
        /// </summary>
        /// <param name="cm">Значение в сантиметрах</param>
        private static float FromCm(Document document, float cm)
            => document.Unit switch
            {
                DocumentUnit.Centimeter => cm,
                DocumentUnit.Millimeter => cm * 10,
                DocumentUnit.Inch => cm / 2.54f,
                DocumentUnit.Point => cm / 2.54f * 72,
                DocumentUnit.Document => cm / 2.54f * 300,
                _ => throw new NotSupportedException($"Единица документа {document.Unit} не поддерживается"),
            };

        /// <summary>
        /// Обновляет поля документа после расчета разметки страниц (в том числе NUMPAGES)
        /// </summary>
        /// <param name="wordProcessor">Документ, в котором обновляются поля</param>
        public static void UpdateFieldsAfterEdits(RichEditDocumentServer wordProcessor)
        {
            // The page count itself is discarded. The call only forces layout to be built, so that
            // page-number fields such as NUMPAGES have values when updated.
            wordProcessor.DocumentLayout.GetPageCount();
            UpdateFields(wordProcessor);
        }

        /// <summary>
        /// Обновление полей - даже если они внутри колонтитулов
        /// </summary>
        private static void UpdateFields(RichEditDocumentServer wordProcessor)
        {
            var document = wordProcessor.Document;
            // Fields are updated in the main body first and then in each existing header and
            // footer of every section, over every HeaderFooterType value.
            document.Fields.Update();
            foreach (var section in document.Sections)
                foreach (HeaderFooterType type in Enum.GetValues(typeof(HeaderFooterType)))
                {
                    if (section.HasHeader(type))
                    {
                        var subDocument = section.BeginUpdateHeader(type);
                        subDocument.Fields.Update();
                        section.EndUpdateHeader(subDocument);
                    }

                    if (section.HasFooter(type))
                    {
                        var subDocument = section.BeginUpdateFooter(type);
                        subDocument.Fields.Update();
                        section.EndUpdateFooter(subDocument);
                    }
                }
        }

        /// <summary>
        /// Вставка таблицы средств измерений на место тегов ##gauges_table## и ##primary_gauges_table##; теги удаляются в любом случае
        /// </summary>
        public static void InsertGaugesTable(Document document, GaugesTableModel? table)
        {
            // The regular and the primary placeholder are processed in turn, each with its own
            // HTML builder.
            foreach (var (placeholder, primary) in new[] { (GaugesTablePlaceholder, false), (PrimaryGaugesTablePlaceholder, true) })
            {
                if (document.FindAll(placeholder, SearchOptions.None).Length == 0)
                    continue;
                document.BeginUpdate();
                try
                {
                    // A table is built only when at least one group has rows; otherwise the
                    // placeholders are just deleted.
                    if (table?.Groups is { Count: > 0 } && table.Groups.Any(g => g.Rows.Count > 0))
                    {
                        // The HTML is loaded into a temporary server and its content is inserted
                        // at the first occurrence of the placeholder; later occurrences get no
                        // table.
                        var html = primary ? BuildPrimaryGaugesTableHtml(table) : BuildGaugesTableHtml(table);
                        using var temp = new RichEditDocumentServer();
                        temp.LoadDocument(Encoding.UTF8.GetBytes(html), DevExpress.XtraRichEdit.DocumentFormat.Html);
                        var pos = document.FindAll(placeholder, SearchOptions.None)[0].Start;
                        document.InsertDocumentContent(pos, temp.Document.Range);
                    }
                    // Every occurrence of the placeholder text is removed, also when no table was
                    // inserted.
                    foreach (var range in document.FindAll(placeholder, SearchOptions.None))
                        document.Delete(range);
                }
                finally
                {
                    document.EndUpdate();
                }
            }
        }

        /// <summary>
        /// HTML таблицы средств измерений первичного экземпляра: «№ п/п / Наименование / Заводской или инвентарный номер»,
        /// строки нумеруются по всем группам
        /// </summary>
        private static string BuildPrimaryGaugesTableHtml(GaugesTableModel table)
        {
            var sb = new StringBuilder();
            sb.Append("<table style=\"border-collapse:collapse;width:100%;font-family:'Times New Roman';font-size:10pt;\">");
            sb.Append("<tr>");
            // Column widths are percentages of the full table width: 8 + 67 + 25 = 100.
            foreach (var (text, width) in new (string Text, int Width)[] { ("№ п/п", 8), ("Наименование", 67), ("Заводской или инвентарный номер", 25) })
                sb.Append($"<td style=\"{CellStyle}width:{width}%;text-align:center;font-weight:bold;\">{Esc(text)}</td>");
            sb.Append("</tr>");
            int num = 0;
            // Empty groups are skipped and numbering runs across groups: groups with 2 and 3 rows
            // are numbered 1 to 5.
            foreach (var row in table.Groups.Where(g => g.Rows.Count > 0).SelectMany(g => g.Rows))
                sb.Append("<tr>")
                    .Append($"<td style=\"{CellStyle}text-align:center;\">{++num}</td>")
                    .Append($"<td style=\"{CellStyle}\">{Esc(row.Name)}</td>")
                    .Append($"<td style=\"{CellStyle}\">{Esc(row.FactoryInvNo)}</td>")
                    .Append("</tr>");
            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// HTML таблицы по шаблону протокола: группа, затем её строки в формате группы
        /// </summary>
        private static string BuildGaugesTableHtml(GaugesTableModel table)
        {
            var sb = new StringBuilder();
            sb.Append("<table style=\"border-collapse:collapse;width:100%;font-family:'Times New Roman';font-size:10pt;\">");
            int num = 0;
            // Each group starts with a title row spanning all 6 columns, followed by a header row
            // and data rows whose colspans also add up to 6.
            foreach (var group in table.Groups.Where(g => g.Rows.Count > 0))
            {
                sb.Append($"<tr><td colspan=\"6\" style=\"{CellStyle}text-align:center;font-weight:bold;\">{Esc(group.Title)}</td></tr>");
                switch (group.Category)
                {
                    // Category 1 uses spans 1,1,2,1,1 with the range spanning two columns;
                    // category 2 uses 1,1,3,1 with the purpose spanning three; any other category
                    // uses six single columns.
                    case 1:
                        sb.Append("<tr>")
                            .Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 2)).Append(Head("", 1)).Append(Head("", 1))
                            .Append("</tr>");
                        foreach (var row in group.Rows)
                        {
                            // The row number continues across groups instead of restarting per
                            // group.
                            num++;
                            sb.Append("<tr>")
                                .Append(Number(num.ToString(), 1))
                                .Append(Body(row.Name, 1))
                                .Append(Body(row.Range, 2))
                                .Append(Body(row.CheckInfo, 1))
                                .Append(Body(row.FactoryInvNo, 1))
                                .Append("</tr>");
                        }
                        break;
                    case 2:
                        sb.Append("<tr>")
                            .Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 3)).Append(Head("", 1))
                            .Append("</tr>");
                        foreach (var row in group.Rows)
                        {
                            num++;
                            sb.Append("<tr>")
                                .Append(Number(num.ToString(), 1))
                                .Append(Body(row.Name, 1))
                                .Append(Body(row.Purpose, 3))
                                .Append(Body(row.FactoryInvNo, 1))
                                .Append("</tr>");
                        }
                        break;
                    default:
                        sb.Append("<tr>")
                            .Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 1)).Append(Head("", 1))
                            .Append("</tr>");
                        foreach (var row in group.Rows)
                        {
                            num++;
                            sb.Append("<tr>")
                                .Append(Number(num.ToString(), 1))
                                .Append(Body(row.Name, 1))
                                .Append(Body(row.Range, 1))
                                .Append(Body(row.Accuracy, 1))
                                .Append(Body(row.CheckInfo, 1))
                                .Append(Body(row.FactoryInvNo, 1))
                                .Append("</tr>");
                        }
                        break;
                }
            }
            sb.Append("</table>");
            return sb.ToString();

            // Header cells are written with empty text, so only the structure and bold centered
            // style of the header row are produced.
            static string Head(string? text, int span = 1)
                => $"<td colspan=\"{span}\" style=\"{CellStyle}text-align:center;font-weight:bold;\">{Esc(text)}</td>";
            static string Body(string? text, int span = 1)
                => $"<td colspan=\"{span}\" style=\"{CellStyle}\">{Esc(text)}</td>";
            static string Number(string? text, int span = 1)
                => $"<td colspan=\"{span}\" style=\"{CellStyle}text-align:center;\">{Esc(text)}</td>";
        }

        /// <summary>
        /// "&amp;" is escaped first so the entities added after it are not escaped again. Line
        /// breaks of any style become &lt;br/&gt;. Quotes are left as they are, because the result
        /// is only used as cell content.
        /// </summary>
        private static string Esc(string? s) => string.IsNullOrEmpty(s) ? "" : s
            .Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
            .Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");

        /// <summary>
        /// Вставка таблицы показателей на место тегов ##indicators_table## и ##primary_indicators_table##.
        /// <paramref name="templateTags"/> — теги макета: строки первичного экземпляра, все ячейки которых есть в макете,
        /// в таблицу не выводятся, а в их пункте ставится отсылка <see cref="MovedToTableNote"/>.
        /// </summary>
        public static void InsertIndicatorsTable(Document document, IndicatorsTableModel? model, ISet<string>? templateTags = null)
            => InsertIndicatorsTable(document, model, templateTags, IndicatorsTableViaMarkup);

        /// <param name="viaMarkup">строить таблицу разметкой OOXML, при неудаче — построителем документа</param>
        /// <returns>все таблицы построены разметкой</returns>
        internal static bool InsertIndicatorsTable(Document document, IndicatorsTableModel? model, ISet<string>? templateTags, bool viaMarkup)
        {
            // Stays true only while every placeholder that got a table was built by markup; a
            // single fallback to the builder makes the result false.
            bool subMarkupAcquired = true;
            foreach (var (placeholder, primary) in new[] { (IndicatorsTablePlaceholder, false), (PrimaryIndicatorsTablePlaceholder, true) })
            {
                if (document.FindAll(placeholder, SearchOptions.None).Length == 0)
                    continue;
                // The model supplies a separate variant for the primary and the regular document.
                var variant = model?.ForDocument(primary);
                document.BeginUpdate();
                try
                {
                    // Without rows in the variant, no table is built and the placeholder text is
                    // only deleted.
                    if (variant?.Rows is { Count: > 0 })
                    {
                        var pos = document.FindAll(placeholder, SearchOptions.None)[0].Start;
                        // The builder is used when markup is disabled or when
                        // BuildIndicatorsTableMarkup declines or fails.
                        if (!viaMarkup || !BuildIndicatorsTableMarkup(document, pos, placeholder, variant, primary, templateTags))
                        {
                            subMarkupAcquired = false;
                            BuildIndicatorsTable(document, pos, variant, primary, templateTags);
                        }
                    }
                    // Both paths insert the table in front of the placeholder's start, so the
                    // placeholder text is still there and is removed afterwards.
                    foreach (var range in document.FindAll(placeholder, SearchOptions.None))
                        document.Delete(range);
                }
                finally
                {
                    document.EndUpdate();
                }
            }
            return subMarkupAcquired;
        }

        /// <summary>
        /// Сборка таблицы показателей разметкой OOXML по эталону (<see cref="TakeIndicatorsProbe"/>), построенному
        /// <see cref="BuildIndicatorsTable"/>: свойства ячеек, строк и абзацев берутся из эталона. Возвращает false,
        /// если таблицу нужно строить прежним построителем.
        /// </summary>
        private static bool BuildIndicatorsTableMarkup(Document document, DocumentPosition pos, string placeholder, IndicatorsTableModel model, bool primary = false, ISet<string>? templateTags = null)
        {
            // XElement cannot hold characters that XML forbids, so any row containing one sends
            // the whole table to the builder.
            if (!model.Rows.All(IsXmlSafe))
                return false;
            var movedRows = new HashSet<IndicatorsTableRow>();
            bool HasDataSlots(IndicatorsTableRow r)
                => r.Slots is { Count: > 0 } slots && slots.All(s => !string.IsNullOrEmpty(s.Tag) && templateTags!.Contains(s.Tag));
            // In the primary layout, rows whose every slot has a tag present in the template are
            // dropped, because their data already appear in the layout. The first remaining row of
            // each such clause is marked for the reference note. If a clause has no remaining row,
            // it gets no note.
            if (primary && templateTags is { Count: > 0 })
            {
                var clauses = model.Rows.Where(HasDataSlots).Select(r => r.ClauseId).ToHashSet();
                model = new IndicatorsTableModel { Rows = model.Rows.Where(r => !HasDataSlots(r)).ToList() };
                foreach (var clause in clauses)
                {
                    var row = model.Rows.FirstOrDefault(r => r.ClauseId == clause);
                    if (row != null)
                        movedRows.Add(row);
                }
            }
            (string?, bool)[] Plain(string? text) => [(text, false)];
            // One entry per physical table row: a row with SlotsHeader gets a full-width header
            // entry with empty value, then one entry per slot. A row without slots gets one empty
            // slot. A row with a header and 2 slots gives 3 entries sharing seg i.
            var phys = new List<(int seg, int clause, string? doc, string? prop, string? concl, string? extra, string? expr, (string? value, bool head, int? conclusionId) rest)>();
            var heads = new bool[model.Rows.Count];
            for (int i = 0; i < model.Rows.Count; i++)
            {
                var row = model.Rows[i];
                var slots = row.Slots is null or { Count: 0 } ? new List<IndicatorsTableSlot> { new() } : row.Slots;
                if (!string.IsNullOrWhiteSpace(row.SlotsHeader))
                {
                    phys.Add((i, row.ClauseId, row.NormDoc, row.Characteristic, row.Conclusion, row.ConclusionExtra, row.SlotsHeader!.Trim(), ("", true, row.ConclusionId)));
                    heads[i] = true;
                }
                foreach (var slot in slots)
                    phys.Add((i, row.ClauseId, row.NormDoc, row.Characteristic, row.Conclusion, row.ConclusionExtra, slot.Label, (slot.Value, false, row.ConclusionId)));
            }
            //небольшие таблицы строит прежний построитель
            if (phys.Count <= ProbeDataRows)
                return false;
            // The segment number grows at each ConclusionGroupBreak row: with a break on row 2,
            // rows 0–1 are segment 0 and rows from 2 on are segment 1. Equal conclusions in
            // different segments are therefore never merged.
            var conclSeg = new int[model.Rows.Count];
            for (int i = 0, segment = 0; i < model.Rows.Count; i++)
            {
                if (model.Rows[i].ConclusionGroupBreak)
                    segment++;
                conclSeg[i] = segment;
            }
            // Adjacent rows with equal keys share one vertically merged conclusion cell. In the
            // primary layout every model row has its own cell. A row with ConclusionExtra also
            // stands alone. Otherwise rows merge by conclusion text, or by ConclusionId when set,
            // within a segment: ConclusionId 4 in segment 0 gives "C4/0".
            string ConclKey(int i)
            {
                if (primary)
                    return "I" + phys[i].seg;
                if (!string.IsNullOrEmpty(phys[i].extra))
                    return "S" + phys[i].seg;
                if (phys[i].rest.conclusionId == null)
                    return "T" + phys[i].concl + "/" + conclSeg[phys[i].seg];
                return "C" + phys[i].rest.conclusionId + "/" + conclSeg[phys[i].seg];
            }
            // Header rows and rows without a label span the whole result area; a label of more
            // than one line makes a wide row, any other labeled row is a half row.
            bool full(int i) => phys[i].rest.head || string.IsNullOrEmpty(phys[i].expr);
            bool wide(int i) => !full(i) && LineCount(phys[i].expr) > 1;
            // Vertical merges: column 0 by clause, column 1 by model row, the last column by
            // conclusion key.
            var docs = VerticalMerges(phys.Count, i => phys[i].clause);
            var propsTags = VerticalMerges(phys.Count, i => phys[i].seg);
            var concls = VerticalMerges(phys.Count, ConclKey);
            var heights = new int?[phys.Count];
            if (!primary)
            {
                // floats is the index of the model row's first physical row; its header row, if
                // any, is skipped, so only slot rows get a height. With a 70-character conclusion
                // and 2 slots, ceil(70/28) = 3 lines, 3/2 × 0.13 = 0.195 in, which is 280.8 twips,
                // rounded to 281.
                int floats = 0;
                for (int i = 0; i < model.Rows.Count; i++)
                {
                    var row = model.Rows[i];
                    var slots = row.Slots is null or { Count: 0 } ? 1 : row.Slots.Count;
                    bool head = heads[i];
                    if (slots >= 2)
                    {
                        int height = (int)Math.Round((double)Units.DocumentsToTwipsF(Units.InchesToDocumentsF((float)EstimateConclusionLines(row.Conclusion, row.ConclusionExtra) / slots * 0.13f)));
                        int main = floats + (head ? 1 : 0);
                        for (int s = 0; s < slots; s++)
                            heights[main + s] = height;
                    }
                    floats += slots + (head ? 1 : 0);
                }
            }
            // Assigned inside the try below; Run and Cell capture it and are only called after it
            // is set.
            IndicatorsProbe probe = null!;
            // Each run copies the probe's bold or plain run properties, and xml:space="preserve"
            // keeps leading and trailing spaces of the text.
            XElement Run(string text, bool bold)
                => new(Wx + "r", new XElement(bold ? probe.BoldRun : probe.PlainRun), new XElement(Wx + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));
            XElement Cell(XElement cellProps, string? vMerge, XElement[]? mergeProps, IEnumerable<(string? Text, bool Bold)> parts, bool alignCenter)
            {
                // Cell properties are copied from the probe, vMerge and merge-only properties are
                // added, and all children are sorted into schema order, since OOXML requires a
                // fixed sequence inside tcPr.
                var props = new XElement(cellProps);
                if (vMerge != null)
                    props.Add(new XElement(Wx + "vMerge", new XAttribute(Wx + "val", vMerge)));
                if (mergeProps != null)
                    props.Add(mergeProps.Select(e => new XElement(e)));
                props.ReplaceNodes(props.Elements().OrderBy(e => SchemaOrder(CellPropsOrder, e)).ToList());
                // Text is split into one paragraph per line. breaks records, for each new line,
                // whether the part that produced it was bold; this decides the paragraph mark
                // format of lines left without runs.
                var lines = new List<List<(string Text, bool Bold)>> { new() };
                var breaks = new List<bool>();
                foreach (var (text, bold) in parts)
                {
                    if (string.IsNullOrEmpty(text))
                        continue;
                    var pieces = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                    for (int i = 0; i < pieces.Length; i++)
                    {
                        if (i > 0)
                        {
                            breaks.Add(bold);
                            lines.Add(new());
                        }
                        // An empty piece still creates its paragraph, so blank lines in the text
                        // are kept.
                        if (pieces[i].Length > 0)
                            lines[^1].Add((pieces[i], bold));
                    }
                }
                var cell = new XElement(Wx + "tc", props);
                for (int k = 0; k < lines.Count; k++)
                {
                    var line = lines[k];
                    // The last paragraph takes the probe's paragraph mark, or bold when a restart
                    // cell ends in bold text. Earlier paragraphs are bold when their last run is
                    // bold, or when the break that started an empty line was bold.
                    var mark = k == lines.Count - 1
                        ? (vMerge == "restart" && line.Count > 0 && line[^1].Bold ? probe.BoldRun : probe.Mark)
                        : ((line.Count > 0 ? line[^1].Bold : breaks[k]) ? probe.BoldRun : probe.PlainRun);
                    var paragraphProps = new XElement(alignCenter ? probe.CenterParagraph : probe.LeftParagraph);
                    // The mark's run properties go inside pPr before any sectPr or pPrChange,
                    // matching their schema position.
                    InsertBefore(paragraphProps, new XElement(mark), "sectPr", "pPrChange");
                    cell.Add(new XElement(Wx + "p", paragraphProps, line.Select(r => Run(r.Text, r.Bold))));
                }
                return cell;
            }
            // Merge-only properties go on a run's restart cell and on the row right after it. At r
            // = 0 the value cannot be "continue", so merges[r - 1] is never read out of range.
            XElement[]? MergeProps(string?[] merges, int column, int r)
                => merges[r] == "restart" || (merges[r] == "continue" && merges[r - 1] == "restart") ? probe.MergeProps[column] : null;
            byte[] bytes;
            try
            {
                // Any failure while taking the probe or composing the package is caught below and
                // makes the builder build the table.
                probe = TakeIndicatorsProbe(document, pos, placeholder, primary);
                // The new table reuses the probe's table properties, grid, service row and header
                // row as they stand.
                var body = new XElement(Wx + "tbl", new XElement(probe.TableProps), new XElement(probe.Grid), new XElement(probe.AnchorRow), new XElement(probe.HeaderRow));
                int prevClause = int.MinValue; int prevSeg = -1; string? prevKey = null;
                for (int r = 0; r < phys.Count; r++)
                {
                    var (seg, clause, doc, prop, concl, extra, expr, rest) = phys[r];
                    var key = ConclKey(r);
                    // Cell templates are chosen to match the row layout: one result cell for full
                    // rows, label plus value for half rows, and label, value and a shorter span
                    // for wide rows.
                    var cells = full(r) ? probe.FullCells : wide(r) ? probe.WideCells : probe.HalfCells;
                    var tr = new XElement(Wx + "tr");
                    // A row gets trPr when the probe's data rows have one or when a height was
                    // computed; a computed height replaces trHeight as an "atLeast" height,
                    // inserted before the elements that follow it in trPr.
                    if (probe.RowProps != null || heights[r] != null)
                    {
                        var props = new XElement(probe.RowProps ?? new XElement(Wx + "trPr"));
                        if (heights[r] is { } height)
                        {
                            props.Element(Wx + "trHeight")?.Remove();
                            InsertBefore(props, new XElement(Wx + "trHeight", new XAttribute(Wx + "val", height), new XAttribute(Wx + "hRule", "atLeast")), "tblHeader", "tblCellSpacing", "jc", "hidden", "ins", "del", "trPrChange");
                        }
                        tr.Add(props);
                    }
                    // Text goes only into the first row of a merge run; continued cells get an
                    // empty paragraph.
                    tr.Add(Cell(cells[0], docs[r], MergeProps(docs, 0, r), clause != prevClause ? Plain(doc) : [], false));
                    tr.Add(Cell(cells[1], propsTags[r], MergeProps(propsTags, 1, r), seg != prevSeg ? Plain(prop) : [], false));
                    if (full(r))
                        tr.Add(Cell(cells[2], null, null, Plain(rest.head ? expr : rest.value), true));
                    else if (wide(r))
                    {
                        //значение выравнивается по последней строке многострочной подписи
                        var trailing = rest.value;
                        if (!string.IsNullOrEmpty(trailing))
                        {
                            int leftover = LineCount(expr) - LineCount(trailing);
                            if (leftover > 0) trailing = new string('\n', leftover) + trailing;
                        }
                        tr.Add(Cell(cells[2], null, null, Plain(expr), false));
                        tr.Add(Cell(cells[3], null, null, Plain(trailing), false));
                    }
                    else
                    {
                        tr.Add(Cell(cells[2], null, null, Plain(expr), false));
                        tr.Add(Cell(cells[3], null, null, Plain(rest.value), true));
                    }
                    if (primary)
                    {
                        // In the primary layout the last column is empty except for the reference
                        // note, which appears only on the first row of a moved row's key.
                        string? columnNote = key != prevKey && movedRows.Contains(model.Rows[seg]) ? MovedToTableNote : null;
                        tr.Add(Cell(cells[^1], concls[r], MergeProps(concls, 2, r), columnNote != null ? Plain(columnNote) : [], true));
                    }
                    else
                    {
                        // The conclusion and its extra text appear only on the first row of a key;
                        // the conclusion is bold, and the extra text follows on a new line in
                        // plain text.
                        var parts = new List<(string?, bool)>();
                        if (key != prevKey)
                        {
                            if (!string.IsNullOrEmpty(concl))
                                parts.Add((concl, true));
                            if (!string.IsNullOrEmpty(extra))
                                parts.Add(((string.IsNullOrEmpty(concl) ? "" : "\n") + extra, false));
                        }
                        // !full(r) && wide(r) equals wide(r), so only wide rows get a centered
                        // conclusion, as in the builder.
                        tr.Add(Cell(cells[^1], concls[r], MergeProps(concls, 2, r), parts, !full(r) && wide(r)));
                    }
                    body.Add(tr);
                    prevClause = clause;
                    prevSeg = seg;
                    prevKey = key;
                }
                // Compose puts the new table into the probe's package, keeping its styles,
                // numbering and other parts.
                bytes = probe.Compose(body);
            }
            catch (Exception exc)
            {
                Program.Log.Warn(exc, "Таблица показателей разметкой не собралась — строит прежний построитель");
                return false;
            }
            using var tempProcessor = new RichEditDocumentServer();
            // The package is reloaded to confirm it opens and contains exactly one table before
            // anything is inserted into the real document.
            if (!tempProcessor.LoadDocument(bytes, DevExpress.XtraRichEdit.DocumentFormat.OpenXml) || tempProcessor.Document.Tables.Count != 1)
            {
                Program.Log.Warn("Таблица показателей разметкой не загрузилась — строит прежний построитель");
                return false;
            }
            // Source formatting is kept so that the probe's direct formatting comes along with the
            // table.
            var tableRange = document.InsertDocumentContent(pos, tempProcessor.Document.Tables[0].Range, InsertOptions.KeepSourceFormatting);
            // Paragraph properties that the probe never set explicitly are reset, so they again
            // follow the styles at the insertion point, as they do in builder tables.
            if (probe.StyleDerived != ParagraphPropertiesMask.None)
            {
                // The deepest table among those in the inserted range is taken, so that with an
                // insertion inside a table cell the new nested table is reset, not the table
                // around it.
                var build = document.Tables.Get(tableRange).OrderByDescending(t => t.NestingLevel).FirstOrDefault();
                if (build != null)
                {
                    var paragraph = document.BeginUpdateParagraphs(build.Range);
                    paragraph.Reset(probe.StyleDerived);
                    document.EndUpdateParagraphs(paragraph);
                }
            }
            return true;
        }

        /// <summary>
        /// Массив значений vMerge («restart»/«continue») для строк, объединяемых по одинаковому ключу
        /// </summary>
        private static string?[] VerticalMerges<TKey>(int count, Func<int, TKey> key)
        {
            // Runs longer than one row get "restart" on their first row and "continue" on the
            // rest; single rows stay null. Keys 5,5,5,7 give restart, continue, continue, null.
            var result = new string?[count];
            foreach (var (from, to) in Runs(count, key))
                if (to != from)
                {
                    result[from] = "restart";
                    for (int i = from + 1; i <= to; i++)
                        result[i] = "continue";
                }
            return result;
        }

        /// <summary>
        /// Эталон разметки таблицы показателей: прежний построитель строит в копии места вставки образец из
        /// <see cref="ProbeRepeats"/> групп строк, из его OOXML берутся свойства таблицы, строк, ячеек и абзацев
        /// </summary>
        private static IndicatorsProbe TakeIndicatorsProbe(Document document, DocumentPosition pos, string placeholder, bool primary)
        {
            // The probe copies the top-level table holding the insertion point, or else its
            // paragraph, so that the sample is built with the same styles and surroundings as the
            // real table.
            var source = document.Tables.FirstOrDefault(t => t.NestingLevel == 0 && t.Range.Contains(pos))?.Range ?? document.Paragraphs.Get(pos).Range;
            // Five groups of three rows: a single slot without label (full row), a header with two
            // labeled slots (header plus half rows), and a two-line label (wide row). All share
            // ConclusionId 1, so every column has both merged and plain cells.
            var sample = new IndicatorsTableModel { Rows = new List<IndicatorsTableRow>() };
            for (int k = 0; k < ProbeRepeats; k++)
            {
                sample.Rows.Add(new IndicatorsTableRow { ClauseId = 3 * k + 1, NormDoc = "1", Characteristic = "1", Conclusion = "1", ConclusionId = 1, Slots = [new() { Value = "1" }] });
                sample.Rows.Add(new IndicatorsTableRow { ClauseId = 3 * k + 2, NormDoc = "1", Characteristic = "1", Conclusion = "1", ConclusionId = 1, SlotsHeader = "1", Slots = [new() { Label = "1", Value = "1" }, new() { Label = "1", Value = "1" }] });
                sample.Rows.Add(new IndicatorsTableRow { ClauseId = 3 * k + 3, NormDoc = "1", Characteristic = "1", Conclusion = "1", ConclusionId = 1, Slots = [new() { Label = "1\n1", Value = "1\n1" }] });
            }
            var probe = new IndicatorsProbe();
            using (var server = new RichEditDocumentServer())
            {
                server.LoadDocument(document.GetOpenXmlBytes(source), DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
                var target = server.Document;
                // Page size, margins, columns and direction are copied from the destination
                // section, so the probe table gets the same widths as the real one.
                var section = document.GetSection(pos);
                var targetSection = target.Sections[0];
                targetSection.Page.PaperKind = section.Page.PaperKind;
                targetSection.Page.Landscape = section.Page.Landscape;
                targetSection.Page.Width = section.Page.Width;
                targetSection.Page.Height = section.Page.Height;
                targetSection.Margins.Left = section.Margins.Left;
                targetSection.Margins.Right = section.Margins.Right;
                targetSection.Margins.Top = section.Margins.Top;
                targetSection.Margins.Bottom = section.Margins.Bottom;
                targetSection.Margins.Gutter = section.Margins.Gutter;
                targetSection.Margins.GutterPosition = section.Margins.GutterPosition;
                targetSection.Margins.HeaderOffset = section.Margins.HeaderOffset;
                targetSection.Margins.FooterOffset = section.Margins.FooterOffset;
                targetSection.Columns.SetColumns(section.Columns.GetColumns());
                targetSection.RightToLeft = section.RightToLeft;
                target.BeginUpdate();
                Table table;
                try
                {
                    // The placeholder text comes along in the copied range, so the sample is built
                    // at its first occurrence there.
                    table = BuildIndicatorsTable(target, target.FindAll(placeholder, SearchOptions.None)[0].Start, sample, primary);
                }
                finally
                {
                    target.EndUpdate();
                }
                // Only the built table's range is exported, so the package holds the sample table
                // in a minimal document.
                probe.Package = target.GetOpenXmlBytes(table.Range);
            }
            using (var zip = new ZipArchive(new MemoryStream(probe.Package), ZipArchiveMode.Read))
            using (var stream = zip.GetEntry("word/document.xml")!.Open())
                probe.Body = XDocument.Load(stream);
            // The sample is the single table with 27 rows, 25 data rows plus the service and
            // header rows. Zero or several such tables throw, which falls back to the builder.
            probe.Table = probe.Body.Descendants(Wx + "tbl").Single(t => t.Elements(Wx + "tr").Count() == ProbeDataRows + 2);
            var rows = probe.Table.Elements(Wx + "tr").ToList();
            probe.TableProps = probe.Table.Element(Wx + "tblPr")!;
            probe.Grid = probe.Table.Element(Wx + "tblGrid")!;
            // The service and header rows are reused as they stand in every generated table, so
            // bookmarks, comments, permission ranges and proofing marks are stripped from them.
            foreach (var row in rows.Take(2))
            {
                row.Descendants(Wx + "r").Where(r => r.Element(Wx + "commentReference") != null).Remove();
                row.Descendants().Where(e => e.Name.LocalName is "bookmarkStart" or "bookmarkEnd" or "commentRangeStart" or "commentRangeEnd" or "permStart" or "permEnd" or "proofErr").Remove();
            }
            probe.AnchorRow = rows[0];
            probe.HeaderRow = rows[1];
            var data = rows.Skip(2).ToList();
            probe.RowProps = data[0].Element(Wx + "trPr");
            var cells = data.Select(r => r.Elements(Wx + "tc").ToList()).ToList();
            var plain = new XElement[3];
            // Column −1 stands for the last cell of a row, which is the conclusion or note column.
            XElement CellAt(int row, int column) => cells[row][column < 0 ? cells[row].Count - 1 : column];
            bool Merged(int row, int column)
                => MergeValue(CellAt(row, column)) == "restart" || MergeValue(CellAt(row, column)) == "continue" && MergeValue(CellAt(row - 1, column)) == "restart";
            // The first data row with the given grid-span signature supplies the cell templates.
            // The first two columns and the last one use the unmerged templates, middle cells are
            // copied without vMerge.
            XElement[] RowCells(string spans)
            {
                int row = data.FindIndex(r => RowSpans(r) == spans);
                return cells[row].Select((cell, i) => i switch
                {
                    1 => plain[1],
                    0 => plain[0],
                    _ => i != cells[row].Count - 1 ? CopyWithoutMerge(cell) : plain[2],
                }).ToArray();
            }
            probe.MergeProps = new XElement[3][];
            for (int k = 0; k < 3; k++)
            {
                // k runs over columns 0, 1 and the last one. plain holds the properties of the
                // first unmerged cell, and MergeProps holds those elements found in a restart
                // cell's properties but absent from the plain cell's.
                int column = k < 2 ? k : -1;
                plain[k] = CopyWithoutMerge(CellAt(Enumerable.Range(0, data.Count).First(r => !Merged(r, column)), column));
                var merged = CopyWithoutMerge(CellAt(Enumerable.Range(0, data.Count).First(r => MergeValue(CellAt(r, column)) == "restart"), column));
                probe.MergeProps[k] = merged.Elements().Where(e => plain[k].Element(e.Name) == null).Select(e => new XElement(e)).ToArray();
            }
            // The signatures match the builder's horizontal merges: full merges columns 2–4, half
            // merges 3–4 and wide merges 2–3 of the six-column grid.
            probe.FullCells = RowCells("1,1,3,1");
            probe.HalfCells = RowCells("1,1,1,2,1");
            probe.WideCells = RowCells("1,1,2,1,1");
            // Collects which paragraph properties the probe sets explicitly anywhere in its table;
            // an ind or spacing element counts only for the attributes it actually carries.
            var explicitMask = ParagraphPropertiesMask.None;
            foreach (var paragraphProps in probe.Table.Descendants(Wx + "pPr"))
                foreach (var element in paragraphProps.Elements())
                    explicitMask |= element.Name.LocalName switch
                    {
                        "jc" => ParagraphPropertiesMask.Alignment,
                        "ind" => Present(element, ParagraphPropertiesMask.LeftIndent, "left", "start") | Present(element, ParagraphPropertiesMask.RightIndent, "right", "end") | Present(element, ParagraphPropertiesMask.FirstLineIndent, "firstLine", "hanging"),
                        "spacing" => Present(element, ParagraphPropertiesMask.SpacingBefore, "before", "beforeLines") | Present(element, ParagraphPropertiesMask.SpacingAfter, "after", "afterLines") | Present(element, ParagraphPropertiesMask.LineSpacing, "line"),
                        "suppressAutoHyphens" => ParagraphPropertiesMask.SuppressHyphenation,
                        "suppressLineNumbers" => ParagraphPropertiesMask.SuppressLineNumbers,
                        "contextualSpacing" => ParagraphPropertiesMask.ContextualSpacing,
                        "pageBreakBefore" => ParagraphPropertiesMask.PageBreakBefore,
                        "keepNext" => ParagraphPropertiesMask.KeepWithNext,
                        "keepLines" => ParagraphPropertiesMask.KeepLinesTogether,
                        "widowControl" => ParagraphPropertiesMask.WidowOrphanControl,
                        "outlineLvl" => ParagraphPropertiesMask.OutlineLevel,
                        "shd" => ParagraphPropertiesMask.BackColor,
                        "bidi" => ParagraphPropertiesMask.RightToLeft,
                        _ => ParagraphPropertiesMask.None,
                    };
            // StyleDerived is the derivable set minus those explicitly set, and is reset after
            // insertion.
            probe.StyleDerived = StyleDerivableMask & ~explicitMask;
            var firstCells = data[0].Elements(Wx + "tc").ToList();
            // The first data row is a full row, so its first cell gives the left-aligned paragraph
            // and its third cell, the result cell, gives the centered one.
            probe.LeftParagraph = ParagraphProps(firstCells[0]);
            probe.CenterParagraph = ParagraphProps(firstCells[2]);
            var firstParagraph = firstCells[0].Element(Wx + "p")!;
            probe.Mark = firstParagraph.Element(Wx + "pPr")?.Element(Wx + "rPr") ?? new XElement(Wx + "rPr");
            // The first cell's first run is the sample's clause text; its run properties are the
            // plain run format.
            probe.PlainRun = firstParagraph.Element(Wx + "r")!.Element(Wx + "rPr") ?? new XElement(Wx + "rPr");
            // The primary sample has no bold conclusion, so the bold run format comes from its
            // header row; the regular one takes it from the bold conclusion of the first data row.
            probe.BoldRun = (primary ? probe.HeaderRow : data[0]).Descendants(Wx + "r").Select(r => r.Element(Wx + "rPr")).First(p => p?.Element(Wx + "b") != null)!;
            return probe;

            static ParagraphPropertiesMask Present(XElement element, ParagraphPropertiesMask mask, params string[] attributes)
                => attributes.Any(a => element.Attribute(Wx + a) != null) ? mask : ParagraphPropertiesMask.None;
        }

        /// <summary>
        /// Разобранный эталон таблицы показателей
        /// </summary>
        private sealed class IndicatorsProbe
        {
            /// <summary>
            /// Package holds the exported sample document; Body is its parsed document.xml, and
            /// Table is the sample table inside Body that Compose replaces.
            /// </summary>
            public byte[] Package = null!;
            public XDocument? Body;
            public XElement Table = null!;
            public XElement TableProps = null!, Grid = null!, AnchorRow = null!, HeaderRow = null!;
            /// <summary>
            /// Null when the sample's data rows carry no row properties.
            /// </summary>
            public XElement? RowProps;
            public XElement[] FullCells = null!, HalfCells = null!, WideCells = null!;
            /// <summary>
            /// Indexed 0, 1 and 2 for the first, second and last column.
            /// </summary>
            public XElement[][] MergeProps = null!;
            /// <summary>
            /// Paragraph properties that the probe leaves to styles; they are reset on the inserted
            /// table.
            /// </summary>
            public ParagraphPropertiesMask StyleDerived;
            public XElement LeftParagraph = null!, CenterParagraph = null!, PlainRun = null!, BoldRun = null!, Mark = null!;

            /// <summary>
            /// Пакет эталона, в котором таблица заменена переданной
            /// </summary>
            public byte[] Compose(XElement table)
            {
                // Body is changed in place and the detached Table can no longer be replaced, so
                // Compose works once per probe.
                Table.ReplaceWith(table);
                using var src = new ZipArchive(new MemoryStream(Package), ZipArchiveMode.Read);
                using var dst = new MemoryStream();
                // leaveOpen keeps dst usable after the archive is disposed, which is when the
                // archive finishes writing; only then are the bytes read.
                using (var writer = new ZipArchive(dst, ZipArchiveMode.Create, true))
                {
                    // Every entry is written under the same name; document.xml is replaced by the
                    // edited Body and the rest are copied byte for byte.
                    foreach (var entry in src.Entries)
                        using (var part = writer.CreateEntry(entry.FullName, CompressionLevel.Fastest).Open())
                            if (entry.FullName == "word/document.xml")
                            {
                                // UTF-8 without a byte order mark is used for the rewritten
                                // document.xml.
                                using var xml = XmlWriter.Create(part, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
                                Body!.Save(xml);
                            }
                            else
                                using (var content = entry.Open())
                                    content.CopyTo(part);
                }
                return dst.ToArray();
            }
        }

        /// <summary>
        /// Место элемента в порядке схемы; неизвестные элементы — в конец
        /// </summary>
        private static int SchemaOrder(string[] order, XElement element)
        {
            // Elements not listed in the order get index order.Length and sort after all known
            // ones; OrderBy keeps their relative order.
            var at = Array.IndexOf(order, element.Name.LocalName);
            return at < 0 ? order.Length : at;
        }

        /// <summary>
        /// Все тексты строки допустимы в XML
        /// </summary>
        private static bool IsXmlSafe(IndicatorsTableRow row)
            => IsXmlSafe(row.NormDoc) && IsXmlSafe(row.Characteristic) && IsXmlSafe(row.Conclusion) && IsXmlSafe(row.ConclusionExtra) && IsXmlSafe(row.SlotsHeader) && (row.Slots == null || row.Slots.All(s => IsXmlSafe(s.Label) && IsXmlSafe(s.Value)));

        /// <summary>
        /// Текст состоит только из допустимых в XML символов
        /// </summary>
        private static bool IsXmlSafe(string? text)
        {
            // A valid surrogate pair is skipped as one character; a lone surrogate or any other
            // character that XmlConvert.IsXmlChar rejects makes the text unusable.
            if (string.IsNullOrEmpty(text))
                return true;
            for (int i = 0; i < text.Length; i++)
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                    i++;
                else if (!XmlConvert.IsXmlChar(text[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Вставляет элемент перед первым из указанных последующих элементов, иначе в конец
        /// </summary>
        private static void InsertBefore(XElement parent, XElement item, params string[] followers)
        {
            // The item goes before the first child named in followers; with none present it is
            // appended, which keeps schema order when followers lists every element allowed after
            // it.
            var next = parent.Elements().FirstOrDefault(e => followers.Contains(e.Name.LocalName));
            if (next != null)
                next.AddBeforeSelf(item);
            else
                parent.Add(item);
        }

        /// <summary>
        /// Построение таблицы показателей средствами документа: строка шапки, заголовки колонок и строки слотов
        /// с объединением ячеек пункта, показателя и заключения
        /// </summary>
        private static Table BuildIndicatorsTable(Document document, DocumentPosition pos, IndicatorsTableModel model, bool primary = false, ISet<string>? templateTags = null)
        {
            // Row filtering, physical rows, segments, keys and layouts repeat
            // BuildIndicatorsTableMarkup exactly. The probe is built here and its shapes are
            // matched there, so both must change together.
            var movedRows = new HashSet<IndicatorsTableRow>();
            bool HasDataSlots(IndicatorsTableRow r)
                => r.Slots is { Count: > 0 } slots && slots.All(s => !string.IsNullOrEmpty(s.Tag) && templateTags!.Contains(s.Tag));
            if (primary && templateTags is { Count: > 0 })
            {
                var clauses = model.Rows.Where(HasDataSlots).Select(r => r.ClauseId).ToHashSet();
                model = new IndicatorsTableModel { Rows = model.Rows.Where(r => !HasDataSlots(r)).ToList() };
                foreach (var clause in clauses)
                {
                    var row = model.Rows.FirstOrDefault(r => r.ClauseId == clause);
                    if (row != null)
                        movedRows.Add(row);
                }
            }
            var phys = new List<(int seg, int clause, string? doc, string? prop, string? concl, string? extra, string? expr, (string? value, bool head, int? conclusionId) rest)>();
            var heads = new bool[model.Rows.Count];
            for (int i = 0; i < model.Rows.Count; i++)
            {
                var row = model.Rows[i];
                var slots = row.Slots is null or { Count: 0 } ? new List<IndicatorsTableSlot> { new() } : row.Slots;
                if (!string.IsNullOrWhiteSpace(row.SlotsHeader))
                {
                    phys.Add((i, row.ClauseId, row.NormDoc, row.Characteristic, row.Conclusion, row.ConclusionExtra, row.SlotsHeader!.Trim(), ("", true, row.ConclusionId)));
                    heads[i] = true;
                }
                foreach (var slot in slots)
                    phys.Add((i, row.ClauseId, row.NormDoc, row.Characteristic, row.Conclusion, row.ConclusionExtra, slot.Label, (slot.Value, false, row.ConclusionId)));
            }
            var conclSeg = new int[model.Rows.Count];
            for (int i = 0, segment = 0; i < model.Rows.Count; i++)
            {
                if (model.Rows[i].ConclusionGroupBreak)
                    segment++;
                conclSeg[i] = segment;
            }
            string ConclKey(int i)
            {
                if (primary)
                    return "I" + phys[i].seg;
                if (!string.IsNullOrEmpty(phys[i].extra))
                    return "S" + phys[i].seg;
                if (phys[i].rest.conclusionId == null)
                    return "T" + phys[i].concl + "/" + conclSeg[phys[i].seg];
                return "C" + phys[i].rest.conclusionId + "/" + conclSeg[phys[i].seg];
            }
            bool full(int i) => phys[i].rest.head || string.IsNullOrEmpty(phys[i].expr);
            bool wide(int i) => !full(i) && LineCount(phys[i].expr) > 1;
            // The table starts with at most 3 rows; widths are set on those rows before the rest
            // are appended.
            var table = document.Tables.Create(pos, Math.Min(3, phys.Count + 2), 6, AutoFitBehaviorType.FixedColumnWidth);
            var widths = new float[] { 734, 1951, 513, 205, 308, 1289 };
            table.BeginUpdate();
            try
            {
                table.PreferredWidthType = WidthType.Fixed;
                table.PreferredWidth = 5000;
                for (int i = 0; i < table.Rows.Count; i++)
                    for (int j = 0; j < widths.Length; j++)
                    {
                        table[i, j].PreferredWidthType = WidthType.Fixed;
                        table[i, j].PreferredWidth = widths[j];
                        // Result columns 2–4, and the note column in the primary layout, are
                        // vertically centered.
                        if (j >= 2 && j <= 4 || primary && j == 5)
                            table[i, j].VerticalAlignment = TableCellVerticalAlignment.Center;
                    }
            }
            finally
            {
                table.EndUpdate();
            }
            table.BeginUpdate();
            try
            {
                // Rows 0 and 1 are the service row and the header row, so phys row i becomes table
                // row i + 2.
                for (int i = table.Rows.Count; i < phys.Count + 2; i++)
                    table.Rows.Append();
            }
            finally
            {
                table.EndUpdate();
            }
            // Numbering that the placeholder's paragraph may carry is removed from the table.
            document.Paragraphs.RemoveNumberingFromParagraphs(table.Range);
            SetCellText(document, table[1, 0], primary ? "НД (пункт) на метод испытания (измерения)" : "Нормативный документ (пункты) на метод испытаний");
            SetCellText(document, table[1, 1], primary ? "Определяемая характеристика (показатель), единицы измерения (где это применимо)" : "Определяемая характеристика (показатель), единицы измерения");
            SetCellText(document, table[1, 2], "Результат испытания (измерения)");
            SetCellText(document, table[1, 5], primary ? "Примечание" : "Заключение о соответствии / несоответствии. Правило принятия решения: п. 7.8.2 Руководства по качеству");
            int prevClause = int.MinValue;
            int prevSeg = -1;
            string? prevKey = null;
            for (int i = 0; i < phys.Count; i++)
            {
                var (seg, clause, doc, prop, concl, extra, expr, rest) = phys[i];
                int r = i + 2;
                string key = ConclKey(i);
                // Text is written before merging and only into the first row of each run, so
                // merged cells keep that text and the continued cells add nothing.
                if (clause != prevClause)
                    SetCellText(document, table[r, 0], doc);
                if (seg != prevSeg)
                    SetCellText(document, table[r, 1], prop);
                if (!primary && key != prevKey)
                    SetConclusionCell(document, table[r, 5], concl, extra);
                if (primary && key != prevKey && movedRows.Contains(model.Rows[seg]))
                    SetCellText(document, table[r, 5], MovedToTableNote);
                if (full(i))
                    SetCellText(document, table[r, 2], rest.head ? expr : rest.value);
                else if (wide(i))
                {
                    //значение выравнивается по последней строке многострочной подписи
                    SetCellText(document, table[r, 2], expr);
                    var trailing = rest.value;
                    if (!string.IsNullOrEmpty(trailing))
                    {
                        int missing = LineCount(expr) - LineCount(trailing);
                        if (missing > 0)
                            trailing = new string('\n', missing) + trailing;
                    }
                    // The value goes into column 4, because columns 2 and 3 are merged for the
                    // label of a wide row.
                    SetCellText(document, table[r, 4], trailing);
                }
                else
                {
                    SetCellText(document, table[r, 2], expr);
                    // The value goes into column 3, which is later merged with column 4.
                    SetCellText(document, table[r, 3], rest.value);
                }
                prevClause = clause;
                prevSeg = seg;
                prevKey = key;
            }
            table.BeginUpdate();
            try
            {
                table.TableLayout = TableLayoutType.Autofit;
                if (primary)
                    table[1, 5].VerticalAlignment = TableCellVerticalAlignment.Center;
                // In the header row the result title spans columns 2–4.
                table.MergeCells(table[1, 2], table[1, 4]);
                // Vertical merges run over the same runs as in the markup path, shifted by the two
                // leading rows.
                foreach (var (from, to) in Runs(phys.Count, i => phys[i].clause))
                    if (to > from)
                        table.MergeCells(table[from + 2, 0], table[to + 2, 0]);
                foreach (var (from, to) in Runs(phys.Count, i => phys[i].seg))
                    if (to > from)
                        table.MergeCells(table[from + 2, 1], table[to + 2, 1]);
                foreach (var (from, to) in Runs(phys.Count, ConclKey))
                    if (to > from)
                        table.MergeCells(table[from + 2, 5], table[to + 2, 5]);
                // These horizontal merges create the span signatures that TakeIndicatorsProbe
                // looks for.
                for (int i = 0; i < phys.Count; i++)
                    if (full(i))
                        table.MergeCells(table[i + 2, 2], table[i + 2, 4]);
                    else if (wide(i))
                        table.MergeCells(table[i + 2, 2], table[i + 2, 3]);
                    else
                        table.MergeCells(table[i + 2, 3], table[i + 2, 4]);
                // The service and header rows repeat on every page the table spans.
                table.Rows[0].RepeatAsHeaderRow = true;
                table.Rows[1].RepeatAsHeaderRow = true;
                foreach (var side in new[] { table.Borders.Left, table.Borders.Right, table.Borders.Top, table.Borders.Bottom, table.Borders.InsideHorizontalBorder, table.Borders.InsideVerticalBorder })
                {
                    side.LineStyle = BorderLineStyle.Single;
                    side.LineThickness = 0.5f;
                }
            }
            finally
            {
                table.EndUpdate();
            }
            // Every row gets 8 pt text and no spacing after paragraphs; the header row is then
            // made bold and centered.
            foreach (var row in table.Rows)
            {
                var props = document.BeginUpdateCharacters(row.Range);
                props.FontName = "Times New Roman";
                props.FontSize = 8;
                document.EndUpdateCharacters(props);
                var para = document.BeginUpdateParagraphs(row.Range);
                para.SpacingAfter = 0;
                document.EndUpdateParagraphs(para);
            }
            var header = document.BeginUpdateCharacters(table.Rows[1].Range);
            header.Bold = true;
            document.EndUpdateCharacters(header);
            var headerRow = document.BeginUpdateParagraphs(table.Rows[1].Range);
            headerRow.Alignment = ParagraphAlignment.Center;
            document.EndUpdateParagraphs(headerRow);
            var title = document.BeginUpdateCharacters(table.Rows[0].Range);
            // Font size 1 and no borders keep the service row nearly invisible.
            title.FontSize = 1;
            document.EndUpdateCharacters(title);
            //первая строка служебная — без границ
            for (int col = 0; col < 6; col++)
            {
                var borders = table[0, col].Borders;
                borders.Top.LineStyle = BorderLineStyle.None;
                borders.Bottom.LineStyle = BorderLineStyle.None;
                borders.Left.LineStyle = BorderLineStyle.None;
                borders.Right.LineStyle = BorderLineStyle.None;
            }
            for (int p = 0; p < phys.Count; p++)
            {
                // Indices refer to cells after the horizontal merges. A full row's result cell and
                // a half row's value cell are centered; in a wide row, index 4 is the conclusion
                // cell, matching the markup path's centered conclusion for wide rows.
                int col = full(p) ? 2 : wide(p) ? 4 : 3;
                var cellPara = document.BeginUpdateParagraphs(table[p + 2, col].Range);
                cellPara.Alignment = ParagraphAlignment.Center;
                document.EndUpdateParagraphs(cellPara);
                if (primary)
                {
                    var cellPara2 = document.BeginUpdateParagraphs(table.Rows[p + 2].LastCell.Range);
                    cellPara2.Alignment = ParagraphAlignment.Center;
                    document.EndUpdateParagraphs(cellPara2);
                }
            }
            // The primary layout gets no slot heights.
            if (primary)
                return table;
            //строки слотов делят высоту заключения пункта
            table.BeginUpdate();
            try
            {
                int physRow = 0;
                for (int i = 0; i < model.Rows.Count; i++)
                {
                    var r = model.Rows[i];
                    var slots = r.Slots is null or { Count: 0 } ? 1 : r.Slots.Count;
                    bool head = heads[i];
                    if (slots >= 2)
                    {
                        // Same estimate as the markup path, in document units: 3 lines over 2
                        // slots is 0.195 in per slot row, applied as a minimum height.
                        float height = Units.InchesToDocumentsF((float)EstimateConclusionLines(r.Conclusion, r.ConclusionExtra) / slots * 0.13f);
                        // The first slot row of the model row is skipped past its header row, if
                        // it has one.
                        int first = physRow + 2 + (head ? 1 : 0);
                        for (int slot = 0; slot < slots; slot++)
                        {
                            var rowObj = table.Rows[first + slot];
                            rowObj.HeightType = HeightType.AtLeast;
                            rowObj.Height = height;
                        }
                    }
                    physRow += slots + (head ? 1 : 0);
                }
            }
            finally
            {
                table.EndUpdate();
            }
            return table;
        }

        /// <summary>
        /// Оценка числа строк заключения (по 28 символов в строке)
        /// </summary>
        private static int EstimateConclusionLines(string? conclusion, string? extra)
        {
            // Each line counts at least once, and lines over 28 characters add a line per 28 more:
            // a 13-character conclusion and a 60-character extra give 1 + 3 = 4. With both empty
            // the result is 1.
            int lines = 0;
            foreach (var raw in new[] { conclusion, extra })
            {
                if (string.IsNullOrEmpty(raw))
                    continue;
                foreach (var part in raw.Replace("\r\n", "\n").Split('\n'))
                    lines += Math.Max(1, (int)Math.Ceiling(part.Trim().Length / 28.0));
            }
            return Math.Max(lines, 1);
        }

        /// <summary>
        /// Заполнение ячейки заключения: заключение полужирным, дополнение с новой строки обычным шрифтом
        /// </summary>
        private static void SetConclusionCell(Document document, TableCell cell, string? conclusion, string? extra)
        {
            var pos = cell.Range.Start;
            if (!string.IsNullOrEmpty(conclusion))
            {
                // Line breaks become "\r\n", paragraph breaks in the document, and only the
                // inserted conclusion range is made bold.
                var range = document.InsertText(pos, conclusion.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                var props = document.BeginUpdateCharacters(range);
                props.Bold = true;
                document.EndUpdateCharacters(props);
                pos = range.End;
            }
            if (!string.IsNullOrEmpty(extra))
            {
                string separator = string.IsNullOrEmpty(conclusion) ? "" : "\r\n";
                // The extra text is inserted right after the conclusion, behind a paragraph break
                // when there is a conclusion, and keeps the cell's regular weight.
                document.InsertText(pos, (separator + extra).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            }
        }

        /// <summary>
        /// Диапазоны подряд идущих индексов с одинаковым ключом
        /// </summary>
        private static IEnumerable<(int From, int To)> Runs<TKey>(int count, Func<int, TKey> key)
        {
            // Keys 1,1,2,2,2,3 give (0,1), (2,4) and (5,5); keys are compared with object.Equals.
            if (count <= 0)
                yield break;
            int from = 0;
            for (int i = 1; i < count; i++)
                if (!Equals(key(i), key(i - 1)))
                {
                    yield return (from, i - 1);
                    from = i;
                }
            yield return (from, count - 1);
        }

        /// <summary>
        /// Вставка текста в начало ячейки
        /// </summary>
        private static void SetCellText(Document document, TableCell cell, string? text)
        {
            // Empty text leaves the cell as it is; other text is inserted at the cell start with
            // its line breaks turned into paragraph breaks.
            if (string.IsNullOrEmpty(text))
                return;
            string normalized = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            document.InsertText(cell.Range.Start, normalized);
        }

        /// <summary>
        /// Empty or null text has 0 lines; "a\nb" has 2, and so does "a\n", since a trailing break
        /// counts as a line.
        /// </summary>
        private static int LineCount(string? s)
            => string.IsNullOrEmpty(s) ? 0 : s.Replace("\r\n", "\n").Split('\n').Length;

        /// <summary>
        /// Объединяет отчеты в один файл дела
        /// </summary>
        /// <param name="pagesCounted">Замены, которые применяются после подсчета страниц по частям</param>
        public static ReportResultModel GetMerged(int docClaimId, List<ReportResultModel> reports, string? suffixTitle = null, Func<IReadOnlyDictionary<string, string>>? pagesCounted = null, bool countPages = true)
        {
            // Merge returns the server, which this method owns and disposes, together with each
            // report and the number of sections it took.
            using var server = Merge(reports, out var parts);
            int? pagesCount = null;
            // With pagesCounted, page counts are first written into each report, then the
            // callback's replacements are applied everywhere; PagesCount keeps the total counted
            // before the replacements.
            if (pagesCounted != null)
            {
                pagesCount = CountPagesBySections(server, parts);
                ReplaceEverywhere(server.Document, pagesCounted());
            }
            string filename = Exts.GetTempFilename("docx");
            // The merged case is saved as Docx under a temporary name.
            server.SaveDocument(filename, DevExpress.XtraRichEdit.DocumentFormat.Docx);
            return new ReportResultModel
            {
                PagesCount = pagesCount ?? (countPages ? server.DocumentLayout.GetPageCount() : 0),
                FileType = FileType.Case,
                Filename = filename,
                MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                Title = "Дело " + suffixTitle + ".docx",
                SourceId = docClaimId,
                Parts = parts.Select(p => new CasePart(p.Report, p.Sections)).ToList(),
            };
        }

        /// <summary>
        /// Проставляет отчетам количество страниц, которое они занимают в объединенном деле
        /// </summary>
        public static void SetPagesCountAsInCase(List<ReportResultModel> reports)
        {
            // The merged document is used only to write per-report page counts and is disposed
            // afterwards.
            using var server = Merge(reports, out var parts);
            CountPagesBySections(server, parts);
        }

        /// <summary>
        /// Подсчет страниц каждой части по разделам объединенного документа; возвращает общее число страниц
        /// </summary>
        private static int CountPagesBySections(RichEditDocumentServer server, List<(ReportResultModel Report, int Sections)> parts)
        {
            var document = server.Document;
            var layout = server.DocumentLayout;
            // Each page is assigned to the last section that starts at or before the start of the
            // page's main content.
            var sectionStarts = document.Sections.Select(s => s.Range.Start.ToInt()).ToList();
            var pagesPerSection = new int[sectionStarts.Count];
            int pageCount = layout.GetPageCount();
            for (int i = 0; i < pageCount; i++)
            {
                int pageStart = layout.GetPage(i).MainContentRange.Start;
                pagesPerSection[sectionStarts.FindLastIndex(s => s <= pageStart)]++;
            }
            // Reports take consecutive sections in merge order: with parts of 2 and 1 sections,
            // the first gets pages of sections 0–1 and the second those of section 2.
            int skip = 0;
            foreach (var (report, sections) in parts)
            {
                report.PagesCount = pagesPerSection.Skip(skip).Take(sections).Sum();
                skip += sections;
            }
            return pageCount;
        }

        /// <summary>
        /// Замена текста в документе, колонтитулах и надписях колонтитулов
        /// </summary>
        private static void ReplaceEverywhere(Document document, IReadOnlyDictionary<string, string> replacements)
        {
            void ReplaceIn(SubDocument subDocument)
            {
                // Replacement uses plain search, so a key is also replaced inside longer words.
                foreach (var (from, to) in replacements)
                    subDocument.ReplaceAll(from, to, SearchOptions.None);
            }
            void ReplaceInHeaderFooter(SubDocument subDocument)
            {
                ReplaceIn(subDocument);
                if (subDocument.Shapes == null)
                    return;
                foreach (Shape shape in subDocument.Shapes)
                {
                    if (shape?.ShapeFormat != null && shape.ShapeFormat.HasText)
                    {
                        if (shape.ShapeFormat.TextBox?.Document != null)
                            ReplaceIn(shape.ShapeFormat.TextBox.Document);
                    }
                }
            }
            // With no replacements the document is not traversed.
            if (replacements.Count == 0)
                return;
            ReplaceIn(document);
            foreach (var section in document.Sections)
                foreach (HeaderFooterType type in Enum.GetValues(typeof(HeaderFooterType)))
                {
                    if (section.HasHeader(type))
                    {
                        var sub = section.BeginUpdateHeader(type);
                        ReplaceInHeaderFooter(sub);
                        section.EndUpdateHeader(sub);
                    }
                    if (section.HasFooter(type))
                    {
                        var sub = section.BeginUpdateFooter(type);
                        ReplaceInHeaderFooter(sub);
                        section.EndUpdateFooter(sub);
                    }
                }
        }

        /// <summary>
        /// Объединяет отчеты (по порядку названий) в один документ, каждый раздел — со своими полями и колонтитулами
        /// </summary>
        private static RichEditDocumentServer Merge(List<ReportResultModel> reports, out List<(ReportResultModel Report, int Sections)> parts)
        {
            parts = new List<(ReportResultModel Report, int Sections)>();
            var server = new RichEditDocumentServer();
            try
            {
                var target = server.Document;
                using var sourceServer = new RichEditDocumentServer();
                var source = sourceServer.Document;
                // Reports are appended in order of their titles, and a single source server is
                // reloaded for each one.
                foreach (var report in reports.OrderBy(o => o.Title))
                {
                    sourceServer.LoadDocument(report.Filename);
                    // Compatibility settings and tab width are copied from the first report only.
                    if (parts.Count == 0)
                        CopyDocumentSettings(source, target);
                    foreach (var section in source.Sections)
                        AppendSection(target, source, section);
                    // The section count of each report is recorded, because page attribution in
                    // CountPagesBySections relies on it.
                    parts.Add((report, source.Sections.Count));
                }
                // Fields are updated once after all reports are joined.
                UpdateFields(server);
                return server;
            }
            catch
            {
                // On failure the server is disposed here, because the caller never receives it; on
                // success the caller owns and disposes it.
                server.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Копирует параметры совместимости и шаг табуляции документа
        /// </summary>
        private static void CopyDocumentSettings(Document source, Document target)
        {
            // Every readable and writable compatibility property is copied by reflection.
            foreach (var property in typeof(CompatibilitySettings).GetProperties().Where(p => p.CanRead && p.CanWrite))
                property.SetValue(target.CompatibilitySettings, property.GetValue(source.CompatibilitySettings));
            target.DefaultTabWidth = source.DefaultTabWidth;
        }

        /// <summary>
        /// Добавляет раздел исходного документа в конец целевого с новой страницы и нумерацией страниц с 1
        /// </summary>
        private static void AppendSection(Document target, Document source, Section sourceSection)
        {
            // An empty target reuses its first section, so the merged document does not begin with
            // an empty section.
            var section = target.IsEmpty ? target.Sections[0] : target.AppendSection();
            section.StartType = SectionStartType.NextPage;
            CopyPageSettings(sourceSection, section);
            // Unlinking and clearing keep each report from showing the previous section's headers
            // and footers.
            UnlinkAndClearHeadersFooters(section);
            target.Unit = source.Unit;
            var range = target.AppendDocumentContent(sourceSection.Range, InsertOptions.KeepSourceFormatting);
            CopyHeadersFooters(sourceSection, section);
            CollapseMissingHeadersFooters(sourceSection, section);
            //пустой абзац перед вставленным содержимым удаляется
            var first = target.Paragraphs.Get(section.Range.Start);
            if (first.Range.Length == 1 && first.Range.End.ToInt() == range.Start.ToInt())
                target.Delete(first.Range);
            // Page numbering restarts at 1 for every appended section.
            section.PageNumbering.ContinueNumbering = false;
            section.PageNumbering.FirstPageNumber = 1;
            // Shapes from the appended range are given z-order 0.
            foreach (var shape in target.Shapes.Get(range))
                shape.ZOrder = 0;
        }

        /// <summary>
        /// Колонтитулы, которых не было в исходном разделе, сжимаются до минимальной высоты
        /// </summary>
        private static void CollapseMissingHeadersFooters(Section source, Section target)
        {
            // Header and footer types that the source section lacks but the target has are reduced
            // to minimal height, so they take as little space as possible.
            var types = new[] { HeaderFooterType.First, HeaderFooterType.Primary, HeaderFooterType.Even };
            foreach (var type in types)
            {
                if (!source.HasHeader(type) && target.HasHeader(type))
                {
                    var header = target.BeginUpdateHeader(type);
                    CollapseEmpty(header);
                    target.EndUpdateHeader(header);
                }
                if (!source.HasFooter(type) && target.HasFooter(type))
                {
                    var footer = target.BeginUpdateFooter(type);
                    CollapseEmpty(footer);
                    target.EndUpdateFooter(footer);
                }
            }
            // When the source has none of these headers or footers, the header or footer offset is
            // set to 0.
            if (!types.Any(source.HasHeader))
                target.Margins.HeaderOffset = 0;
            if (!types.Any(source.HasFooter))
                target.Margins.FooterOffset = 0;
        }

        private static void CollapseEmpty(SubDocument subDocument)
        {
            // Font size 1, exact line spacing of 1 and no paragraph spacing make the header or
            // footer nearly zero height.
            var characters = subDocument.BeginUpdateCharacters(subDocument.Range);
            characters.FontSize = 1;
            subDocument.EndUpdateCharacters(characters);
            var paragraphs = subDocument.BeginUpdateParagraphs(subDocument.Range);
            paragraphs.LineSpacingType = ParagraphLineSpacing.Exactly;
            paragraphs.LineSpacing = 1;
            paragraphs.SpacingBefore = 0;
            paragraphs.SpacingAfter = 0;
            subDocument.EndUpdateParagraphs(paragraphs);
        }

        /// <summary>
        /// Копирует размер и ориентацию страницы, поля, особый первый колонтитул и колонки
        /// </summary>
        private static void CopyPageSettings(Section source, Section target)
        {
            var page = target.Page;
            page.PaperKind = source.Page.PaperKind;
            // Width and height are copied only for custom paper; standard sizes follow from
            // PaperKind.
            if (page.PaperKind == DXPaperKind.Custom)
            {
                page.Width = source.Page.Width;
                page.Height = source.Page.Height;
            }
            page.Landscape = source.Page.Landscape;
            var margins = target.Margins;
            margins.Left = source.Margins.Left;
            margins.Right = source.Margins.Right;
            margins.Top = source.Margins.Top;
            margins.Bottom = source.Margins.Bottom;
            margins.HeaderOffset = source.Margins.HeaderOffset;
            margins.FooterOffset = source.Margins.FooterOffset;
            target.DifferentFirstPage = source.DifferentFirstPage;
            var columns = source.Columns.GetColumns();
            target.Columns.SetColumns(columns);
        }

        /// <summary>
        /// Отвязывает колонтитулы раздела от предыдущего и очищает их
        /// </summary>
        private static void UnlinkAndClearHeadersFooters(Section section)
        {
            // Every HeaderFooterType is unlinked and cleared, including types the source section
            // may lack.
            foreach (HeaderFooterType type in Enum.GetValues(typeof(HeaderFooterType)))
            {
                section.UnlinkHeaderFromPrevious(type);
                section.UnlinkFooterFromPrevious(type);
                if (section.HasHeader(type))
                {
                    var header = section.BeginUpdateHeader(type);
                    header.Delete(header.Range);
                    section.EndUpdateHeader(header);
                }
                if (section.HasFooter(type))
                {
                    var footer = section.BeginUpdateFooter(type);
                    footer.Delete(footer.Range);
                    section.EndUpdateFooter(footer);
                }
            }
        }

        /// <summary>
        /// Копирует колонтитулы исходного раздела в целевой
        /// </summary>
        private static void CopyHeadersFooters(Section source, Section target)
        {
            foreach (HeaderFooterType type in Enum.GetValues(typeof(HeaderFooterType)))
            {
                if (source.HasHeader(type))
                {
                    // The target is cleared before the source content is appended with its
                    // formatting; both update blocks are closed, target first.
                    var sourceHeader = source.BeginUpdateHeader(type);
                    var targetHeader = target.BeginUpdateHeader(type);
                    targetHeader.Delete(targetHeader.Range);
                    targetHeader.AppendDocumentContent(sourceHeader.Range, InsertOptions.KeepSourceFormatting);
                    target.EndUpdateHeader(targetHeader);
                    source.EndUpdateHeader(sourceHeader);
                }
                if (source.HasFooter(type))
                {
                    var sourceFooter = source.BeginUpdateFooter(type);
                    var targetFooter = target.BeginUpdateFooter(type);
                    targetFooter.Delete(targetFooter.Range);
                    targetFooter.AppendDocumentContent(sourceFooter.Range, InsertOptions.KeepSourceFormatting);
                    target.EndUpdateFooter(targetFooter);
                    source.EndUpdateFooter(sourceFooter);
                }
            }
        }

        /// <summary>
        /// Значение vMerge ячейки (без атрибута — «continue»)
        /// </summary>
        private static string? MergeValue(XElement? cell)
        {
            // Null means the cell is not merged; per OOXML, a vMerge without a val attribute means
            // "continue".
            var value = cell?.Element(Wx + "tcPr")?.Element(Wx + "vMerge");
            if (value == null)
                return null;
            return (string?)value.Attribute(Wx + "val") ?? "continue";
        }

        /// <summary>
        /// Ширины ячеек строки в колонках сетки через запятую
        /// </summary>
        private static string RowSpans(XElement row)
            => string.Join(",", row.Elements(Wx + "tc").Select(tc => (string?)tc.Element(Wx + "tcPr")?.Element(Wx + "gridSpan")?.Attribute(Wx + "val") ?? "1"));

        /// <summary>
        /// Копия свойств ячейки без vMerge
        /// </summary>
        private static XElement CopyWithoutMerge(XElement cell)
        {
            // The cell's tcPr is copied without vMerge, or an empty one is made when there is
            // none; the tc element itself is not copied.
            var props = new XElement(cell.Element(Wx + "tcPr") ?? new XElement(Wx + "tcPr"));
            var merge = props.Element(Wx + "vMerge");
            if (merge == null)
                return props;
            merge.Remove();
            return props;
        }

        /// <summary>
        /// Копия свойств первого абзаца ячейки без свойств знака абзаца
        /// </summary>
        private static XElement ParagraphProps(XElement cell)
        {
            // The run properties of the paragraph mark are removed, because Cell inserts the mark
            // format it chose on its own.
            var paragraph = new XElement(cell.Element(Wx + "p")!.Element(Wx + "pPr") ?? new XElement(Wx + "pPr"));
            var runProps = paragraph.Element(Wx + "rPr");
            if (runProps == null)
                return paragraph;
            runProps.Remove();
            return paragraph;
        }
    }
}
