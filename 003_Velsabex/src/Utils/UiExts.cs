/*
 * Static extension and helper methods for the WinForms client: they find, by reflection over the
 * Program assembly, the form, lookup editor or service type for a model type, create instances of
 * them, tune DevExpress grids, menus and spreadsheets, and open report and file viewers. Type
 * lookup follows one rule throughout: scan for classes assignable to a generic base or interface
 * closed over the model, use the single match, fall back to the generic base itself when none
 * exist, and throw (or consult a name attribute) when several exist. Resolved types are kept in
 * static caches keyed by model type, so each assembly scan happens once per model. Report methods
 * first compute parameter values per record, then run reports and open each produced file in a
 * tab, grouping all files from the same source id under one document group.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Velsabex.Controls;
using Velsabex.Forms.Utils;
using Velsabex.Forms.Utils.Viewers;
using JalriTo;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Blanks;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Blanks;
using JalriTo.Documents;
using JalriTo.Parameters;
using DevExpress.Spreadsheet;
using DevExpress.XtraBars;
using DevExpress.XtraDataLayout;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraSpreadsheet;
using System.Collections.Concurrent;

// ReSharper disable once CheckNamespace
namespace Velsabex.Utils;

public static class UiExts
{
    /// <summary>
    /// Replaces the column's editor with a word-wrapping, auto-height memo editor; a null column is
    /// ignored and a blank name leaves the editor unnamed.
    /// </summary>
    public static void ToMemoEdit(this GridColumn c, string? name = null)
    {
        if (c == null) return;
        var memo = new RepositoryItemMemoEdit
        {
            AutoHeight = true,
            WordWrap = true
        };
        memo.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        if (!string.IsNullOrWhiteSpace(name))
        {
            memo.Name = name;
        }
        c.ColumnEdit = memo;
    }

    /// <summary>
    /// Picks the display name in priority order: a non-blank altName, then a non-blank
    /// DisplayAttribute.Name, then the CLR type name; for example a type Foo with [Display(Name =
    /// "Bar")] yields "Bar" unless altName is given.
    /// </summary>
    public static string GetBusinessName(this Type type, string? altName = null)
    {
        if (!string.IsNullOrWhiteSpace(altName)) return altName;
        var d = type.GetCustomAttribute<DisplayAttribute>();
        if (!string.IsNullOrWhiteSpace(d?.Name)) return d.Name;
        return type.Name;
    }

    /// <summary>
    /// Scans every type in the assembly that contains Program and keeps the classes the given
    /// parent type is assignable from, so derived classes of a closed generic base or implementers
    /// of a closed generic interface are returned; abstract classes are not filtered out.
    /// </summary>
    public static List<Type> FindTypesWithSpecificParentType(Type parent)
    {
        return typeof(Program).Assembly.GetTypes()
            .Where(parent.IsAssignableFrom).Where(w => w.IsClass).ToList();
    }

    /// <summary>
    /// Matches on the simple name only, so the first type found wins when namespaces repeat the
    /// name; returns null when nothing matches.
    /// </summary>
    public static Type? FindTypeByName(string name)
    {
        return typeof(Program).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
    }
    
    /// <summary>
    /// Closes BaseListForm&lt;&gt; over the model type so that only list forms written for exactly
    /// that model are found.
    /// </summary>
    public static List<Type> FindTypeFromBaseListFormType(Type modelType)
    {
        var baseType = typeof(BaseListForm<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    public static List<Type> FindTypeFromBaseRecordFormType(Type modelType)
    {
        var baseType = typeof(BaseRecordForm<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    /// <summary>
    /// Model type to resolved list form type; filled by GetListForm after the first lookup and
    /// never cleared.
    /// </summary>
    private static readonly Dictionary<Type, Type> ListFormTypeCache = new();

    /// <summary>
    /// Resolution order: no subclass of BaseRecordForm&lt;T&gt; means the generic base form is
    /// used, one subclass is used directly, and with several the model's RecordFormNameAttribute
    /// must name one of them by simple type name. For example, with forms AForm and BForm and the
    /// attribute set to "BForm", BForm is returned; with no attribute or an unmatched name an
    /// exception lists all candidates.
    /// </summary>
    public static Type GetRecordFormType(Type t)
    {
        var recordFormTypes = FindTypeFromBaseRecordFormType(t);
        if (recordFormTypes.Count == 0)
        {
            return GetBaseRecordFormType(t);
        }
        if (recordFormTypes.Count == 1)
        {
            return recordFormTypes[0];
        }
        var attr = t.GetCustomAttribute<RecordFormNameAttribute>()?.Name;
        if (string.IsNullOrWhiteSpace(attr))
        {
            throw new Exception($"Для модели {t.Name} существует несколько типов форм редактирования ({string.Join(",", recordFormTypes.Select(s => s.Name))}). " +
                                $"Для модели не указан атрибут {nameof(RecordFormNameAttribute)}");
        }
        Type? findType = recordFormTypes.FirstOrDefault(f => f.Name == attr);
        if (findType == null)
        {
            throw new Exception($"Для модели {t.Name} существует несколько типов форм редактирования ({string.Join(",", recordFormTypes.Select(s => s.Name))}). " +
                                $"Не найден тип {attr} указанный по имени в {nameof(RecordFormNameAttribute)}");
        }
        return findType;
    }
    
    /// <summary>
    /// Same resolution as GetRecordFormType but for list forms, with ListFormNameAttribute choosing
    /// between several subclasses of BaseListForm&lt;T&gt;.
    /// </summary>
    public static Type GetListFormType(Type t)
    {
        var listFormTypes = FindTypeFromBaseListFormType(t);
        if (listFormTypes.Count == 0)
        {
            return GetBaseListFormType(t);
        }
        if (listFormTypes.Count == 1)
        {
            return listFormTypes[0];
        }
        var attr = t.GetCustomAttribute<ListFormNameAttribute>()?.Name;
        if (string.IsNullOrWhiteSpace(attr))
        {
            throw new Exception($"Для модели {t.Name} существует несколько типов списочных форм ({string.Join(",", listFormTypes.Select(s => s.Name))}). " +
                                $"Для модели не указан атрибут {nameof(ListFormNameAttribute)}");
        }
        Type? findType = listFormTypes.FirstOrDefault(f => f.Name == attr);
        if (findType == null)
        {
            throw new Exception($"Для модели {t.Name} существует несколько типов списочных форм ({string.Join(",", listFormTypes.Select(s => s.Name))}). " +
                                $"Не найден тип {attr} указанный по имени в {nameof(ListFormNameAttribute)}");
        }
        return findType;
    }
    
    public static Type GetBaseListFormType(Type t)
    {
        var baseType = typeof(BaseListForm<>).MakeGenericType(t);
        return baseType;
    }
    
    public static Type GetBaseRecordFormType(Type t)
    {
        var baseType = typeof(BaseRecordForm<>).MakeGenericType(t);
        return baseType;
    }
    
    /// <summary>
    /// Builds a list form for a model type: resolves the form type through the cache or
    /// GetListFormType, creates the model's CRUD service, wraps it in BaseListFormOptions&lt;T&gt;
    /// and passes those options to the form when its constructor accepts them.
    /// </summary>
    public static DevExpress.XtraEditors.XtraForm GetListForm(this Type t)
    {
        // находим тип списочной формы для этой модели
        // или используем базовый
        Type formType;
        if (ListFormTypeCache.TryGetValue(t, out Type? formTypeCached))
        {
            formType = formTypeCached;
        }
        else
        {
            formType = GetListFormType(t);
            if (formType == null)
            {
                throw new Exception("Не удалось найти тип списочной формы для модели " + t.Name);
            }
            // Only reached on a cache miss, so the scan and attribute checks in GetListFormType
            // run once per model type.
            ListFormTypeCache.TryAdd(t, formType);
        }

        var crudServiceType = GetCrudServiceType(t);
        var crudService = Activator.CreateInstance(crudServiceType);

        // определяем тип параметра базовой списочной формы
        var baseListFormOptionsType = typeof(BaseListFormOptions<>).MakeGenericType(t);
        
        // создаём параметры для формы
        var options = Activator.CreateInstance(baseListFormOptionsType);
        // The options object carries the CRUD service resolved by GetCrudServiceType, so list
        // forms receive their data service without creating it themselves.
        options.SetValue("CrudService", crudService);

        var constructorInfos = formType.GetConstructors();
        var constructorInfo0Parameter = constructorInfos.Where(w => w.GetParameters().Length == 0).ToArray();
        var constructorInfo1Parameter = constructorInfos.Where(w => w.GetParameters().Length == 1).ToArray();

        DevExpress.XtraEditors.XtraForm frm;

        // A one-parameter constructor takes precedence over a parameterless one; only the first
        // one-parameter constructor returned is checked, and its parameter type must equal
        // BaseListFormOptions<T> exactly, otherwise the method throws even if a parameterless
        // constructor also exists.
        if (constructorInfo1Parameter.Any())
        {
            if (constructorInfo1Parameter.FirstOrDefault()?.GetParameters()
                    .FirstOrDefault()?.ParameterType == baseListFormOptionsType)
            {
                frm = (DevExpress.XtraEditors.XtraForm)Activator.CreateInstance(formType, options)!;
            }
            else
            {
                throw new Exception(
                    $"Тип {formType.Name} имеет конструктор с одним параметром, но тип параметра не {options}");
            }
        }
        else if (constructorInfo0Parameter.Any())
        {
            frm = (DevExpress.XtraEditors.XtraForm)Activator.CreateInstance(formType)!;
        }
        else
        {
            throw new Exception($"Тип {formType.Name} не имеет ниодного подходящего конструктора");
        }

        return frm;
    }
    
    private static readonly Dictionary<Type, Type> RecordFormTypeCache = new();

    /// <summary>
    /// Resolves the record form type for T unless predefinedType is given, in which case that type
    /// is used as is and neither the lookup nor the cache is touched; the extra args are forwarded
    /// to Exts.CreateRecordFormInstance to construct the form.
    /// </summary>
    public static ABaseRecordForm<T>? GetRecordForm<T>(this Type? predefinedType, params object[] args)
        where T : BaseModel
    {

        // Находим типы всех форм редактирования, которые являются наследниками BaseRecordForm<T>,
        // где T - это тип модели для которой строим формы.
        var t = typeof(T);
        Type formType;
        if (predefinedType == null)
        {
            if (RecordFormTypeCache.TryGetValue(t, out var value))
            {
                formType = value;
            }
            else
            {
                formType = GetRecordFormType(t);
                if (formType == null)
                {
                    throw new Exception("Не удалось найти тип формы редактирования для модели " + t.Name);
                }

                RecordFormTypeCache.TryAdd(t, formType);
            }
        }
        else
        {
            formType = predefinedType;
        }
        
        return Exts.CreateRecordFormInstance<T>(formType, args);
    }
    
    /// <summary>
    /// Reorders the submenu's links by the Item1 of a Tuple&lt;int, bool&gt; stored in each item's
    /// Tag, items without such a tag sorting as 999, and ties broken by caption. For example tags
    /// (2, true), none and (1, false) on items A, B and C give the order C, A, B, and A starts a
    /// new group because its Item2 is true.
    /// </summary>
    public static void OrderBarSubMenu(this BarSubItem subMenu)
    {
        if (subMenu == null || !subMenu.ItemLinks.Any())
        {
            return;
        }
        var orderedItems = subMenu.ItemLinks.OrderBy(ob =>
        {
            if (ob.Item.Tag is Tuple<int, bool> tuple)
            {
                return tuple.Item1;
            }
            else
            {
                return 999;
            }
        }).ThenBy(tb => tb.Item.Caption).ToList().ConvertAll(item => item.Item);
        subMenu.ItemLinks.Clear();
        foreach (var item in orderedItems)
        {
            var beginGroup = false;
            if (item.Tag is Tuple<int, bool> tuple)
            {
                beginGroup = tuple.Item2;
            }
            subMenu.ItemLinks.Add(item, beginGroup);
            // Nested submenus are sorted recursively by the same rule after being re-added.
            if (item is BarSubItem subSubItem)
            {
                OrderBarSubMenu(subSubItem);
            }
        }
    }
    
    public static List<Type> FindTypeFromBaseSearchLookUpEditType(Type modelType)
    {
        var baseType = typeof(BaseSearchLookUpEdit<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    public static Type GetBaseSearchLookupEditType(Type t)
    {
        var baseType = typeof(BaseSearchLookUpEdit<>).MakeGenericType(t);
        return baseType;
    }
    
    /// <summary>
    /// Unlike the form lookups, several BaseSearchLookUpEdit&lt;T&gt; implementations are not
    /// resolved here; the exception directs the caller to choose one through
    /// SearchLookUpNameAttribute on the property, which arrives as predefinedType in
    /// GetBaseSearchLookUpEdit.
    /// </summary>
    public static Type GetSearchLookupEditType(Type t)
    {
        var searchLookupTypes = FindTypeFromBaseSearchLookUpEditType(t);
        if (searchLookupTypes.Count == 0)
        {
            return GetBaseSearchLookupEditType(t);
        }
        if (searchLookupTypes.Count == 1)
        {
            return searchLookupTypes[0];
        }
        throw new Exception($"Существует несколько реализаций ({string.Join(",", searchLookupTypes.Select(s => s.Name))}) " +
                            $"типа {nameof(BaseSearchLookUpEdit<>)} для {t.Name}. Используй аттрибут {nameof(SearchLookUpNameAttribute)} для свойства");
    }
    
    /// <summary>
    /// Model type to resolved lookup editor type, used only when no predefinedType is passed to
    /// GetBaseSearchLookUpEdit.
    /// </summary>
    private static readonly Dictionary<Type, Type> BaseSearchLookUpEditCache = new();
    
    /// <summary>
    /// Creates a search lookup editor for a model: the editor type comes from predefinedType or
    /// from the cached lookup, the constructor is chosen from the options argument, and a CRUD
    /// service is supplied to the editor's Options when it has none.
    /// </summary>
    public static DevExpress.XtraEditors.SearchLookUpEdit GetBaseSearchLookUpEdit(Type modelType, Type? predefinedType = null, object? options = null)
    {
        // Находим типы которые являются наследниками BaseSearchLookUpEdit<T>,
        // где T - это тип модели для которой строим вьюшки.
        Type resultType;
        
        if (predefinedType == null)
        {
            // определяем тип BaseSearchLookUpEdit для текущей модели, либо используем базовый
            if (BaseSearchLookUpEditCache.TryGetValue(modelType, out var value))
            {
                resultType = value;
            }
            else
            {
                resultType = GetSearchLookupEditType(modelType);
                if (resultType == null)
                {
                    throw new Exception("Не удалось найти тип BaseSearchLookUpEdit для модели " + modelType.Name);
                }
                BaseSearchLookUpEditCache.TryAdd(modelType, resultType);
            }
        }
        else
        {
            resultType = predefinedType;
        }
        
        var constructors = resultType.GetConstructors();
        var constructorInfo0Parameter = constructors.Where(w => w.GetParameters().Length == 0).ToArray();
        var constructorInfo1Parameter = constructors.Where(w => w.GetParameters().Length == 1).ToArray();

        DevExpress.XtraEditors.SearchLookUpEdit sle;
        
        // A one-parameter constructor is used only when its parameter type equals the runtime type
        // of options exactly; a derived options type or null options with such a constructor leads
        // to the exception below instead of falling back to a parameterless constructor.
        if (constructorInfo1Parameter.Any())
        {
            if (constructorInfo1Parameter.FirstOrDefault()?.GetParameters()
                    .FirstOrDefault()?.ParameterType == options?.GetType())
            {
                sle = (DevExpress.XtraEditors.SearchLookUpEdit)Activator.CreateInstance(resultType, options)!;
            }
            else
            {
                throw new Exception("Тип " + resultType.Name + " имеет конструктор с одним параметром, но тип параметра не " + options?.GetType().Name);   
            }
        }
        else if (constructorInfo0Parameter.Any())
        {
            sle = (DevExpress.XtraEditors.SearchLookUpEdit)Activator.CreateInstance(resultType)!;
        }
        else
        {
            throw new Exception("Тип " + resultType.Name + " не имеет ниодного подходящего конструктора");
        }

        // Options and CrudService are read by name, so editors that expose an Options object get a
        // CRUD service for modelType only when one was not already set by the caller or the
        // constructor.
        var optionsValue = sle.GetValue("Options");
        
        if (optionsValue != null && optionsValue.GetValue<object?>("CrudService") == null)
        {
            var crudService = Activator.CreateInstance(GetCrudServiceType(modelType));
            optionsValue.SetValue("CrudService", crudService);
        }

        return sle;
    }
    
    /// <summary>
    /// Searches for implementers of the closed IBaseCrudService&lt;T&gt; interface; concrete
    /// subclasses of BaseCrudService&lt;T&gt; are found this way too when that base implements the
    /// interface.
    /// </summary>
    public static List<Type> FindTypeFromBaseCrudServiceType(Type modelType)
    {
        var baseType = typeof(IBaseCrudService<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    public static Type GetBaseCrudServiceType(Type t)
    {
        var baseType = typeof(BaseCrudService<>).MakeGenericType(t);
        return baseType;
    }
    
    /// <summary>
    /// Model type to CRUD service type; shared by every caller of GetCrudServiceType, including
    /// GetListForm, GetBaseSearchLookUpEdit and GetCrudService.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Type> BaseCrudServiceCache = new();
    
    /// <summary>
    /// Returns the cached type when present; otherwise no implementation gives
    /// BaseCrudService&lt;T&gt;, one gives that class, and more than one throws without caching
    /// anything, so the same exception repeats on every call.
    /// </summary>
    public static Type GetCrudServiceType(this Type t)
    {
        if (BaseCrudServiceCache.ContainsKey(t))
        {
            return BaseCrudServiceCache[t];
        }
        var crudServiceTypes = FindTypeFromBaseCrudServiceType(t);
        Type resultType;
        if (crudServiceTypes.Count == 0)
        {
            resultType = GetBaseCrudServiceType(t);
        }
        else if (crudServiceTypes.Count == 1)
        {
            resultType = crudServiceTypes[0];
        }
        else
        {
            throw new Exception($"Существует несколько реализаций ({string.Join(",", crudServiceTypes.Select(s => s.Name))}) " +
                                $"типа {nameof(IBaseCrudService<>)} для {t.Name}");
        }
        BaseCrudServiceCache.TryAdd(t, resultType);
        return resultType;
    }
    
    /// <summary>
    /// Creates a new service instance on every call through its parameterless constructor; only the
    /// type is cached.
    /// </summary>
    public static IBaseCrudService<T> GetCrudService<T>()
        where T : BaseModel
    {
        // определяем тип IBaseCrudService<T> для текущей модели, либо используем базовый
        var resultType = GetCrudServiceType(typeof(T));
        IBaseCrudService<T> crudService = (IBaseCrudService<T>)Activator.CreateInstance(resultType)!;
        return crudService;
    }
    
    /// <summary>
    /// Applies column attributes from the row type's properties to existing grid columns:
    /// ColumnVisibleIndexAttribute sets the position and ColumnInvisibleAttribute then sets
    /// visibility, so a property with both attributes and ColumnInvisible true ends up hidden.
    /// Properties without a matching column are skipped.
    /// </summary>
    public static void SetGridColumns(this GridView gridVw, Type rowType, bool ignoreShowCreatedCreatedBySettings = false)
    {
        foreach (var pi in rowType.GetProperties())
        {
            var col = gridVw.Columns.ColumnByFieldName(pi.Name);
            if (col == null)
            {
                continue;
            }

            var atrCvi = pi.GetCustomAttribute<ColumnVisibleIndexAttribute>();
            var atrCi = pi.GetCustomAttribute<ColumnInvisibleAttribute>();

            if (atrCvi != null)
            {
                col.VisibleIndex = atrCvi.VisibleIndex;
            }
            if (atrCi != null)
            {
                col.Visible = !atrCi.ColumnInvisible;
            }
        }

        if (ignoreShowCreatedCreatedBySettings)
        {
            return;
        }
        
        // Visibility of the Created and CreatedBy columns follows the user's local settings and
        // overrides any attribute applied above, unless the caller asked to skip this step.
        var cCreated = gridVw.Columns.ColumnByFieldName(nameof(BaseModel.Created));
        if (cCreated != null)
        {
            cCreated.Visible = Program.LocalSettings.ShowCreated;
        }
        var cCreatedBy = gridVw.Columns.ColumnByFieldName(nameof(BaseModel.CreatedBy));
        if (cCreatedBy != null)
        {
            cCreatedBy.Visible = Program.LocalSettings.ShowCreatedBy;
        }
    }

    /// <summary>
    /// Returns default when nothing is focused or the focused row is not a T, such as a group row.
    /// </summary>
    public static T? GetFocusedRowData<T>(this GridView gridVw)
    {
        var row = gridVw.GetFocusedRow();
        if (row is T rowT)
        {
            return rowT;
        }

        return default;
    }

    public static int? GetFocusedRowDataId<T>(this GridView gridVw)
    {
        var row = gridVw.GetFocusedRowData<T>();
        // Reads the Id member by name from the focused row object and casts it to int?.
        var id = (int?)row.GetValue<T>("Id");
        return id;
    }

    /// <summary>
    /// Walks the range row by row, left to right, skipping empty or whitespace cells, and joins the
    /// rest with single spaces; for example cells "x", "" and "y" in one row give "x y". A null
    /// range or control gives an empty string.
    /// </summary>
    public static string GetRangeDisplayText(this SpreadsheetControl ctrl, CellRange? range)
    {
        if (range == null || ctrl == null)
        {
            return String.Empty;
        }

        var displayText = new List<string>();
        for (int r = range.TopRowIndex; r <= range.BottomRowIndex; r++)
        {
            for (int c = range.LeftColumnIndex; c <= range.RightColumnIndex; c++)
            {
                Cell cell = ctrl.ActiveWorksheet.Cells[r, c];
                if (cell != null && !string.IsNullOrWhiteSpace(cell.DisplayText))
                {
                    displayText.Add(cell.DisplayText);
                }
            }
        }

        return string.Join(' ', displayText);
    }
    
    /// <summary>
    /// Returns null for a blank name or a file that does not exist, an Excel viewer for the two
    /// Excel MIME types, and throws for any other MIME type.
    /// </summary>
    public static Form? GetFileViewerForm(string filename, string mimeType, String? title = null)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            return null;
        }

        if (!File.Exists(filename))
        {
            return null;
        }

        String[] excelMimeTypes =
        {
            "application/vnd.ms-excel",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
        };

        if (excelMimeTypes.Contains(mimeType))
        {
            return new ExcelViewForm(filename, title);
        }
        
        throw new ArgumentOutOfRangeException(mimeType);
    }

    /// <summary>
    /// The BeginInit/EndInit pair brackets the change to LinksPersistInfo, and beginGroup is stored
    /// with the link so the button starts a new group in the popup.
    /// </summary>
    public static BarButtonItem AddButton(this PopupMenu menu, string name, string caption, bool beginGroup = false, object? tag = null)
    {
        var barButtonItem = new BarButtonItem
        {
            Name = name,
            Caption = caption,
            Tag = tag
        };
        menu.BeginInit();
        menu.LinksPersistInfo.Add(new DevExpress.XtraBars.LinkPersistInfo(barButtonItem, beginGroup));
        menu.EndInit();
        return barButtonItem;
    }

    /// <summary>
    /// Row handles that do not resolve to a T are dropped, so the result can be shorter than the
    /// selection; no selection gives an empty list.
    /// </summary>
    public static List<T> GetSelectedRowsData<T>(this GridView gridVw)
    {
        var result = new List<T>();
        var selectedRows = gridVw.GetSelectedRows();

        if (selectedRows == null || selectedRows.Length == 0)
        {
            return result;
        }

        foreach (var rowHandle in selectedRows)
        {
            var row = gridVw.GetRow(rowHandle);
            if (row is T rowT)
            {
                result.Add(rowT);
            }
        }

        return result;
    }

    /// <summary>
    /// Selected rows take priority; only when none are selected is the focused row used, giving at
    /// most one item, and an empty list when the focused row is not a T.
    /// </summary>
    public static List<T> GetSelectedFocusedRowsData<T>(this GridView gridVw)
    {
        var result = gridVw.GetSelectedRowsData<T>() ?? new List<T>();
        if (result.Count > 0)
        {
            return result;
        }

        var focusedResult = gridVw.GetFocusedRowData<T>();

        if (focusedResult != null)
        {
            result.Add(focusedResult);
        }

        return result.Distinct().ToList();
    }
    
    /// <summary>
    /// Finds the layout item bound to fieldName and returns its control only when it is a
    /// BaseSearchLookUpEdit&lt;T&gt;; a missing item or a control of another type both throw.
    /// </summary>
    public static BaseSearchLookUpEdit<T>? GetLookup<T>(this DataLayoutControl dataLayout, string fieldName)
        where T : BaseModel
    {
        var item = dataLayout.GetItemByFieldName(fieldName);
        if (item != null)
        {
            if (item.Control is BaseSearchLookUpEdit<T> lookUp)
            {
                return lookUp;
            }
        }

        throw new Exception($"Control {fieldName} does not found");
    }

    
    public static List<Type> FindTypeFromBaseEntityServiceType(Type modelType)
    {
        var baseType = typeof(IBaseEntityParameterService<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    public static Type GetBaseEntityServiceType(Type t)
    {
        var baseType = typeof(BaseEntityParameterService<>).MakeGenericType(t);
        return baseType;
    }
    
    /// <summary>
    /// Model type to entity parameter service type, filled the same way as the CRUD service cache.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Type> BaseEntityServiceCache = new();
    
    /// <summary>
    /// No IBaseEntityParameterService&lt;T&gt; implementation gives
    /// BaseEntityParameterService&lt;T&gt;, one gives that class, and several throw without
    /// caching.
    /// </summary>
    public static Type GetEntityServiceType(Type t)
    {
        if (BaseEntityServiceCache.ContainsKey(t))
        {
            return BaseEntityServiceCache[t];
        }
        var entityServiceTypes = FindTypeFromBaseEntityServiceType(t);
        Type resultType;
        if (entityServiceTypes.Count == 0)
        {
            resultType = GetBaseEntityServiceType(t);
        }
        else if (entityServiceTypes.Count == 1)
        {
            resultType = entityServiceTypes[0];
        }
        else
        {
            throw new Exception($"Существует несколько реализаций ({string.Join(",", entityServiceTypes.Select(s => s.Name))}) " +
                                $"типа {nameof(IBaseEntityParameterService<>)} для {t.Name}");
        }
        BaseEntityServiceCache.TryAdd(t, resultType);
        return resultType;
    }
    
    /// <summary>
    /// A fresh instance per call through the parameterless constructor of the resolved type.
    /// </summary>
    public static IBaseEntityParameterService<T> GetEntityService<T>()
        where T : BaseEntityParameterModel
    {
        // определяем тип BaseEntityService<T> для текущей модели, либо используем базовый
        var resultType = GetEntityServiceType(typeof(T));
        IBaseEntityParameterService<T> crudService = (IBaseEntityParameterService<T>)Activator.CreateInstance(resultType)!;
        return crudService;
    }

    /// <summary>
    /// For each checklist id, loads every claim whose CheckListId matches, passed as a query
    /// parameter, and opens a record form per claim. The form id is built from form name, model
    /// name and claim id, for example DocClaimRecordForm_DocClaimModel_42, so every claim gets its
    /// own distinct id.
    /// </summary>
    public static async Task OpenDocClaimsFormFromDocCheckListAsync(List<int> docChecklistIds)
    {
        if (docChecklistIds == null) return;
        var crud = new DocClaimsService();
        foreach (var id in docChecklistIds)
        {
            var docClaims = await crud.GetListAsync(" CheckListId = @docCheckListId ", new { docCheckListId = id });
            foreach (var w in docClaims)
            {
                var frm = new Forms.Documents.DocClaimRecordForm(w.Id);
                var frmId = $"{nameof(Forms.Documents.DocClaimRecordForm)}_{nameof(DocClaimModel)}_{w.Id}";
                Program.MainForm.OpenForm(frm, frmId, false);
            }
        }
    }

    /// <summary>
    /// Loads each claim by id and opens the checklist it belongs to; claims that are not found or
    /// have no CheckListId are skipped. Several claims sharing one checklist each pass the same
    /// form id to OpenForm.
    /// </summary>
    public static async Task OpenDocCheckListsFormFromDocClaimAsync(List<int> docClaimIds)
    {
        if (docClaimIds == null)
        {
            return;
        }

        var crud = new DocClaimsService();
        foreach (var id in docClaimIds)
        {
            var row = await crud.GetAsync(id);
            if (row?.CheckListId != null)
            {
                Forms.Documents.DocChecklistRecordForm frm = new Forms.Documents.DocChecklistRecordForm(row.CheckListId.Value);
                var frmId = $"{nameof(Forms.Documents.DocChecklistRecordForm)}_{nameof(DocChecklistModel)}_{row.CheckListId.Value}";
                Program.MainForm.OpenForm(frm, frmId, false);
            }
        }
    }

    /// <summary>
    /// Parameter values and reports for all rows run concurrently on the thread pool, while the
    /// reports of a single row run one after another; the window-opening loop runs after the await,
    /// once every row has finished.
    /// </summary>
    public static async Task OpenDocClaimsReportsAsync(List<DocClaimModel> rows, List<IDocClaimReport> reports)
    {
        var result = (await Task.Run(() => Task.WhenAll(rows.Select(async row =>
        {
            var documentsService = new ParametersValuesService(row.Id);
            var parametersValues = await documentsService.ExecuteAsync();
            var localResult = new List<ReportResultModel>();
            foreach (var report in reports)
            {
                var reportResult = await report.ExecuteAsync(row, parametersValues);
                localResult.AddRange(reportResult);
            }

            return localResult;
        })))).SelectMany(x => x).ToList();

        // Source id to the text returned by OpenForm for that source's first viewer, which is used
        // to find the document group for the next files of the same source.
        var windows = new Dictionary<int, string>();

        foreach (var document in result)
        {
            Form frm;
            // Only Excel and Word (OpenXML) outputs can be shown; any other MIME type throws and
            // stops opening the remaining documents, leaving earlier windows open.
            switch (document.MimeType)
            {
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    frm = new Forms.Utils.Viewers.ExcelViewForm(document.Filename, document.Title);
                    break;
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    frm = new WordViewForm(document.Filename, document.Title);
                    break;
                default:
                    throw new Exception($"Необработанный тип документа {document.MimeType} для просмотра");
            }

            if (!windows.ContainsKey(document.SourceId))
            {
                // The first document of a source is opened with true and its returned text
                // remembered; later documents of that source are opened with false into the group
                // found by that text. A new GUID in each form id gives every viewer its own
                // window.
                var tabPageText = Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", true);
                windows[document.SourceId] = tabPageText;
                continue;
            }
            var group = Program.MainForm.GetDocumentGroup(windows[document.SourceId]);
            Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", false, group);
        }
    }

    /// <summary>
    /// Rows are processed one at a time; for each, parameter values are computed with signature
    /// marks enabled and DocClaimReport builds the documents in the requested file type, both on
    /// the thread pool.
    /// </summary>
    public static async Task OpenSignPreviewAsync(List<DocClaimModel> rows, FileType fileType)
    {
        var groups = new Dictionary<int, string>();

        foreach (var row in rows)
        {
            var documentsService = new ParametersValuesService(row.Id) { UseSignatureMarks = true };
            var parametersValues = await Task.Run(() => documentsService.ExecuteAsync());
            var documents = await Task.Run(() => new DocClaimReport(fileType).ExecuteAsync(row, parametersValues));

            foreach (var document in documents)
            {
                var title = Path.GetFileNameWithoutExtension(document.Title);
                // Each document gets its own GUID-named folder under the temp path, so PDFs with
                // the same title from different rows never collide.
                var tempDir = Path.Combine(Path.GetTempPath(), "Velsabex", "preview", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(tempDir);
                var pdf = Path.Combine(tempDir, title + ".pdf");

                // The generated source file is deleted whether or not the PDF conversion succeeds;
                // only IOException from the deletion is logged and swallowed, and a conversion
                // failure still propagates after the delete.
                try
                {
                    await WordPdf.ConvertAsync(document.Filename, pdf);
                }
                finally
                {
                    try
                    {
                        File.Delete(document.Filename);
                    }
                    catch (IOException ex)
                    {
                        Program.Log.Error(ex);
                    }
                }

                var frm = new PdfViewForm(pdf, title + " (с отметками ЭП).pdf");
                // Groups viewers by source id in the same way as OpenDocClaimsReportsAsync: the
                // first PDF of a source opens with true, later ones join its group.
                if (!groups.TryGetValue(document.SourceId, out var tabPageText))
                {
                    groups[document.SourceId] = Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", true);
                }
                else
                {
                    Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", false,
                        Program.MainForm.GetDocumentGroup(tabPageText));
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OpenDocClaimsReportsAsync for any model type, but the parameter values service
    /// is created by reflection from the passed type with the row id as the constructor argument,
    /// and rows are started concurrently without a Task.Run wrapper.
    /// </summary>
    public static async Task OpenReportsAsync<T>(List<T> rows, List<IReport<T>> reports, Type parametersValuesServiceType)
        where T : BaseModel
    {
        // Checked before any row is processed, so a wrong service type fails immediately instead
        // of once per row.
        if (!typeof(IParametersValuesService).IsAssignableFrom(parametersValuesServiceType))
        {
            throw new InvalidOperationException($"Тип {parametersValuesServiceType.FullName} не реализует {nameof(IParametersValuesService)}");
        }
        
        var result = (await Task.WhenAll(rows.Select(async row =>
        {
            var service = (IParametersValuesService)Activator.CreateInstance(parametersValuesServiceType, row.Id)!;
            if (service == null)
            {
                throw new Exception($"Не удалось создать тип {parametersValuesServiceType.Name}");
            }
            var parametersValues = await service.ExecuteAsync();
            var localResult = new List<ReportResultModel>();
            foreach (var report in reports)
            {
                var reportResult = await report.ExecuteAsync(row, parametersValues);
                localResult.AddRange(reportResult);
            }

            return localResult;
        }))).SelectMany(x => x).ToList();
        
        var windows = new Dictionary<int, string>();

        foreach (var document in result)
        {
            Form frm;
            switch (document.MimeType)
            {
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    frm = new Forms.Utils.Viewers.ExcelViewForm(document.Filename, document.Title);
                    break;
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    frm = new WordViewForm(document.Filename, document.Title);
                    break;
                default:
                    throw new Exception($"Необработанный тип документа {document.MimeType} для просмотра");
            }

            if (!windows.ContainsKey(document.SourceId))
            {
                var tabPageText = Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", true);
                windows[document.SourceId] = tabPageText;
                continue;
            }
            var group = Program.MainForm.GetDocumentGroup(windows[document.SourceId]);
            Program.MainForm.OpenForm(frm, $"view_form_{Guid.NewGuid():D}", false, group);
        }
    }

    /// <summary>
    /// Picks the value for the current UI zoom, with any zoom other than 125 or 150 using the
    /// receiver; for example 20.ZoomToHeight(25, 30) gives 25 at UiZoom.Z125 and 20 at normal zoom.
    /// </summary>
    public static int ZoomToHeight(this int normal, int z125, int z150)
    {
        return Program.CurrentZoom switch
        {
            UiZoom.Z125 => z125,
            UiZoom.Z150 => z150,
            _ => normal
        };
    }
    
    /// <summary>
    /// Opens the stored file modally in a viewer chosen by MIME type: PDF, Excel (old and OpenXML)
    /// and Word (old and OpenXML) have their own viewers, and every other type, including unknown
    /// ones, goes to the image viewer.
    /// </summary>
    public static void OpenViewerDialog(FileModel file)
    {
        var path = FilesCrudService.GetStorageFilePath(file);

        switch (file.MimeType)
        {
            case "application/pdf":
                var pdfViewForm = new PdfViewForm(path, file.Filename);
                pdfViewForm.ShowDialog();
                break;
            case "application/vnd.ms-excel":
            case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                var excelViewForm = new ExcelViewForm(path, file.Filename);
                excelViewForm.ShowDialog();
                break;
            case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
            case "application/msword":
                var wordViewForm = new WordViewForm(path, file.Filename);
                wordViewForm.ShowDialog();
                break;
            default:
                var imageViewForm = new ImageViewForm(path, file.Filename);
                imageViewForm.ShowDialog();
                break;
        }
    }
    
    /// <summary>
    /// Looks for implementers of IBaseDocBlankItemService&lt;T&gt; closed over the blank item model
    /// type.
    /// </summary>
    public static List<Type> FindTypeFromDocBlankItemServiceType(Type modelType)
    {
        var baseType = typeof(IBaseDocBlankItemService<>).MakeGenericType(modelType);
        return FindTypesWithSpecificParentType(baseType);
    }
    
    public static Type GetBaseDocBlankItemServiceType(Type t)
    {
        var baseType = typeof(BaseDocBlankItemService<>).MakeGenericType(t);
        return baseType;
    }
    
    /// <summary>
    /// Model type to blank item service type, filled by GetDocBlankItemServiceType.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Type> DocBlankItemServiceCache = new();
    
    /// <summary>
    /// No implementation gives BaseDocBlankItemService&lt;T&gt;, one gives that class, and several
    /// throw without caching, following the same rule as the CRUD service lookup.
    /// </summary>
    public static Type GetDocBlankItemServiceType(Type t)
    {
        if (DocBlankItemServiceCache.ContainsKey(t))
        {
            return DocBlankItemServiceCache[t];
        }
        var crudServiceTypes = FindTypeFromDocBlankItemServiceType(t);
        Type resultType;
        if (crudServiceTypes.Count == 0)
        {
            resultType = GetBaseDocBlankItemServiceType(t);
        }
        else if (crudServiceTypes.Count == 1)
        {
            resultType = crudServiceTypes[0];
        }
        else
        {
            throw new Exception($"Существует несколько реализаций ({string.Join(",", crudServiceTypes.Select(s => s.Name))}) " +
                                $"типа {nameof(IBaseDocBlankItemService<>)} для {t.Name}");
        }
        DocBlankItemServiceCache.TryAdd(t, resultType);
        return resultType;
    }
    
    /// <summary>
    /// Creates a new blank item service per call through the resolved type's parameterless
    /// constructor.
    /// </summary>
    public static IBaseDocBlankItemService<T> GetDocBlanksItemService<T>()
        where T : BaseDocBlankItemModel
    {
        var resultType = GetDocBlankItemServiceType(typeof(T));
        var crudService = (IBaseDocBlankItemService<T>)Activator.CreateInstance(resultType)!;
        return crudService;
    }
    
    /// <summary>
    /// The tag picks how reports are built: null uses reportType's parameterless constructor, a
    /// FileType is passed to its constructor, and any string replaces reportType with
    /// ParametersValuesReport&lt;T&gt;. Any other tag and every failure inside the try are logged
    /// and shown in an error box rather than thrown.
    /// </summary>
    public static async Task ViewReportsAsync<T>(
        this object? tag,
        List<T> records,
        Type reportType, 
        Type parametersValuesServiceType)
        where T : BaseModel
    {
        // This check runs before the try block, so a reportType that is not an IReport<T> reaches
        // the caller as an exception instead of an error box.
        if (!typeof(IReport<T>).IsAssignableFrom(reportType))
        {
            throw new InvalidOperationException($"Тип {reportType.FullName} не реализует {nameof(IReport<T>)}");
        }
        try
        {
            var reports = new List<IReport<T>>();
            if (tag == null)
            {
                var report = (IReport<T>)Activator.CreateInstance(reportType)!;
                reports.Add(report);
            }
            else if (tag is FileType tagFileType)
            {
                var report = (IReport<T>)Activator.CreateInstance(reportType, tagFileType)!;
                reports.Add(report);
            }
            else if (tag is string)
            {
                reports.Add(new ParametersValuesReport<T>());
            }
            else
            {
                throw new Exception("Необработанный тип " + tag.GetType().Name);
            }
            await UiExts.OpenReportsAsync<T>(records, reports, parametersValuesServiceType);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "Ошибка",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    
    public static void DownloadReports<T>(
        string folderName,
        object? tag,
        List<T> records,
        Type reportType, 
        Type parametersValuesServiceType,
        Func<KeyValuePair<T, ToDoActionEnum>, Type, ProcessFormParametersModel<T>, ProcessItemModel, Task>? toDoAction = null)
        where T : BaseModel
    {
        if (!typeof(IReport<T>).IsAssignableFrom(reportType))
        {
            throw new InvalidOperationException($"Тип {reportType.FullName} не реализует {nameof(IReport<T>)}");
        }

        if (!typeof(IParametersValuesService).IsAssignableFrom(parametersValuesServiceType))
        {
            throw new InvalidOperationException($"Тип {parametersValuesServiceType.FullName} не реализует {nameof(IParametersValuesService)}");
        }
        
        try
        {
            var reports = new List<IReport<T>>();
            if (tag == null)
            {
                var report = (IReport<T>)Activator.CreateInstance(reportType)!;
                reports.Add(report);
            }
            else if (tag is FileType tagFileType)
            {
                var report = (IReport<T>)Activator.CreateInstance(reportType, tagFileType)!;
                reports.Add(report);
            }
            else if (tag is string)
            {
                reports.Add(new ParametersValuesReport<T>());
            }
            else
            {
                throw new Exception("Необработанный тип " + tag.GetType().Name);
            }
            // Every record is marked for generation; ToDictionary uses the records as keys, so a
            // record appearing twice throws and is reported through the catch block below.
            var frm = new Forms.Utils.ProcessForm<T>(records.ToDictionary(k => k, _ => ToDoActionEnum.Сформировать), parametersValuesServiceType, new ProcessFormParametersModel<T>
            {
                Directory = folderName,
                Reports = reports
            })
            {
                Text = "Скачивание документов"
            };
            frm.ToDoAction += toDoAction ?? DownloadReportsToDoAction<T>;
            frm.ShowDialog();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "Ошибка",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Handles one record for ProcessForm: the item's name comes from a Name property when the
    /// model has one, otherwise the type name, and the result starts as Skip. Parameter errors set
    /// Error and stop; warnings are kept in ErrorMessage and turn the final result into Warning
    /// instead of Done.
    /// </summary>
    public static async Task DownloadReportsToDoAction<T>(
        KeyValuePair<T, ToDoActionEnum> payload,
        Type parametersValuesServiceType,
        ProcessFormParametersModel<T> parameters, 
        ProcessItemModel formResult)
        where T : BaseModel
    {
        string t = typeof(T).Name;
        if (typeof(T).IsPropertyExists("Name"))
        {
            t = Convert.ToString(payload.Key.GetValue<T>("Name"))!;
        }
        formResult.Name = t;
        formResult.Result = ProcessItemResult.Skip;
        formResult.ErrorMessage = "";

        try
        {
            // Only the generate action is handled; any other action value throws and is turned
            // into an Error result by the catch block.
            if (payload.Value == ToDoActionEnum.Сформировать)
            {
                var service = (IParametersValuesService)Activator.CreateInstance(parametersValuesServiceType, payload.Key.Id)!;
                if (service == null)
                {
                    throw new Exception("Не удалось создать сервис получения значений параметров");
                }
                var parametersValues = await service!.ExecuteAsync();
                var criticalMessages = parametersValues.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error).ToList();
                if (criticalMessages.Any())
                {
                    formResult.Result = ProcessItemResult.Error;
                    formResult.ErrorMessage = string.Join("\r\n", criticalMessages.Select(s => s.Message));
                    return;
                }

                var warningMessages = parametersValues.Messages.Where(w => w.MessageType == ParameterResultMessageType.Warning).ToList();
                var hasWarnings = warningMessages.Any();
                if (hasWarnings)
                {
                    formResult.ErrorMessage = string.Join("\r\n", warningMessages.Select(s => s.Message));
                }

                formResult.Result = ProcessItemResult.Processing;
                // Files are gathered first and copied only after every report has run, so a
                // failing report leaves no partial copies for this record.
                var results = new List<ReportResultModel>(); 
                foreach (var report in parameters.Reports)
                {
                    var calculatedResults = await report.ExecuteAsync(payload.Key, parametersValues);
                    foreach (var calculatedResult in calculatedResults)
                    {
                        var newFilename = Path.Combine(parameters.Directory, calculatedResult.Title.Trim());
                        // Each target path is the target directory plus the trimmed report title;
                        // an existing file is overwritten only when the user answers Yes,
                        // otherwise that file is left out and its temporary copy stays in place.
                        if (!File.Exists(newFilename) || 
                            DevExpress.XtraEditors.XtraMessageBox.Show($"Файл {calculatedResult.Title} уже существует. Перезаписать?", "Скачивание файлов", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            calculatedResult.NewFilename = newFilename;
                            results.Add(calculatedResult);
                        }
                    }
                }

                if (results.Any())
                {
                    foreach (var result in results)
                    {
                        // Overwrites the target, then removes the temporary report file.
                        File.Copy(result.Filename, result.NewFilename, true);
                        File.Delete(result.Filename);
                    }
                }
                formResult.Result = hasWarnings ? ProcessItemResult.Warning : ProcessItemResult.Done;
                return;
            }

            throw new Exception($"Необработанная команда {payload.Value:G}");
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            // The exception message is placed before any warnings already stored, and leading or
            // trailing line breaks are trimmed so a message without warnings has no blank line.
            formResult.ErrorMessage = (ex.Message + "\r\n" + formResult.ErrorMessage).Trim('\r', '\n');
            formResult.Result = ProcessItemResult.Error;
        }
    }
}
