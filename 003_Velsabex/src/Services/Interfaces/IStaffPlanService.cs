/*
 * Staff plan CRUD contract plus StaffPlanNames lookups for a laboratory lane on a date, one
 * overload also taking a claim type.
 */
using JalriTo;
using JalriTo.Laboratory;
using JalriTo.Parameters;

namespace Velsabex.Services.Interfaces;

public interface IStaffPlanService : IBaseCrudService<StaffPlanModel>
{
    Task<List<StaffPlanNames>> GetStaffPlanNamesAsync(int laboratoryLaneId, DateTime dated, ClaimType claimType);
    Task<List<StaffPlanNames>> GetStaffPlanNamesAsync(int laboratoryLaneId, DateTime dated);
}
