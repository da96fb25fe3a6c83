/*
 * Plain containers for a gauges table. The model holds groups, each with a category number and
 * title, and each group holds rows of name, range, accuracy, check info, purpose and FactoryInvNo.
 */
namespace JalriTo.Parameters;

public class GaugesTableModel
{
    public List<GaugesTableGroup> Groups { get; set; } = [];
}

public class GaugesTableRow
{
    public string Name { get; set; }
    public string? Range { get; set; }
    public string Accuracy { get; set; }

    public string CheckInfo { get; set; }

    public string? Purpose { get; set; }

    public string FactoryInvNo { get; set; }
}

public class GaugesTableGroup
{
    public int Category { get; set; }
    public string Title { get; set; }
    public List<GaugesTableRow> Rows { get; set; } = [];
}
