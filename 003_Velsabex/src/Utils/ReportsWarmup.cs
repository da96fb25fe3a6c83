/*
 * Runs the report pipeline once, in the background, on a synthetic document. A seed document is
 * built in memory with tags, a table with merged cells, header and footer fields, a page-count
 * field and a small image, then saved to OpenXml bytes and reloaded into a second server. Tags are
 * replaced in the body and header, gauges and indicators tables are inserted, marked cells are
 * deleted and facsimile placeholders are processed, then fields and layout are forced. The result
 * is saved to two temp files and merged, the merged file is reloaded, and the temp files are
 * deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Velsabex.Reports;
using JalriTo;
using JalriTo.Parameters;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace Velsabex.Utils;

public static class ReportsWarmup
{
    /// <summary>
    /// Runs RunAsync on the thread pool and logs any exception through Program.Log.Error instead of
    /// rethrowing it, so the returned task completes without faulting and callers can ignore it.
    /// </summary>
    public static Task Start()
        => Task.Run(async () =>
        {
            try { await RunAsync(); }
            catch (Exception e) { Program.Log.Error(e); }
        });

    private static async Task RunAsync()
    {
        // Holds every temp path that is created so the finally block can delete them even when a
        // later step throws; paths are added before the files are written, so a failed save still
        // gets a delete attempt.
        var temp = new List<string>();

        try
        {
            // Документ с тегами, таблицей, колонтитулами,
            // NUMPAGES и картинкой.
            byte[] bytes;
            using (var seed = new RichEditDocumentServer())
            {
                var d = seed.Document;
                d.AppendText("Прогрев {{w_tag}} {{w_cb=Да}}Да {{w_cb=Нет}}Нет " +
                             "##indicators_table## ##gauges_table## @@pages@@\r\n");
                d.AppendText("##primary_indicators_table##\r\n");

                // A 5x6 table with fixed 800-unit cells; one merge joins row 1 columns 2 to 4
                // horizontally and the other joins column 0 rows 2 to 4 vertically, so the table
                // code meets both kinds of merged cell.
                var t = d.Tables.Create(d.Range.End, 5, 6, AutoFitBehaviorType.Window);
                t.BeginUpdate();
                t.TableLayout = TableLayoutType.Fixed;
                for (var r = 0; r < 5; r++)
                for (var c = 0; c < 6; c++)
                {
                    t[r, c].PreferredWidthType = WidthType.Fixed;
                    t[r, c].PreferredWidth = 800;
                }
                t.MergeCells(t[1, 2], t[1, 4]);
                t.MergeCells(t[2, 0], t[4, 0]);
                t.EndUpdate();
                // Puts the #DELETE# marker into cell [3,1], which neither merge touches, before
                // DeleteMarkedCells runs over the document later.
                d.InsertText(t[3, 1].Range.Start, "фото #DELETE#");

                var sec = d.Sections[0];

                // Колонтитулы.
                var header = sec.BeginUpdateHeader(HeaderFooterType.Primary);
                header.AppendText("Колонтитул {{w_tag}} ");
                header.Fields.Create(header.Range.End, "PAGE");
                sec.EndUpdateHeader(header);

                var footer = sec.BeginUpdateFooter(HeaderFooterType.Primary);
                footer.Fields.Create(footer.Range.End, "SECTIONPAGES");
                sec.EndUpdateFooter(footer);

                d.Fields.Create(d.Range.End, "NUMPAGES");

                using (var bmp = new Bitmap(16, 16))
                using (var ms = new MemoryStream())
                {
                    // The 16x16 bitmap is encoded as PNG and the stream is rewound to 0; without
                    // the rewind the image source would read from the end of the stream.
                    bmp.Save(ms, ImageFormat.Png);
                    ms.Position = 0;
                    d.Images.Insert(d.Range.End,
                        DocumentImageSource.FromStream(ms));
                }
                using (var ms = new MemoryStream())
                {
                    // Saving to OpenXml and reloading below means the later steps work on a
                    // document parsed from docx bytes, not on the model built above.
                    seed.SaveDocument(ms, DocumentFormat.OpenXml);
                    bytes = ms.ToArray();
                }
            }

            // Работа с загруженным документом.
            using var server = new RichEditDocumentServer();
            await server.LoadDocumentAsync(bytes, DocumentFormat.OpenXml);
            var doc = server.Document;

            // The count is discarded; this only runs the tag pattern over the body text. The lazy
            // .*? makes each {{...}} pair match on its own, and Singleline lets a match span line
            // breaks.
            _ = Regex.Matches(doc.Text, "{{(.*?)}}", RegexOptions.Singleline).Count;

            ReportsExts.ReplaceTag(doc, "{{w_tag}}", "значение", checkbox: false);
            ReportsExts.ReplaceTag(doc, "{{w_cb=Да}}", "☑", checkbox: true);
            ReportsExts.ReplaceTag(doc, "{{w_cb=Нет}}", "☐", checkbox: true);

            // Замена внутри зоны колонтитула.
            var hsec = doc.Sections[0];
            // The header's {{w_tag}} is replaced through the header sub-document, which is opened
            // and closed by the paired Begin/End calls.
            var docHeader = hsec.BeginUpdateHeader(HeaderFooterType.Primary);
            ReportsExts.ReplaceTag(docHeader, "{{w_tag}}", "значение", checkbox: false);
            hsec.EndUpdateHeader(docHeader);

            var indicators = new IndicatorsTableModel
            {
                Rows = new List<IndicatorsTableRow>()
            };
            // Six passes add three rows each, 18 rows in all; ClauseId is 2i+1 twice, then 2i+2,
            // so i=0 gives 1,1,2 and i=5 gives 11,11,12.
            for (var i = 0; i < 6; i++)
            {
                indicators.Rows.Add(new IndicatorsTableRow
                {
                    ClauseId = 2 * i + 1,
                    NormDoc = "ГОСТ 1",
                    Characteristic = "Масса, кг",
                    Conclusion = "Соответствует",
                    ConclusionId = 1,
                    Slots = new List<IndicatorsTableSlot>
                    {
                        new() { Value = "100" }
                    }
                });
                indicators.Rows.Add(new IndicatorsTableRow
                {
                    ClauseId = 2 * i + 1,
                    NormDoc = "ГОСТ 1",
                    Characteristic = "Фары",
                    Conclusion = "Соответствует",
                    ConclusionId = 1,
                    SlotsHeader = "Фары:",
                    Slots = new List<IndicatorsTableSlot>
                    {
                        new() { Label = "Левая:", Value = "1" },
                        new() { Label = "нижняя граница:\nверхняя граница:", Value = "2\n3" }
                    }
                });
                indicators.Rows.Add(new IndicatorsTableRow
                {
                    ClauseId = 2 * i + 2,
                    NormDoc = "ГОСТ 2",
                    Characteristic = "Шум, дБ",
                    Conclusion = "Соответствует",
                    ConclusionExtra = "Требование: ≤ 80",   // string, НЕ [a,b]
                    Slots = new List<IndicatorsTableSlot>
                    {
                        new() { Value = "Не применяется" }
                    }
                });
            }

            var gauges = new GaugesTableModel
            {
                Groups = new List<GaugesTableGroup>
                {
                    new()
                    {
                        Category = (int)GaugeCategory.Required,
                        Title = "Средства измерения",
                        Rows  = { new GaugesTableRow { Name = "Прибор", Range = "0-10",
                                                       Accuracy = "1", CheckInfo = "№ 1" } }
                    }
                }
            };

            // The four edits run inside a single update block in this order: gauges, indicators,
            // marked-cell deletion, facsimiles.
            doc.BeginUpdate();
            ReportsExts.InsertGaugesTable(doc, gauges);
            ReportsExts.InsertIndicatorsTable(doc, indicators, null);
            ReportsExts.DeleteMarkedCells(doc);
            ReportsExts.FacsimilePlaceholders(doc);
            doc.EndUpdate();

            // Fields are updated after EndUpdate, and the page count is read to force layout; its
            // value is discarded.
            doc.Fields.Update();
            _ = server.DocumentLayout.GetPageCount();

            // Сохранение и склейка копий.
            var a = Exts.GetTempFilename("docx");
            var b = Exts.GetTempFilename("docx");
            // b is a byte copy of a, but it is listed below as LegacyWord, so the merge sees two
            // file types.
            temp.AddRange([a, b]);
            server.SaveDocument(a, DocumentFormat.OpenXml);
            File.Copy(a, b, overwrite: true);

            var parts = new List<ReportResultModel>
            {
                new() { Filename = a, Title = "a.docx", FileType = FileType.Word },
                new() { Filename = b, Title = "b.docx", FileType = FileType.LegacyWord }
            };
            // The lambda reads parts[0].PagesCount when GetMerged invokes it, not when the
            // dictionary literal is written.
            var merged = ReportsExts.GetMerged(
                0, parts, null,
                () => new Dictionary<string, string>
                {
                    ["@@pages@@"] = parts[0].PagesCount.ToString()
                },
                true);
            temp.Add(merged.Filename);

            using var check = new RichEditDocumentServer();
            // Reloads the merged file without inspecting it; a load failure throws and is logged
            // by Start.
            check.LoadDocument(merged.Filename);
        }
        finally
        {
            foreach (var f in temp)
            {
                // Each delete has its own try, so one failure does not stop the remaining
                // deletions.
                try { File.Delete(f); } catch { /* ignore */ }
            }
        }
    }
}
