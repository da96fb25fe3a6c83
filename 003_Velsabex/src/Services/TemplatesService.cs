/*
 * Extends the template CRUD service in two ways. On insert and update it rejects a laboratory
 * address that is missing or belongs to another laboratory. On reads it fills CategoriesName with
 * vehicle category codes resolved from the comma-separated ids in Categories. The address and
 * category services are obtained once in the constructor and reused by every call.
 */
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Laboratory;
using JalriTo.Vehicle;

namespace Velsabex.Services;

public class TemplatesService : BaseCrudService<TemplateModel> {
    protected readonly IBaseCrudService<LaboratoryAddressModel> LabAddressService;
    protected readonly IBaseCrudService<VehicleCategoryModel> VehicleCategoriesService;


    public TemplatesService() {
        LabAddressService = UiExts.GetCrudService<LaboratoryAddressModel>();
        VehicleCategoriesService = UiExts.GetCrudService<VehicleCategoryModel>();
    }

    public override async Task<int> InsertAsync(TemplateModel payload, System.Data.IDbTransaction? transaction = null) {
        if (payload is not null) {
            // Templates without an address skip the check, and a null payload goes straight to the
            // base insert.
            if (payload.LaboratoryAddressId.HasValue) {
                var address = await LabAddressService.GetAsync(payload.LaboratoryAddressId.Value);
                if (address is null) {
                    throw new Exception($"Адрес лаборатории #{payload.LaboratoryAddressId} не существует");
                }

                // The address must belong to the same laboratory the template names, otherwise the
                // insert is refused before anything is written.
                if (payload.LaboratoryId != address.LaboratoryId) {
                    throw new Exception("Адрес не принадлежит лаборатории");
                }
            }
        }

        return await base.InsertAsync(payload, transaction);
    }

    public override async Task<TemplateModel?> GetAsync(int id, System.Data.IDbTransaction? transaction = null) {
        var data = await base.GetAsync(id, transaction);

        if (data != null && !string.IsNullOrWhiteSpace(data.Categories)) {

            // Non-numeric entries are dropped, so "3, x,5" yields [3, 5], and only these parsed
            // integers go into the IN condition below.
            var ids = data.Categories
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => int.TryParse(s, out var v) ? (int?)v : null)
                .OfType<int>()
                .ToList();

            if (ids.Count > 0) {
                var cats = await VehicleCategoriesService.GetListAsync(
                    conditions: $" {nameof(BaseModel.Id)} in ({string.Join(",", ids)}) "
                );
                // Codes come in the order the category query returns them, which is not
                // necessarily the order in Categories.
                data.CategoriesName = string.Join(", ", cats.Select(s => s.Code));
            }
        }

        return data;
    }

    public override async Task<bool> UpdateAsync(TemplateModel payload, System.Data.IDbTransaction? transaction = null) {
        if (payload is not null) {
            // Same address ownership check as InsertAsync, run before the base update.
            if (payload.LaboratoryAddressId.HasValue) {
                var address = await LabAddressService.GetAsync(payload.LaboratoryAddressId.Value);
                if (address is null) {
                    throw new Exception($"Адрес лаборатории #{payload.LaboratoryAddressId} не существует");
                }

                if (payload.LaboratoryId != address.LaboratoryId) {
                    throw new Exception("Адрес не принадлежит лаборатории");
                }
            }
        }

        return await base.UpdateAsync(payload, transaction);
    }

    public override async Task<List<TemplateModel>> GetListAsync(
        string? conditions = null,
        object? parameters = null,
        System.Data.IDbTransaction? transaction = null,
        string? orderBy = null,
        bool useView = true,
        int? page = null,
        int? rows = null
    ) {
        var data = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);

        if (data is not null && data.Count > 0) {

            // All categories are loaded once per list call and matched in memory, rather than
            // queried once per row.
            var cats = await VehicleCategoriesService.GetListAsync();

            foreach (var wr in data.Where(w => !string.IsNullOrWhiteSpace(w.Categories))) {
                var array = wr.Categories!.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                var codes = new List<string>();

                // Codes keep the order of the Categories string, and unknown ids or non-numeric
                // entries are skipped, so "5,99" with no category 99 gives just the code of 5.
                foreach (var item in array) {
                    if (int.TryParse(item, out var catId)) {
                        var cat = cats.FirstOrDefault(f => f.Id == catId);
                        if (cat is not null) codes.Add(cat.Code!);
                    }
                }

                wr.CategoriesName = string.Join(", ", codes);
            }
        }

        return data;
    }
}
