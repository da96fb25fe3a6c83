/*
 * Checklist rows for conditionally constant characteristics, stored in doc_checklists_conditions.
 * Each row adds a NotApplicable flag to the inherited parameter fields and implements
 * INotApplicableRow.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Чек-листы (условно постоянные характеристики)")]
[Table("doc_checklists_conditions")]
[UseView]
public class DocChecklistConditionModel : BaseEntityParameterModel, INotApplicableRow
{
    private bool _NotApplicable;

    [Display(Name = "Не применяется")]
    public bool NotApplicable
    {
        get => _NotApplicable;
        // The discard drops Set's return value, and Set runs only when the flag actually changes.
        set { if (_NotApplicable != value) _ = this.Set(ref _NotApplicable, value, Properties.NotApplicable); }
    }
}
