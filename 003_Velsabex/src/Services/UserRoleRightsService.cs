/*
 * Manages the table of per-role access rights to data model types and keeps that table complete.
 * Candidate model types are found by reflection each time they are needed. Reads add a readable
 * name to each row by matching its stored type name against those candidates. PreFillAsync adds a
 * full-rights row for each candidate type and each user type except Administrator that has no row
 * yet. Inserts and updates, including those made by PreFillAsync, reject rows for the
 * Administrator user type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalriTo;
using JalriTo.Attributes;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

namespace Velsabex.Services;

public class UserRoleRightsService : BaseCrudService<UserRoleRightModel>, IUserRoleRightsService
{
    #region Дополнительные проверки

    /// <summary>
    /// Rows for the Administrator user type are refused with a plain Exception before anything is
    /// written; a null payload is passed on to the base class unchecked.
    /// </summary>
    public override Task<int> InsertAsync(UserRoleRightModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null && payload.UserType == UserType.Administrator)
        {
            throw new Exception("Управлять ролью администратора запрещено");
        }
        return base.InsertAsync(payload, transaction);
    }

    /// <summary>
    /// Same Administrator guard as on insert, so an existing row cannot be switched to that user
    /// type either.
    /// </summary>
    public override Task<bool> UpdateAsync(UserRoleRightModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null && payload.UserType == UserType.Administrator)
        {
            throw new Exception("Управлять ролью администратора запрещено");
        }
        return base.UpdateAsync(payload, transaction);
    }

    #endregion

    #region Перечень типов моделей

    /// <summary>
    /// Candidate model types are concrete BaseModel subclasses with a Table attribute, loaded from
    /// assemblies whose name starts with "Velsabex"; an assembly not yet loaded into the domain is
    /// not seen.
    /// </summary>
    private List<Type> GetObjectsTypes()
    {
        // Assemblies whose full name starts with Velsabex or JalriTo are both scanned, and a type
        // qualifies only as a non-abstract class derived from BaseModel that carries a Table
        // attribute; the scan runs anew on every call.
        var ret = AppDomain.CurrentDomain.GetAssemblies()
           .Where(a => a.FullName.StartsWith("Velsabex") || a.FullName.StartsWith("JalriTo"))
           .SelectMany(assembly => assembly.GetTypes())
           .Where(type => type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(BaseModel)) && type.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>() != null)
           .ToList();
        
        // Types in this set get no role rights rows even though they pass the filter above; they
        // include the user, rights, menu, log, alert, option, status and claim Excel mapping
        // models.
        var exclude = new HashSet<Type>()
        {
            typeof(AlertModel),
            typeof(ClaimExcelMappingItemModel),
            typeof(ClaimExcelMappingModel),
            typeof(ClaimExcelModel),
            typeof(GlHeaderModel),
            typeof(LogModel),
            typeof(StatusModel),
            typeof(SysOptionModel),
            typeof(UserLaboratoryModel),
            typeof(UserModel),
            typeof(UserRightModel),
            typeof(UserRoleRightModel),
            typeof(UsersAlertsReadModel),
            typeof(UsersDefaultValueModel),
            typeof(UsersMenuVisibleModel)
        };
        
        var ret2 = ret.Where(w => !exclude.Contains(w)).ToList();

        return ret2;
    }

    /// <summary>
    /// Builds the label for a model type: the Display attribute name followed by the full type name
    /// in brackets, so Display name "A" on type N.T gives "A (N.T)"; without a non-blank Display
    /// name only the full type name is returned.
    /// </summary>
    private string GetObjectTypeName(Type objectType)
    {
        string? typeName = objectType.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name;
        if (String.IsNullOrWhiteSpace(typeName))
        {
            return objectType.FullName;
        }
        return typeName + " (" + objectType.FullName + ")";
    }

    /// <summary>
    /// Resolves a stored ObjectType string by exact match on the full type name; returns null when
    /// that type is not among the current candidates, for example after it was added to the
    /// exclusion set.
    /// </summary>
    private string? FindObjectName(IEnumerable<Type> objectTypes, string? objectTypeName)
    {
        var objectType = objectTypes.FirstOrDefault(f => f.FullName == objectTypeName);
        if (objectType != null)
        {
            return GetObjectTypeName(objectType);
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Переопределим метод загрузки отнаследованных данных - типов объектов для проверки прав
    /// </summary>
    /// <param name="id"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public override async Task<UserRoleRightModel?> GetAsync(int id, System.Data.IDbTransaction? transaction = null)
    {
        // ObjectTypeName is set from the current candidate types after the base load; a null
        // result from the base load is returned as is.
        var ret = await base.GetAsync(id, transaction);
        if (ret != null)
        {
            var ts = GetObjectsTypes();
            ret.ObjectTypeName = FindObjectName(ts, ret.ObjectType);
        }
        return ret;
    }

    /// <summary>
    /// Переопределим метод загрузки отнаследованных данных - типов объектов для проверки прав
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="parameters"></param>
    /// <param name="transaction"></param>
    /// <param name="orderBy"></param>
    /// <param name="useView"></param>
    /// <param name="page"></param>
    /// <param name="rows"></param>
    /// <returns></returns>
    public override async Task<List<UserRoleRightModel>?> GetListAsync(string? conditions = null, object? parameters = null, System.Data.IDbTransaction? transaction = null, string? orderBy = null, bool useView = true, int? page = null, int? rows = null)
    {
        var ret = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);
        // The reflection scan is skipped when the base query returns null or no rows; otherwise it
        // runs once and its result is shared by all rows.
        if (ret != null && ret.Count > 0)
        {
            var ts = GetObjectsTypes();
            foreach (var obj in ret)
            {
                obj.ObjectTypeName = FindObjectName(ts, obj.ObjectType);
            }
        }
        return ret;
    }

    /// <summary>
    /// Типы пользовательских ролей по умолчанию
    /// </summary>
    /// <returns></returns>
    List<UserRoleRightModel> GetObjectsTypesRoles()
    {
        var ret = new List<UserRoleRightModel>();
        // Distinct drops enum members that share a value, so each user type yields a single row
        // per model type.
        var un = Enum.GetValues(typeof(UserType)).Cast<UserType>().Distinct().Where(u => u != UserType.Administrator).ToList();
        foreach (var obj in GetObjectsTypes())
        {
            var objName = GetObjectTypeName(obj);
            // One row per pair of model type and non-Administrator user type, with every right
            // granted: 10 model types and 3 such user types give 30 rows.
            ret.AddRange(un.Select(userType => new UserRoleRightModel
            {
                UserType = userType,
                ObjectType = obj.FullName,
                ObjectTypeName = objName,
                HasRead = true,
                HasWrite = true,
                HasDelete = true,
                HasDoc = true
            }));
        }
        // Sorted by the readable label so the defaults appear grouped by model type.
        return ret.OrderBy(o => o.ObjectTypeName).ToList();
    }

    /// <summary>
    /// Предзаполним права для всех возможных комбинаций
    /// в случае обновления версии какие-то отсутствующие права будут добавлены
    /// </summary>
    /// <returns></returns>
    public async Task PreFillAsync()
    {
        // Existing rows are loaded once, and a default is inserted only when no row has the same
        // ObjectType and UserType, so rights already edited stay unchanged and rows for types that
        // are no longer candidates are not removed.
        var exists = await this.GetListAsync();
        var defaultList = this.GetObjectsTypesRoles();
        foreach (var obj in defaultList)
        {
            if (!exists.Any(a => a.ObjectType == obj.ObjectType && a.UserType == obj.UserType))
            {
                // Each missing row is inserted on its own through the overridden InsertAsync,
                // without a shared transaction; a failure stops the loop, and rows inserted before
                // it remain.
                await this.InsertAsync(new UserRoleRightModel
                {
                    UserType = obj.UserType,
                    ObjectType = obj.ObjectType,
                    ObjectTypeName = obj.ObjectTypeName,
                    HasRead = true,
                    HasWrite = true,
                    HasDelete = true,
                    HasDoc = true
                });
            }
        }
    }
}
