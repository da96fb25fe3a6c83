/*
 * Describes one report row together with its SQL. For every active gauge with checks, the query
 * takes the latest check, ordered by Start and then by the highest Id, and classifies it against
 * @OnDate. A gauge with no check gives state 3, and a check without Expired gives 0. An expiry
 * before the date gives 2, and fewer than WarnDays left gives 1. WarnDays comes from sys_options
 * row 1, or is 30 by default. With WarnDays 30, an expiry 29 days ahead is state 1, while one 30
 * days ahead is 0. Rows sort by state descending, then expiry, then name.
 */
namespace Velsabex.Reports.QueryReports.GaugeChecksQueryReport;

[Display(Name = "Поверки оборудования")]
[ReportSqlQuery(
    """
    WITH last AS (
          SELECT c.GaugeId, c.Document, c.[Start], c.Expired,
                 N = ROW_NUMBER() OVER (PARTITION BY c.GaugeId ORDER BY c.[Start] DESC, c.Id DESC)
            FROM gauges_checks c),
      opt AS (SELECT WarnDays = ISNULL((SELECT MAX(so.GaugeChecksDays) FROM sys_options so WHERE so.Id = 1), 30))
      SELECT g.Id AS GaugeId,
             StateId = CASE WHEN l.GaugeId IS NULL THEN 3
                            WHEN l.Expired IS NULL THEN 0
                            WHEN l.Expired < CAST(@OnDate AS date) THEN 2
                            WHEN DATEDIFF(DAY, CAST(@OnDate AS date), l.Expired) < opt.WarnDays THEN 1
                            ELSE 0 END,
             CheckKind = CASE g.GaugeCategory WHEN 1 THEN N'Аттестация' ELSE N'Поверка' END,
             GaugeName = REPLACE(REPLACE(g.GaugeName, CHAR(13), N''), CHAR(10), N' '),
             g.InvNo,
             g.FactoryNo,
             g.LaboratoryLanesName,
             l.Document,
             l.[Start],
             l.Expired,
             DaysLeft = DATEDIFF(DAY, CAST(@OnDate AS date), l.Expired)
        FROM gauges_vw g
             CROSS JOIN opt
             LEFT JOIN last l ON l.GaugeId = g.Id AND l.N = 1
       WHERE g.IsActive = 1 AND g.HasChecks = 1
         AND (ISNULL(@LaboratoryId, 0) = 0
              OR EXISTS (SELECT 1
                           FROM gauges_lanes gl
                                JOIN laboratory_lanes ll ON ll.Id = gl.LaboratoryLaneId
                                JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
                          WHERE gl.GaugeId = g.Id AND la.LaboratoryId = @LaboratoryId))
       ORDER BY StateId DESC, l.Expired, GaugeName
    """)]
public class GaugeChecksQueryReportModel
{
    [Display(Name = "Оборудование #")]
    [ReportColumnHidden]
    public int GaugeId { get; set; }

    [Display(Name = "Состояние #")]
    [ReportColumnHidden]
    public int StateId { get; set; }

    // Not read from the query: the name is derived from StateId through GaugeCheckStates.Get.
    [Display(Name = "Состояние")]
    public string State => GaugeCheckStates.Get(StateId).Name;

    [Display(Name = "Вид")]
    public string CheckKind { get; set; } = null!;

    // The query strips carriage returns and turns line feeds into spaces, so the name stays on one
    // line.
    [Display(Name = "Оборудование")]
    [ReportColumnMaxWidth(500)]
    public string GaugeName { get; set; } = null!;

    [Display(Name = "Инв. №")]
    public string InvNo { get; set; } = null!;

    [Display(Name = "Зав. №")]
    public string FactoryNo { get; set; } = null!;

    [Display(Name = "Линии")]
    public string? LaboratoryLanesName { get; set; }

    [Display(Name = "Документ")]
    public string? Document { get; set; }

    [Display(Name = "Дата от")]
    public DateTime? Start { get; set; }

    [Display(Name = "Дата до")]
    public DateTime? Expired { get; set; }

    // Negative when overdue, and null when there is no check or no expiry, because DATEDIFF on a
    // null date yields null.
    [Display(Name = "Осталось дней")]
    public int? DaysLeft { get; set; }
}
