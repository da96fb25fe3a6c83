/*
 * Describes one parameter value attached to a master record, along with descriptive data about
 * that parameter: name, type, decimal places, combo value list, sort order, output format and
 * numeric range. Only MasterId, ParameterId and Value lack the database-computed marker. Every
 * other property is flagged as computed by the database and is hidden from the property editor.
 * Every setter compares the new value with its backing field and calls the inherited Set only when
 * they differ, so assigning an equal value does nothing.
 */
using JalriTo.Attributes;

namespace JalriTo.Parameters;

/// <summary>
/// The broker, checklist, document claim and condition parameter models derive from this class, and
/// each adds only a table mapping and at most one extra field.
/// </summary>
public class BaseEntityParameterModel : BaseModel
{
    private int _MasterId;
    private string? _MasterName;
    private int _ParameterId;
    private string? _ParameterName;
    private ParameterType _ParameterType;
    private int _ParameterFraction;
    private string? _ParameterComboValues;
    private object? _Value;
    private int _Sort;
    private OutputFormat _OutputFormat;
    private decimal? _RangeFrom;
    private decimal? _RangeTo;

    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    public int MasterId
    {
        get => _MasterId;
        set
        {
            if (_MasterId != value)
                this.Set(ref _MasterId, value, Properties.MasterId);
        }
    }

    [ColumnInvisible(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public string? MasterName
    {
        get => _MasterName;
        set
        {
            // The static string.Equals is ordinal and case-sensitive, so changing "abc" to "ABC"
            // still calls Set, while assigning null over null does not.
            if (!string.Equals(_MasterName, value))
                this.Set(ref _MasterName, value, Properties.MasterName);
        }
    }

    /// <summary>
    /// Required. It carries ColumnInvisible but not PropertyInvisible, whereas MasterId carries
    /// both.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Параметр #"), System.ComponentModel.DataAnnotations.Required]
    [ColumnInvisible(true)]
    public int ParameterId
    {
        get => _ParameterId;
        set
        {
            if (_ParameterId != value)
                this.Set(ref _ParameterId, value, Properties.ParameterId);
        }
    }

    /// <summary>
    /// This property and every one after it except Value is marked read-only and database-computed.
    /// RefSource here names ParameterId and Name.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Параметр"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed), RefSource("ParameterId", "Name")]
    public string? ParameterName
    {
        get => _ParameterName;
        set
        {
            if (!string.Equals(_ParameterName, value))
                this.Set(ref _ParameterName, value, Properties.ParameterName);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Вид параметра"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public ParameterType ParameterType
    {
        get => _ParameterType;
        set
        {
            if (_ParameterType != value)
                this.Set(ref _ParameterType, value, Properties.ParameterType);
        }
    }

    /// <summary>
    /// By its display name, this is the number of decimal places used when the parameter is
    /// numeric.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Количество знаков после запятой (для чисел)"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public int ParameterFraction
    {
        get => _ParameterFraction;
        set
        {
            if (_ParameterFraction != value)
                this.Set(ref _ParameterFraction, value, Properties.ParameterFraction);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Набор значений"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public string? ParameterComboValues
    {
        get => _ParameterComboValues;
        set
        {
            if (!string.Equals(_ParameterComboValues, value))
                this.Set(ref _ParameterComboValues, value, Properties.ParameterComboValues);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Значение")]
    public object? Value
    {
        get => _Value;
        set
        {
            // object.Equals treats two nulls as equal and otherwise defers to the stored value's
            // Equals. A boxed int 5 and a boxed decimal 5 therefore count as different and do
            // reach Set.
            if (!Equals(_Value, value))
                this.Set(ref _Value, value, Properties.Value);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Сортировка"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public int Sort
    {
        get => _Sort;
        set
        {
            if (_Sort != value)
                this.Set(ref _Sort, value, Properties.Sort);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Формат вывода"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public OutputFormat OutputFormat
    {
        get => _OutputFormat;
        set
        {
            if (_OutputFormat != value)
                this.Set(ref _OutputFormat, value, Properties.OutputFormat);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Диапазон числа, от"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public decimal? RangeFrom
    {
        get => _RangeFrom;
        set
        {
            // Boxed decimal values compare by numeric value, so replacing 1.0 with 1.00 skips Set,
            // while replacing null with 0 calls it.
            if (!Equals(_RangeFrom, value))
                this.Set(ref _RangeFrom, value, Properties.RangeFrom);
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Диапазон числа, до"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
    public decimal? RangeTo
    {
        get => _RangeTo;
        set
        {
            if (!Equals(_RangeTo, value))
                this.Set(ref _RangeTo, value, Properties.RangeTo);
        }
    }
}
