// Stand-in for DevExpress.Spreadsheet (DevExpress can't be had): a workbook of sheets, cells and
// ranges by name and index, values, fonts, fills and alignment, merged ranges, .xlsx load and save;
// the work is ClosedXML's.
using System.Drawing;
using ClosedXML.Excel;
using DevExpress.Office;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// Each Workbook wraps a ClosedXML workbook and hands out wrappers over its sheets, cells and
    /// ranges, turning zero-based indexes into ClosedXML's one-based ones. Worksheet wrappers are
    /// cached per ClosedXML sheet until a load replaces the workbook, while the indexers build a
    /// new cell or range wrapper on every access. Value, fill, font and alignment changes call
    /// Notify, which raises the internal Changed event that the grid control listens to for
    /// repainting.
    /// </summary>
    public enum DocumentFormat { Undefined, OpenXml, Xls, Csv }
    public enum SpreadsheetHorizontalAlignment { General, Left, Center, Right, Fill, Justify, Distributed }
    public enum SpreadsheetVerticalAlignment { Top, Center, Bottom, Justify, Distributed }

    public class Workbook : IDisposable
    {
        internal XLWorkbook Book = new();
        readonly Dictionary<IXLWorksheet, Worksheet> sheets = new();
        internal event Action? Changed;

        public Workbook()
        {
            Book.AddWorksheet("Sheet1");
            Worksheets = new WorksheetCollection(this);
        }

        public WorksheetCollection Worksheets { get; }
        public DocumentUnit Unit { get; set; } = DocumentUnit.Document;
        /// <summary>
        /// This does nothing here, so each change before EndUpdate still raises Changed at once,
        /// whereas DevExpress holds updates back until EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() => Changed?.Invoke();
        public void CalculateFullRebuild() => Book.RecalculateAllFormulas();
        public Task SaveDocumentAsync(string path, DocumentFormat format) => Task.Run(() => SaveDocument(path, format));
        /// <summary>
        /// The format argument is ignored and ClosedXML writes its own Open XML package, while
        /// DevExpress writes the format that is asked for.
        /// </summary>
        public void SaveDocument(string path, DocumentFormat format) => Book.SaveAs(path);

        /// <summary>Opens an .xlsx (other spreadsheet files go through LibreOffice first).</summary>
        public void LoadDocument(string path)
        {
            if (!Path.GetExtension(path).Equals(".xlsx", StringComparison.OrdinalIgnoreCase) && !Path.GetExtension(path).Equals(".xlsm", StringComparison.OrdinalIgnoreCase))
                path = Soffice.Convert(path, "xlsx");
            Replace(new XLWorkbook(path));
        }

        /// <summary>
        /// The format argument is ignored and the stream is always read by ClosedXML as an Open XML
        /// workbook, while DevExpress reads the format given.
        /// </summary>
        public void LoadDocument(Stream stream, DocumentFormat format) => Replace(new XLWorkbook(stream));

        void Replace(XLWorkbook book)
        {
            Book.Dispose();
            Book = book;
            sheets.Clear();
            Changed?.Invoke();
        }

        internal Worksheet Sheet(IXLWorksheet sheet)
            => sheets.TryGetValue(sheet, out var w) ? w : sheets[sheet] = new Worksheet(this, sheet);

        internal void Notify() => Changed?.Invoke();
        public void Dispose() => Book.Dispose();
    }

    public class WorksheetCollection
    {
        readonly Workbook book;
        internal WorksheetCollection(Workbook book) => this.book = book;
        public Worksheet this[int index] => book.Sheet(book.Book.Worksheet(index + 1));
    }

    public class Worksheet
    {
        internal readonly Workbook Book;
        internal readonly IXLWorksheet Sheet;
        internal List<CellRange> Selection = new();
        internal Action<CellRange>? Scroll;
        internal Action<Cell>? Select;
        internal Cell? Selected;

        internal Worksheet(Workbook book, IXLWorksheet sheet)
        {
            Book = book;
            Sheet = sheet;
            Cells = new CellCollection(this);
            Range = new IRangeProvider(this);
            Rows = new RowCollection(this);
            Columns = new ColumnCollection(this);
        }

        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        public CellCollection Cells { get; }
        public IRangeProvider Range { get; }
        public RowCollection Rows { get; }
        public ColumnCollection Columns { get; }
        public IList<CellRange> GetSelectedRanges() => Selection.ToList();
        public Cell SelectedCell
        {
            get => Selected ?? Cells[0, 0];
            set { Selected = value; Selection = new List<CellRange> { value }; Select?.Invoke(value); }
        }
        public void ScrollTo(CellRange range) => Scroll?.Invoke(range);
    }

    /// <summary>A rectangle of cells; indexes are zero-based.</summary>
    public class CellRange
    {
        internal readonly Worksheet Owner;
        internal readonly IXLRangeBase Target;

        internal CellRange(Worksheet owner, IXLRangeBase target)
        {
            Owner = owner;
            Target = target;
        }

        public int TopRowIndex => Target.RangeAddress.FirstAddress.RowNumber - 1;
        public int BottomRowIndex => Target.RangeAddress.LastAddress.RowNumber - 1;
        public int LeftColumnIndex => Target.RangeAddress.FirstAddress.ColumnNumber - 1;
        public int RightColumnIndex => Target.RangeAddress.LastAddress.ColumnNumber - 1;
        public CellValue Value => new(Owner.Sheet.Cell(TopRowIndex + 1, LeftColumnIndex + 1).Value);
        public SpreadsheetFont Font => new(this);
        public Alignment Alignment => new(this);
        /// <summary>
        /// This can only be set, like Font.Color and the Alignment members below, whereas the
        /// DevExpress properties can be read as well.
        /// </summary>
        public Color FillColor { set => SetFill(Target.Style, value); }
        public Cell this[int row, int column] => Owner.Cells[TopRowIndex + row, LeftColumnIndex + column];

        public IList<CellRange> GetMergedRanges()
            => Owner.Sheet.MergedRanges.Where(m => m.RangeAddress.Intersects(Target.RangeAddress)).Select(m => (CellRange)new CellRange(Owner, m)).ToList();

        internal void Style(Action<IXLStyle> change)
        {
            change(Target.Style);
            Owner.Book.Notify();
        }

        internal void SetFill(IXLStyle style, Color color)
        {
            if (color.A == 0)
                style.Fill.PatternType = XLFillPatternValues.None;
            else
                style.Fill.BackgroundColor = XLColor.FromColor(color);
            Owner.Book.Notify();
        }
    }

    public class Cell : CellRange
    {
        internal readonly IXLCell XCell;
        internal Cell(Worksheet owner, IXLCell cell) : base(owner, cell.AsRange()) => XCell = cell;

        public int RowIndex => TopRowIndex;
        public int ColumnIndex => LeftColumnIndex;
        public bool HasData => !XCell.Value.IsBlank;
        public bool IsMerged => XCell.IsMerged();
        public string DisplayText => Shown(XCell);

        /// <summary>A cell's text as shown: Excel's built-in date format 14 follows the user's short date, as in Excel and
        /// DevExpress (ClosedXML writes it month first).</summary>
        internal static string Shown(IXLCell c) =>
            c.Style.NumberFormat.NumberFormatId == 14 && c.Value.IsDateTime ? c.Value.GetDateTime().ToShortDateString() : c.GetFormattedString();

        public new CellValue Value
        {
            get => new(XCell.Value);
            set { XCell.Value = value.V; Owner.Book.Notify(); }
        }

        /// <summary>Stores a number, text, truth value or date as such; anything else as its text.</summary>
        public void SetValue(object? value)
        {
            XCell.Value = value switch
            {
                null => Blank.Value,
                string s => s,
                bool b => b,
                DateTime d => d,
                TimeSpan t => t,
                byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToDouble(value),
                _ => Convert.ToString(value) ?? "",
            };
            Owner.Book.Notify();
        }

        public void AutoFitRows() => Owner.Sheet.Row(RowIndex + 1).AdjustToContents();
    }

    public class Row : CellRange
    {
        internal Row(Worksheet owner, IXLRow row) : base(owner, row) { }
        public Fill Fill => new(this);
    }

    public class Fill
    {
        readonly CellRange range;
        internal Fill(CellRange range) => this.range = range;
        public Color BackgroundColor { set => range.SetFill(range.Target.Style, value); }
    }

    public class SpreadsheetFont
    {
        readonly CellRange range;
        internal SpreadsheetFont(CellRange range) => this.range = range;
        public bool Bold { get => range.Target.Style.Font.Bold; set => range.Style(s => s.Font.Bold = value); }
        public Color Color { set => range.Style(s => s.Font.FontColor = XLColor.FromColor(value)); }
    }

    public class Alignment
    {
        readonly CellRange range;
        internal Alignment(CellRange range) => this.range = range;
        public SpreadsheetHorizontalAlignment Horizontal { set => range.Style(s => s.Alignment.Horizontal = (XLAlignmentHorizontalValues)Enum.Parse(typeof(XLAlignmentHorizontalValues), value.ToString())); }
        public SpreadsheetVerticalAlignment Vertical { set => range.Style(s => s.Alignment.Vertical = (XLAlignmentVerticalValues)Enum.Parse(typeof(XLAlignmentVerticalValues), value.ToString())); }
        public bool WrapText { set => range.Style(s => s.Alignment.WrapText = value); }
    }

    public class CellValue
    {
        internal readonly XLCellValue V;
        internal CellValue(XLCellValue value) => V = value;
        public bool IsText => V.IsText;
        public string TextValue => V.IsText ? V.GetText() : "";
        public override string ToString() => V.ToString();
        public static implicit operator CellValue(string value) => new(value);
        public static implicit operator CellValue(double value) => new(value);
        public static implicit operator CellValue(bool value) => new(value);
        public static implicit operator CellValue(DateTime value) => new(value);
    }

    public class CellCollection : CellRange
    {
        internal CellCollection(Worksheet owner) : base(owner, owner.Sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber)) { }
        public new Cell this[int row, int column] => new(Owner, Owner.Sheet.Cell(row + 1, column + 1));
        public Cell this[string reference] => new(Owner, Owner.Sheet.Cell(reference));
        public new IList<CellRange> GetMergedRanges() => Owner.Sheet.MergedRanges.Select(m => (CellRange)new CellRange(Owner, m)).ToList();
    }

    public class IRangeProvider
    {
        readonly Worksheet owner;
        internal IRangeProvider(Worksheet owner) => this.owner = owner;
        public CellRange this[string reference] => new(owner, owner.Sheet.Range(reference));
        public CellRange FromLTRB(int left, int top, int right, int bottom) => new(owner, owner.Sheet.Range(top + 1, left + 1, bottom + 1, right + 1));
    }

    public class RowCollection
    {
        readonly Worksheet owner;
        internal RowCollection(Worksheet owner) => this.owner = owner;
        public Row this[int index] => new(owner, owner.Sheet.Row(index + 1));
        public int LastUsedIndex => (owner.Sheet.LastRowUsed()?.RowNumber() ?? 0) - 1;
    }

    public class ColumnCollection
    {
        readonly Worksheet owner;
        internal ColumnCollection(Worksheet owner) => this.owner = owner;
        public int LastUsedIndex => (owner.Sheet.LastColumnUsed()?.ColumnNumber() ?? 0) - 1;
        public void AutoFit(int first, int last) => owner.Sheet.Columns(first + 1, last + 1).AdjustToContents();
    }
}
