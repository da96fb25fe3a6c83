/*
 * Checklist rows for changeable characteristics, stored in doc_checklists_parameters. They extend
 * the inherited parameter fields with a NotApplicable flag and implement INotApplicableRow.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Чек-листы (изменяемые характеристики)")]
[Table("doc_checklists_parameters")]
[UseView]
public class DocChecklistParameterModel : BaseEntityParameterModel, INotApplicableRow
{
    private bool _NotApplicable;

    [Display(Name = "Не применяется")]
    public bool NotApplicable
    {
        get => _NotApplicable;
        set { if (_NotApplicable != value) _ = this.Set(ref _NotApplicable, value, Properties.NotApplicable); }
    }
}
