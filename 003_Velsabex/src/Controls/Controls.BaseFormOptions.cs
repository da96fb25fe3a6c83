using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalriTo;
using Velsabex.Services.Interfaces;
using JalriTo;

namespace Velsabex.Controls;
/// <summary>
/// Settings for a list screen over records of type T; every member has a default, so a caller sets
/// only what differs.
/// </summary>
public class BaseListFormOptions<T> where T : BaseModel
{
    public IBaseCrudService<T> CrudService { get; set; } = null!;
    public string Title { get; set; } = null!;
    /// <summary>
    /// Keys are column names; each value gives the sort direction applied to that column.
    /// </summary>
    public Dictionary<string, DevExpress.Data.ColumnSortOrder> Sort { get; set; } = new();
    public bool Editable { get; set; } = true;
    public bool ViewEnabled { get; set; } = false;
    public Type? EditForm { get; set; } = null;
    public Type? ViewForm { get; set; } = null;
    /// <summary>
    /// Если true, карточки (новая, редактирование, просмотр) будут открываться как диалог.
    /// </summary>
    public bool ShowRecordFormAsDialog { get; set; } = false;
    /// <summary>
    /// Keys are property names; the values prefill a new record opened from this list.
    /// </summary>
    public Dictionary<string, object?> RecordDefaultValues { get; set; } = [];
    public HashSet<string> HiddenColumns { get; set; } = [];
    public bool UseMultiSelect { get; set; } = true;
    /// <summary>
    /// Each entry adds a row action with its caption; the function receives the row's record and
    /// returns a nullable int.
    /// </summary>
    public List<(string Caption, Func<T, Task<int?>> func)> RowActions { get; set; } = [];
    public bool CheckBoxMultiSelect { get; set; } = false;
    public bool ShowDeleteButton { get; set; } = false;
    public bool AllowCopy { get; set; } = true;
    public bool AutoFitColumns { get; set; } = false;
    /// <summary>
    /// Если форма вызвана с таблицы, где есть сортировка по столбцу периода, то форме
    /// можно задать начальный месяц показа в <see cref="StartPeriod"/>.
    /// </summary>

    public PeriodModel? StartPeriod { get; set; } = null;
    /// <summary>
    /// Наименование столбца, подлежащее проверке на исключение при перемене периода
    /// В выборку будут попадать записи, где значение столбца не является null.
    /// </summary>
    public string? PeriodExemption { get; set; } = null;
    /// <summary>
    /// Name of the property that the period filter applies to; null leaves the list without a
    /// period filter.
    /// </summary>
    public string? PeriodProperty { get; set; } = null;
    public bool LoadDataOnShown { get; set; } = true;
    public bool CompactPanel { get; set; } = false;
    public bool ShowClearButton { get; set; } = false;
    public string? SumColumn { get; set; } = null;
}
