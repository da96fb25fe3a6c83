// Stand-in for DevExpress.XtraRichEdit.API.Native (DevExpress can't be had), continued: pictures,
// floating shapes and text boxes of a document (DrawingML and VML text boxes) over its markup.
using System.Collections;
using System.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DevExpress.Office.Utils;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// Wraps w:drawing elements and VML text boxes of a part as objects that read and edit the
    /// markup in place, and each edit calls Model.Changed. Sizes and offsets are stored in EMU and
    /// converted through twips, at 635 EMU per twip, to document units. DocumentImageSource
    /// recognises a picture format by its leading bytes, then loads the picture with System.Drawing
    /// to get its pixel size and resolution. A resolution of 1 or less counts as 96. WidthEmu and
    /// HeightEmu come from these values: 192 px at 96 dpi gives 192 × 914400 / 96 = 1828800 EMU.
    /// The collections rebuild their lists from the markup on each enumeration. They skip fallback
    /// markup and drawings nested in another drawing or in a text box other than the root.
    /// </summary>
    public enum ShapeType { Shape, Picture, TextBox, Group }
    public enum TextWrappingType { InLineWithText, Square, Tight, Through, TopAndBottom, BehindText, InFrontOfText }

    /// <summary>Picture bytes to put in a document.</summary>
    public class DocumentImageSource
    {
        internal readonly byte[] Data;
        internal readonly string ContentType;
        internal readonly Size Pixels;
        internal readonly SizeF Dpi;
        DocumentImageSource(byte[] data, string type, Size pixels, SizeF dpi) { Data = data; ContentType = type; Pixels = pixels; Dpi = dpi; }

        /// <summary>The picture in the stream, or null when it is not one (png, jpeg, gif, bmp, tiff, emf, wmf).</summary>
        public static DocumentImageSource? FromStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var data = copy.ToArray();
            string? type = data.Length < 4 ? null
                : data[0] == 0x89 && data[1] == 'P' ? "image/png"
                : data[0] == 0xFF && data[1] == 0xD8 ? "image/jpeg"
                : data[0] == 'G' && data[1] == 'I' ? "image/gif"
                : data[0] == 'B' && data[1] == 'M' ? "image/bmp"
                : data[0] == 'I' && data[1] == 'I' || data[0] == 'M' && data[1] == 'M' ? "image/tiff"
                : data[0] == 1 && data[1] == 0 && data[2] == 0 && data[3] == 0 ? "image/x-emf"
                : data[0] == 0xD7 && data[1] == 0xCD ? "image/x-wmf" : null;
            if (type == null) return null;
            try
            {
                using var image = Image.FromStream(new MemoryStream(data));
                return new DocumentImageSource(data, type, image.Size, new SizeF(image.HorizontalResolution > 1 ? image.HorizontalResolution : 96, image.VerticalResolution > 1 ? image.VerticalResolution : 96));
            }
            catch (Exception) { return null; }
        }

        /// <summary>Adds the picture to a part; returns the relationship id.</summary>
        internal string AddTo(OpenXmlPart part)
        {
            var image = part.AddNewPart<ImagePart>(ContentType, "rIdImg" + Guid.NewGuid().ToString("N").Substring(0, 10));
            using (var s = new MemoryStream(Data)) image.FeedData(s);
            return part.GetIdOfPart(image);
        }

        internal long WidthEmu => (long)(Pixels.Width * 914400.0 / Dpi.Width);
        internal long HeightEmu => (long)(Pixels.Height * 914400.0 / Dpi.Height);
    }

    /// <summary>A picture, shape or text box (w:drawing, or a VML text box).</summary>
    public class Shape
    {
        internal readonly SubDocument Doc;
        internal readonly OpenXmlElement El;
        internal Shape(SubDocument doc, OpenXmlElement el) { Doc = doc; El = el; }
        DW.Inline? Inline => El.GetFirstChild<DW.Inline>();
        DW.Anchor? Anchor => El.GetFirstChild<DW.Anchor>();
        DW.DocProperties? DocPr => Inline?.DocProperties ?? Anchor?.GetFirstChild<DW.DocProperties>();
        DW.Extent? Extent => Inline?.Extent ?? Anchor?.GetFirstChild<DW.Extent>();
        A.GraphicData? Data => El.Descendants<A.GraphicData>().FirstOrDefault();
        internal A.Blip? Blip => Data?.Descendants<A.Blip>().FirstOrDefault();
        float U(long emu) => Doc.ToUnits(emu / 635.0);
        long E(float value) => Ox.Emu(Doc.ToTwips(value));

        public ShapeType Type
            => El is W.Picture ? ShapeType.TextBox
            : Data?.GetFirstChild<PIC.Picture>() != null ? ShapeType.Picture
            : Data?.Descendants<W.TextBoxContent>().Any() == true ? ShapeType.TextBox
            : Data?.Uri?.Value?.Contains("wordprocessingGroup") == true ? ShapeType.Group : ShapeType.Shape;

        /// <summary>The alternative text (the description of the drawing).</summary>
        public string AltText
        {
            get => DocPr?.Description?.Value ?? "";
            set { if (DocPr != null) { DocPr.Description = value; Doc.Model.Changed(); } }
        }

        public DocumentRange Range
        {
            get
            {
                var node = El.Ancestors<AlternateContent>().FirstOrDefault() ?? El;
                var seg = Doc.Index.Segs.First(s => s.Node == node);
                return new DocumentRange(Doc, seg.Start, seg.End);
            }
        }

        public SizeF Size
        {
            get => Extent is { } e ? new SizeF(U(e.Cx?.Value ?? 0), U(e.Cy?.Value ?? 0)) : SizeF.Empty;
            set
            {
                if (Extent is not { } e) return;
                (e.Cx, e.Cy) = (E(value.Width), E(value.Height));
                foreach (var x in Data?.Descendants<A.Extents>() ?? Enumerable.Empty<A.Extents>())
                    (x.Cx, x.Cy) = (e.Cx, e.Cy);
                Doc.Model.Changed();
            }
        }

        /// <summary>The size the picture has of itself (its pixels at its resolution).</summary>
        public SizeF OriginalSize
        {
            get
            {
                if (Bytes() is not { } data) return Size;
                var source = DocumentImageSource.FromStream(new MemoryStream(data));
                return source == null ? Size : new SizeF(U(source.WidthEmu), U(source.HeightEmu));
            }
        }

        /// <summary>Position of a floating shape from what it is placed against (a shape aligned there keeps its alignment).</summary>
        public PointF Offset
        {
            get => Anchor is { } a ? new PointF(U(Pos(a.HorizontalPosition)), U(Pos(a.VerticalPosition))) : PointF.Empty;
            set
            {
                if (Anchor is not { } a) return;
                Set(a.HorizontalPosition, E(value.X));
                Set(a.VerticalPosition, E(value.Y));
                Doc.Model.Changed();
            }
        }

        static long Pos(OpenXmlCompositeElement? position) => long.TryParse(position?.GetFirstChild<DW.PositionOffset>()?.Text, out var v) ? v : 0;
        static void Set(OpenXmlCompositeElement? position, long value)
        {
            if (position == null || position.GetFirstChild<DW.HorizontalAlignment>() != null || position.GetFirstChild<DW.VerticalAlignment>() != null) return;
            position.RemoveAllChildren();
            position.AppendChild(new DW.PositionOffset(value.ToString()));
        }

        public TextWrappingType TextWrapping
            => Anchor is not { } a ? TextWrappingType.InLineWithText
            : a.GetFirstChild<DW.WrapSquare>() != null ? TextWrappingType.Square
            : a.GetFirstChild<DW.WrapTight>() != null ? TextWrappingType.Tight
            : a.GetFirstChild<DW.WrapThrough>() != null ? TextWrappingType.Through
            : a.GetFirstChild<DW.WrapTopBottom>() != null ? TextWrappingType.TopAndBottom
            : a.BehindDoc?.Value == true ? TextWrappingType.BehindText : TextWrappingType.InFrontOfText;

        public int ZOrder
        {
            get => (int)(Anchor?.RelativeHeight?.Value ?? 0);
            set { if (Anchor != null) { Anchor.RelativeHeight = (uint)Math.Max(0, value); Doc.Model.Changed(); } }
        }

        public PictureFormat PictureFormat => new(this);
        public ShapeFormat ShapeFormat => new(this);

        internal byte[]? Bytes()
        {
            if (Blip?.Embed?.Value is not string id || Doc.Container.GetPartById(id) is not { } part) return null;
            using var s = part.GetStream();
            using var m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }
    }

    /// <summary>An inline picture.</summary>
    public class DocumentImage : Shape
    {
        internal DocumentImage(SubDocument doc, OpenXmlElement el) : base(doc, el) { }
        public OfficeImage? Picture => Bytes() is { } data ? new OfficeImage(data) : null;
    }

    public class PictureFormat
    {
        readonly Shape shape;
        internal PictureFormat(Shape shape) => this.shape = shape;

        /// <summary>Shows another picture in the shape (its size stays).</summary>
        public void SetPicture(DocumentImageSource? source)
        {
            if (source == null || shape.Blip == null) return;
            shape.Blip.Embed = source.AddTo(shape.Doc.Container);
            shape.Doc.Model.Changed();
        }
    }

    public class ShapeFormat
    {
        readonly Shape shape;
        internal ShapeFormat(Shape shape) => this.shape = shape;
        W.TextBoxContent? Content => shape.El.Descendants<W.TextBoxContent>().FirstOrDefault();
        public bool HasText => Content != null;
        public TextBox? TextBox => Content is { } c ? new TextBox(shape.Doc.Model.Wrap(c, () => new SubDocument(shape.Doc.Model, c, shape.Doc.Container))) : null;
    }

    public class TextBox
    {
        internal TextBox(SubDocument document) => Document = document;
        public SubDocument Document { get; }
    }

    public class ShapeCollection : IEnumerable<Shape>
    {
        readonly SubDocument document;
        internal ShapeCollection(SubDocument document) => this.document = document;

        /// <summary>The drawings of this part (not those inside its text boxes or in markup kept for old readers), and VML text boxes.</summary>
        internal static IEnumerable<OpenXmlElement> Drawings(OpenXmlElement root)
            => root.Descendants().Where(e => (e is W.Drawing || e is W.Picture && e.Descendants<W.TextBoxContent>().Any())
                && !e.Ancestors<AlternateContentFallback>().Any()
                && e.Ancestors<W.TextBoxContent>().FirstOrDefault() == (root as W.TextBoxContent)
                && !e.Ancestors<W.Drawing>().Any() && !e.Ancestors<W.Picture>().Any());

        List<Shape> All => Drawings(document.Root).Select(e => new Shape(document, e)).ToList();
        public IEnumerator<Shape> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IList<Shape> Get(DocumentRange range) => All.Where(s => range.Contains(s.Range.Start)).ToList();

        public void Remove(Shape shape)
        {
            var node = shape.El.Ancestors<AlternateContent>().FirstOrDefault() ?? shape.El;
            var run = node.Parent as W.Run;
            node.Remove();
            if (run != null && !run.ChildElements.Any(c => c is not W.RunProperties)) run.Remove();
            document.Model.Changed();
        }
    }

    public class DocumentImageCollection : IEnumerable<DocumentImage>
    {
        readonly SubDocument document;
        internal DocumentImageCollection(SubDocument document) => this.document = document;
        List<DocumentImage> All => ShapeCollection.Drawings(document.Root).Where(e => e.GetFirstChild<DW.Inline>()?.Descendants<PIC.Picture>().Any() == true)
            .Select(e => new DocumentImage(document, e)).ToList();
        public IEnumerator<DocumentImage> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Puts the picture in line with the text at the position, at its own size.</summary>
        public DocumentImage Insert(DocumentPosition position, DocumentImageSource source)
        {
            var id = source.AddTo(document.Container);
            long cx = source.WidthEmu, cy = source.HeightEmu;
            uint docPr = document.Model.NextDrawingId();
            var drawing = new W.Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.EffectExtent { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                new DW.DocProperties { Id = docPr, Name = "Picture " + docPr },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = "Picture " + docPr }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = id }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U });
            var props = document.RunPropsAt(position.Pos);
            var (parent, before) = document.AnchorAt(position.Pos);
            var run = new W.Run();
            if (props != null) run.Append(props);
            run.Append(drawing);
            Ox.InsertAt(parent, before, run);
            document.Model.Changed();
            return new DocumentImage(document, drawing);
        }
    }
}
