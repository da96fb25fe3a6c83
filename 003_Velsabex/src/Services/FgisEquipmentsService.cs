/*
 * Provides CRUD for FGIS equipment records, checks their gauge links on insert and update, and
 * bulk-links unlinked records to gauges. Insert and update both run CheckAsync first; it confirms
 * that the referenced gauge exists and reaches the record's laboratory through a lane and an
 * address. SetMappingAsync reads gauges, lanes, addresses and gauge-lane links inside one
 * transaction and builds the laboratory set of each gauge. It then matches each unlinked record by
 * inventory or factory number and merges the results in bulk, rolling back on any failure.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using Dapper;
using Z.Dapper.Plus;

namespace Velsabex.Services;

public class FgisEquipmentsService : BaseCrudService<FgisEquipmentModel>, IFgisEquipmentsService
{
    public override async Task<int> InsertAsync(FgisEquipmentModel payload, IDbTransaction transaction = null)
    {
        // The check runs before the base insert, so a bad gauge link throws before anything is
        // written; it uses its own connection, not the passed transaction.
        await CheckAsync(payload);
        return await base.InsertAsync(payload, transaction);
    }
    public override async Task<bool> UpdateAsync(FgisEquipmentModel payload, IDbTransaction transaction = null)
    {
        await CheckAsync(payload);
        return await base.UpdateAsync(payload, transaction);
    }

    private async Task CheckAsync(FgisEquipmentModel payload)
    {
        // A null payload, or a payload with no GaugeId, needs no check.
        if (payload?.GaugeId is not {})
            return;

        var gauge = await UiExts.GetCrudService<GaugeModel>().GetAsync(payload.GaugeId.Value);
        if (gauge is null)
            throw new Exception($"Не найдено оборудование #{payload.GaugeId}");

        await using var cnn = new SqlConnection(Program.LocalSettings.ConnectionString);

        // Returns 1 when any lane of the gauge belongs to an address of the payload's laboratory,
        // otherwise 0.
        var haveSameLaboratory = await cnn.ExecuteScalarAsync<int>(
            @"SELECT CASE WHEN EXISTS (
                  SELECT NULL
                  FROM gauges_lanes gl
                       INNER JOIN laboratory_lanes ll ON ll.Id = gl.LaboratoryLaneId
                       INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
                  WHERE gl.GaugeId = @GaugeId AND la.LaboratoryId = @LaboratoryId)
              THEN 1 ELSE 0 END",
            new {GaugeId = gauge.Id, LaboratoryId = payload.LaboratoryId});

        if (haveSameLaboratory == 0)
            throw new Exception("Оборудование из разных лабораторий");
    }
    
    public async Task<int> SetMappingAsync(FgisEquipmentMappingType type)
    {
        await using var cnn = new SqlConnection(Program.LocalSettings.ConnectionString);
        await cnn.OpenAsync();
        await using var trn = await cnn.BeginTransactionAsync();

        try
        {
            var gauges = await UiExts.GetCrudService<GaugeModel>().GetListAsync(" IsActive = 1 ", transaction: trn);
            var labLanes = await UiExts.GetCrudService<LaboratoryLaneModel>().GetListAsync(transaction: trn);
            var labAddresses = await UiExts.GetCrudService<LaboratoryAddressModel>().GetListAsync(transaction: trn);
            var labAddressesMap = labAddresses.ToDictionary(k => k.Id, v => v.LaboratoryId);
            // Chains lane to address to laboratory, giving a lane-id to laboratory-id lookup.
            var laneLaboratoryMap = labLanes.ToDictionary(k => k.Id, v => labAddressesMap[v.LaboratoryAddressId]);
            var gaugeLanes = (await cnn.QueryAsync<GaugeLaneModel>("SELECT GaugeId, LaboratoryLaneId FROM gauges_lanes", transaction: trn)).ToList();
            // Links whose lane is absent from the lookup are skipped, and a gauge with no lanes
            // gets an empty set, so it can never match.
            var gaugeLaboratoriesMap = gauges.ToDictionary(g => g.Id, g => gaugeLanes
                .Where(gl => gl.GaugeId == g.Id && laneLaboratoryMap.ContainsKey(gl.LaboratoryLaneId))
                .Select(gl => laneLaboratoryMap[gl.LaboratoryLaneId])
                .ToHashSet());
            // Only records with no gauge yet are considered, so existing links stay as they are.
            var equipments = await GetListAsync(" GaugeId IS NULL ", transaction: trn);
            var toUpdate = new List<FgisEquipmentModel>();
            foreach (var equipment in equipments)
            {
                var found = new List<GaugeModel>();
                if (type == FgisEquipmentMappingType.ИнвНомер)
                {
                    // A match needs the gauge in the record's laboratory, both numbers non-blank,
                    // and equality after removing "№" and trimming; for example "№ 123 " becomes
                    // "123" and equals "123".
                    found = gauges.Where(w =>
                            (gaugeLaboratoriesMap[w.Id].Contains(equipment.LaboratoryId))
                            && !(string.IsNullOrWhiteSpace(w.InvNo) || string.IsNullOrWhiteSpace(equipment.InventoryNumber))
                            && w.InvNo?.Replace("№", "").Trim() == equipment.InventoryNumber?.Replace("№", "").Trim())
                        .ToList();
                }
                if (type == FgisEquipmentMappingType.ЗавНомер)
                {
                    found = gauges.Where(w =>
                            (gaugeLaboratoriesMap[w.Id].Contains(equipment.LaboratoryId))
                            && !(string.IsNullOrWhiteSpace(w.FactoryNo) || string.IsNullOrWhiteSpace(equipment.FactoryNumber))
                            && w.FactoryNo?.Replace("№", "").Trim() == equipment.FactoryNumber?.Replace("№", "").Trim())
                        .ToList();
                }

                if (found.Count == 0) continue;
                if (found.Count == 1)
                {
                    equipment.GaugeId = found[0].Id;
                    toUpdate.Add(equipment);
                    continue;

                }
                // With several candidates, the first active gauge wins, falling back to the first
                // candidate.
                var activeGauge = found.FirstOrDefault(f => f.IsActive);
                equipment.GaugeId = activeGauge?.Id ?? found.FirstOrDefault()?.Id;
                toUpdate.Add(equipment);
            }
            // Declaring Id as the identity lets BulkMerge match existing rows by Id and update
            // their GaugeId.
            DapperPlusManager.Entity<FgisEquipmentModel>().Identity(i => i.Id);
            await cnn.UseBulkOptions(o => o.Transaction = trn)
                .BulkActionAsync(x => x.BulkMerge(toUpdate));

            await trn.CommitAsync();
         
            // The count is the number of records that received a gauge.
            return toUpdate.Count;
        }
        catch
        {
            // Rolling back before rethrowing ensures that no partial mapping is kept.
            await trn.RollbackAsync();
            throw;
        }
    }
}
