/*
 * Parameter list for a claim record, filled either by copying another record's parameters or by
 * recalculating them. FillAsync first refreshes multiline parameters. It then either copies
 * through CopyAsync and stops, or, for a saved record, reloads the stored rows and runs the
 * parameter calculation. After reporting the calculation's messages, it drops rows of
 * deterministic calculations, merges frozen result rows by ParameterId and reorders the list by
 * Sort.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using Velsabex.Services;
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;

/// <summary>
/// Control для ввода параметров для Претензии
/// </summary>
public class DocClaimParametersControl : ParametersListControl<DocClaimParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public DocClaimParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {
        VisibleFields.Add(nameof(DocClaimParameterModel.ParameterTag));
    }

    /// <summary>
    /// Копирует параметры из другой записи
    /// </summary>
    private async Task CopyAsync(int initialRecord, IDbTransaction? transaction = null)
    {
        // Loads the source record's rows in Sort order and appends them to the current list as
        // unsaved copies.
        var parameters = await Crud.GetListAsync(" MasterId = @initialRecord", new { initialRecord }, transaction, " Sort asc");

        foreach (var parameter in parameters)
        {
            // Zeroed ids detach the copies from the source record; a zero Id is also how FillAsync
            // tells new rows from stored ones.
            parameter.Id = 0;
            parameter.MasterId = 0;
            BindingList.Add(parameter);
        }
    }

    /// <summary>
    /// OrderBy is stable, so rows with equal Sort keep their current relative order; for example,
    /// two rows with Sort 5 stay as they were.
    /// </summary>
    private void SortBySortProperty(BindingList<DocClaimParameterModel> bindingList)
    {
        // 1. Получаем коллекцию и сортируем
        var sortedList = bindingList.OrderBy(x => x.Sort).ToList();

        // 2. КЛЮЧЕВОЙ ШАГ: Отключаем события списка (RaiseListChangedEvents = false)
        bindingList.RaiseListChangedEvents = false;

        // 3. Очищаем и перезаполняем BindingList
        bindingList.Clear();

        foreach (var item in sortedList)
        {
            bindingList.Add(item);
        }

        // 4. КЛЮЧЕВОЙ ШАГ: Включаем события обратно (RaiseListChangedEvents = true)
        bindingList.RaiseListChangedEvents = true;

        // 5. Принудительное обновление привязки для гарантии отображения новой сортировки
        bindingList.ResetBindings();
    }

    
    /// <summary>
    /// Заполняем модель данных для привязки
    /// </summary>
    /// <param name="initialRecord">Копировать параметры из $ записи</param>
    /// <param name="transaction">Транзакция</param>
    public override async Task FillAsync(int? initialRecord = null, IDbTransaction? transaction = null)
    {
        await MultilineParameters.RefreshAsync(transaction);

        // A null initialRecord makes the lifted comparison false. A copy skips the recalculation
        // entirely.
        if (initialRecord > 0)
        {
            await CopyAsync(initialRecord.Value, transaction);
            return;
        }

        if (MasterId == null)
        {
            return;
        }

        // Only a non-null MasterId reaches this point, so the message covers zero or negative ids.
        if (MasterId == null || MasterId <= 0)
        {
            XtraMessageBox.Show("Сначала сохраните запись", "Заполнение результатов", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Confirmation is asked only when rows are already present; an empty list is filled
        // without asking.
        if (BindingList.Count > 0 && XtraMessageBox.Show("Значения будут заново пересчитаны! Продолжить?", "Заполнение результатов", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        {
            return;
        }

        // Reloading first lets the merge below match stored rows by ParameterId.
        await LoadAsync(MasterId.Value, transaction);

        ParametersValuesService parametersValuesService = new(MasterId.Value);
        ParametersResultModel result = await parametersValuesService.ExecuteAsync(false);

        // Any error stops the fill before the list is touched, and every error message is shown,
        // joined by line breaks.
        if (result.Messages.Any(a => a.MessageType == ParameterResultMessageType.Error))
        {
            IEnumerable<string?> msg = result.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error).Select(s => s.Message);
            XtraMessageBox.Show(string.Join("\r\n", msg), "Заполнение результатов", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Without errors, all messages are shown as information and filling continues.
        if (result.Messages.Count > 0)
        {
            IEnumerable<string?> msg = result.Messages.Select(s => s.Message);
            XtraMessageBox.Show(string.Join("\r\n", msg), "Заполнение результатов", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        if (result.Parameters != null)
        {
            // Deferred query: it is enumerated only in the loop below, after stale rows have been
            // removed.
            IOrderedEnumerable<ParameterValueModel> rows = result.Parameters
                .Where(parametersValuesService.IsFrozen)
                .OrderBy(o => o.Sort);

            // ToList takes a snapshot, because removing from a BindingList while enumerating it
            // would throw. Stored rows are deleted within the transaction; unsaved rows are only
            // dropped from the list.
            foreach (DocClaimParameterModel? stale in BindingList.Where(w => parametersValuesService.IsDeterministicCalc(w.ParameterId)).ToList())
            {
                if (stale.Id > 0)
                {
                    await Crud.DeleteAsync(stale.Id, transaction);
                }

                BindingList.Remove(stale);
            }

            foreach (ParameterValueModel row in rows)
            {

                // An existing row with the same ParameterId is updated in place; otherwise a new
                // model is filled.
                DocClaimParameterModel resultModel = BindingList.FirstOrDefault(f => f.ParameterId == row.ParameterId) ?? new();

                resultModel.ParameterId = row.ParameterId;
                resultModel.ParameterName = row.ParameterName;
                resultModel.ParameterType = row.ParameterType;
                resultModel.ParameterFraction = row.ParameterFraction;
                resultModel.ParameterComboValues = row.ParameterComboValues;
                resultModel.Sort = row.Sort;
                resultModel.Value = row.Value;
                resultModel.OutputFormat = row.OutputFormat;
                resultModel.RangeFrom = row.RangeFrom;
                resultModel.RangeTo = row.RangeTo;
                resultModel.ParameterTag = row.Tag;

                // Добавляем в список только если это новая запись.
                if (resultModel.Id <= 0)
                {
                    // A stored row with Id 12 is changed in place and not added again, while a new
                    // model has Id 0 and is appended.
                    BindingList.Add(resultModel);
                }
            }

            // New rows were appended at the end, so the list is reordered by Sort once here.
            SortBySortProperty(BindingList);
        }
    }

}
