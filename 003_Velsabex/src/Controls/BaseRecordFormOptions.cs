using JalriTo;
using JalriTo.Parameters;

namespace Velsabex.Controls;

/// <summary>
/// Settings of a record card; every member has a default, so a caller sets only what differs.
/// </summary>
public class BaseRecordFormOptions
{
    public bool Editable { get; set; } = true;
    /// <summary>
    /// Keys are property names; the values prefill a new record after the user's defaults.
    /// </summary>
    public Dictionary<string, object> DefaultValues { get; set; } = [];
    /// <summary>
    /// Id of the record a copy was made from; the added editors fill themselves from it.
    /// </summary>
    public int? InitialRecord { get; set; }
    /// <summary>
    /// Name of the property shown in the card's title instead of Name.
    /// </summary>
    public string? Title { get; set; }
    public BaseRecordFormFilesParameters FilesParameters { get; set; } = new();
    public BaseRecordFormParametersOptions ParametersOptions { get; set; } = new();
    /// <summary>
    /// Keys are property names; each control replaces the generated editor of that field.
    /// </summary>
    public Dictionary<string, BaseRecordFormControl> CustomControls { get; set; } = [];
    public HashSet<string> ReadOnlyProperties { get; set; } = [];
}

/// <summary>
/// The «Присоединенные файлы» tab of a card: whether it is shown, the file types offered and the
/// type a new file gets.
/// </summary>
public class BaseRecordFormFilesParameters
{
    public bool HasFiles { get; set; }
    public HashSet<FileType>? AvailableFileTypeNames { get; set; }
    public FileType DefaultFileType { get; set; } = FileType.Other;
}

/// <summary>
/// The parameters tab of a card and the options handed to its list control.
/// </summary>
public class BaseRecordFormParametersOptions
{
    public bool HasParameters { get; set; }
    public bool Editable { get; set; } = true;
    /// <summary>
    /// Parameter sources offered by the fill; empty means every source.
    /// </summary>
    public List<SourceType> SourceTypes { get; set; } = [];
    /// <summary>
    /// Control built for the tab; it takes these options in its constructor and implements
    /// IRecordFormAddService.
    /// </summary>
    public Type ParametersListControlType { get; set; } = null!;
    /// <summary>
    /// Extra height in pixels left to the fields above the tab.
    /// </summary>
    public int HeightAdd { get; set; }
    public string? TabTitle { get; set; }
    public string? LogicalName { get; set; }
    /// <summary>
    /// Blank rows are written by a merge keyed on their primary key instead of an upsert by value.
    /// </summary>
    public bool DapperPlusUsePrimaryKey { get; set; }
}

/// <summary>
/// An editor that replaces a generated field; it is bound through PropertyName.
/// </summary>
public class BaseRecordFormControl
{
    public Control Control { get; set; } = null!;
    public string PropertyName { get; set; } = "EditValue";
}
