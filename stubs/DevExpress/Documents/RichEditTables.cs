// Stand-in for DevExpress.XtraRichEdit.API.Native (DevExpress can't be had), continued: sections with
// their page setup, headers and footers, tables with rows, cells, merges, widths and borders, and
// fields, over the markup of the .docx (DocumentFormat.OpenXml).
using System.Collections;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DevExpress.Drawing.Printing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum HeaderFooterType { First, Odd, Primary = Odd, Even }
    public enum SectionStartType { Continuous, Column, NextPage, EvenPage, OddPage }
    public enum SectionGutterPosition { Left, Right }
    public enum WidthType { None, Auto, FiftiethsOfPercent, Fixed }
    public enum HeightType { Auto, AtLeast, Exact }
    public enum TableLayoutType { Autofit, Fixed }
    public enum AutoFitBehaviorType { FixedColumnWidth, Window, Contents }
    public enum BorderLineStyle { None, Single, Double, Dotted, Dashed, Thick }
    public enum TableCellVerticalAlignment { Top, Center, Bottom }

    public class SectionCollection : IEnumerable<Section>
    {
        readonly Document document;
        internal SectionCollection(Document document) => this.document = document;
        List<Section> All => document.Model.Sections().Select(s => document.Model.Wrap(s, () => new Section(document, s))).ToList();
        public int Count => All.Count;
        public Section this[int index] => All[index];
        public IEnumerator<Section> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Section
    {
        static readonly string[] Order = { "headerReference", "footerReference", "footnotePr", "endnotePr", "type", "pgSz", "pgMar", "paperSrc", "pgBorders", "lnNumType", "pgNumType", "cols", "formProt", "vAlign", "noEndnote", "titlePg", "textDirection", "bidi", "rtlGutter", "docGrid", "printerSettings", "sectPrChange" };
        internal readonly Document Document;
        internal readonly W.SectionProperties Props;
        internal Section(Document document, W.SectionProperties props) { Document = document; Props = props; }
        DocModel Model => Document.Model;
        internal T Put<T>(T child) where T : OpenXmlElement { Ox.Put(Props, child, Order); Model.Changed(); return child; }

        public DocumentRange Range
        {
            get
            {
                var all = Model.Sections();
                int i = all.IndexOf(Props);
                int Close(W.SectionProperties s) => s.Parent is W.ParagraphProperties pPr ? Document.Index.Spans[pPr.Parent!].End : Document.Index.Text.Length;
                return new DocumentRange(Document, i == 0 ? 0 : Close(all[i - 1]), Close(Props));
            }
        }

        public SectionMargins Margins => new(this);
        public SectionPage Page => new(this);
        public SectionColumns Columns => new(this);
        public SectionPageNumbering PageNumbering => new(this);
        public bool DifferentFirstPage
        {
            get => Props.GetFirstChild<W.TitlePage>() is { } t && (t.Val?.Value ?? true);
            set { if (value) Put(new W.TitlePage()); else { Props.RemoveAllChildren<W.TitlePage>(); Model.Changed(); } }
        }
        public bool RightToLeft
        {
            get => Props.GetFirstChild<W.BiDi>() is { } b && (b.Val?.Value ?? true);
            set { if (value) Put(new W.BiDi()); else { Props.RemoveAllChildren<W.BiDi>(); Model.Changed(); } }
        }
        public SectionStartType StartType
        {
            get => Props.GetFirstChild<W.SectionType>()?.Val?.Value is { } v ? (SectionStartType)Enum.Parse(typeof(SectionStartType), v.ToString(), true) : SectionStartType.NextPage;
            set => Put(new W.SectionType { Val = new W.SectionMarkValues(char.ToLower(value.ToString()[0]) + value.ToString().Substring(1)) });
        }

        internal int TextWidthTwips
        {
            get
            {
                var size = Props.GetFirstChild<W.PageSize>();
                var margin = Props.GetFirstChild<W.PageMargin>();
                return (int)((size?.Width?.Value ?? 11906) - (margin?.Left?.Value ?? 1440) - (margin?.Right?.Value ?? 1440));
            }
        }

        static W.HeaderFooterValues Kind(HeaderFooterType type)
            => type == HeaderFooterType.First ? W.HeaderFooterValues.First : type == HeaderFooterType.Even ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;

        OpenXmlPart? Own(bool header, HeaderFooterType type)
        {
            var id = (header ? Props.Elements<W.HeaderReference>().Cast<W.HeaderFooterReferenceType>() : Props.Elements<W.FooterReference>())
                .FirstOrDefault(r => r.Type?.Value == Kind(type))?.Id?.Value;
            return id == null ? null : Model.Main.GetPartById(id);
        }

        /// <summary>The part of this kind the section shows: its own or, as in Word, the nearest earlier section's.</summary>
        OpenXmlPart? Resolve(bool header, HeaderFooterType type)
        {
            var all = Model.Sections();
            for (int i = all.IndexOf(Props); i >= 0; i--)
                if (Model.Wrap(all[i], () => new Section(Document, all[i])).Own(header, type) is { } part)
                    return part;
            return null;
        }

        OpenXmlPart Create(bool header, HeaderFooterType type, OpenXmlElement? content = null)
        {
            OpenXmlPart part;
            if (header) { var h = Model.Main.AddNewPart<HeaderPart>(); h.Header = new W.Header(content?.ChildElements.Select(c => c.CloneNode(true)) ?? new[] { new W.Paragraph() }); part = h; }
            else { var f = Model.Main.AddNewPart<FooterPart>(); f.Footer = new W.Footer(content?.ChildElements.Select(c => c.CloneNode(true)) ?? new[] { new W.Paragraph() }); part = f; }
            Importer.Namespaces(content ?? Model.Main.Document, part.RootElement!);
            var id = Model.Main.GetIdOfPart(part);
            var kind = Kind(type);
            foreach (var old in Props.Elements<W.HeaderFooterReferenceType>().Where(r => r.LocalName == (header ? "headerReference" : "footerReference") && r.Type?.Value == kind).ToList())
                old.Remove();
            Props.PrependChild<OpenXmlElement>(header ? new W.HeaderReference { Type = kind, Id = id } : new W.FooterReference { Type = kind, Id = id });
            Model.Changed();
            return part;
        }

        SubDocument Sub(OpenXmlPart part) => Model.Wrap(part.RootElement!, () => new SubDocument(Model, part.RootElement!, part));

        public bool HasHeader(HeaderFooterType type) => Resolve(true, type) != null;
        public bool HasFooter(HeaderFooterType type) => Resolve(false, type) != null;
        public SubDocument BeginUpdateHeader(HeaderFooterType type) => Sub(Resolve(true, type) ?? Create(true, type));
        public SubDocument BeginUpdateFooter(HeaderFooterType type) => Sub(Resolve(false, type) ?? Create(false, type));
        /// <summary>
        /// The SubDocument argument is ignored in this stub, and the call only marks the model
        /// changed. Edits made through the header or footer document are already written into its
        /// part, so there is nothing else for the call to finish.
        /// </summary>
        public void EndUpdateHeader(SubDocument document) => Model.Changed();
        public void EndUpdateFooter(SubDocument document) => Model.Changed();
        public void UnlinkHeaderFromPrevious(HeaderFooterType type) => Unlink(true, type);
        public void UnlinkFooterFromPrevious(HeaderFooterType type) => Unlink(false, type);

        /// <summary>Gives the section its own copy of a header or footer it shares with the previous section.</summary>
        void Unlink(bool header, HeaderFooterType type)
        {
            var all = Model.Sections();
            int i = all.IndexOf(Props);
            if (i == 0) return;
            var shared = Model.Wrap(all[i - 1], () => new Section(Document, all[i - 1])).Resolve(header, type);
            var own = Own(header, type);
            if (shared == null || own != null && own != shared) return;
            var part = Create(header, type, shared.RootElement);
            Importer.CopyRelationships(part.RootElement!, shared, part);
        }
    }

    public class SectionMargins
    {
        readonly Section section;
        internal SectionMargins(Section section) => this.section = section;
        W.PageMargin M => section.Props.GetFirstChild<W.PageMargin>() ?? section.Put(new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1440, Right = 1440, Header = 720, Footer = 720, Gutter = 0 });
        float U(double twips) => section.Document.ToUnits(twips);
        int T(float value) => section.Document.ToTwips(value);
        void Changed() => section.Document.Model.Changed();
        public float Left { get => U(M.Left?.Value ?? 0); set { M.Left = (uint)Math.Max(0, T(value)); Changed(); } }
        public float Right { get => U(M.Right?.Value ?? 0); set { M.Right = (uint)Math.Max(0, T(value)); Changed(); } }
        public float Top { get => U(M.Top?.Value ?? 0); set { M.Top = T(value); Changed(); } }
        public float Bottom { get => U(M.Bottom?.Value ?? 0); set { M.Bottom = T(value); Changed(); } }
        public float HeaderOffset { get => U(M.Header?.Value ?? 0); set { M.Header = (uint)Math.Max(0, T(value)); Changed(); } }
        public float FooterOffset { get => U(M.Footer?.Value ?? 0); set { M.Footer = (uint)Math.Max(0, T(value)); Changed(); } }
        public float Gutter { get => U(M.Gutter?.Value ?? 0); set { M.Gutter = (uint)Math.Max(0, T(value)); Changed(); } }
        public SectionGutterPosition GutterPosition
        {
            get => section.Props.GetFirstChild<W.GutterOnRight>() != null ? SectionGutterPosition.Right : SectionGutterPosition.Left;
            set { if (value == SectionGutterPosition.Right) section.Put(new W.GutterOnRight()); else { section.Props.RemoveAllChildren<W.GutterOnRight>(); Changed(); } }
        }
    }

    public class SectionPage
    {
        /// <summary>
        /// This stub knows only these five paper kinds, while DevExpress covers the full paper
        /// list. Setting any other kind except Custom throws from First. A page size that matches
        /// none of the five reads back as the enum's default value.
        /// </summary>
        static readonly (DXPaperKind Kind, int Short, int Long)[] Sizes = { (DXPaperKind.Letter, 12240, 15840), (DXPaperKind.Legal, 12240, 20160), (DXPaperKind.A3, 16838, 23811), (DXPaperKind.A4, 11906, 16838), (DXPaperKind.A5, 8391, 11906) };
        readonly Section section;
        internal SectionPage(Section section) => this.section = section;
        W.PageSize S => section.Props.GetFirstChild<W.PageSize>() ?? section.Put(new W.PageSize { Width = 11906, Height = 16838 });

        public float Width { get => section.Document.ToUnits(S.Width?.Value ?? 0); set { S.Width = (uint)section.Document.ToTwips(value); section.Document.Model.Changed(); } }
        public float Height { get => section.Document.ToUnits(S.Height?.Value ?? 0); set { S.Height = (uint)section.Document.ToTwips(value); section.Document.Model.Changed(); } }

        public bool Landscape
        {
            get => S.Orient?.Value == W.PageOrientationValues.Landscape;
            set
            {
                var s = S;
                s.Orient = value ? W.PageOrientationValues.Landscape : null;
                uint w = s.Width?.Value ?? 11906, h = s.Height?.Value ?? 16838;
                if (value != w > h) (s.Width, s.Height) = (h, w);
                section.Document.Model.Changed();
            }
        }

        public DXPaperKind PaperKind
        {
            get
            {
                uint w = S.Width?.Value ?? 0, h = S.Height?.Value ?? 0;
                return Sizes.FirstOrDefault(k => Math.Abs(k.Short - Math.Min(w, h)) < 30 && Math.Abs(k.Long - Math.Max(w, h)) < 30).Kind;
            }
            set
            {
                if (value == DXPaperKind.Custom) return;
                var size = Sizes.First(k => k.Kind == value);
                bool landscape = Landscape;
                S.Width = (uint)(landscape ? size.Long : size.Short);
                S.Height = (uint)(landscape ? size.Short : size.Long);
                section.Document.Model.Changed();
            }
        }
    }

    /// <summary>The column setup of a section (its w:cols).</summary>
    public class SectionColumnCollection
    {
        internal readonly W.Columns? Columns;
        internal SectionColumnCollection(W.Columns? columns) => Columns = columns;
    }

    public class SectionColumns
    {
        readonly Section section;
        internal SectionColumns(Section section) => this.section = section;
        public SectionColumnCollection GetColumns() => new((W.Columns?)section.Props.GetFirstChild<W.Columns>()?.CloneNode(true));
        public void SetColumns(SectionColumnCollection columns)
        {
            if (columns.Columns != null) section.Put((W.Columns)columns.Columns.CloneNode(true));
            else { section.Props.RemoveAllChildren<W.Columns>(); section.Document.Model.Changed(); }
        }
    }

    public class SectionPageNumbering
    {
        readonly Section section;
        internal SectionPageNumbering(Section section) => this.section = section;
        W.PageNumberType N => section.Props.GetFirstChild<W.PageNumberType>() ?? section.Put(new W.PageNumberType());
        public bool ContinueNumbering { get => N.Start == null; set { if (value) N.Start = null; section.Document.Model.Changed(); } }
        public int FirstPageNumber { get => N.Start?.Value ?? 1; set { N.Start = value; section.Document.Model.Changed(); } }
    }

    public class TableCollection : IEnumerable<Table>
    {
        readonly Document document;
        internal TableCollection(Document document) => this.document = document;
        List<Table> All => document.Model.Body.Descendants<W.Table>().Where(t => !t.Ancestors<W.TextBoxContent>().Any()).Select(Wrap).ToList();
        Table Wrap(W.Table t) => document.Model.Wrap(t, () => new Table(document, t));
        public int Count => All.Count;
        public Table this[int index] => All[index];
        public IEnumerator<Table> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The tables (of any nesting) that the range touches.</summary>
        public IList<Table> Get(DocumentRange range)
            => All.Where(t => document.Index.Spans.TryGetValue(t.El, out var s) && s.Start < range.End.Pos && s.End > range.Start.Pos).ToList();

        /// <summary>A new table with single borders, its cells as wide as the text allows, put at the position (the paragraph there is split).</summary>
        public Table Create(DocumentPosition position, int rows, int columns, AutoFitBehaviorType behavior)
        {
            int pos = position.Pos;
            var host = document.Index.SegAt(pos).Para;
            int width = document.GetSection(position).TextWidthTwips / columns;
            var pPr = (W.ParagraphProperties?)host.ParagraphProperties?.CloneNode(true);
            if (pPr != null) pPr.SectionProperties = null;
            var table = new W.Table(
                new W.TableProperties(
                    behavior == AutoFitBehaviorType.Window ? new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" } : new W.TableWidth { Type = W.TableWidthUnitValues.Dxa, Width = (width * columns).ToString() },
                    TableBorders.Single()),
                new W.TableGrid(Enumerable.Range(0, columns).Select(_ => new W.GridColumn { Width = width.ToString() })));
            for (int r = 0; r < rows; r++)
                table.Append(new W.TableRow(Enumerable.Range(0, columns).Select(_ => new W.TableCell(
                    new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = width.ToString() }),
                    pPr == null ? new W.Paragraph() : new W.Paragraph(pPr.CloneNode(true))))));
            if (document.Index.Spans[host].Start != pos)
            {
                var (parent, before) = document.AnchorAt(pos);
                Ox.SplitParagraph(host, parent, before);
            }
            host.InsertBeforeSelf(table);
            document.Model.Changed();
            return Wrap(table);
        }
    }

    public class Table
    {
        internal readonly SubDocument Doc;
        internal readonly W.Table El;
        internal Table(SubDocument doc, W.Table el) { Doc = doc; El = el; }
        internal W.TableProperties Props => El.GetFirstChild<W.TableProperties>() ?? El.PrependChild(new W.TableProperties());
        internal List<W.TableRow> RowElements => El.Elements<W.TableRow>().ToList();
        internal TableRow Row(W.TableRow row) => Doc.Model.Wrap(row, () => new TableRow(this, row));

        public DocumentRange Range => Doc.Span(El);
        public TableRowCollection Rows => new(this);
        public TableCell this[int row, int column] => Rows[row].Cells[column];
        public int NestingLevel => El.Ancestors<W.Table>().Count();
        public TableBorders Borders => new(this);
        /// <summary>
        /// Both methods do nothing in this stub, so each table change is written at once and marks
        /// the model changed. In DevExpress, BeginUpdate holds back table updates until the
        /// matching EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        public WidthType PreferredWidthType
        {
            get => Width.From(Props.TableWidth?.Type?.Value);
            set { Props.TableWidth = new W.TableWidth { Type = Width.To(value), Width = Props.TableWidth?.Width ?? "0" }; Doc.Model.Changed(); }
        }

        public float PreferredWidth
        {
            // This property can only be set in this stub, unlike DevExpress, where it can also be
            // read. The same holds here for TableLayout, the row's Height, HeightType and
            // RepeatAsHeaderRow, the cell's VerticalAlignment, and the border's LineStyle and
            // LineThickness.
            set { Props.TableWidth = new W.TableWidth { Type = Props.TableWidth?.Type ?? W.TableWidthUnitValues.Dxa, Width = Width.Value(Doc, PreferredWidthType, value) }; Doc.Model.Changed(); }
        }

        /// <summary>Fixed keeps the set widths; Autofit lets them follow the content and, as Word lays it out, keeps the table within the text width.</summary>
        public TableLayoutType TableLayout
        {
            set
            {
                Props.TableLayout = new W.TableLayout { Type = value == TableLayoutType.Fixed ? W.TableLayoutValues.Fixed : W.TableLayoutValues.Autofit };
                if (value == TableLayoutType.Autofit && NestingLevel == 0 && Doc is Document d)
                {
                    var grid = El.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().ToList() ?? new();
                    double total = grid.Sum(g => double.TryParse(g.Width?.Value, out var w) ? w : 0);
                    double limit = d.GetSection(Range.Start).TextWidthTwips;
                    if (total > limit)
                    {
                        double k = limit / total;
                        string Scale(string? w) => double.TryParse(w, out var v) ? ((int)(v * k)).ToString() : w ?? "0";
                        grid.ForEach(g => g.Width = Scale(g.Width?.Value));
                        foreach (var tcW in El.Descendants<W.TableCellWidth>().Where(w => w.Type?.Value == W.TableWidthUnitValues.Dxa && w.Ancestors<W.Table>().First() == El))
                            tcW.Width = Scale(tcW.Width?.Value);
                        if (Props.TableWidth is { } tw && tw.Type?.Value == W.TableWidthUnitValues.Dxa) tw.Width = Scale(tw.Width?.Value);
                    }
                }
                Doc.Model.Changed();
            }
        }

        /// <summary>Merges the rectangle of cells from one corner to the other: each row's cells become one (gridSpan), the rows are joined (vMerge); text goes to the first cell.</summary>
        public void MergeCells(TableCell first, TableCell last)
        {
            var rows = RowElements;
            int r1 = rows.IndexOf(first.Row.El), r2 = rows.IndexOf(last.Row.El);
            if (r1 > r2) (r1, r2) = (r2, r1);
            int g1 = Math.Min(first.GridStart, last.GridStart), g2 = Math.Max(first.GridStart + first.Span, last.GridStart + last.Span) - 1;
            W.TableCell? top = null;
            for (int r = r1; r <= r2; r++)
            {
                var cells = rows[r].Elements<W.TableCell>().Where(c => TableCell.StartOf(c) >= g1 && TableCell.StartOf(c) <= g2).ToList();
                if (cells.Count == 0) continue;
                var keep = cells[0];
                var widths = cells.Select(c => c.TableCellProperties?.TableCellWidth).ToList();
                foreach (var other in cells.Skip(1))
                {
                    MoveContent(other, keep);
                    other.Remove();
                }
                var props = keep.TableCellProperties ??= new W.TableCellProperties();
                props.GridSpan = g2 > g1 ? new W.GridSpan { Val = g2 - g1 + 1 } : null;
                if (widths.All(w => w?.Type?.Value == W.TableWidthUnitValues.Dxa))
                    props.TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = widths.Sum(w => int.TryParse(w!.Width?.Value, out var v) ? v : 0).ToString() };
                if (r2 > r1)
                {
                    props.VerticalMerge = r == r1 ? new W.VerticalMerge { Val = W.MergedCellValues.Restart } : new W.VerticalMerge();
                    if (r == r1) top = keep;
                    else if (top != null) MoveContent(keep, top);
                }
            }
            Doc.Model.Changed();
        }

        /// <summary>Moves the text of a cell to the end of another, leaving an empty paragraph.</summary>
        static void MoveContent(W.TableCell from, W.TableCell to)
        {
            var blocks = from.ChildElements.Where(e => e is W.Paragraph or W.Table or W.SdtBlock).ToList();
            if (!blocks.Any(Ox.HasContent)) return;
            var mark = blocks.OfType<W.Paragraph>().FirstOrDefault()?.ParagraphProperties?.CloneNode(true);
            if (!to.ChildElements.Where(e => e is W.Paragraph or W.Table or W.SdtBlock).Any(Ox.HasContent))
                to.ChildElements.Where(e => e is W.Paragraph or W.Table or W.SdtBlock).ToList().ForEach(e => e.Remove());
            foreach (var b in blocks) { b.Remove(); to.Append(b); }
            from.Append(mark == null ? new W.Paragraph() : new W.Paragraph(mark));
        }
    }

    internal static class Width
    {
        public static WidthType From(W.TableWidthUnitValues? unit)
            => unit == W.TableWidthUnitValues.Dxa ? WidthType.Fixed : unit == W.TableWidthUnitValues.Pct ? WidthType.FiftiethsOfPercent : unit == W.TableWidthUnitValues.Auto ? WidthType.Auto : WidthType.None;
        public static W.TableWidthUnitValues To(WidthType type)
            => type switch { WidthType.Fixed => W.TableWidthUnitValues.Dxa, WidthType.FiftiethsOfPercent => W.TableWidthUnitValues.Pct, WidthType.Auto => W.TableWidthUnitValues.Auto, _ => W.TableWidthUnitValues.Nil };
        public static string Value(SubDocument doc, WidthType type, float value)
            => (type == WidthType.Fixed ? doc.ToTwips(value) : (int)Math.Round(value)).ToString();
    }

    public class TableRowCollection : IEnumerable<TableRow>
    {
        readonly Table table;
        internal TableRowCollection(Table table) => this.table = table;
        List<TableRow> All => table.RowElements.Select(table.Row).ToList();
        public int Count => table.RowElements.Count;
        public TableRow this[int index] => table.Row(table.RowElements[index]);
        public IEnumerator<TableRow> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Adds an empty row shaped as the last one.</summary>
        public TableRow Append()
        {
            var last = table.RowElements.Last();
            var row = (W.TableRow)last.CloneNode(true);
            row.ClearAllAttributes();
            foreach (var cell in row.Elements<W.TableCell>())
            {
                if (cell.TableCellProperties is { } props) props.VerticalMerge = null;
                var first = cell.Elements<W.Paragraph>().FirstOrDefault();
                var pPr = first?.ParagraphProperties?.CloneNode(true);
                cell.ChildElements.Where(e => e is not W.TableCellProperties).ToList().ForEach(e => e.Remove());
                cell.Append(pPr == null ? new W.Paragraph() : new W.Paragraph(pPr));
            }
            last.InsertAfterSelf(row);
            table.Doc.Model.Changed();
            return table.Row(row);
        }
    }

    public class TableRow
    {
        internal readonly Table Table;
        internal readonly W.TableRow El;
        internal TableRow(Table table, W.TableRow el) { Table = table; El = el; }
        W.TableRowProperties Props => El.TableRowProperties ??= new W.TableRowProperties();
        internal TableCell Cell(W.TableCell cell) => Table.Doc.Model.Wrap(cell, () => new TableCell(this, cell));

        public TableCellCollection Cells => new(() => El.Elements<W.TableCell>().Select(Cell));
        public TableCell LastCell => Cell(El.Elements<W.TableCell>().Last());
        public int Index => Table.RowElements.IndexOf(El);
        public DocumentRange Range => Table.Doc.Span(El);

        public float Height
        {
            set
            {
                var h = Props.GetFirstChild<W.TableRowHeight>() ?? Props.AppendChild(new W.TableRowHeight());
                h.Val = (uint)Math.Max(0, Table.Doc.ToTwips(value));
                Table.Doc.Model.Changed();
            }
        }

        public HeightType HeightType
        {
            set
            {
                var h = Props.GetFirstChild<W.TableRowHeight>() ?? Props.AppendChild(new W.TableRowHeight { Val = 0 });
                h.HeightType = value == HeightType.Exact ? W.HeightRuleValues.Exact : value == HeightType.AtLeast ? W.HeightRuleValues.AtLeast : W.HeightRuleValues.Auto;
                Table.Doc.Model.Changed();
            }
        }

        public bool RepeatAsHeaderRow
        {
            set
            {
                Props.RemoveAllChildren<W.TableHeader>();
                if (value) Props.AppendChild(new W.TableHeader());
                Table.Doc.Model.Changed();
            }
        }

        /// <summary>Removes the row; a vertical merge that began in it begins in the next row.</summary>
        public void Delete()
        {
            var rows = Table.RowElements;
            int i = rows.IndexOf(El);
            foreach (var cell in El.Elements<W.TableCell>().Where(c => c.TableCellProperties?.VerticalMerge?.Val?.Value == W.MergedCellValues.Restart))
            {
                W.TableCell? At(int r) => r < rows.Count ? rows[r].Elements<W.TableCell>().FirstOrDefault(c => TableCell.StartOf(c) == TableCell.StartOf(cell)) : null;
                bool Continues(W.TableCell? c) => c?.TableCellProperties?.VerticalMerge is { } m && (m.Val == null || m.Val.Value == W.MergedCellValues.Continue);
                var next = At(i + 1);
                if (!Continues(next)) continue;
                next!.TableCellProperties!.VerticalMerge = Continues(At(i + 2)) ? new W.VerticalMerge { Val = W.MergedCellValues.Restart } : null;
            }
            El.Remove();
            if (!Table.El.Elements<W.TableRow>().Any()) Table.El.Remove();
            Table.Doc.Model.Changed();
        }
    }

    /// <summary>The row's cells as they stand at each use, not a copy: deleting cells while enumerating it disturbs the enumeration.</summary>
    public class TableCellCollection : IEnumerable<TableCell>
    {
        readonly Func<IEnumerable<TableCell>> cells;
        internal TableCellCollection(Func<IEnumerable<TableCell>> cells) => this.cells = cells;
        public int Count => cells().Count();
        public TableCell this[int index] => cells().ElementAt(index);
        public IEnumerator<TableCell> GetEnumerator() => cells().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableCell
    {
        internal readonly TableRow Row;
        internal readonly W.TableCell El;
        internal TableCell(TableRow row, W.TableCell el) { Row = row; El = el; }
        W.TableCellProperties Props => El.TableCellProperties ??= new W.TableCellProperties();
        SubDocument Doc => Row.Table.Doc;

        internal static int SpanOf(W.TableCell c) => c.TableCellProperties?.GridSpan?.Val?.Value ?? 1;
        internal static int StartOf(W.TableCell c)
            => ((c.Parent as W.TableRow)?.TableRowProperties?.GetFirstChild<W.GridBefore>()?.Val?.Value ?? 0) + c.ElementsBefore().OfType<W.TableCell>().Sum(SpanOf);
        internal int GridStart => StartOf(El);
        internal int Span => SpanOf(El);

        public DocumentRange Range => Doc.Span(El);
        public TableCellBorders Borders => new(this);
        public TableCell? Previous => El.ElementsBefore().OfType<W.TableCell>().LastOrDefault() is { } p ? Row.Cell(p) : null;

        public WidthType PreferredWidthType
        {
            get => Width.From(Props.TableCellWidth?.Type?.Value);
            set { Props.TableCellWidth = new W.TableCellWidth { Type = Width.To(value), Width = Props.TableCellWidth?.Width ?? "0" }; Doc.Model.Changed(); }
        }

        /// <summary>The cell's width; a fixed one also sets its column of the table grid.</summary>
        public float PreferredWidth
        {
            set
            {
                var type = PreferredWidthType;
                var width = Width.Value(Doc, type, value);
                Props.TableCellWidth = new W.TableCellWidth { Type = Width.To(type), Width = width };
                if (type == WidthType.Fixed && Span == 1 && Row.Table.El.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().ElementAtOrDefault(GridStart) is { } column)
                    column.Width = width;
                Doc.Model.Changed();
            }
        }

        public TableCellVerticalAlignment VerticalAlignment
        {
            set
            {
                Props.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = value == TableCellVerticalAlignment.Center ? W.TableVerticalAlignmentValues.Center : value == TableCellVerticalAlignment.Bottom ? W.TableVerticalAlignmentValues.Bottom : W.TableVerticalAlignmentValues.Top };
                Doc.Model.Changed();
            }
        }

        /// <summary>Removes the cell; the cells after it move left.</summary>
        public void Delete()
        {
            var row = El.Parent;
            El.Remove();
            if (row != null && !row.Elements<W.TableCell>().Any()) row.Remove();
            Doc.Model.Changed();
        }
    }

    public class TableBorder
    {
        readonly OpenXmlElement parent;
        readonly Func<W.BorderType> make;
        readonly string[] order;
        readonly DocModel model;
        internal TableBorder(DocModel model, OpenXmlElement parent, Func<W.BorderType> make, string[] order) { this.model = model; this.parent = parent; this.make = make; this.order = order; }
        W.BorderType B { get { var b = make(); return (W.BorderType?)parent.ChildElements.FirstOrDefault(c => c.LocalName == b.LocalName) ?? Ox.Put(parent, Init(b), order); } }
        static W.BorderType Init(W.BorderType b) { b.Val = W.BorderValues.Single; b.Size = 4; b.Space = 0; b.Color = "auto"; return b; }

        public BorderLineStyle LineStyle
        {
            set
            {
                B.Val = value switch
                {
                    BorderLineStyle.None => W.BorderValues.Nil, BorderLineStyle.Double => W.BorderValues.Double, BorderLineStyle.Dotted => W.BorderValues.Dotted,
                    BorderLineStyle.Dashed => W.BorderValues.Dashed, BorderLineStyle.Thick => W.BorderValues.Thick, _ => W.BorderValues.Single,
                };
                model.Changed();
            }
        }

        /// <summary>In points.</summary>
        public float LineThickness { set { B.Size = (uint)Math.Max(2, Math.Round(value * 8)); model.Changed(); } }
    }

    public class TableBorders
    {
        internal static readonly string[] Order = { "top", "left", "start", "bottom", "right", "end", "insideH", "insideV", "tl2br", "tr2bl" };
        readonly Table table;
        internal TableBorders(Table table) => this.table = table;
        OpenXmlElement P => table.Props.TableBorders ??= new W.TableBorders();
        TableBorder Side(Func<W.BorderType> make) => new(table.Doc.Model, P, make, Order);
        public TableBorder Left => Side(() => new W.LeftBorder());
        public TableBorder Right => Side(() => new W.RightBorder());
        public TableBorder Top => Side(() => new W.TopBorder());
        public TableBorder Bottom => Side(() => new W.BottomBorder());
        public TableBorder InsideHorizontalBorder => Side(() => new W.InsideHorizontalBorder());
        public TableBorder InsideVerticalBorder => Side(() => new W.InsideVerticalBorder());

        internal static W.TableBorders Single() => new(
            new W.TopBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
            new W.LeftBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
            new W.BottomBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
            new W.RightBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
            new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
            new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" });
    }

    public class TableCellBorders
    {
        readonly TableCell cell;
        internal TableCellBorders(TableCell cell) => this.cell = cell;
        OpenXmlElement P { get { var props = cell.El.TableCellProperties ??= new W.TableCellProperties(); return props.TableCellBorders ??= new W.TableCellBorders(); } }
        TableBorder Side(Func<W.BorderType> make) => new(cell.Row.Table.Doc.Model, P, make, TableBorders.Order);
        public TableBorder Left => Side(() => new W.LeftBorder());
        public TableBorder Right => Side(() => new W.RightBorder());
        public TableBorder Top => Side(() => new W.TopBorder());
        public TableBorder Bottom => Side(() => new W.BottomBorder());
    }

    public class Field
    {
        internal Field(DocumentRange range) => Range = range;
        public DocumentRange Range { get; }
    }

    public class FieldCollection
    {
        readonly SubDocument document;
        internal FieldCollection(SubDocument document) => this.document = document;

        /// <summary>Puts a field with the code at the position (its shown value is set when it is updated, or by the viewer).</summary>
        public Field Create(DocumentPosition position, string code)
        {
            var props = document.RunPropsAt(position.Pos);
            var (parent, before) = document.AnchorAt(position.Pos);
            W.Run Run(OpenXmlElement content) { var r = new W.Run(); if (props != null) r.Append(props.CloneNode(true)); r.Append(content); return r; }
            foreach (var run in new[]
            {
                Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }),
                Run(new W.FieldCode(" " + code.Trim() + " ") { Space = SpaceProcessingModeValues.Preserve }),
                Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }),
                Run(new W.Text("1")),
                Run(new W.FieldChar { FieldCharType = W.FieldCharValues.End }),
            })
                Ox.InsertAt(parent, before, run);
            document.Model.Changed();
            return new Field(new DocumentRange(document, position.Pos, position.Pos + 1));
        }

        /// <summary>Sets the shown value of NUMPAGES fields once the pages have been counted; the others are left to Word and the viewer.</summary>
        public void Update()
        {
            // DevExpress's Update recalculates every field in the collection, but this stub
            // computes nothing. If the model has no known page count, the method returns at once
            // and changes nothing. Otherwise it only writes that count into the shown value of
            // NUMPAGES fields.
            if (document.Model.KnownPageCount is not int pages) return;
            var code = new System.Text.StringBuilder();
            int depth = 0;
            bool numPages = false, inResult = false, first = true;
            foreach (var e in document.Root.Descendants().Where(e => e is W.FieldChar or W.FieldCode or W.Text or W.SimpleField))
                switch (e)
                {
                    case W.SimpleField simple when simple.Instruction?.Value?.Trim().StartsWith("NUMPAGES", StringComparison.OrdinalIgnoreCase) == true:
                        var texts = simple.Descendants<W.Text>().ToList();
                        if (texts.Count > 0) { texts[0].Text = pages.ToString(); texts.Skip(1).ToList().ForEach(t => t.Text = ""); }
                        break;
                    case W.FieldChar fc when fc.FieldCharType?.Value == W.FieldCharValues.Begin:
                        if (depth++ == 0) { code.Clear(); inResult = false; }
                        break;
                    case W.FieldChar fc when fc.FieldCharType?.Value == W.FieldCharValues.Separate:
                        if (depth == 1) { numPages = code.ToString().Trim().StartsWith("NUMPAGES", StringComparison.OrdinalIgnoreCase); inResult = true; first = true; }
                        break;
                    case W.FieldChar fc when fc.FieldCharType?.Value == W.FieldCharValues.End:
                        if (--depth <= 0) { depth = 0; inResult = numPages = false; }
                        break;
                    case W.FieldCode instr when depth == 1 && !inResult:
                        code.Append(instr.Text);
                        break;
                    case W.Text t when depth == 1 && inResult && numPages && t.Parent is W.Run:
                        t.Text = first ? pages.ToString() : "";
                        first = false;
                        break;
                }
            document.Model.Changed(keepLayout: true);
        }
    }
}
