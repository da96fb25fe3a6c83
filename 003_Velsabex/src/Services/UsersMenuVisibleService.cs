/*
 * Manages which menu items each user type sees. Menu items are the types in the first loaded
 * JalriTo assembly that carry a MenuPath attribute with no user-type restriction. Reads add each
 * row's item label by matching the stored MenuType against those types. PreFillAsync inserts a
 * visible row for each item and each non-Administrator user type that has none yet. Inserts and
 * updates reject rows for the Administrator user type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalriTo;
using JalriTo.Attributes;
using Velsabex.Utils;
using Velsabex.Services.Interfaces;

namespace Velsabex.Services;

public class UsersMenuVisibleService : BaseCrudService<UsersMenuVisibleModel>, IUsersMenuVisibleService
{
    #region Наследуемые переопределённые процедуры

    /// <summary>
    /// Rows for the Administrator user type are refused with a plain Exception before the write; a
    /// null payload goes to the base unchecked.
    /// </summary>
    public override Task<int> InsertAsync(UsersMenuVisibleModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null && payload.UserType == UserType.Administrator)
        {
            throw new Exception("Управлять меню администратора запрещено");
        }
        return base.InsertAsync(payload, transaction);
    }

    /// <summary>
    /// Same guard on update, so an existing row cannot be moved to the Administrator user type.
    /// </summary>
    public override Task<bool> UpdateAsync(UsersMenuVisibleModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null && payload.UserType == UserType.Administrator)
        {
            throw new Exception("Управлять меню администратора запрещено");
        }
        return base.UpdateAsync(payload, transaction);
    }

    /// <summary>
    /// Переопределим метод загрузки отнаследованных данных - названий функций меню
    /// </summary>
    /// <param name="id"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public override async Task<UsersMenuVisibleModel?> GetAsync(int id, System.Data.IDbTransaction? transaction = null)
    {
        var ret = await base.GetAsync(id, transaction);
        if (ret != null)
        {
            var ts = GetMenuTypes();
            // MenuTypeName is derived from the current menu types; it stays null when the stored
            // MenuType no longer matches one of them.
            ret.MenuTypeName = FindMenuName(ts, ret.MenuType);
        }
        return ret;
    }

    /// <summary>
    /// Переопределим метод загрузки отнаследованных данных - названий функций меню
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="parameters"></param>
    /// <param name="transaction"></param>
    /// <param name="orderBy"></param>
    /// <param name="useView"></param>
    /// <param name="page"></param>
    /// <param name="rows"></param>
    /// <returns></returns>
    public override async Task<List<UsersMenuVisibleModel>?> GetListAsync(string? conditions = null, object? parameters = null, System.Data.IDbTransaction? transaction = null, string? orderBy = null, bool useView = true, int? page = null, int? rows = null)
    {
        var ret = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);
        // Unlike the role rights service, the scan also runs for an empty list; only a null result
        // skips it.
        if (ret != null)
        {
            var ts = GetMenuTypes();
            foreach(var obj in ret)
            {
                obj.MenuTypeName = FindMenuName(ts, obj.MenuType);
            }
        }
        return ret;
    }

    #endregion

    /// <summary>
    /// Найдем наименование пункта меню (для просмотра в форме списка)
    /// </summary>
    /// <param name="menuPathTypes"></param>
    /// <param name="menuTypeName"></param>
    /// <returns></returns>
    private string? FindMenuName(IEnumerable<Type> menuPathTypes, string? menuTypeName)
    {
        // Exact match of the stored string on the full type name.
        var mt = menuPathTypes.FirstOrDefault(f => f.FullName == menuTypeName);
        if (mt != null)
        {
            return GetMenuName(mt);
        }
        return null;
    }

    /// <summary>
    /// Наменование пункта меню
    /// </summary>
    /// <param name="menuPathType"></param>
    /// <returns></returns>
    private string? GetMenuName(Type menuPathType)
    {
        var menuPath = menuPathType.GetCustomAttribute<MenuPathAttribute>();
        // Types without a MenuPath attribute, or with a blank Path, get no label.
        if (String.IsNullOrWhiteSpace(menuPath?.Path))
        {
            return null;
        }

        var menuPathName = menuPath.Caption;
          
        // Label fallback order is Caption, then Display name, then the short type name; for
        // example a blank Caption, Display name "B" and Path "x/y" give "B (x/y)".
        if (String.IsNullOrWhiteSpace(menuPathName))
        {
            menuPathName = menuPathType.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name;
            if (String.IsNullOrWhiteSpace(menuPathName))
                menuPathName = menuPathType.Name;
        }
        return menuPathName + (String.IsNullOrWhiteSpace(menuPath.Path) ? "" : " (" + menuPath.Path + ")");
    }

    /// <summary>
    /// Перечень пунктов меню по умолчанию
    /// </summary>
    private List<Type> GetMenuTypes()
    {
        // Только с атрибутом MenuPathAttribute и без ограничений по пользовательской роли - допустимы для показа
        return AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(f=>f.FullName.StartsWith("JalriTo"))
            .GetTypesWithCustomAttribute<MenuPathAttribute>()
            .Where(w => w.GetCustomAttribute<MenuPathAttribute>()?.UserTypes == null || w.GetCustomAttribute<MenuPathAttribute>()?.UserTypes!.Count == 0)
            .ToList();
    }

    /// <summary>
    /// Пункты меню по умолчанию
    /// </summary>
    /// <returns></returns>
    public List<UsersMenuVisibleModel> GetMenus()
    {
        var ret = new List<UsersMenuVisibleModel>();

        // со всеми пунктами призначим всем пользователям, кроме типа - администратор
        var un = Enum.GetValues(typeof(UserType)).Cast<UserType>().Distinct().Where(u => u != UserType.Administrator).ToList();
        // The menu types are scanned once here, and each label is computed once per type and
        // shared by its rows; unlike the role rights defaults, this list is not sorted.
        foreach (var menuPathType in GetMenuTypes())
        {
            var menuPathName = GetMenuName(menuPathType);
            // One row per pair of menu item and non-Administrator user type, so 8 items and 3 such
            // user types give 24 rows.
            ret.AddRange(un.Select(userType=> new UsersMenuVisibleModel
            {
                UserType = userType,
                MenuType = menuPathType.FullName,
                MenuTypeName = menuPathName
            }));
        }
        return ret;
    }

    /// <summary>
    /// Параметры меню по умолчанию
    /// </summary>
    /// <returns></returns>
    public async Task PreFillAsync()
    {
        // A default is inserted only where no row exists for the same MenuType and UserType, so
        // visibility settings already changed are kept.
        var exists = await this.GetListAsync();
        var defaultMenus = this.GetMenus();
        foreach (var menu in defaultMenus)
        {
            if(!exists.Any(a=>a.MenuType == menu.MenuType && a.UserType == menu.UserType))
            {
                // Inserted rows are visible and carry no MenuTypeName, which is filled in on read;
                // each insert runs on its own and passes through the Administrator guard.
                await this.InsertAsync(new UsersMenuVisibleModel
                {
                    MenuType = menu.MenuType,
                    UserType = menu.UserType,
                    Visible = true
                });
            }
        }
    }
}
