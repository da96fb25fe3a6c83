/*
 * Holds indicator rows for a table and carries one value slot shape per cell.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalriTo.Parameters;

public class IndicatorsTableModel
{
    public List<IndicatorsTableRow> Rows { get; set; } = [];

    /// <summary>
    /// Builds a new model holding only primary-record rows when primary is true, or protocol rows
    /// otherwise. The list is new, but the row objects are shared, not copied.
    /// </summary>
    public IndicatorsTableModel ForDocument(bool primary)
        => new IndicatorsTableModel
        {
            Rows = Rows.Where(r => primary ? r.InPrimaryRecord : r.InProtocol).ToList()
        };
}

public class IndicatorsTableSlot
{
    public string Label { get; set; }

    public string? Value { get; set; }

    public bool NotApplicable { get; set; }

    public string? Tag { get; set; }
}
