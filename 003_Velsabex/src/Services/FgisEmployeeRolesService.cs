/*
 * Validates employee-role links before saving them. Insert and update first confirm that the
 * referenced FGIS employee and staff member both exist and share a laboratory, and only then call
 * the base CRUD write.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using Velsabex.Utils;
using System.Data;

namespace Velsabex.Services
{
    public class FgisEmployeeRolesService : BaseCrudService<FgisEmployeeRoleModel>
    {
        private async Task CheckAsync(FgisEmployeeRoleModel payload)
        {
            // A null payload, or a role with no staff member, skips every check and goes straight
            // to the base write.
            if (payload is null || payload.StaffId is null)
                return;

            var e = await UiExts.GetCrudService<FgisEmployeeModel>().GetAsync(payload.FgisEmployeeId);
            if (e is null)
                throw new Exception($"Не найден сотрудник ФГИС #{payload.FgisEmployeeId}");

            var s = await UiExts.GetCrudService<StaffModel>().GetAsync(payload.StaffId.Value);
            if (s is null)
                throw new Exception($"Не найден сотрудник #{payload.StaffId}");
            if (s.LaboratoryId != e.LaboratoryId)
                throw new Exception("Сотрудники из разных лабораторий");
        }

        public override async Task<int> InsertAsync(FgisEmployeeRoleModel payload, IDbTransaction? transaction = null)
        {
            // The check runs first, so a failed check throws before base.InsertAsync is reached.
            await CheckAsync(payload);
            return await base.InsertAsync(payload, transaction);
        }

        public override async Task<bool> UpdateAsync(FgisEmployeeRoleModel payload, IDbTransaction? transaction = null)
        {
            await CheckAsync(payload);
            return await base.UpdateAsync(payload, transaction);
        }
    }
}
