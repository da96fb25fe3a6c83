// Stand-in for DevExpress.XtraRichEdit.API.Native (DevExpress can't be had): the document model of
// RichEditDocumentServer over a .docx held by DocumentFormat.OpenXml. Text is addressed by character
// positions as in DevExpress: each paragraph ends with a one-position mark, pictures and other
// objects take one position, field codes take none. This file: positions, ranges, search, text,
// deletion and character and paragraph formatting.
using System.Drawing;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DevExpress.Office;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// Positions in the body and other parts are offsets into a flat text that TextIndex rebuilds
    /// from the markup whenever the model's Version or the part's root changes, so an edit that
    /// does not call Model.Changed leaves later reads on stale positions. Edits work directly on
    /// the OpenXml elements: insertion splits runs and paragraphs at an anchor, deletion trims or
    /// removes text nodes and joins paragraphs, and formatting writes run and paragraph properties.
    /// Only part of DevExpress's API is present, with far fewer formatting properties.
    /// </summary>
    [Flags]
    public enum SearchOptions { None = 0, CaseSensitive = 1, WholeWord = 2 }
    public enum InsertOptions { KeepSourceFormatting, MatchDestinationFormatting, KeepTextOnly, UseDestinationStyles }
    public enum ParagraphAlignment { Left, Right, Center, Justify }
    public enum ParagraphLineSpacing { Single, Sesquialteral, Double, Multiple, Exactly, AtLeast }

    [Flags]
    public enum ParagraphPropertiesMask
    {
        None = 0, Alignment = 1, LeftIndent = 2, RightIndent = 4, SpacingBefore = 8, SpacingAfter = 0x10, LineSpacing = 0x20,
        FirstLineIndent = 0x40, SuppressHyphenation = 0x80, SuppressLineNumbers = 0x100, ContextualSpacing = 0x200,
        PageBreakBefore = 0x400, KeepWithNext = 0x800, KeepLinesTogether = 0x1000, WidowOrphanControl = 0x2000,
        OutlineLevel = 0x4000, BackColor = 0x8000, RightToLeft = 0x10000, All = 0x1FFFF,
    }

    public class DocumentPosition
    {
        internal readonly int Pos;
        internal DocumentPosition(int pos) => Pos = pos;
        public int ToInt() => Pos;
        public override string ToString() => Pos.ToString();
    }

    public class DocumentRange
    {
        internal DocumentRange(SubDocument owner, int start, int end) { Owner = owner; Start = new DocumentPosition(start); End = new DocumentPosition(Math.Max(start, end)); }
        internal SubDocument Owner { get; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length => End.Pos - Start.Pos;
        public bool Contains(DocumentPosition position) => position.Pos >= Start.Pos && position.Pos < End.Pos;
    }

    /// <summary>A part of a document with text of its own: the body, a header or footer, a text box.</summary>
    public class SubDocument
    {
        readonly DocModel? model;
        readonly OpenXmlElement? root;
        TextIndex? index;
        int indexVersion = -1;

        internal SubDocument(DocModel? model, OpenXmlElement? root, OpenXmlPart? part) { this.model = model; this.root = root; Part = part; }

        internal virtual DocModel Model => model!;
        internal virtual OpenXmlElement Root => root!;
        internal OpenXmlPart? Part { get; }
        internal virtual OpenXmlPart Container => Part!;

        internal TextIndex Index
        {
            get
            {
                if (index == null || indexVersion != Model.Version || index.Root != Root)
                {
                    index = new TextIndex(Root);
                    indexVersion = Model.Version;
                }
                return index;
            }
        }

        internal float ToUnits(double twips) => (float)(twips / UnitMath.Twips(Model.Unit));
        internal int ToTwips(float value) => (int)Math.Round(value * UnitMath.Twips(Model.Unit));
        internal DocumentRange Span(OpenXmlElement e) { var (a, b) = Index.Spans[e]; return new DocumentRange(this, a, b); }

        public DocumentRange Range => new(this, 0, Index.Text.Length);
        public DocumentRange CreateRange(int start, int length) => new(this, start, start + length);
        public string Text => GetText(Range);
        public string GetText(DocumentRange range)
        {
            var text = Index.Text;
            int a = Math.Min(range.Start.Pos, text.Length), b = Math.Min(range.End.Pos, text.Length);
            return text.Substring(a, b - a).Replace("\r", "\r\n");
        }

        public FieldCollection Fields => new(this);
        public ShapeCollection Shapes => new(this);

        public DocumentRange[] FindAll(string text, SearchOptions options)
        {
            text = text.Replace("\r\n", "\r");
            var hay = Index.Text;
            var comparison = options.HasFlag(SearchOptions.CaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var found = new List<DocumentRange>();
            if (text.Length == 0) return found.ToArray();
            for (int i = hay.IndexOf(text, comparison); i >= 0; i = hay.IndexOf(text, i + 1, comparison))
            {
                if (options.HasFlag(SearchOptions.WholeWord)
                    && (IsWord(text[0]) && i > 0 && IsWord(hay[i - 1]) || IsWord(text[^1]) && i + text.Length < hay.Length && IsWord(hay[i + text.Length])))
                    continue;
                found.Add(new DocumentRange(this, i, i + text.Length));
                i += text.Length - 1;
            }
            return found.ToArray();
            static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_';
        }

        public int ReplaceAll(string find, string replace, SearchOptions options)
        {
            var found = FindAll(find, options);
            foreach (var range in Enumerable.Reverse(found))
                Replace(range, replace);
            return found.Length;
        }

        /// <summary>Puts the text in place of the range, in the formatting of the range's first character.</summary>
        public void Replace(DocumentRange range, string text)
        {
            var ix = Index;
            int a = range.Start.Pos, b = range.End.Pos;
            var seg = ix.SegAt(a);
            if (seg.Kind == SegKind.Text && b <= seg.End && text.IndexOfAny(new[] { '\r', '\n', '\t', '\v' }) < 0)
            {
                var t = (W.Text)seg.Node;
                t.Text = t.Text.Remove(a - seg.Start, b - a).Insert(a - seg.Start, text);
                t.Space = SpaceProcessingModeValues.Preserve;
                Model.Changed();
                return;
            }
            var props = seg.Kind == SegKind.Mark ? RunPropsAt(a) : (seg.Node.Parent as W.Run)?.RunProperties?.CloneNode(true) as W.RunProperties;
            Delete(range);
            Insert(a, text, props);
        }

        public DocumentRange InsertText(DocumentPosition position, string text) => Insert(position.Pos, text, RunPropsAt(position.Pos));
        public DocumentRange AppendText(string text) => InsertText(Range.End, text);

        /// <summary>Formatting for text typed at a position: that of the character before it, else after it, else of the paragraph mark.</summary>
        internal W.RunProperties? RunPropsAt(int pos)
        {
            var ix = Index;
            var here = ix.SegAt(pos);
            if (pos > 0 && here.Start == pos && ix.SegAt(pos - 1) is { Kind: not SegKind.Mark } before && before.Para == here.Para)
                here = ix.SegAt(pos - 1);
            if (here.Kind != SegKind.Mark)
                return (here.Node.Parent as W.Run)?.RunProperties?.CloneNode(true) as W.RunProperties;
            var mark = here.Para.ParagraphProperties?.ParagraphMarkRunProperties;
            return mark == null ? null : new W.RunProperties(mark.ChildElements.Where(c => c is not (W.Inserted or W.Deleted or W.MoveFrom or W.MoveTo)).Select(c => c.CloneNode(true)));
        }

        /// <summary>Inserts text with the given formatting; line breaks start new paragraphs, tabs and vertical tabs become tab and break marks.</summary>
        internal DocumentRange Insert(int pos, string text, W.RunProperties? props)
        {
            var lines = text.Replace("\r\n", "\n").Split('\r', '\n');
            var (parent, before) = AnchorAt(pos);
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    var paragraph = Ox.SplitParagraph(parent as W.Paragraph ?? parent.Ancestors<W.Paragraph>().First(), parent, before);
                    (parent, before) = (paragraph, Ox.FirstContent(paragraph));
                }
                if (lines[i].Length > 0)
                    Ox.InsertAt(parent, before, Ox.MakeRun(lines[i], props));
            }
            Model.Changed();
            return new DocumentRange(this, pos, pos + lines.Sum(l => l.Length) + lines.Length - 1);
        }

        /// <summary>Where new inline content goes at a position: runs are split so that it falls between elements.</summary>
        internal (OpenXmlElement Parent, OpenXmlElement? Before) AnchorAt(int pos)
        {
            var seg = Index.SegAt(pos);
            Model.Changed();
            switch (seg.Kind)
            {
                case SegKind.Mark:
                    return (seg.Para, null);
                case SegKind.Text when pos > seg.Start:
                    var right = Ox.SplitRun((W.Run)seg.Node.Parent!, seg.Node, pos - seg.Start);
                    return (right.Parent!, right);
                default:
                    if (seg.Node.Parent is not W.Run run) return (seg.Node.Parent!, seg.Node);
                    var r = Ox.SplitRun(run, seg.Node, 0);
                    return (r.Parent!, r);
            }
        }

        /// <summary>Removes the range: text and objects in it, tables wholly in it, and paragraph marks
        /// (a paragraph whose mark goes joins the next one; the last paragraph of a cell or part stays).</summary>
        public void Delete(DocumentRange range)
        {
            var ix = Index;
            int a = range.Start.Pos, b = Math.Min(range.End.Pos, ix.Text.Length);
            if (a >= b) return;
            var tables = ix.Spans.Where(s => s.Key is W.Table && s.Value.Start >= a && s.Value.End <= b).Select(s => s.Key).ToList();
            tables.RemoveAll(t => t.Ancestors<W.Table>().Any(tables.Contains));
            bool Gone(W.Paragraph p) => p.Ancestors<W.Table>().Any(tables.Contains);
            var marks = new List<W.Paragraph>();
            var runs = new HashSet<OpenXmlElement>();
            foreach (var seg in ix.Segs.Where(s => s.Start < b && s.End > a && !Gone(s.Para)))
            {
                if (seg.Kind == SegKind.Mark) { marks.Add(seg.Para); continue; }
                if (seg.Node.Parent is W.Run run) runs.Add(run);
                if (seg.Kind == SegKind.Text && (seg.Start < a || seg.End > b))
                {
                    var t = (W.Text)seg.Node;
                    int from = Math.Max(a, seg.Start) - seg.Start, to = Math.Min(b, seg.End) - seg.Start;
                    t.Text = t.Text.Remove(from, to - from);
                    t.Space = SpaceProcessingModeValues.Preserve;
                }
                else
                    seg.Node.Remove();
            }
            foreach (var run in runs.Where(r => !r.ChildElements.Any(c => c is not W.RunProperties)))
                run.Remove();
            tables.ForEach(t => t.Remove());
            foreach (var p in Enumerable.Reverse(marks))
            {
                var next = p.ElementsAfter().FirstOrDefault(e => e is W.Paragraph or W.Table or W.SdtBlock);
                if (next is W.Paragraph n)
                {
                    var content = p.ChildElements.Where(c => c is not W.ParagraphProperties).ToList();
                    content.ForEach(c => c.Remove());
                    var at = Ox.FirstContent(n);
                    foreach (var c in content) Ox.InsertAt(n, at, c);
                    p.Remove();
                }
                else if (next != null && !Ox.HasContent(p))
                    p.Remove();
            }
            Model.Changed();
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range) => new(this, range);
        public void EndUpdateCharacters(CharacterProperties properties) => properties.Apply();
        public ParagraphProperties BeginUpdateParagraphs(DocumentRange range) => new(this, range);
        public void EndUpdateParagraphs(ParagraphProperties properties) => properties.Apply();

        /// <summary>Adds the content of a range of this or another document at the end.</summary>
        public DocumentRange AppendDocumentContent(DocumentRange range, InsertOptions options) => Importer.Append(this, range, options);
    }

    /// <summary>The main part of a document (the body) and what belongs to the whole document.</summary>
    public class Document : SubDocument
    {
        readonly RichEditDocumentServer server;
        internal Document(RichEditDocumentServer server) : base(null, null, null) => this.server = server;
        internal override DocModel Model => server.Model;
        internal override OpenXmlElement Root => Model.Body;
        internal override OpenXmlPart Container => Model.Main;

        public DocumentUnit Unit { get => Model.Unit; set => Model.Unit = value; }
        /// <summary>
        /// These do nothing here. In DevExpress they batch changes and hold back notifications and
        /// layout until EndUpdate, while here each change is made in the markup at once.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public bool IsEmpty => Index.Text.Length <= 1 && !Root.Elements<W.Table>().Any();
        public SectionCollection Sections => new(this);
        public TableCollection Tables => new(this);
        public ParagraphCollection Paragraphs => new(this);
        public DocumentImageCollection Images => new(this);
        public CompatibilitySettings CompatibilitySettings => new(Model);

        public float DefaultTabWidth
        {
            get => ToUnits(int.TryParse(Model.Settings.GetFirstChild<W.DefaultTabStop>()?.Val?.Value.ToString(), out var v) ? v : 720);
            set
            {
                var stop = Model.Settings.GetFirstChild<W.DefaultTabStop>();
                if (stop == null) Model.Settings.PrependChild(stop = new W.DefaultTabStop());
                stop.Val = (short)ToTwips(value);
            }
        }

        public Section GetSection(DocumentPosition position)
            => Sections.FirstOrDefault(s => position.Pos < s.Range.End.Pos) ?? Sections[Sections.Count - 1];

        public DocumentRange InsertDocumentContent(DocumentPosition position, DocumentRange range) => InsertDocumentContent(position, range, InsertOptions.KeepSourceFormatting);
        public DocumentRange InsertDocumentContent(DocumentPosition position, DocumentRange range, InsertOptions options) => Importer.Insert(this, position.Pos, range, options);

        /// <summary>A whole .docx package holding the paragraphs and tables of the range, with this document's styles and page setup.</summary>
        public byte[] GetOpenXmlBytes(DocumentRange range) => Importer.Extract(this, range);

        /// <summary>Closes the last section at the document's end and starts a new one with the same setup.</summary>
        public Section AppendSection()
        {
            var body = Model.Body;
            var last = body.Elements<OpenXmlElement>().LastOrDefault(e => e is W.Paragraph or W.Table);
            if (last is not W.Paragraph paragraph)
                body.InsertBefore(paragraph = new W.Paragraph(), Model.BodySection);
            var properties = paragraph.ParagraphProperties ??= new W.ParagraphProperties();
            var next = new W.Paragraph();
            if (properties.ChildElements.Count > 0) next.ParagraphProperties = (W.ParagraphProperties)properties.CloneNode(true);
            properties.SectionProperties = (W.SectionProperties)Model.BodySection.CloneNode(true);
            paragraph.InsertAfterSelf(next);
            Model.Changed();
            return Sections[Sections.Count - 1];
        }
    }

    public class Paragraph
    {
        readonly SubDocument document;
        internal readonly W.Paragraph Element;
        internal Paragraph(SubDocument document, W.Paragraph element) { this.document = document; Element = element; }
        /// <summary>
        /// Only the range is offered; DevExpress's Paragraph also exposes the paragraph's
        /// formatting, such as alignment and indents.
        /// </summary>
        public DocumentRange Range => document.Span(Element);
    }

    public class ParagraphCollection
    {
        readonly SubDocument document;
        internal ParagraphCollection(SubDocument document) => this.document = document;
        /// <summary>
        /// Only lookup by position and numbering removal are offered here; DevExpress's collection
        /// can also be counted and indexed.
        /// </summary>
        public Paragraph Get(DocumentPosition position) => new(document, document.Index.SegAt(position.Pos).Para);

        public void RemoveNumberingFromParagraphs(DocumentRange range)
        {
            foreach (var p in document.Index.ParagraphsIn(range.Start.Pos, range.End.Pos))
                p.ParagraphProperties?.NumberingProperties?.Remove();
            document.Model.Changed();
        }
    }

    public class CharacterProperties
    {
        readonly SubDocument document;
        readonly DocumentRange range;
        internal CharacterProperties(SubDocument document, DocumentRange range) { this.document = document; this.range = range; }

        /// <summary>
        /// Only bold, size and font names can be set here, unlike DevExpress's CharacterProperties,
        /// which also has italic, underline, colors and more. A property left null keeps each run's
        /// current value.
        /// </summary>
        public bool? Bold { get; set; }
        public float? FontSize { get; set; }
        public string? FontName { get; set; }
        public string? FontNameAscii { get; set; }
        public string? FontNameHighAnsi { get; set; }
        public string? FontNameEastAsia { get; set; }
        public string? FontNameComplexScript { get; set; }

        internal void Apply()
        {
            int a = range.Start.Pos, b = range.End.Pos;
            document.AnchorAt(b);
            document.AnchorAt(a);
            var ix = document.Index;
            foreach (var seg in ix.Segs.Where(s => s.Start < b && s.End > a || a == b && s.Start == a))
                if (seg.Kind == SegKind.Mark)
                {
                    var pPr = seg.Para.ParagraphProperties ??= new W.ParagraphProperties();
                    var mark = pPr.ParagraphMarkRunProperties;
                    var kept = mark?.ChildElements.Where(c => c is W.Inserted or W.Deleted or W.MoveFrom or W.MoveTo).Select(c => c.CloneNode(true)).ToList() ?? new();
                    var props = new W.RunProperties(mark?.ChildElements.Where(c => c is not (W.Inserted or W.Deleted or W.MoveFrom or W.MoveTo)).Select(c => c.CloneNode(true)) ?? Enumerable.Empty<OpenXmlElement>());
                    Set(props);
                    pPr.ParagraphMarkRunProperties = new W.ParagraphMarkRunProperties(kept.Concat(props.ChildElements.Select(c => c.CloneNode(true))));
                }
                else if (seg.Node.Parent is W.Run run)
                    Set(run.RunProperties ??= new W.RunProperties());
            document.Model.Changed();
        }

        void Set(W.RunProperties props)
        {
            if (Bold is bool bold)
            {
                props.Bold = bold ? new W.Bold() : new W.Bold { Val = false };
                props.BoldComplexScript = bold ? new W.BoldComplexScript() : new W.BoldComplexScript { Val = false };
            }
            if (FontSize is float size)
            {
                var half = ((int)Math.Round(size * 2)).ToString();
                props.FontSize = new W.FontSize { Val = half };
                props.FontSizeComplexScript = new W.FontSizeComplexScript { Val = half };
            }
            if ((FontName ?? FontNameAscii ?? FontNameHighAnsi ?? FontNameEastAsia ?? FontNameComplexScript) == null) return;
            var fonts = props.RunFonts ??= new W.RunFonts();
            if ((FontNameAscii ?? FontName) is string ascii) { fonts.Ascii = ascii; fonts.AsciiTheme = null; }
            if ((FontNameHighAnsi ?? FontName) is string high) { fonts.HighAnsi = high; fonts.HighAnsiTheme = null; }
            if ((FontNameComplexScript ?? FontName) is string cs) { fonts.ComplexScript = cs; fonts.ComplexScriptTheme = null; }
            if ((FontNameEastAsia ?? FontName) is string east) { fonts.EastAsia = east; fonts.EastAsiaTheme = null; }
        }
    }

    public class ParagraphProperties
    {
        readonly SubDocument document;
        readonly DocumentRange range;
        ParagraphPropertiesMask reset;
        internal ParagraphProperties(SubDocument document, DocumentRange range) { this.document = document; this.range = range; }

        /// <summary>
        /// Only alignment and spacing can be set here, though Reset accepts every mask flag.
        /// DevExpress's ParagraphProperties also has indents, line numbering, keep options and
        /// more. Reset values are cleared before the set ones are written, so a property both reset
        /// and set ends with the new value.
        /// </summary>
        public ParagraphAlignment? Alignment { get; set; }
        public float? SpacingBefore { get; set; }
        public float? SpacingAfter { get; set; }
        public float? LineSpacing { get; set; }
        public ParagraphLineSpacing? LineSpacingType { get; set; }

        /// <summary>Drops the paragraphs' own values of these properties, so that their style's apply.</summary>
        public void Reset(ParagraphPropertiesMask mask) => reset |= mask;

        internal void Apply()
        {
            foreach (var p in document.Index.ParagraphsIn(range.Start.Pos, Math.Max(range.End.Pos, range.Start.Pos + 1)))
            {
                var pPr = p.ParagraphProperties ??= new W.ParagraphProperties();
                Clear(pPr);
                if (Alignment is ParagraphAlignment alignment)
                    pPr.Justification = new W.Justification { Val = alignment switch { ParagraphAlignment.Center => W.JustificationValues.Center, ParagraphAlignment.Right => W.JustificationValues.Right, ParagraphAlignment.Justify => W.JustificationValues.Both, _ => W.JustificationValues.Left } };
                if (SpacingBefore == null && SpacingAfter == null && LineSpacing == null && LineSpacingType == null) continue;
                var spacing = pPr.SpacingBetweenLines ??= new W.SpacingBetweenLines();
                if (SpacingBefore is float before) { spacing.Before = document.ToTwips(before).ToString(); spacing.BeforeLines = null; spacing.BeforeAutoSpacing = null; }
                if (SpacingAfter is float after) { spacing.After = document.ToTwips(after).ToString(); spacing.AfterLines = null; spacing.AfterAutoSpacing = null; }
                var type = LineSpacingType ?? (spacing.LineRule?.Value == W.LineSpacingRuleValues.Exact ? ParagraphLineSpacing.Exactly : spacing.LineRule?.Value == W.LineSpacingRuleValues.AtLeast ? ParagraphLineSpacing.AtLeast : ParagraphLineSpacing.Multiple);
                if (LineSpacingType == null && LineSpacing == null) continue;
                float value = LineSpacing ?? 1;
                (spacing.Line, spacing.LineRule) = type switch
                {
                    ParagraphLineSpacing.Single => ("240", W.LineSpacingRuleValues.Auto),
                    ParagraphLineSpacing.Sesquialteral => ("360", W.LineSpacingRuleValues.Auto),
                    ParagraphLineSpacing.Double => ("480", W.LineSpacingRuleValues.Auto),
                    ParagraphLineSpacing.Multiple => (((int)(value * 240)).ToString(), W.LineSpacingRuleValues.Auto),
                    ParagraphLineSpacing.Exactly => (Math.Max(1, document.ToTwips(value)).ToString(), W.LineSpacingRuleValues.Exact),
                    _ => (document.ToTwips(value).ToString(), W.LineSpacingRuleValues.AtLeast),
                };
            }
            document.Model.Changed();
        }

        void Clear(W.ParagraphProperties pPr)
        {
            bool R(ParagraphPropertiesMask m) => reset.HasFlag(m);
            if (R(ParagraphPropertiesMask.Alignment)) pPr.Justification = null;
            if (pPr.Indentation is { } ind)
            {
                if (R(ParagraphPropertiesMask.LeftIndent)) { ind.Left = null; ind.Start = null; ind.LeftChars = null; ind.StartCharacters = null; }
                if (R(ParagraphPropertiesMask.RightIndent)) { ind.Right = null; ind.End = null; ind.RightChars = null; ind.EndCharacters = null; }
                if (R(ParagraphPropertiesMask.FirstLineIndent)) { ind.FirstLine = null; ind.Hanging = null; ind.FirstLineChars = null; ind.HangingChars = null; }
                if (!ind.HasAttributes) pPr.Indentation = null;
            }
            if (pPr.SpacingBetweenLines is { } sp)
            {
                if (R(ParagraphPropertiesMask.SpacingBefore)) { sp.Before = null; sp.BeforeLines = null; sp.BeforeAutoSpacing = null; }
                if (R(ParagraphPropertiesMask.SpacingAfter)) { sp.After = null; sp.AfterLines = null; sp.AfterAutoSpacing = null; }
                if (R(ParagraphPropertiesMask.LineSpacing)) { sp.Line = null; sp.LineRule = null; }
                if (!sp.HasAttributes) pPr.SpacingBetweenLines = null;
            }
            if (R(ParagraphPropertiesMask.SuppressHyphenation)) pPr.SuppressAutoHyphens = null;
            if (R(ParagraphPropertiesMask.SuppressLineNumbers)) pPr.SuppressLineNumbers = null;
            if (R(ParagraphPropertiesMask.ContextualSpacing)) pPr.ContextualSpacing = null;
            if (R(ParagraphPropertiesMask.PageBreakBefore)) pPr.PageBreakBefore = null;
            if (R(ParagraphPropertiesMask.KeepWithNext)) pPr.KeepNext = null;
            if (R(ParagraphPropertiesMask.KeepLinesTogether)) pPr.KeepLines = null;
            if (R(ParagraphPropertiesMask.WidowOrphanControl)) pPr.WidowControl = null;
            if (R(ParagraphPropertiesMask.OutlineLevel)) pPr.OutlineLevel = null;
            if (R(ParagraphPropertiesMask.BackColor)) pPr.Shading = null;
            if (R(ParagraphPropertiesMask.RightToLeft)) pPr.BiDi = null;
        }
    }

    /// <summary>Settings of the whole document that decide how Word lays it out (settings' w:compat).</summary>
    public class CompatibilitySettings
    {
        readonly DocModel model;
        internal CompatibilitySettings(DocModel model) => this.model = model;
        W.Compatibility Compat => model.Settings.GetFirstChild<W.Compatibility>() ?? model.Settings.AppendChild(new W.Compatibility());

        public int CompatibilityMode
        {
            get => int.TryParse(Mode?.Val?.Value, out var v) ? v : 12;
            set
            {
                if (Mode == null) Compat.AppendChild(new W.CompatibilitySetting { Name = W.CompatSettingNameValues.CompatibilityMode, Uri = "http://schemas.microsoft.com/office/word", Val = "" });
                Mode!.Val = value.ToString();
            }
        }

        /// <summary>The compatibility options other than the mode, as their markup.</summary>
        public string CompatibilityOptions
        {
            get => string.Concat(Compat.ChildElements.Where(c => c != Mode).Select(c => c.OuterXml));
            set
            {
                var mode = Mode?.CloneNode(true);
                Compat.RemoveAllChildren();
                if (value.Length > 0)
                    foreach (var c in new W.Compatibility($"<w:compat xmlns:w=\"{Ox.WordNs}\">{value}</w:compat>").ChildElements)
                        Compat.AppendChild(c.CloneNode(true));
                if (mode != null) Compat.AppendChild(mode);
            }
        }

        W.CompatibilitySetting? Mode => Compat.Elements<W.CompatibilitySetting>().FirstOrDefault(s => s.Name?.Value == W.CompatSettingNameValues.CompatibilityMode);
    }

    internal enum SegKind { Text, Char, Mark }

    internal readonly struct Seg
    {
        public Seg(int start, int length, OpenXmlElement node, W.Paragraph para, SegKind kind) { Start = start; Length = length; Node = node; Para = para; Kind = kind; }
        public readonly int Start, Length;
        public readonly OpenXmlElement Node;
        public readonly W.Paragraph Para;
        public readonly SegKind Kind;
        public int End => Start + Length;
    }

    /// <summary>The flat text of a part (paragraph marks as '\r', objects as U+FFFC) and where each piece of it lies in the markup.</summary>
    internal sealed class TextIndex
    {
        readonly System.Text.StringBuilder text = new();
        public readonly OpenXmlElement Root;
        public readonly List<Seg> Segs = new();
        public readonly Dictionary<OpenXmlElement, (int Start, int End)> Spans = new();
        public readonly List<W.Paragraph> Paragraphs = new();
        public readonly string Text;
        readonly Stack<bool> fields = new();

        public TextIndex(OpenXmlElement root)
        {
            Root = root;
            Blocks(root);
            Text = text.ToString();
        }

        public Seg SegAt(int pos)
        {
            pos = Math.Max(0, Math.Min(pos, Text.Length - 1));
            int lo = 0, hi = Segs.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (Segs[mid].Start <= pos) lo = mid; else hi = mid - 1;
            }
            return Segs[lo];
        }

        public IEnumerable<W.Paragraph> ParagraphsIn(int a, int b)
            => Paragraphs.Where(p => Spans[p].Start < b && Spans[p].End > a);

        void Blocks(OpenXmlElement container)
        {
            foreach (var child in container.ChildElements)
            {
                int start = text.Length;
                switch (child)
                {
                    case W.Paragraph p:
                        Paragraphs.Add(p);
                        Inline(p, p);
                        Segs.Add(new Seg(text.Length, 1, p, p, SegKind.Mark));
                        text.Append('\r');
                        break;
                    case W.Table t:
                        foreach (var row in t.Elements<W.TableRow>())
                        {
                            int rowStart = text.Length;
                            foreach (var cell in row.Elements<W.TableCell>())
                            {
                                int cellStart = text.Length;
                                Blocks(cell);
                                Spans[cell] = (cellStart, text.Length);
                            }
                            Spans[row] = (rowStart, text.Length);
                        }
                        break;
                    case W.SdtBlock or W.SdtContentBlock or W.CustomXmlBlock:
                        Blocks(child);
                        break;
                    default:
                        continue;
                }
                Spans[child] = (start, text.Length);
            }
        }

        void Inline(OpenXmlElement container, W.Paragraph p)
        {
            foreach (var child in container.ChildElements)
                switch (child)
                {
                    case W.Run run:
                        Run(run, p);
                        break;
                    case W.ParagraphProperties or W.DeletedRun or W.MoveFromRun or W.SdtProperties or W.SdtEndCharProperties:
                        break;
                    default:
                        if (child.HasChildren) Inline(child, p);
                        break;
                }
        }

        void Run(W.Run run, W.Paragraph p)
        {
            foreach (var c in run.ChildElements)
            {
                if (c is W.FieldChar fc)
                {
                    var type = fc.FieldCharType?.Value;
                    if (type == W.FieldCharValues.Begin) fields.Push(true);
                    else if (type == W.FieldCharValues.Separate && fields.Count > 0) { fields.Pop(); fields.Push(false); }
                    else if (type == W.FieldCharValues.End && fields.Count > 0) fields.Pop();
                    continue;
                }
                if (fields.Count > 0 && fields.Peek()) continue;
                char ch;
                switch (c)
                {
                    case W.Text t:
                        if (t.Text.Length == 0) continue;
                        Segs.Add(new Seg(text.Length, t.Text.Length, t, p, SegKind.Text));
                        text.Append(t.Text);
                        continue;
                    case W.TabChar or W.PositionalTab: ch = '\t'; break;
                    case W.Break or W.CarriageReturn: ch = '\v'; break;
                    case W.NoBreakHyphen: ch = '-'; break;
                    case W.SymbolChar: ch = '\uFFFD'; break;
                    case W.Drawing or W.Picture or W.EmbeddedObject or AlternateContent: ch = '\uFFFC'; break;
                    default: continue;
                }
                Segs.Add(new Seg(text.Length, 1, c, p, SegKind.Char));
                text.Append(ch);
            }
        }
    }

    /// <summary>Markup helpers.</summary>
    internal static class Ox
    {
        public const string WordNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        public const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>Splits a run before a child (and, in a text, at a character); returns the run that starts there.</summary>
        public static W.Run SplitRun(W.Run run, OpenXmlElement at, int offset)
        {
            var first = at;
            if (offset > 0 && at is W.Text t && offset < t.Text.Length)
            {
                first = new W.Text(t.Text.Substring(offset)) { Space = SpaceProcessingModeValues.Preserve };
                t.Text = t.Text.Substring(0, offset);
                t.Space = SpaceProcessingModeValues.Preserve;
                t.InsertAfterSelf(first);
            }
            else if (offset > 0)
                first = at.NextSibling();
            if (first == null)
            {
                var empty = new W.Run();
                if (run.RunProperties != null) empty.Append(run.RunProperties.CloneNode(true));
                run.InsertAfterSelf(empty);
                return empty;
            }
            if (first.PreviousSibling() is null or W.RunProperties) return run;
            var right = new W.Run();
            if (run.RunProperties != null) right.Append(run.RunProperties.CloneNode(true));
            foreach (var e in new[] { first }.Concat(first.ElementsAfter()).ToList())
            {
                e.Remove();
                right.Append(e);
            }
            run.InsertAfterSelf(right);
            return right;
        }

        public static void InsertAt(OpenXmlElement parent, OpenXmlElement? before, OpenXmlElement item)
        {
            if (before != null) before.InsertBeforeSelf(item);
            else parent.AppendChild(item);
        }

        public static OpenXmlElement? FirstContent(W.Paragraph p) => p.ChildElements.FirstOrDefault(c => c is not W.ParagraphProperties);

        /// <summary>Splits a paragraph at an anchor: a new paragraph with a copy of its properties takes what lies before; the paragraph keeps the rest and its section.</summary>
        public static W.Paragraph SplitParagraph(W.Paragraph p, OpenXmlElement parent, OpenXmlElement? before)
        {
            while (parent != p)
            {
                if (before == null) (parent, before) = (parent.Parent!, parent.NextSibling());
                else if (parent is W.SdtContentRun || before.PreviousSibling() == null) (parent, before) = (parent is W.SdtContentRun ? parent.Parent!.Parent! : parent.Parent!, parent is W.SdtContentRun ? parent.Parent : parent);
                else
                {
                    var right = parent.CloneNode(false);
                    foreach (var e in new[] { before }.Concat(before.ElementsAfter()).ToList()) { e.Remove(); right.AppendChild(e); }
                    parent.InsertAfterSelf(right);
                    (parent, before) = (parent.Parent!, right);
                }
            }
            var left = new W.Paragraph();
            if (p.ParagraphProperties != null)
            {
                var pPr = (W.ParagraphProperties)p.ParagraphProperties.CloneNode(true);
                pPr.SectionProperties = null;
                left.Append(pPr);
            }
            foreach (var e in p.ChildElements.Where(c => c is not W.ParagraphProperties).TakeWhile(c => c != before).ToList())
            {
                e.Remove();
                left.Append(e);
            }
            p.InsertBeforeSelf(left);
            return p;
        }

        public static W.Run MakeRun(string text, W.RunProperties? props)
        {
            var run = new W.Run();
            if (props != null) run.Append(props.CloneNode(true));
            var piece = new System.Text.StringBuilder();
            void Flush() { if (piece.Length > 0) run.Append(new W.Text(piece.ToString()) { Space = SpaceProcessingModeValues.Preserve }); piece.Clear(); }
            foreach (var c in text)
                if (c == '\t') { Flush(); run.Append(new W.TabChar()); }
                else if (c == '\v') { Flush(); run.Append(new W.Break()); }
                else piece.Append(c);
            Flush();
            return run;
        }

        public static bool HasContent(OpenXmlElement e)
            => e.Descendants<W.Text>().Any(t => t.Text.Length > 0) || e.Descendants<W.Drawing>().Any() || e.Descendants<W.Picture>().Any() || e.Descendants<W.TabChar>().Any();

        /// <summary>Puts a child in its place by the schema's order of children (given by local names), replacing one of the same name.</summary>
        public static T Put<T>(OpenXmlElement parent, T child, string[] order) where T : OpenXmlElement
        {
            foreach (var old in parent.ChildElements.Where(c => c.LocalName == child.LocalName).ToList()) old.Remove();
            int at = Array.IndexOf(order, child.LocalName);
            var next = parent.ChildElements.FirstOrDefault(c => Array.IndexOf(order, c.LocalName) > at);
            if (next != null) next.InsertBeforeSelf(child); else parent.AppendChild(child);
            return child;
        }

        public static long Emu(float twips) => (long)Math.Round(twips * 635.0);
    }
}
