// Stand-in for DevExpress.XtraRichEdit.API.Native (DevExpress can't be had), continued: copying
// content between documents and parts: the paragraphs and tables of a range with the pictures, links,
// styles, lists and notes they use, and a range saved as a .docx of its own.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// Copies the whole paragraphs and tables that cover a range into another sub-document, or into
    /// a .docx of their own. Fragment goes down into the single table cell that holds the range, if
    /// there is one. Clone drops section breaks, comment marks and w14 paragraph ids. Resources
    /// then carries over relationship ids and namespace declarations. Between different models it
    /// also brings styles, lists, notes, theme and font table. It then renumbers drawing and
    /// bookmark ids from the target. Insert splits the host paragraph when the position is not at
    /// its start, then puts the blocks before the host. Append puts them in front of an empty
    /// trailing paragraph that has no section break, or after the last block. Both finish in
    /// Placed, which signals the change and returns the span the blocks now cover. Extract reopens
    /// a saved copy of the whole document so its parts carry over. It replaces that copy's body
    /// with the blocks and the range's section, with header and footer references removed.
    /// </summary>
    internal static class Importer
    {
        const string W14 = "http://schemas.microsoft.com/office/word/2010/wordml";
        static readonly string[] RunOrder = { "rStyle", "rFonts", "b", "bCs", "i", "iCs", "caps", "smallCaps", "strike", "dstrike", "outline", "shadow", "emboss", "imprint", "noProof", "snapToGrid", "vanish", "webHidden", "color", "spacing", "w", "kern", "position", "sz", "szCs", "highlight", "u", "effect", "bdr", "shd", "fitText", "vertAlign", "rtl", "cs", "em", "lang", "eastAsianLayout", "specVanish", "oMath" };
        static readonly string[] ParaOrder = { "pStyle", "keepNext", "keepLines", "pageBreakBefore", "framePr", "widowControl", "numPr", "suppressLineNumbers", "pBdr", "shd", "tabs", "suppressAutoHyphens", "kinsoku", "wordWrap", "overflowPunct", "topLinePunct", "autoSpaceDE", "autoSpaceDN", "bidi", "adjustRightInd", "snapToGrid", "spacing", "ind", "contextualSpacing", "mirrorIndents", "suppressOverlap", "jc", "textDirection", "textAlignment", "textboxTightWrap", "outlineLvl", "divId", "cnfStyle", "rPr", "sectPr", "pPrChange" };

        static bool IsBlock(OpenXmlElement e) => e is W.Paragraph or W.Table or W.SdtBlock;

        /// <summary>The whole paragraphs and tables of the innermost part or cell that holds the range.</summary>
        static List<OpenXmlElement> Fragment(SubDocument doc, int a, int b)
        {
            var spans = doc.Index.Spans;
            OpenXmlElement container = doc.Root;
            while (true)
            {
                var blocks = container.ChildElements.Where(e => IsBlock(e) && spans.TryGetValue(e, out var s) && (s.Start < b && s.End > a || a == b && s.Start <= a && a < s.End)).ToList();
                if (blocks.Count == 1 && blocks[0] is W.Table t && (spans[t].Start < a || spans[t].End > b)
                    && t.Elements<W.TableRow>().SelectMany(r => r.Elements<W.TableCell>()).FirstOrDefault(c => spans[c].Start <= a && b <= spans[c].End) is { } cell)
                {
                    container = cell;
                    continue;
                }
                return blocks;
            }
        }

        /// <summary>A copy without section breaks, comments and paragraph ids.</summary>
        static OpenXmlElement Clone(OpenXmlElement block)
        {
            var copy = block.CloneNode(true);
            foreach (var pPr in copy.Descendants<W.ParagraphProperties>().ToList()) pPr.SectionProperties = null;
            if (copy is W.Paragraph { ParagraphProperties: { } own }) own.SectionProperties = null;
            foreach (var e in copy.Descendants().Where(e => e is W.CommentRangeStart or W.CommentRangeEnd or W.CommentReference).ToList())
                (e is W.CommentReference && e.Parent is W.Run r ? r : e).Remove();
            foreach (var e in copy.Descendants().Prepend(copy).Where(e => e is W.Paragraph or W.TableRow))
            {
                e.RemoveAttribute("paraId", W14);
                e.RemoveAttribute("textId", W14);
            }
            return copy;
        }

        public static DocumentRange Insert(SubDocument target, int pos, DocumentRange range, InsertOptions options)
        {
            var blocks = Fragment(range.Owner, range.Start.Pos, range.End.Pos).Select(Clone).ToList();
            // Text only: each paragraph (tables' ones too) comes as a plain one; tables, pictures and formatting stay behind.
            if (options == InsertOptions.KeepTextOnly)
                blocks = blocks.SelectMany(b => b is W.Paragraph paragraph ? [paragraph] : b.Descendants<W.Paragraph>()).Select(p => (OpenXmlElement)new W.Paragraph(new W.Run(new W.Text(p.InnerText) { Space = SpaceProcessingModeValues.Preserve }))).ToList();
            Resources(blocks, range.Owner, target, options);
            if (blocks.LastOrDefault() is W.Paragraph last && !Ox.HasContent(last)) blocks.Remove(last);
            var host = target.Index.SegAt(pos).Para;
            if (target.Index.Spans[host].Start != pos)
            {
                var (parent, before) = target.AnchorAt(pos);
                Ox.SplitParagraph(host, parent, before);
            }
            blocks.ForEach(b => host.InsertBeforeSelf(b));
            return Placed(target, blocks, pos);
        }

        public static DocumentRange Append(SubDocument target, DocumentRange range, InsertOptions options)
        {
            var blocks = Fragment(range.Owner, range.Start.Pos, range.End.Pos).Select(Clone).ToList();
            Resources(blocks, range.Owner, target, options);
            var last = target.Root.ChildElements.LastOrDefault(IsBlock);
            if (last is W.Paragraph p && !Ox.HasContent(p) && p.ParagraphProperties?.SectionProperties == null)
            {
                blocks.ForEach(b => p.InsertBeforeSelf(b));
                if (blocks.LastOrDefault() is W.Paragraph) p.Remove();
            }
            else
            {
                if (blocks.LastOrDefault() is not W.Paragraph) blocks.Add(new W.Paragraph());
                foreach (var b in Enumerable.Reverse(blocks))
                    if (last != null) last.InsertAfterSelf(b);
                    else target.Root.PrependChild(b);
            }
            return Placed(target, blocks, target.Index.Text.Length);
        }

        static DocumentRange Placed(SubDocument target, List<OpenXmlElement> blocks, int pos)
        {
            target.Model.Changed();
            if (blocks.Count == 0) return new DocumentRange(target, pos, pos);
            var spans = target.Index.Spans;
            return new DocumentRange(target, spans[blocks[0]].Start, spans[blocks[^1]].End);
        }

        /// <summary>A .docx of the range's paragraphs and tables, with the document's styles, lists, pictures and the page setup of the range's section.</summary>
        public static byte[] Extract(Document doc, DocumentRange range)
        {
            var blocks = Fragment(doc, range.Start.Pos, range.End.Pos).Select(Clone).ToList();
            var section = (W.SectionProperties)doc.GetSection(range.Start).Props.CloneNode(true);
            section.RemoveAllChildren<W.HeaderReference>();
            section.RemoveAllChildren<W.FooterReference>();
            using var copy = DocModel.Open(doc.Model.SaveBytes(), doc.Model.Unit);
            var body = copy.Body;
            body.RemoveAllChildren();
            blocks.ForEach(b => body.AppendChild(b));
            if (blocks.LastOrDefault() is not W.Paragraph) body.AppendChild(new W.Paragraph());
            body.AppendChild(section);
            return copy.SaveBytes();
        }

        static void Resources(List<OpenXmlElement> blocks, SubDocument from, SubDocument to, InsertOptions options)
        {
            Namespaces(from.Container.RootElement!, to.Container.RootElement!);
            foreach (var b in blocks) CopyRelationships(b, from.Container, to.Container);
            if (from.Model != to.Model)
            {
                var added = Styles(blocks, from.Model, to.Model, options);
                Numbering(blocks.Concat(added), from.Model, to.Model);
                Notes(blocks, from.Model, to.Model);
                if (to.Model.Main.ThemePart == null && from.Model.Main.ThemePart != null) to.Model.Main.AddPart(from.Model.Main.ThemePart);
                if (to.Model.Main.FontTablePart == null && from.Model.Main.FontTablePart != null) to.Model.Main.AddPart(from.Model.Main.FontTablePart);
            }
            to.Model.Pristine = false;
            foreach (var b in blocks)
            {
                foreach (var d in b.Descendants<DW.DocProperties>()) d.Id = to.Model.NextDrawingId();
                var ids = new Dictionary<string, string>();
                foreach (var bm in b.Descendants<W.BookmarkStart>()) if (bm.Id?.Value is { } id) bm.Id = ids[id] = to.Model.NextBookmarkId().ToString();
                foreach (var bm in b.Descendants<W.BookmarkEnd>()) if (bm.Id?.Value is { } id && ids.TryGetValue(id, out var n)) bm.Id = n;
            }
        }

        /// <summary>Declares in the target root the prefixes of the source root (markup-compatibility choices name them) and what it may ignore.</summary>
        public static void Namespaces(OpenXmlElement from, OpenXmlElement to)
        {
            foreach (var ns in from.NamespaceDeclarations.ToList())
                if (to.LookupNamespace(ns.Key) == null) to.AddNamespaceDeclaration(ns.Key, ns.Value);
            if (from.MCAttributes?.Ignorable?.Value is { } ignorable)
            {
                to.MCAttributes ??= new MarkupCompatibilityAttributes();
                to.MCAttributes.Ignorable = string.Join(" ", (to.MCAttributes.Ignorable?.Value ?? "").Split(' ').Concat(ignorable.Split(' ')).Where(x => x.Length > 0).Distinct());
            }
        }

        /// <summary>Makes the relationship ids in the content point, in the target part, to the same pictures, links and embedded parts.</summary>
        public static void CopyRelationships(OpenXmlElement content, OpenXmlPart from, OpenXmlPart to)
        {
            if (from == to) return;
            var map = new Dictionary<string, string>();
            foreach (var e in content.Descendants().Prepend(content).ToList())
                foreach (var attr in e.GetAttributes().Where(a => a.NamespaceUri == Ox.RelNs && !string.IsNullOrEmpty(a.Value)))
                {
                    var old = attr.Value!;
                    if (!map.TryGetValue(old, out var id))
                    {
                        id = old;
                        if (from.Parts.FirstOrDefault(p => p.RelationshipId == old).OpenXmlPart is { } part)
                            id = to.Parts.FirstOrDefault(p => p.OpenXmlPart == part).RelationshipId ?? to.GetIdOfPart(to.AddPart(part));
                        else if (from.HyperlinkRelationships.FirstOrDefault(r => r.Id == old) is { } link)
                            id = to.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
                        else if (from.ExternalRelationships.FirstOrDefault(r => r.Id == old) is { } ext)
                            id = to.AddExternalRelationship(ext.RelationshipType, ext.Uri).Id;
                        map[old] = id;
                    }
                    e.SetAttribute(new OpenXmlAttribute(attr.Prefix, attr.LocalName, attr.NamespaceUri, id));
                }
        }

        /// <summary>Brings the styles the content uses. Keeping the source formatting, a style that differs from
        /// the target's one of the same id comes under a new id (with the source's defaults folded into it when
        /// those differ) and paragraphs without a style get the source's default one; otherwise the target's styles win.
        /// A new empty document takes the source's styles whole.</summary>
        static List<OpenXmlElement> Styles(List<OpenXmlElement> blocks, DocModel from, DocModel to, InsertOptions options)
        {
            var added = new List<OpenXmlElement>();
            var source = from.Main.StyleDefinitionsPart?.Styles;
            if (source == null) return added;
            var target = to.StylesRoot;
            bool keep = options == InsertOptions.KeepSourceFormatting;
            if (to.Pristine && keep)
            {
                target.RemoveAllChildren();
                foreach (var c in source.ChildElements) target.AppendChild(c.CloneNode(true));
                var numbering = from.Main.NumberingDefinitionsPart?.Numbering;
                if (numbering != null) to.NumberingRoot.InnerXml = numbering.InnerXml;
                return added;
            }
            var sourceById = source.Elements<W.Style>().Where(s => s.StyleId != null).GroupBy(s => s.StyleId!.Value!).ToDictionary(g => g.Key, g => g.First());
            var targetById = target.Elements<W.Style>().Where(s => s.StyleId != null).GroupBy(s => s.StyleId!.Value!).ToDictionary(g => g.Key, g => g.First());
            bool sameDefaults = source.DocDefaults?.OuterXml == target.DocDefaults?.OuterXml;
            var map = new Dictionary<string, string>();
            string Map(string id)
            {
                if (map.TryGetValue(id, out var mapped)) return mapped;
                map[id] = id;
                if (!sourceById.TryGetValue(id, out var style)) return id;
                if (targetById.TryGetValue(id, out var existing) && (!keep || sameDefaults && existing.OuterXml == style.OuterXml)) return id;
                var newId = id;
                for (int n = 1; targetById.ContainsKey(newId); n++) newId = id + "_" + n;
                map[id] = newId;
                var copy = (W.Style)style.CloneNode(true);
                copy.StyleId = newId;
                copy.Default = null;
                if (newId != id) copy.StyleName = new W.StyleName { Val = (style.StyleName?.Val?.Value ?? id) + " " + newId.Substring(id.Length + 1) };
                if (copy.BasedOn?.Val?.Value is { } basedOn) copy.BasedOn.Val = Map(basedOn);
                if (copy.LinkedStyle?.Val?.Value is { } link) copy.LinkedStyle.Val = Map(link);
                if (copy.NextParagraphStyle?.Val?.Value is { } next && !sourceById.ContainsKey(next)) copy.NextParagraphStyle = null;
                else if (copy.NextParagraphStyle?.Val?.Value is { } next2) copy.NextParagraphStyle.Val = next2 == id ? newId : Map(next2);
                if (copy.BasedOn == null && !sameDefaults && source.DocDefaults is { } defaults)
                {
                    if (defaults.RunPropertiesDefault?.RunPropertiesBaseStyle is { } rPr)
                        Fold(copy.StyleRunProperties ??= new W.StyleRunProperties(), rPr, RunOrder);
                    if (defaults.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle is { } pPr && copy.Type?.Value != W.StyleValues.Character)
                        Fold(copy.StyleParagraphProperties ??= new W.StyleParagraphProperties(), pPr, ParaOrder);
                }
                target.AppendChild(copy);
                targetById[newId] = copy;
                added.Add(copy);
                return newId;
            }
            foreach (var b in blocks)
                foreach (var e in b.Descendants().Prepend(b))
                    switch (e)
                    {
                        case W.ParagraphStyleId s when s.Val?.Value != null: s.Val = Map(s.Val.Value); break;
                        case W.RunStyle s when s.Val?.Value != null: s.Val = Map(s.Val.Value); break;
                        case W.TableStyle s when s.Val?.Value != null: s.Val = Map(s.Val.Value); break;
                    }
            if (keep)
            {
                string? Default(W.Styles styles, W.StyleValues type) => styles.Elements<W.Style>().FirstOrDefault(s => s.Type?.Value == type && s.Default?.Value == true)?.StyleId?.Value;
                if (Default(source, W.StyleValues.Paragraph) is { } para && Map(para) is var p && p != Default(target, W.StyleValues.Paragraph))
                    foreach (var paragraph in blocks.SelectMany(b => b.Descendants<W.Paragraph>().Prepend(b as W.Paragraph)).Where(x => x != null && x.ParagraphProperties?.ParagraphStyleId == null))
                        (paragraph!.ParagraphProperties ??= new W.ParagraphProperties()).ParagraphStyleId = new W.ParagraphStyleId { Val = p };
                if (Default(source, W.StyleValues.Table) is { } table && Map(table) is var t && t != Default(target, W.StyleValues.Table))
                    foreach (var props in blocks.SelectMany(b => b.Descendants<W.TableProperties>()).Where(x => x.TableStyle == null))
                        props.TableStyle = new W.TableStyle { Val = t };
            }
            return added;
        }

        /// <summary>Adds the default properties the style does not set itself.</summary>
        static void Fold(OpenXmlElement style, OpenXmlElement defaults, string[] order)
        {
            foreach (var d in defaults.ChildElements.Where(d => style.ChildElements.All(c => c.LocalName != d.LocalName)).ToList())
                Ox.Put(style, d.CloneNode(true), order);
        }

        /// <summary>Copies the lists the content uses under new ids.</summary>
        static void Numbering(IEnumerable<OpenXmlElement> content, DocModel from, DocModel to)
        {
            var source = from.Main.NumberingDefinitionsPart?.Numbering;
            var refs = content.SelectMany(c => c.Descendants<W.NumberingId>()).Where(n => n.Val?.Value > 0).ToList();
            if (source == null || refs.Count == 0) return;
            var target = to.NumberingRoot;
            var map = new Dictionary<int, int>();
            var abstracts = new Dictionary<int, int>();
            foreach (var r in refs)
            {
                int old = r.Val!.Value;
                if (!map.TryGetValue(old, out var id))
                {
                    var num = source.Elements<W.NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value == old);
                    if (num == null) continue;
                    int oldAbstract = num.AbstractNumId?.Val?.Value ?? 0;
                    if (!abstracts.TryGetValue(oldAbstract, out var newAbstract))
                    {
                        var abs = source.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == oldAbstract);
                        newAbstract = target.Elements<W.AbstractNum>().Select(a => a.AbstractNumberId?.Value ?? 0).DefaultIfEmpty(-1).Max() + 1;
                        if (abs != null)
                        {
                            var copy = (W.AbstractNum)abs.CloneNode(true);
                            copy.AbstractNumberId = newAbstract;
                            if (target.Elements<W.AbstractNum>().LastOrDefault() is { } lastAbstract) lastAbstract.InsertAfterSelf(copy);
                            else target.PrependChild(copy);
                        }
                        abstracts[oldAbstract] = newAbstract;
                    }
                    id = target.Elements<W.NumberingInstance>().Select(n => n.NumberID?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
                    var instance = (W.NumberingInstance)num.CloneNode(true);
                    instance.NumberID = id;
                    instance.AbstractNumId = new W.AbstractNumId { Val = newAbstract };
                    if (target.Elements<W.NumberingInstance>().LastOrDefault() is { } lastNum) lastNum.InsertAfterSelf(instance);
                    else if (target.Elements<W.AbstractNum>().LastOrDefault() is { } a) a.InsertAfterSelf(instance);
                    else target.AppendChild(instance);
                    map[old] = id;
                }
                r.Val = id;
            }
        }

        /// <summary>Copies the footnotes and endnotes the content refers to.</summary>
        static void Notes(List<OpenXmlElement> blocks, DocModel from, DocModel to)
        {
            foreach (var reference in blocks.SelectMany(b => b.Descendants<W.FootnoteReference>()).ToList())
            {
                var note = from.Main.FootnotesPart?.Footnotes?.Elements<W.Footnote>().FirstOrDefault(f => f.Id?.Value == reference.Id?.Value);
                if (note == null) { reference.Remove(); continue; }
                if (to.Main.FootnotesPart == null) { to.Main.AddPart(from.Main.FootnotesPart!); continue; }
                var notes = to.Main.FootnotesPart.Footnotes!;
                var copy = (W.Footnote)note.CloneNode(true);
                copy.Id = reference.Id = notes.Elements<W.Footnote>().Select(f => f.Id?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
                CopyRelationships(copy, from.Main.FootnotesPart!, to.Main.FootnotesPart);
                notes.AppendChild(copy);
            }
            foreach (var reference in blocks.SelectMany(b => b.Descendants<W.EndnoteReference>()).ToList())
            {
                var note = from.Main.EndnotesPart?.Endnotes?.Elements<W.Endnote>().FirstOrDefault(f => f.Id?.Value == reference.Id?.Value);
                if (note == null) { reference.Remove(); continue; }
                if (to.Main.EndnotesPart == null) { to.Main.AddPart(from.Main.EndnotesPart!); continue; }
                var notes = to.Main.EndnotesPart.Endnotes!;
                var copy = (W.Endnote)note.CloneNode(true);
                copy.Id = reference.Id = notes.Elements<W.Endnote>().Select(f => f.Id?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
                CopyRelationships(copy, from.Main.EndnotesPart!, to.Main.EndnotesPart);
                notes.AppendChild(copy);
            }
        }
    }
}
