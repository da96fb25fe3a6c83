/*
 * Builds the "For FGIS" query report: one row per claim for a period at one laboratory address,
 * with vehicle data taken from the claim's checklist. The SQL is attached to the row model as an
 * attribute. The parameters model supplies properties named like the query's @LaboratoryAddressId,
 * @StartDate and @EndDate. The default address is found from the current user's default lane.
 * Double-clicking a row opens that claim's record, and the export writes every column not marked
 * hidden to an .xlsx sheet in the order the property scan returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Controls.QueryReport;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.LookUps;
using Velsabex.Services;
using JalriTo;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using DevExpress.Spreadsheet;
using Velsabex.Forms.Documents;
using Velsabex.Utils;
using Exts = Velsabex.Utils.Exts;

namespace Velsabex.Reports.QueryReports.DocClaimsQueryReport;

/// <summary>
/// Отчёт «Для ФГИС» по заявкам:
/// по одной строке на каждую заявку за период в разрезе адреса лаборатории,
/// с основными данными по заявке и машине из чек-листа.
/// </summary>
public class DocClaimsQueryReportForm : BaseQueryReportForm<DocClaimsQueryReportModel, DocClaimsQueryReportParametersModel>
{
    public DocClaimsQueryReportForm()
    {
        // The handler is wired once in the constructor, so each grid double-click on a row goes to
        // the claim record.
        OnCellDoubleClick += OnOnCellDoubleClick;
    }

    private void OnOnCellDoubleClick(DocClaimsQueryReportModel data, string fieldname)
    {
        // Id is a non-nullable int, so this guard only catches a null row object.
        if (data?.Id is null)
        {
            return;
        }

        var docForm = new DocClaimRecordForm(data.Id);
        // The window key joins the form type, the model name and the claim Id. For claim 42 it
        // reads "DocClaimRecordForm_DocClaimModel_42".
        Program.MainForm.OpenForm(docForm, $"{docForm.GetType().Name}_{nameof(DocClaimModel)}_{data.Id}");
    }

    /// <summary>
    /// The address is resolved in two hops: the user's default lane, then the lane's
    /// LaboratoryAddressId. If the user has no default lane, the dictionary stays empty. The key
    /// must match the parameters property name LaboratoryAddressId.
    /// </summary>
    protected override async Task<Dictionary<string, object>> GetParametersDefaultValuesAsync()
    {
        var defaults = new Dictionary<string, object>();

        var srv = new UsersDefaultValuesService();
        // Only the first matching defaults record is used. FirstOrDefault yields null when the
        // user has none, which the null-conditional below handles.
        var usersDefaultValueModel = (await srv.GetListAsync("UserId = @Id", Program.CurrentUser, null, null, true)).FirstOrDefault();

        if (usersDefaultValueModel?.LaboratoryLaneId is not null)
        {
            var laboratoryLaneModel = await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(usersDefaultValueModel.LaboratoryLaneId.Value);
            var laboratoryAddressModel = await UiExts.GetCrudService<LaboratoryAddressModel>().GetAsync(laboratoryLaneModel.LaboratoryAddressId);
            defaults.Add("LaboratoryAddressId", laboratoryAddressModel.Id);
        }
        return defaults;
    }

    protected override async Task ExportReportAsync(string filename)
    {
        using var workbook = new Workbook();
        var worksheet = workbook.Worksheets[0];
        worksheet.Name = "Отчет для ФГИС";
        workbook.Unit = DevExpress.Office.DocumentUnit.Centimeter;

        gridVw.ShowLoadingPanel();
        // The try/finally ends the workbook update and hides the loading panel even if filling a
        // cell throws. Saving happens only after EndUpdate.
        workbook.BeginUpdate();
        try
        {
            var rowIndex = 0;
            var colIndex = 0;
            var columnNames = new Dictionary<int, string>();

            // Заголовки колонок
            foreach (var prop in typeof(DocClaimsQueryReportModel).GetProperties())
            {
                // Hidden properties get no sheet column at all. Id, LaboratoryName and
                // LaboratoryAddressName are marked hidden.
                var hidden = prop.GetCustomAttribute<ReportColumnHiddenAttribute>()?.Value;
                if (hidden == true)
                {
                    continue;
                }
                var header = prop.GetCustomAttribute<DisplayAttribute>()?.Name;
                // A property without a Display name falls back to its own name as the header.
                header = string.IsNullOrWhiteSpace(header) ? prop.Name : header;

                worksheet.Cells[rowIndex, colIndex].SetValue(header);
                // columnNames maps sheet column to property name, so the data pass writes the same
                // columns in the same order. With Id hidden, Rn lands in column 0 and No in column
                // 1.
                columnNames.Add(colIndex, prop.Name);
                colIndex++;
            }
            // After the loop, colIndex equals the count of visible columns. With the 11 visible
            // properties it is 11, so the header range spans columns 0 to 10 of row 0.
            var headerRange = worksheet.Range.FromLTRB(0, rowIndex, colIndex - 1, rowIndex);
            headerRange.FillColor = Color.LightGray;
            headerRange.Font.Bold = true;
            headerRange.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
            rowIndex++;

            // Данные колонок
            foreach (var row in Data)
            {
                foreach (var item in columnNames)
                {
                    // Each value is looked up by the property name recorded for that column.
                    var value = row.GetValue(item.Value);
                    if (value is null)
                    {
                        // A null value, such as a missing ReleaseYear, becomes an empty cell
                        // rather than being skipped.
                        worksheet.Cells[rowIndex, item.Key].Value = "";
                        continue;
                    }
                    // Enum values such as ClaimType are written as their Display name. When that
                    // name is blank, the plain member name from ToString("G") is used instead.
                    if (value is Enum enumValue)
                    {
                        var name = enumValue.GetAttribute<DisplayAttribute>()?.Name;
                        worksheet.Cells[rowIndex, item.Key].SetValue(string.IsNullOrWhiteSpace(name) ? enumValue.ToString("G") : name);
                        continue;
                    }
                    worksheet.Cells[rowIndex, item.Key].SetValue(value);
                }
                rowIndex++;
            }
            worksheet.Columns.AutoFit(0, colIndex);
            workbook.CalculateFullRebuild();
        }
        finally
        {
            workbook.EndUpdate();
            gridVw.HideLoadingPanel();
        }
        await workbook.SaveDocumentAsync(filename, DocumentFormat.OpenXml);
    }
}

// Rn numbers rows by No then Id, matching the final ORDER BY, so the grid shows 1..n in order.
// FORMAT pads the number to five digits, so 42 becomes "00042". The inner joins drop any claim
// whose checklist has no lane or whose lane has no address. BETWEEN includes both period ends, and
// only claims and checklists with a HeaderId are kept.
[Display(Name = "Отчет для ФГИС")]
[ReportSqlQuery("""
                SELECT a.Id,
                       row_number () OVER (ORDER BY a.[No], a.Id) AS Rn,
                       FORMAT (a.No, '00000') AS No,
                       a.Dated,
                       a.ClaimType,
                       a.Client,
                       a.Ogrn,
                       -- машина — по чек-листу, как в протоколе и во ФГИС (DocumentVehicle): у заявки из
                       -- приложения своей машины нет, а импортированная может не совпадать с осмотром
                       x.BrandName,
                       x.ModelName,
                       x.FrameName,
                       x.Vin,
                       a.ReleaseYear,
                       a.LaboratoryName,
                       ad.[Name] AS LaboratoryAddressName
                FROM doc_claims_vw a
                     INNER JOIN doc_checklists_vw x ON x.Id = a.CheckListId
                     -- Адрес лаборатории берётся через линию: чек-лист с апреля 2026 ссылается
                     -- на laboratory_lanes, а не на адрес напрямую.
                     INNER JOIN laboratory_lanes ln ON ln.Id = x.LaboratoryLaneId
                     INNER JOIN laboratories_address ad ON ad.Id = ln.LaboratoryAddressId
                WHERE     a.HeaderId IS NOT NULL
                      AND x.HeaderId IS NOT NULL
                      AND a.Dated BETWEEN @StartDate AND @EndDate
                      AND ad.Id = @LaboratoryAddressId
                ORDER BY [No], Id
                """)]
public class DocClaimsQueryReportModel
{
    /// <summary>
    /// Id заявки. Нужен для перехода к записи заявки по двойному щелчку;
    /// в выгрузку не включается.
    /// </summary>
    [Display(Name = "Документ заявителя #")]
    [ReportColumnHidden(true)]
    public int Id { get; set; }

    [Display(Name = "№ п/п")]
    public int Rn { get; set; }

    // No is a string because the query returns it already zero-padded.
    [Display(Name = "Номер")]
    public string No { get; set; }

    [Display(Name = "Дата")]
    public DateTime Dated { get; set; }

    [Display(Name = "Тип заявки")]
    public ClaimType ClaimType { get; set; }

    [Display(Name = "Заявитель")]
    public string Client { get; set; }

    [Display(Name = "ОГРН")]
    public string Ogrn { get; set; }

    [Display(Name = "Марка")]
    public string BrandName { get; set; }

    [Display(Name = "Модель")]
    public string ModelName { get; set; }

    [Display(Name = "Кузов")]
    public string FrameName { get; set; }

    [Display(Name = "Номер кузова/VIN")]
    public string Vin { get; set; }

    // Nullable because the claim may have no release year; the export writes such cells as empty.
    [Display(Name = "Год выпуска")]
    public int? ReleaseYear { get; set; }

    /// <summary>
    /// Скрыты — в выгрузке Excel не нужны.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReportColumnHidden(true)]
    public string LaboratoryName { get; set; }

    // Every row already shares the address chosen in the parameters, so this column would be the
    // same on each row.
    [Display(Name = "Адрес лаборатории")]
    [ReportColumnHidden(true)]
    public string LaboratoryAddressName { get; set; }
}

/// <summary>
/// Each setter raises PropertyChanged only when the value actually changes.
/// </summary>
public class DocClaimsQueryReportParametersModel : INotifyPropertyChanged
{
    /// <summary>
    /// Holds 0 until a value is set, for example from the user's default lane.
    /// </summary>
    private int _laboratoryAddressId;
    [Display(Name = "Адрес лаборатории", Order = 0)]
    [ReportCustomControlType(typeof(LaboratoryAddressesLookupEdit))]
    public int LaboratoryAddressId
    {
        get => _laboratoryAddressId;
        set
        {
            if (value == _laboratoryAddressId)
            {
                return;
            }
            _laboratoryAddressId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both period ends start from DateTime.Now passed through Trunc, so the initial period is a
    /// single day value.
    /// </summary>
    private DateTime _startDate = DateTime.Now.Trunc();

    [Display(Name = "Начало периода", Order = 1)]
    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            // Equal values return early, so rebinding the same date raises no notification.
            if (value.Equals(_startDate))
            {
                return;
            }
            _startDate = value;
            OnPropertyChanged();
        }
    }

    private DateTime _endDate = DateTime.Now.Trunc();

    [Display(Name = "Окончание периода", Order = 2)]
    public DateTime EndDate
    {
        get => _endDate;
        set
        {
            if (value.Equals(_endDate))
            {
                return;
            }
            _endDate = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling setter's property name, so each setter calls this with
    /// no arguments.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
