/*
 * Defines the row and filter models of the extended claims report. The query on the row class
 * selects claims with a checklist at one laboratory address within a date range, and the
 * parameters class has properties named like its @LaboratoryAddressId, @StartDate and @EndDate.
 * Row property names match the query's column aliases; DisplayAttribute names serve as grid and
 * export headers, and ReportColumnHidden(true) keeps a column out of the export. The filter
 * properties raise PropertyChanged only when the value actually changes.
 */
using JalriTo.Parameters;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Velsabex.Utils;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.LookUps;

namespace Velsabex.Reports.QueryReports.DocClaimsAddQueryReport;

// Rn follows the same No-then-Id order as ORDER BY, and FORMAT pads No to five digits, e.g. 42
// becomes 00042. For CategoryCode with OptG = 1, a code ending in G only has М replaced by M, a
// CanBeG code gets the replacement plus G, e.g. М1 becomes M1G, and any other code is left as is.
// The lane and address joins are INNER, so a claim whose checklist has no lane is dropped, as is
// one lacking either HeaderId.
[Display(Name = "Отчет для ФГИС (расширенный)")]
[ReportSqlQuery(@"SELECT a.Id,
       row_number () OVER (ORDER BY a.[No], a.Id) AS Rn,
       FORMAT (a.No, '00000') AS No,
       a.Dated,
       a.ClaimType,
       a.Client,
       a.Ogrn,
       -- машина — по чек-листу, как в протоколе и во ФГИС (DocumentVehicle): у заявки из
       -- приложения своей машины нет, а импортированная может не совпадать с осмотром;
       -- категория — кузова чек-листа
       x.BrandName,
       x.ModelName,
       x.FrameName,
       x.Vin,
       a.ReleaseYear,
       a.LaboratoryName,
       ad.[Name] AS LaboratoryAddressName,
       a.BrokerName,
       -- Категория как в документах: при опции «ТС повышенной проходимости» и пометке
       -- категории «Может быть G» — M1G (латиницей). Без опции — прежний код справочника.
       -- M1G-категория уже содержит G и не требует CanBeG. Для непомеченной категории
       -- (например N1) печатаем сырой код: документ в этом случае не сформируется.
       CASE
           WHEN x.OptG = 1 THEN
               CASE
                   WHEN vc.Code LIKE N'%G' THEN REPLACE(vc.Code, N'М', N'M')
                   WHEN vc.CanBeG = 1 THEN REPLACE(vc.Code, N'М', N'M') + N'G'
                   ELSE vc.Code
               END
           ELSE vc.Code
       END AS CategoryCode
FROM doc_claims_vw a
     INNER JOIN doc_checklists_vw x ON x.Id = a.CheckListId
     LEFT JOIN vehicle_frames vf ON vf.Id = x.FrameId
     LEFT JOIN vehicle_categories vc ON vc.Id = vf.CategoryId
     -- Адрес лаборатории берётся через линию: чек-лист с апреля 2026 ссылается
     -- на laboratory_lanes, а не на адрес напрямую.
     INNER JOIN laboratory_lanes ln ON ln.Id = x.LaboratoryLaneId
     INNER JOIN laboratories_address ad ON ad.Id = ln.LaboratoryAddressId
WHERE     a.HeaderId IS NOT NULL
      AND x.HeaderId IS NOT NULL
      AND a.Dated BETWEEN @StartDate AND @EndDate
      AND ad.Id = @LaboratoryAddressId
ORDER BY [No], Id
")]
public class DocClaimsAddQueryReportModel
{
    // The claim key used by the form's parameter cache and the record form; it is not exported.
    [Display(Name = "Документ заявителя #")]
    [ReportColumnHidden(true)]
    public int Id { get; set; }

    // Row number computed by the query, not stored data.
    [Display(Name = "№ п/п")]
    public int Rn { get; set; }

    // A string because FORMAT returns zero-padded text.
    [Display(Name = "Номер")]
    public string No { get; set; } = null!;

    [Display(Name = "Дата")]
    public DateTime Dated { get; set; }

    // Exported as the enum's DisplayAttribute name when it has one.
    [Display(Name = "Тип заявки")]
    public ClaimType ClaimType { get; set; }

    [Display(Name = "Заявитель")]
    public string Client { get; set; } = null!;

    [Display(Name = "ОГРН")]
    public string? Ogrn { get; set; }

    [Display(Name = "Марка")]
    public string? BrandName { get; set; }

    [Display(Name = "Модель")]
    public string? ModelName { get; set; }

    [Display(Name = "Кузов")]
    public string? FrameName { get; set; }

    [Display(Name = "Номер кузова/VIN")]
    public string? Vin { get; set; }

    [Display(Name = "Год выпуска")]
    public int? ReleaseYear { get; set; }

    [Display(Name = "Брокер")]
    public string? BrokerName { get; set; }

    // Null when the checklist has no frame or the frame has no category, because both joins are
    // LEFT.
    [Display(Name = "Категория ТС")]
    public string? CategoryCode { get; set; }

    // Hidden from the export; the address filter makes all rows share one address anyway.
    [Display(Name = "Лаборатория")]
    [ReportColumnHidden(true)]
    public string? LaboratoryName { get; set; }

    [Display(Name = "Адрес лаборатории")]
    [ReportColumnHidden(true)]
    public string? LaboratoryAddressName { get; set; }
}

/// <summary>
/// Bound filter values; each setter raises PropertyChanged so a bound editor sees the change.
/// </summary>
public class DocClaimsAddQueryReportParametersModel : INotifyPropertyChanged
{
    /// <summary>
    /// Zero until set by the user or by the form's default from the user's lane.
    /// </summary>
    private int _laboratoryAddressId = 0;
    /// <summary>
    /// Both period ends start at Trunc of the current time.
    /// </summary>
    private DateTime _startDate = DateTime.Now.Trunc();
    private DateTime _endDate = DateTime.Now.Trunc();

    [Display(Name = "Адрес лаборатории", Order = 0)]
    [ReportCustomControlType(typeof(LaboratoryAddressesLookupEdit))]
    public int LaboratoryAddressId
    {
        get => _laboratoryAddressId;
        set
        {
            // An equal value returns early, so assigning the same Id raises no event.
            if (value == _laboratoryAddressId) return;
            _laboratoryAddressId = value;
            OnPropertyChanged();
        }
    }

    [Display(Name = "Начало периода", Order = 1)]
    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            // Equals compares the full DateTime value, so a different time of day counts as a
            // change.
            if (value.Equals(_startDate)) return;
            _startDate = value;
            OnPropertyChanged();
        }
    }

    [Display(Name = "Окончание периода", Order = 2)]
    public DateTime EndDate
    {
        get => _endDate;
        set
        {
            if (value.Equals(_endDate)) return;
            _endDate = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling setter's property name, e.g. "StartDate".
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
