/*
 * Adds a display field to the applicability CRUD service. Every model returned by GetAsync or
 * GetListAsync gets EngineTypesName, computed by EngineTypesFilter.Names from its EngineTypes
 * value.
 */
using JalriTo.Gosts;

namespace Velsabex.Services;

public class TestIndicatorApplicableService : BaseCrudService<TestIndicatorApplicableModel> {

    public override async Task<TestIndicatorApplicableModel?> GetAsync(int id, System.Data.IDbTransaction? transaction = null) {
        var model = await base.GetAsync(id, transaction);
        // A missing record returns null without any name being computed.
        if (model != null) {
            model.EngineTypesName = Utils.EngineTypesFilter.Names(model.EngineTypes);
        }

        return model;
    }

    public override async Task<List<TestIndicatorApplicableModel>> GetListAsync(
        string? conditions = null,
        object? parameters = null,
        System.Data.IDbTransaction? transaction = null,
        string? orderBy = null,
        bool useView = true,
        int? page = null,
        int? rows = null
    ) {
        var models = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);
        // A null or empty list is returned unchanged.
        if (models is { Count: > 0 }) {
            foreach (var model in models) {
                model.EngineTypesName = Utils.EngineTypesFilter.Names(model.EngineTypes);
            }
        }

        return models;
    }
}
