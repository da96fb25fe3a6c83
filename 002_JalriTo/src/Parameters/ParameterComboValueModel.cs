/*
 * Defines one selectable value of a parameter, stored in parameters_combo_values. ParameterId is
 * required, and its Source attribute names ParameterModel with Id and DisplayName. ParameterName
 * is a read-only copy marked as computed by the database. Name holds the value text, limited to
 * 1000 characters by StringLength, while Sort and IsArchive are both required. Every setter
 * compares with its backing field first and calls the inherited Set only on a real change.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Параметр (значение на выбор)")]
[Table("parameters_combo_values")]
[UseView]
[MenuPath("RefMenu|Параметры", 999, false, null, MenuFormType.List, null, null, Caption = "Значение на выбор")]
public class ParameterComboValueModel : BaseModel
{
    private int _ParameterId;
    private string? _ParameterName;
    private string? _Name;
    private int _Sort;
    private bool _IsArchive;

    [Display(Name = "Параметр #"), Required]
    [ColumnInvisible(true)]
    [JalriTo.Attributes.Source(typeof(ParameterModel), "Id", "DisplayName")]
    public int ParameterId
    {
        get => _ParameterId;
        set
        {
            if (_ParameterId != value)
                this.Set(ref _ParameterId, value, Properties.ParameterId);
        }
    }

    [Display(Name = "Параметр"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed), RefSource("ParameterId", "Name")]
    public string? ParameterName
    {
        get => _ParameterName;
        set
        {
            if (!string.Equals(_ParameterName, value))
                this.Set(ref _ParameterName, value, Properties.ParameterName);
        }
    }

    [Display(Name = "Значение"), StringLength(1000)]
    public string? Name
    {
        get => _Name;
        set
        {
            // The ordinal, case-sensitive comparison means "Yes" changed to "YES" still calls Set,
            // and assigning null over null does not.
            if (!string.Equals(_Name, value))
                this.Set(ref _Name, value, Properties.Name);
        }
    }

    [Display(Name = "Сортировка"), Required]
    public int Sort
    {
        get => _Sort;
        set
        {
            if (_Sort != value)
                this.Set(ref _Sort, value, Properties.Sort);
        }
    }

    /// <summary>
    /// A plain flag kept on the row rather than a deletion. When it is not set, it stays false, the
    /// bool default.
    /// </summary>
    [Display(Name = "Архивное"), Required]
    public bool IsArchive
    {
        get => _IsArchive;
        set
        {
            if (_IsArchive != value)
                this.Set(ref _IsArchive, value, Properties.IsArchive);
        }
    }
}
