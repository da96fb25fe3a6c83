// Stand-in for DevExpress.XtraSpreadsheet (DevExpress can't be had): a grid that shows the active
// sheet of a loaded workbook with its colours, lets the user select cells and ranges, asks for the
// context menu items and shows tool tips; and a bar with the selected cell's name and text.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Spreadsheet;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using ClosedXML.Excel;

namespace DevExpress.XtraSpreadsheet
{
    /// <summary>
    /// Cells are painted on demand from the workbook's first sheet: their text comes through
    /// Cell.Shown and their colours through OnCellFormatting. The grid repaints on the workbook's
    /// Changed event unless BeginUpdate calls are outstanding. Bind wires the sheet's Scroll and
    /// Select delegates to the grid, grid selection is written back to the sheet, and the formula
    /// bar refreshes through FormulaBars.
    /// </summary>
    public enum SpreadsheetMenuType { RangeMenu, RowHeading, ColumnHeading }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        internal PopupMenuShowingEventArgs(SpreadsheetMenuType type, DXPopupMenu menu) { MenuType = type; Menu = menu; }
        public SpreadsheetMenuType MenuType { get; }
        public DXPopupMenu Menu { get; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class SpreadsheetControl : DataGridView
    {
        readonly Spreadsheet.Workbook book = new();
        readonly Dictionary<bool, Font> fonts = new();
        int updates;

        public SpreadsheetControl()
        {
            VirtualMode = true;
            AllowUserToAddRows = AllowUserToDeleteRows = AllowUserToResizeRows = false;
            RowHeadersWidth = 56;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            book.Changed += Repaint;
            CellValueNeeded += (_, e) => e.Value = Spreadsheet.Cell.Shown(Sheet.Sheet.Cell(e.RowIndex + 1, e.ColumnIndex + 1));
            CellFormatting += OnCellFormatting;
            RowPostPaint += (_, e) => TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), Font,
                new Rectangle(e.RowBounds.X, e.RowBounds.Y, RowHeadersWidth, e.RowBounds.Height), Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
            SelectionChanged += (_, _) => TakeSelection();
            CellMouseDown += OnCellMouseDown;
            Bind();
        }

        public Worksheet ActiveWorksheet => Sheet;
        Worksheet Sheet => book.Worksheets[0];
        public object? MenuManager { get; set; }
        public event EventHandler? DocumentLoaded;
        public event PopupMenuShowingEventHandler? PopupMenuShowing;
        public ToolTipController? ToolTipController { set => value?.Attach(this); }

        public void LoadDocument(string path) { book.LoadDocument(path); Loaded(); }
        public void LoadDocument(Stream stream, Spreadsheet.DocumentFormat format) { book.LoadDocument(stream, format); Loaded(); }
        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (--updates <= 0) { updates = 0; Repaint(); } }

        /// <summary>The cell under a point of the control, or null.</summary>
        public Cell? GetCellFromPoint(Point point)
        {
            var hit = HitTest(point.X, point.Y);
            return hit.Type == DataGridViewHitTestType.Cell ? Sheet.Cells[hit.RowIndex, hit.ColumnIndex] : null;
        }

        void Loaded()
        {
            Bind();
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        void Bind()
        {
            var sheet = Sheet;
            sheet.Scroll = range =>
            {
                if (range.TopRowIndex < RowCount) FirstDisplayedScrollingRowIndex = range.TopRowIndex;
                if (range.LeftColumnIndex < ColumnCount) FirstDisplayedScrollingColumnIndex = range.LeftColumnIndex;
            };
            sheet.Select = cell =>
            {
                if (cell.RowIndex < RowCount && cell.ColumnIndex < ColumnCount)
                    CurrentCell = this[cell.ColumnIndex, cell.RowIndex];
            };
            Rows.Clear();
            Columns.Clear();
            // Only the used columns plus five (at least 26) and the used rows plus 30 are created,
            // and only the first sheet is shown, while the DevExpress control shows every sheet in
            // full.
            var columns = Math.Max(sheet.Columns.LastUsedIndex + 6, 26);
            for (int c = 0; c < columns; c++)
            {
                var width = sheet.Sheet.Column(c + 1).Width;
                Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = XLHelper.GetColumnLetterFromNumber(c + 1),
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                    Width = Math.Max(24, (int)(width * 7 + 5)),
                });
            }
            RowCount = sheet.Rows.LastUsedIndex + 31;
        }

        void Repaint()
        {
            if (updates == 0) Invalidate();
        }

        /// <summary>
        /// Only fill, font colour, bold and horizontal alignment reach the grid; borders, font
        /// faces and sizes, vertical alignment and wrapping are not drawn, unlike in DevExpress.
        /// </summary>
        void OnCellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var style = Sheet.Sheet.Cell(e.RowIndex + 1, e.ColumnIndex + 1).Style;
            if (style.Fill.PatternType != XLFillPatternValues.None && style.Fill.BackgroundColor.ColorType == XLColorType.Color)
                e.CellStyle.BackColor = style.Fill.BackgroundColor.Color;
            if (style.Font.FontColor.ColorType == XLColorType.Color)
                e.CellStyle.ForeColor = style.Font.FontColor.Color;
            if (style.Font.Bold)
                e.CellStyle.Font = fonts.TryGetValue(true, out var bold) ? bold : fonts[true] = new Font(Font, FontStyle.Bold);
            e.CellStyle.Alignment = style.Alignment.Horizontal switch
            {
                XLAlignmentHorizontalValues.Center => DataGridViewContentAlignment.MiddleCenter,
                XLAlignmentHorizontalValues.Right => DataGridViewContentAlignment.MiddleRight,
                _ => DataGridViewContentAlignment.MiddleLeft,
            };
        }

        /// <summary>The selection as one range (grown to the merged ranges it touches).</summary>
        void TakeSelection()
        {
            var cells = SelectedCells.Cast<DataGridViewCell>().ToList();
            if (cells.Count == 0) return;
            int top = cells.Min(c => c.RowIndex), bottom = cells.Max(c => c.RowIndex);
            int left = cells.Min(c => c.ColumnIndex), right = cells.Max(c => c.ColumnIndex);
            var range = Sheet.Range.FromLTRB(left, top, right, bottom);
            foreach (var m in range.GetMergedRanges())
            {
                top = Math.Min(top, m.TopRowIndex); bottom = Math.Max(bottom, m.BottomRowIndex);
                left = Math.Min(left, m.LeftColumnIndex); right = Math.Max(right, m.RightColumnIndex);
            }
            Sheet.Selection = new List<CellRange> { Sheet.Range.FromLTRB(left, top, right, bottom) };
            if (CurrentCell != null) Sheet.Selected = Sheet.Cells[CurrentCell.RowIndex, CurrentCell.ColumnIndex];
            FormulaBars?.Invoke();
        }

        internal event Action? FormulaBars;

        void OnCellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            if (!this[e.ColumnIndex, e.RowIndex].Selected)
            {
                ClearSelection();
                CurrentCell = this[e.ColumnIndex, e.RowIndex];
            }
            var menu = new DXPopupMenu();
            menu.Items.Add(new DXMenuItem("Копировать", (_, _) => { var data = GetClipboardContent(); if (data != null) Clipboard.SetDataObject(data); }));
            PopupMenuShowing?.Invoke(this, new PopupMenuShowingEventArgs(SpreadsheetMenuType.RangeMenu, menu));
            if (menu.Items.Count > 0)
            {
                var rect = GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                menu.ShowPopup(this, new Point(rect.X + e.X, rect.Y + e.Y));
            }
        }

        /// <summary>A cell chosen before the grid was shown stays chosen (the grid picks the first cell when shown).</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            var wanted = Sheet.Selected;
            base.OnHandleCreated(e);
            if (wanted != null) BeginInvoke(new Action(() => Sheet.SelectedCell = wanted));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { book.Dispose(); foreach (var f in fonts.Values) f.Dispose(); }
            base.Dispose(disposing);
        }
    }

    /// <summary>Shows the name and the text of the selected cell of a <see cref="SpreadsheetControl"/>.</summary>
    public class SpreadsheetFormulaBar : UserControl
    {
        readonly Label name = new() { Dock = DockStyle.Left, Width = 80, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle };
        readonly TextBox text = new() { Dock = DockStyle.Fill, ReadOnly = true };
        SpreadsheetControl? control;

        public SpreadsheetFormulaBar()
        {
            Controls.Add(text);
            Controls.Add(name);
        }

        public bool ShowButtons { get; set; }
        public bool ShowEditor { get => text.Visible; set => text.Visible = value; }

        public SpreadsheetControl? SpreadsheetControl
        {
            get => control;
            set
            {
                if (control != null) control.FormulaBars -= Show;
                control = value;
                if (control != null) control.FormulaBars += Show;
            }
        }

        /// <summary>
        /// This shows the display text of the selection's top-left cell in a read-only box, never
        /// its formula, and ShowButtons changes nothing, while the DevExpress bar edits formulas.
        /// </summary>
        void Show()
        {
            var range = control!.ActiveWorksheet.GetSelectedRanges().FirstOrDefault();
            if (range == null) return;
            var cell = control.ActiveWorksheet.Cells[range.TopRowIndex, range.LeftColumnIndex];
            name.Text = XLHelper.GetColumnLetterFromNumber(cell.ColumnIndex + 1) + (cell.RowIndex + 1);
            text.Text = cell.DisplayText;
        }
    }
}

namespace DevExpress.XtraSpreadsheet.Menu
{
    public class SpreadsheetMenuItem : DXMenuItem
    {
        public SpreadsheetMenuItem(string caption) : base(caption) { }
        public SpreadsheetMenuItem(string caption, EventHandler click) : base(caption, click) { }
    }
}
