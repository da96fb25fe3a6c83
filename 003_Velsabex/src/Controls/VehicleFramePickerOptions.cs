/*
 * Builds the settings for a search lookup editor that picks a vehicle frame through the given CRUD
 * service. The editor labels the chosen row by its display name and lists brand, model, frame name
 * and id columns first, with ascending sorts on brand, model and name. Rarely needed model fields
 * are hidden.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Vehicle;
using DevExpress.Data;

namespace Velsabex.Controls;

/// <summary>
/// Фабричный метод настроек выбора кузова.
/// Грид информативный (Бренд | Модель | Кузов), скрываем редко нужные колонки.
/// </summary>
public static class VehicleFramePickerOptions
{
    /// <summary>
    /// Names come from nameof, so renaming a model property keeps this list in step. Each Create
    /// call copies it into a new HashSet, so changing one picker's Hidden set leaves the array and
    /// other pickers untouched.
    /// </summary>
    private static readonly string[] HiddenFields =
    {
        nameof(VehicleFrameModel.Comments),
        nameof(VehicleFrameModel.ModelId),
        nameof(VehicleFrameModel.CategoryId),
        nameof(VehicleFrameModel.CategoryCode),
        nameof(VehicleFrameModel.EngineId),
        nameof(VehicleFrameModel.EngineName),
        nameof(VehicleFrameModel.Checked),
        nameof(VehicleFrameModel.Code1C),
        nameof(VehicleFrameModel.OptimisticLockField),
    };

    /// <summary>
    /// With the default editable of false the picker is read-only and has no add or open buttons.
    /// Passing true enables editing and both buttons together.
    /// </summary>
    public static BaseSearchLookUpEditOptions<VehicleFrameModel> Create(
        IBaseCrudService<VehicleFrameModel> crudService,
        bool editable = false)
        => new()
        {
            CrudService = crudService,
            DisplayMember = nameof(VehicleFrameModel.DisplayName),
            NullText = "— выберите кузов —",
            Editable = editable,
            ShowAddBtn = editable,
            ShowOpenBtn = editable,
            Hidden = new HashSet<string>(HiddenFields),
            ColumnOrder =
            [
                nameof(VehicleFrameModel.BrandName),
                nameof(VehicleFrameModel.ModelName),
                nameof(VehicleFrameModel.Name),
                nameof(VehicleFrameModel.Id),
            ],
            Sort = new Dictionary<string, ColumnSortOrder>
            {
                [nameof(VehicleFrameModel.BrandName)] = ColumnSortOrder.Ascending,
                [nameof(VehicleFrameModel.ModelName)] = ColumnSortOrder.Ascending,
                [nameof(VehicleFrameModel.Name)] = ColumnSortOrder.Ascending,
            },
        };
}
