using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using JalriTo.Vehicle;
using Velsabex.Services.Interfaces;
using Dapper;

namespace Velsabex.Services;

/// <summary>
/// Сервис работы с категориями транспортных средств
/// </summary>
public class VehicleCategoriesService : BaseCrudService<VehicleCategoryModel>, IVehicleCategoriesService
{
    /// <summary>
    /// Весь справочник категорий ТС одним запросом (код по возрастанию)
    /// </summary>
    public List<VehicleCategoryModel> GetList()
    {
        using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        // TableViewName comes from the base service, not from input.
        return db.Query<VehicleCategoryModel>($"select * from {TableViewName} order by Code asc").ToList();
    }
}
