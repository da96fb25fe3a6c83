/*
 * Builds search lookup-edit options for picking a parameter: it binds the given CRUD service,
 * shows DisplayName in the list and hides a fixed set of service columns. Optional query
 * conditions and parameters are applied only when supplied. The only shared state is the read-only
 * static array of hidden field names.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Parameters;

namespace Velsabex.Controls;

/// <summary>
/// Настройка полей выбора параметра (LOV): скрываются служебные колонки сущности <see cref="ParameterModel"/>, в списке показывается <see cref="ParameterModel.DisplayName"/>.
/// </summary>
public static class ParameterPickerOptions {
    /// <summary>
    /// The names come from nameof, so renaming a ParameterModel property keeps this list in step,
    /// and removing one breaks the build here.
    /// </summary>
    private static readonly string[] ServiceFields = [
        nameof(ParameterModel.Id),
        nameof(ParameterModel.Created),
        nameof(ParameterModel.CreatedBy),
        nameof(ParameterModel.OptimisticLockField),
        nameof(ParameterModel.ComboValues),
        nameof(ParameterModel.Expression),
        nameof(ParameterModel.DefaultValue),
        nameof(ParameterModel.Type),
        nameof(ParameterModel.Start),
        nameof(ParameterModel.Expired),
        nameof(ParameterModel.Source),
        nameof(ParameterModel.Sort),
        nameof(ParameterModel.Fraction),
        nameof(ParameterModel.IsActive),
        nameof(ParameterModel.OutputFormat),
        nameof(ParameterModel.DelimeterType),
        nameof(ParameterModel.RangeFrom),
        nameof(ParameterModel.RangeTo),
        nameof(ParameterModel.Path),
        nameof(ParameterModel.ParameterView),
        nameof(ParameterModel.NoHistory),
        nameof(ParameterModel.HistoryOptionPath),
        nameof(ParameterModel.SecondPath),
        nameof(ParameterModel.ShowValueWhenSet),
        nameof(ParameterModel.ShowFallbackWhenSet),
        nameof(ParameterModel.FallbackText),
        nameof(ParameterModel.Delta),
        nameof(ParameterModel.Step),
        nameof(ParameterModel.Multiline),
    ];

    /// <summary>Опции для выбора параметра; необязательные условия и параметры запроса передаются в опции поиска.</summary>
    public static BaseSearchLookUpEditOptions<ParameterModel> Create(
        IBaseCrudService<ParameterModel> crudService,
        string? queryConditions = null,
        Dictionary<string, object?>? queryParameters = null
    ) {
        // The spread builds a new collection for Hidden, so each options instance can change its
        // own list without touching the shared static array.
        var options = new BaseSearchLookUpEditOptions<ParameterModel> {
            CrudService = crudService,
            DisplayMember = nameof(ParameterModel.DisplayName),
            Hidden = [.. ServiceFields]
        };
        // Null, empty or whitespace-only conditions, such as "  ", are skipped, and
        // QueryConditions keeps its default.
        if (!string.IsNullOrWhiteSpace(queryConditions)) {
            options.QueryConditions = queryConditions;
        }
        // An empty dictionary is still assigned. The caller's instance is stored by reference, so
        // later edits to it show up in these options.
        if (queryParameters != null) {
            options.QueryParameters = queryParameters;
        }
        return options;
    }
}
