using Dapper;
using DevExpress.Data;
using JalriTo;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Change history of one model's table, or of one record of it, newest first; read-only.
/// </summary>
public class LogsListForm : BaseListForm<LogModel>
{
    /// <summary>The whole history, as the main menu opens it (UiExts.GetListForm takes a parameterless constructor).</summary>
    public LogsListForm() : this(null) { }

    public LogsListForm(Type? type, int? id = null) : base(new BaseListFormOptions<LogModel>
    {
        CrudService = UiExts.GetCrudService<LogModel>(),
        Title = type == null ? "История изменений" : $"История изменений: {type.GetBusinessName()}" + (id == null ? "" : $" #{id}"),
        Editable = false,
        ViewEnabled = true,
        AllowCopy = false,
        Sort = new() { { nameof(LogModel.Id), ColumnSortOrder.Descending } },
    })
    {
        if (type == null) return;
        QueryConditions = id == null ? "Source = @source" : "Source = @source AND SourceId = @id";
        QueryParameters = new DynamicParameters(new { source = type.GetTableName(), id });
    }
}
