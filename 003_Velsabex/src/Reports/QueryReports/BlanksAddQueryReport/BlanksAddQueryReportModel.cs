/*
 * Describes one row of the blanks-add report and carries the SQL that produces it. The form's base
 * class receives this type as its row model. Each Display name gives a column caption. Identifier
 * and entity-name columns are marked ReportColumnHidden(true). Every alias in the query matches a
 * property name below.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.LookUps;
using JalriTo.Blanks;

namespace Velsabex.Reports.QueryReports.BlanksAddQueryReport;

/// <summary>
/// Returns one row per blank from gl_blanks_add_vw for one laboratory, where the income date falls
/// in the inclusive BETWEEN range. The LEFT joins keep blanks that have no disposal record, so
/// their disposal and disposal-document columns come back NULL. gh is reached through the blank's
/// own GlHeaderId and glh through the disposal row.
/// </summary>
[Display(Name = "Отчет по дополнительным бланкам")]
[ReportSqlQuery(
"""
SELECT   g.LaboratoryId,
               g.LaboratoryName,
               g.[No],
               g.Dated AS IncomeDated,
               gd.Dated AS DisposeDated,
               gd.Reason,
               gd.ReasonText,
               gh.SourceId AS DocIncomeId,
               gh.SourceName AS DocDocIncomeName,
               glh.SourceId AS DocDisposeId,
               glh.SourceName AS DocDisposeName
        FROM gl_blanks_add_vw g
             LEFT OUTER JOIN gl_blanks_add_disposed gd ON gd.GlBlankId = g.Id
             LEFT OUTER JOIN gl_headers glh ON glh.Id = gd.GlHeaderId
             LEFT OUTER JOIN gl_headers gh ON gh.Id = g.GlHeaderId
        WHERE g.LaboratoryId = @LaboratoryId AND g.Dated BETWEEN @StartDate AND @EndDate
        ORDER BY g.[No]

"""
)]
public class BlanksAddQueryReportModel
{
    [Display(Name = "Лаборатория #")]
    [ReportColumnHidden(true)]
    public int LaboratoryId { get; set; }

    [Display(Name = "Лаборатория")]
    [ReportColumnHidden(true)]
    public string LaboratoryName { get; set; }

    [Display(Name = "Номер")]
    public long No { get; set; }

    [Display(Name = "Дата поступления")]
    public DateTime IncomeDated { get; set; }

    /// <summary>
    /// Nullable because the LEFT join yields no disposal row for a blank still on hand.
    /// </summary>
    [Display(Name = "Дата выбытия")]
    public DateTime? DisposeDated { get; set; }

    [Display(Name = "Причина")]
    public BlankDisposedReason? Reason { get; set; }
    
    [Display(Name = "Расшифровка")]
    public string? ReasonText  { get; set; }
    
    [Display(Name = "Документ поступления #")]
    [ReportColumnHidden(true)]
    public int DocIncomeId  { get; set; }
    
    [Display(Name = "Документ поступление сущность")]
    [ReportColumnHidden(true)]
    public string DocDocIncomeName  { get; set; }
    
    /// <summary>
    /// Null whenever there is no disposal row or it has no matching header.
    /// </summary>
    [Display(Name = "Документ выбытия #")]
    [ReportColumnHidden(true)]
    public int? DocDisposeId  { get; set; }
    
    [Display(Name = "Документ выбытия сущность")]
    [ReportColumnHidden(true)]
    public string? DocDisposeName  { get; set; }
}
