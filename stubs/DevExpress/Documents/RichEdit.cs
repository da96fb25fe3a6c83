// Stand-in for DevExpress.XtraRichEdit and DevExpress.XtraRichEdit.API.Layout (DevExpress can't be
// had): RichEditDocumentServer loads and saves .docx (other formats and page layout go through
// LibreOffice; HTML tables are read here), counts pages from the PDF LibreOffice lays out; and a
// read-only viewer that shows a document's text.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DevExpress.Office;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraRichEdit
{
    /// <summary>
    /// Documents are kept as .docx in memory. Converting .doc, .rtf and .odt, and all page layout,
    /// is handed to a LibreOffice process, and page starts are read back from pdftotext output;
    /// DevExpress does both with its own importers and layout engine. Loading builds a new model
    /// and disposes the old one. Layout is redone only after the model's Version has changed, and
    /// the PDF it writes is a temporary file that lives until the model is disposed.
    /// </summary>
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Docx, Doc, OpenDocument }

    public class RichEditDocumentServer : IDisposable
    {
        internal DocModel Model = DocModel.Blank(DocumentUnit.Document);

        public RichEditDocumentServer()
        {
            Document = new Document(this);
            DocumentLayout = new DocumentLayout(this);
        }

        public Document Document { get; }
        public DocumentLayout DocumentLayout { get; }

        public bool LoadDocument(string path) => LoadDocument(File.ReadAllBytes(path), Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".docx" or ".docm" or ".dotx" => DocumentFormat.OpenXml,
            ".htm" or ".html" => DocumentFormat.Html,
            ".txt" => DocumentFormat.PlainText,
            ".rtf" => DocumentFormat.Rtf,
            ".odt" => DocumentFormat.OpenDocument,
            _ => DocumentFormat.Doc,
        });

        public bool LoadDocument(Stream stream, DocumentFormat format)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return LoadDocument(copy.ToArray(), format);
        }

        public Task<bool> LoadDocumentAsync(byte[] data, DocumentFormat format) => Task.Run(() => LoadDocument(data, format));

        public bool LoadDocument(byte[] data, DocumentFormat format)
        {
            var unit = Model.Unit;
            var model = format switch
            {
                DocumentFormat.OpenXml or DocumentFormat.Docx => DocModel.Open(data, unit),
                DocumentFormat.Html => DocModel.Open(Html.ToDocx(System.Text.Encoding.UTF8.GetString(data)), unit),
                DocumentFormat.PlainText => DocModel.Blank(unit),
                _ => DocModel.Open(Convert(data, Extension(format), "docx"), unit),
            };
            if (format == DocumentFormat.PlainText)
                new SubDocument(model, model.Body, model.Main).Insert(0, System.Text.Encoding.UTF8.GetString(data), null);
            Model.Dispose();
            Model = model;
            return true;
        }

        public void SaveDocument(string path, DocumentFormat format) => File.WriteAllBytes(path, Save(format));
        public void SaveDocument(Stream stream, DocumentFormat format) { var data = Save(format); stream.Write(data, 0, data.Length); }

        byte[] Save(DocumentFormat format) => format switch
        {
            DocumentFormat.OpenXml or DocumentFormat.Docx or DocumentFormat.Undefined => Model.SaveBytes(),
            DocumentFormat.PlainText => System.Text.Encoding.UTF8.GetBytes(Document.Text),
            _ => Convert(Model.SaveBytes(), "docx", Extension(format)),
        };

        static string Extension(DocumentFormat format) => format switch
        {
            DocumentFormat.Rtf => "rtf", DocumentFormat.Html => "html", DocumentFormat.OpenDocument => "odt", _ => "doc",
        };

        /// <summary>Converts document bytes between formats with LibreOffice.</summary>
        static byte[] Convert(byte[] data, string from, string to)
        {
            var dir = Path.Combine(Path.GetTempPath(), "richedit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var path = Path.Combine(dir, "document." + from);
                File.WriteAllBytes(path, data);
                var result = Soffice.Convert(path, to);
                try { return File.ReadAllBytes(result); }
                finally { Directory.Delete(Path.GetDirectoryName(result)!, true); }
            }
            finally { Directory.Delete(dir, true); }
        }

        public void Dispose() => Model.Dispose();
    }

    public class DocumentSaveOptions
    {
        public DocumentFormat CurrentFormat { get; set; } = DocumentFormat.OpenXml;
    }

    public class RichEditControlOptions
    {
        public DocumentSaveOptions DocumentSaveOptions { get; } = new();
    }

    /// <summary>Shows the text of a document, read-only.</summary>
    public class RichEditControl : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Unlike the DevExpress control, which edits and shows formatted documents, this one is a
        /// plain read-only text box: it shows only a document's text, with line breaks as new lines
        /// and embedded objects left out.
        /// </summary>
        public RichEditControl()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = true;
            BackColor = System.Drawing.SystemColors.Window;
        }

        public RichEditControlOptions Options { get; } = new();

        public void LoadDocument(string path) => Show(s => s.LoadDocument(path));
        public void LoadDocument(byte[] data) => Show(s => s.LoadDocument(data, DocumentFormat.OpenXml));
        public void LoadDocument(Stream stream, DocumentFormat format) => Show(s => s.LoadDocument(stream, format));

        /// <summary>
        /// Each load uses a throwaway server that is disposed at once, so the control keeps only
        /// the text and holds no document that could be edited, queried or saved afterwards.
        /// </summary>
        void Show(Action<RichEditDocumentServer> load)
        {
            using var server = new RichEditDocumentServer();
            load(server);
            Text = server.Document.Text.Replace("\v", Environment.NewLine).Replace("\uFFFC", "");
            Select(0, 0);
        }
    }

    /// <summary>A .docx in memory and its markup, with the caches that depend on its content.</summary>
    internal sealed class DocModel : IDisposable
    {
        static byte[]? blank;
        readonly MemoryStream stream;
        readonly ConditionalWeakTable<OpenXmlElement, object> wrappers = new();
        uint nextDrawing, nextBookmark;
        int layoutVersion = -1, pages;
        List<int>? sectionStarts, pageStarts;
        List<bool>? newPage;
        string? pdf;

        DocModel(byte[] data, DocumentUnit unit)
        {
            stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            Package = WordprocessingDocument.Open(stream, true);
            Unit = unit;
        }

        public WordprocessingDocument Package { get; }
        public MainDocumentPart Main => Package.MainDocumentPart!;
        public W.Body Body => Main.Document.Body ??= new W.Body(new W.Paragraph());
        public DocumentUnit Unit { get; set; }
        public int Version { get; private set; }
        /// <summary>Made empty here and not yet given content from another document.</summary>
        public bool Pristine { get; set; }

        public static DocModel Open(byte[] data, DocumentUnit unit) => new(data, unit);

        public static DocModel Blank(DocumentUnit unit)
        {
            if (blank == null)
            {
                using var ms = new MemoryStream();
                using (var package = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                {
                    var main = package.AddMainDocumentPart();
                    main.Document = new W.Document(new W.Body(new W.Paragraph(),
                        new W.SectionProperties(new W.PageSize { Width = 11906, Height = 16838 }, new W.PageMargin { Top = 1134, Right = 850, Bottom = 1134, Left = 1701, Header = 708, Footer = 708, Gutter = 0 })));
                    main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(
                        new W.DocDefaults(
                            new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(new W.RunFonts { Ascii = "Times New Roman", HighAnsi = "Times New Roman", ComplexScript = "Times New Roman", EastAsia = "Times New Roman" }, new W.FontSize { Val = "24" }, new W.FontSizeComplexScript { Val = "24" }, new W.Languages { Val = "ru-RU" })),
                            new W.ParagraphPropertiesDefault()),
                        new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
                        new W.Style(new W.StyleName { Val = "Normal Table" }, new W.StyleTableProperties(new W.TableCellMarginDefault(new W.TableCellLeftMargin { Width = 108, Type = W.TableWidthValues.Dxa }, new W.TableCellRightMargin { Width = 108, Type = W.TableWidthValues.Dxa })))
                        { Type = W.StyleValues.Table, StyleId = "TableNormal", Default = true });
                    main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings(new W.DefaultTabStop { Val = 708 },
                        new W.Compatibility(new W.CompatibilitySetting { Name = W.CompatSettingNameValues.CompatibilityMode, Uri = "http://schemas.microsoft.com/office/word", Val = "15" }));
                }
                blank = ms.ToArray();
            }
            return new DocModel(blank, unit) { Pristine = true };
        }

        public byte[] SaveBytes()
        {
            Package.Save();
            using var ms = new MemoryStream();
            using (Package.Clone(ms)) { }
            return ms.ToArray();
        }

        public void Changed(bool keepLayout = false)
        {
            Version++;
            if (keepLayout && layoutVersion == Version - 1) layoutVersion = Version;
        }

        public T Wrap<T>(OpenXmlElement element, Func<T> make) where T : class => (T)wrappers.GetValue(element, _ => make());

        public W.SectionProperties BodySection => Body.GetFirstChild<W.SectionProperties>() ?? Body.AppendChild(new W.SectionProperties(new W.PageSize { Width = 11906, Height = 16838 }, new W.PageMargin { Top = 1134, Right = 850, Bottom = 1134, Left = 1701, Header = 708, Footer = 708, Gutter = 0 }));

        /// <summary>The section ends in order: those closed by paragraphs, then the body's last one.</summary>
        public List<W.SectionProperties> Sections()
        {
            var list = Body.Elements<W.Paragraph>().Select(p => p.ParagraphProperties?.SectionProperties).Where(s => s != null).Select(s => s!).ToList();
            list.Add(BodySection);
            return list;
        }

        public W.Settings Settings => (Main.DocumentSettingsPart ?? Main.AddNewPart<DocumentSettingsPart>()).Settings ??= new W.Settings();
        public W.Styles StylesRoot => (Main.StyleDefinitionsPart ?? Main.AddNewPart<StyleDefinitionsPart>()).Styles ??= new W.Styles();
        public W.Numbering NumberingRoot => (Main.NumberingDefinitionsPart ?? Main.AddNewPart<NumberingDefinitionsPart>()).Numbering ??= new W.Numbering();

        IEnumerable<OpenXmlElement> Roots => new OpenXmlElement?[] { Main.Document }.Concat(Main.HeaderParts.Select(h => h.Header)).Concat(Main.FooterParts.Select(f => f.Footer)).Where(r => r != null)!;

        public uint NextDrawingId()
        {
            if (nextDrawing == 0)
                nextDrawing = Roots.SelectMany(r => r.Descendants<global::DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>()).Select(d => d.Id?.Value ?? 0).DefaultIfEmpty(0U).Max() + 1;
            return nextDrawing++;
        }

        public uint NextBookmarkId()
        {
            if (nextBookmark == 0)
                nextBookmark = (uint)Roots.SelectMany(r => r.Descendants<W.BookmarkStart>()).Select(b => int.TryParse(b.Id?.Value, out var v) ? v : 0).DefaultIfEmpty(0).Max() + 1;
            return nextBookmark++;
        }

        public int? KnownPageCount => layoutVersion == Version ? pages : null;

        public int PageCount()
        {
            Layout();
            return pages;
        }

        /// <summary>Lays the document out with LibreOffice: a copy, with a tiny white mark at the start of each
        /// section, becomes a PDF whose pages are counted and whose text tells on which page each section starts.</summary>
        void Layout()
        {
            if (layoutVersion == Version) return;
            var body = new SubDocument(this, Body, Main);
            var ends = Sections();
            int End(W.SectionProperties s) => s.Parent is W.ParagraphProperties pPr ? body.Index.Spans[pPr.Parent!].End : body.Index.Text.Length;
            sectionStarts = ends.Select((s, i) => i == 0 ? 0 : End(ends[i - 1])).ToList();
            newPage = ends.Select((s, i) => i == 0 || s.GetFirstChild<W.SectionType>()?.Val?.Value != W.SectionMarkValues.Continuous).ToList();
            var dir = Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var copy = Open(SaveBytes(), Unit))
                {
                    var text = new SubDocument(copy, copy.Body, copy.Main);
                    var mark = new W.RunProperties(new W.Color { Val = "FFFFFF" }, new W.FontSize { Val = "2" }, new W.FontSizeComplexScript { Val = "2" });
                    for (int i = sectionStarts.Count - 1; i >= 0; i--)
                        text.Insert(sectionStarts[i], $"QQ{i}QQ", mark);
                    File.WriteAllBytes(Path.Combine(dir, "layout.docx"), copy.SaveBytes());
                }
                var result = Soffice.Convert(Path.Combine(dir, "layout.docx"), "pdf");
                if (pdf != null) File.Delete(pdf);
                pdf = Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid().ToString("N") + ".pdf");
                File.Move(result, pdf);
                Directory.Delete(Path.GetDirectoryName(result)!, true);
                using (var reader = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    pages = reader.PageCount;
            }
            finally { Directory.Delete(dir, true); }
            pageStarts = null;
            layoutVersion = Version;
        }

        /// <summary>Position of the body where the page begins: the start of the section it opens or goes on with.</summary>
        public int PageStart(int page)
        {
            Layout();
            if (pageStarts == null)
            {
                var info = new ProcessStartInfo("pdftotext", $"-q \"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using var process = Process.Start(info)!;
                var texts = process.StandardOutput.ReadToEnd().Split('\f');
                process.WaitForExit();
                pageStarts = new List<int>();
                int current = 0;
                for (int p = 0; p < pages; p++)
                {
                    var marks = p < texts.Length ? Regex.Matches(Regex.Replace(texts[p], @"\s", ""), @"QQ(\d+)QQ").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Where(i => i < sectionStarts!.Count).OrderBy(i => i).ToList() : new List<int>();
                    pageStarts.Add(marks.Count > 0 && newPage![marks[0]] ? sectionStarts![marks[0]] : sectionStarts![current]);
                    if (marks.Count > 0) current = marks[^1];
                }
            }
            return pageStarts[Math.Min(page, pageStarts.Count - 1)];
        }

        public void Dispose()
        {
            Package.Dispose();
            if (pdf != null) File.Delete(pdf);
        }
    }

    /// <summary>Reads HTML (tables, paragraphs, line breaks and the usual inline styles) into a .docx.</summary>
    internal static class Html
    {
        sealed class Css : Dictionary<string, string>
        {
            static readonly string[] Inherited = { "font-family", "font-size", "font-weight", "font-style", "text-align", "color" };
            public Css() : base(StringComparer.OrdinalIgnoreCase) { }
            public Css Child(XElement e)
            {
                var css = new Css();
                foreach (var kv in this.Where(kv => Inherited.Contains(kv.Key))) css[kv.Key] = kv.Value;
                if (e.Name.LocalName is "b" or "strong" or "th") css["font-weight"] = "bold";
                if (e.Name.LocalName is "i" or "em") css["font-style"] = "italic";
                if ((string?)e.Attribute("align") is { } align) css["text-align"] = align;
                foreach (var part in ((string?)e.Attribute("style") ?? "").Split(';'))
                    if (part.IndexOf(':') is var i and > 0) css[part.Substring(0, i).Trim()] = part.Substring(i + 1).Trim();
                return css;
            }
            public string? Get(string key) => TryGetValue(key, out var v) ? v : null;
        }

        public static byte[] ToDocx(string html)
        {
            using var model = DocModel.Blank(DocumentUnit.Document);
            XElement root;
            try
            {
                var xml = Regex.Replace(html, @"<(br|hr|img|meta|link)(\s[^>]*?)?\s*/?>", "<$1$2/>", RegexOptions.IgnoreCase);
                xml = Regex.Replace(xml, @"&(?!(amp|lt|gt|quot|apos|#\d+|#x[0-9a-f]+);)(\w+);", m => System.Net.WebUtility.HtmlDecode(m.Value), RegexOptions.IgnoreCase);
                root = XElement.Parse("<root>" + Regex.Replace(xml, @"<!DOCTYPE[^>]*>", "", RegexOptions.IgnoreCase) + "</root>");
            }
            catch (System.Xml.XmlException)
            {
                root = new XElement("root", System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")));
            }
            var section = (W.SectionProperties)model.BodySection.CloneNode(true);
            int width = (int)((section.GetFirstChild<W.PageSize>()?.Width?.Value ?? 11906) - (section.GetFirstChild<W.PageMargin>()?.Left?.Value ?? 1701) - (section.GetFirstChild<W.PageMargin>()?.Right?.Value ?? 850));
            var blocks = new List<OpenXmlElement>();
            Flow(root, new Css(), blocks, width, false);
            if (blocks.LastOrDefault() is not W.Paragraph) blocks.Add(new W.Paragraph());
            model.Body.RemoveAllChildren();
            blocks.ForEach(b => model.Body.AppendChild(b));
            model.Body.AppendChild(section);
            return model.SaveBytes();
        }

        static void Flow(XElement e, Css css, List<OpenXmlElement> blocks, int width, bool tight)
        {
            W.Paragraph? open = blocks.LastOrDefault() as W.Paragraph;
            W.Paragraph Open() => open ??= Add(NewParagraph(css, tight));
            W.Paragraph Add(W.Paragraph p) { blocks.Add(p); return p; }
            foreach (var node in e.Nodes())
            {
                if (node is XText text)
                {
                    var s = Regex.Replace(text.Value, @"\s+", " ");
                    if (open == null || !open.Elements<W.Run>().Any()) s = s.TrimStart();
                    if (s.Length > 0) Open().Append(new W.Run(RunProps(css), new W.Text(s) { Space = SpaceProcessingModeValues.Preserve }));
                    continue;
                }
                if (node is not XElement child) continue;
                var inner = css.Child(child);
                switch (child.Name.LocalName.ToLowerInvariant())
                {
                    case "head" or "style" or "script" or "title":
                        break;
                    case "br":
                        Open().Append(new W.Run(RunProps(css), new W.Break()));
                        break;
                    case "table":
                        blocks.Add(Table(child, inner, width));
                        open = null;
                        break;
                    case "p" or "div" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "li" or "tr" or "ul" or "ol" or "body" or "html":
                        open = null;
                        blocks.Add(NewParagraph(inner, tight));
                        Flow(child, inner, blocks, width, tight);
                        if (blocks.LastOrDefault() is W.Paragraph last && !last.Elements<W.Run>().Any() && blocks.Count > 1) blocks.Remove(last);
                        open = null;
                        break;
                    default:
                        Open();
                        Flow(child, inner, blocks, width, tight);
                        open = blocks.LastOrDefault() as W.Paragraph;
                        break;
                }
            }
        }

        static W.Paragraph NewParagraph(Css css, bool tight)
        {
            var pPr = new W.ParagraphProperties();
            if (tight) pPr.SpacingBetweenLines = new W.SpacingBetweenLines { Before = "0", After = "0", Line = "240", LineRule = W.LineSpacingRuleValues.Auto };
            if (css.Get("text-align") is { } align)
                pPr.Justification = new W.Justification { Val = align.ToLowerInvariant() switch { "center" => W.JustificationValues.Center, "right" => W.JustificationValues.Right, "justify" => W.JustificationValues.Both, _ => W.JustificationValues.Left } };
            return new W.Paragraph(pPr);
        }

        static W.RunProperties RunProps(Css css)
        {
            var props = new W.RunProperties();
            if (css.Get("font-family") is { } family)
            {
                var name = family.Split(',')[0].Trim().Trim('\'', '"');
                props.RunFonts = new W.RunFonts { Ascii = name, HighAnsi = name, ComplexScript = name, EastAsia = name };
            }
            if (css.Get("font-weight") is { } weight && (weight.Equals("bold", StringComparison.OrdinalIgnoreCase) || int.TryParse(weight, out var w) && w >= 600))
                props.Bold = new W.Bold();
            if (css.Get("font-style")?.Equals("italic", StringComparison.OrdinalIgnoreCase) == true)
                props.Italic = new W.Italic();
            if (css.Get("color") is { } color && Regex.Match(color, "^#([0-9a-fA-F]{6})$") is { Success: true } c)
                props.Color = new W.Color { Val = c.Groups[1].Value };
            if (Length(css.Get("font-size"), 1) is double pt)
            {
                var half = ((int)Math.Round(pt * 2)).ToString();
                props.FontSize = new W.FontSize { Val = half };
                props.FontSizeComplexScript = new W.FontSizeComplexScript { Val = half };
            }
            return props;
        }

        /// <summary>A CSS length in points (pt, px, em scaled by the given size).</summary>
        static double? Length(string? value, double em)
        {
            var m = Regex.Match(value ?? "", @"^([\d.]+)\s*(pt|px|em)?$");
            if (!m.Success || !double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) return null;
            return m.Groups[2].Value switch { "px" => v * 0.75, "em" => v * 12 * em, _ => v };
        }

        static W.Table Table(XElement table, Css css, int width)
        {
            var rows = table.Descendants().Where(d => d.Name.LocalName.Equals("tr", StringComparison.OrdinalIgnoreCase) && d.Ancestors().First(a => a.Name.LocalName.Equals("table", StringComparison.OrdinalIgnoreCase)) == table).ToList();
            List<XElement> Cells(XElement row) => row.Elements().Where(c => c.Name.LocalName is "td" or "th").ToList();
            int Span(XElement cell) => int.TryParse((string?)cell.Attribute("colspan"), out var n) && n > 0 ? n : 1;
            int columns = Math.Max(1, rows.Select(r => Cells(r).Sum(Span)).DefaultIfEmpty(1).Max());
            if (Percent(css.Get("width")) is double tableShare) width = (int)(width * tableShare);
            var grid = Enumerable.Repeat(width / columns, columns).ToArray();
            var sample = rows.Select(Cells).FirstOrDefault(cs => cs.Sum(Span) == columns && cs.All(c => Span(c) == 1 && Percent(css.Child(c).Get("width")) != null));
            if (sample != null)
                for (int i = 0; i < columns; i++) grid[i] = (int)(width * Percent(css.Child(sample[i]).Get("width"))!.Value);
            var result = new W.Table(
                new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Dxa, Width = grid.Sum().ToString() }, new W.TableLayout { Type = W.TableLayoutValues.Fixed }),
                new W.TableGrid(grid.Select(g => new W.GridColumn { Width = g.ToString() })));
            foreach (var row in rows)
            {
                var tr = new W.TableRow();
                int at = 0;
                foreach (var cell in Cells(row))
                {
                    var cellCss = css.Child(row).Child(cell);
                    int span = Math.Min(Span(cell), columns - at);
                    if (span <= 0) break;
                    var props = new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = grid.Skip(at).Take(span).Sum().ToString() });
                    if (span > 1) props.GridSpan = new W.GridSpan { Val = span };
                    if (cellCss.Get("border") is { } border && !border.Contains("none") && !border.StartsWith("0"))
                        props.TableCellBorders = new W.TableCellBorders(new W.TopBorder { Val = W.BorderValues.Single, Size = 4, Color = "000000" }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4, Color = "000000" },
                            new W.BottomBorder { Val = W.BorderValues.Single, Size = 4, Color = "000000" }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4, Color = "000000" });
                    if (cellCss.Get("vertical-align") is { } valign)
                        props.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = valign == "middle" ? W.TableVerticalAlignmentValues.Center : valign == "bottom" ? W.TableVerticalAlignmentValues.Bottom : W.TableVerticalAlignmentValues.Top };
                    var content = new List<OpenXmlElement>();
                    Flow(cell, cellCss, content, grid.Skip(at).Take(span).Sum(), true);
                    if (content.LastOrDefault() is not W.Paragraph) content.Add(NewParagraph(cellCss, true));
                    tr.Append(new W.TableCell(new OpenXmlElement[] { props }.Concat(content)));
                    at += span;
                }
                if (tr.HasChildren) result.Append(tr);
            }
            return result;
        }

        static double? Percent(string? value) => value != null && value.EndsWith("%") && double.TryParse(value.TrimEnd('%'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v / 100 : null;
    }
}

namespace DevExpress.XtraRichEdit.API.Layout
{
    /// <summary>The pages of a document as LibreOffice lays it out.</summary>
    public class DocumentLayout
    {
        readonly RichEditDocumentServer server;
        internal DocumentLayout(RichEditDocumentServer server) => this.server = server;
        /// <summary>
        /// The count is that of LibreOffice's PDF, so it can differ from what DevExpress's own
        /// layout would give. The first call after any change that bumps the model's Version runs
        /// LibreOffice again.
        /// </summary>
        public int GetPageCount() => server.Model.PageCount();
        /// <summary>
        /// Unlike DevExpress, where MainContentRange covers the text on the page, Length is always
        /// 0 here. Start is the start of the section that the page opens or continues, not the
        /// page's first character, and an index past the last page gives the last page's value.
        /// </summary>
        public LayoutPage GetPage(int index) => new(new FixedRange(server.Model.PageStart(index), 0));
    }

    public class LayoutPage
    {
        internal LayoutPage(FixedRange range) => MainContentRange = range;
        public FixedRange MainContentRange { get; }
    }

    public struct FixedRange
    {
        public FixedRange(int start, int length) { Start = start; Length = length; }
        public int Start { get; }
        public int Length { get; }
    }
}
