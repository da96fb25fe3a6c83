/*
 * One indicator row with its clause, normative document, characteristic, conclusion data and value
 * slots. Documents decides which documents include it.
 */
using JalriTo.Gosts;

namespace JalriTo.Parameters;

public class IndicatorsTableRow
{
    public int IndicatorId { get; set; }

    public int ClauseId { get; set; }

    public string? NormDoc { get; set; }

    public string Characteristic { get; set; }

    public string? Conclusion { get; set; }

    public string? ConclusionExtra { get; set; }

    public int? ConclusionId { get; set; }

    public bool ConclusionGroupBreak { get; set; }

    public string? SlotsHeader { get; set; }

    public List<IndicatorsTableSlot> Slots { get; set; } = [];

    public IndicatorDocuments Documents { get; set; }

    /// <summary>
    /// A row appears in the protocol unless Documents is ПротоколПервичныхЗаписей, and in the
    /// primary record unless it is ПротоколИспытаний. Any other value puts it in both.
    /// </summary>
    public bool InProtocol => Documents != IndicatorDocuments.ПротоколПервичныхЗаписей;

    public bool InPrimaryRecord => Documents != IndicatorDocuments.ПротоколИспытаний;
}
