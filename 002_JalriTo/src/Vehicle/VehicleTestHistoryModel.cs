/*
 * Maps one test-history row that ties a parameter to a vehicle frame, with an optional engine and
 * checklist, an option kind and state, and a free-text value of up to 2000 characters. The
 * editable inputs are the foreign keys, the option fields and Value. The display names,
 * OptionText, Specificity and the parameter's type, fraction, combo values, output format, numeric
 * range, Delta and Step are Computed and read-only, so EF loads them but never writes them. Every
 * setter compares against the stored value and raises OnPropertyChanged only on a real change.
 */
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Parameters;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Vehicle;

[Display(Name = "Результаты испытаний")]
[Table("vehicle_test_history")]
[MenuPath("RefMenu|Транспортные средства")]
[UseView]
public class VehicleTestHistoryModel : BaseModel
{
	/// <summary>
	/// Non-nullable, so it is never null and [Required] accepts any int here, including the default
	/// 0.
	/// </summary>
	[Display(Name = "Параметр #", GroupName = "{Tabs}/Основные")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(ParameterModel), "Id", "DisplayName")]
	public int ParameterId
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ParameterId));
			}
		}
	}

	/// <summary>
	/// Computed like the other name columns: EF leaves it out of writes, so change ParameterId
	/// rather than this text.
	/// </summary>
	[Display(Name = "Параметр", GroupName = "{Tabs}/Основные")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[RefSource("ParameterId", "Name")]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string ParameterName
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(ParameterName));
			}
		}
	}

	[Display(Name = "Кузов #", GroupName = "{Tabs}/Основные")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(VehicleFrameModel), "Id", "Name")]
	public int FrameId
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(FrameId));
			}
		}
	}

	[Display(Name = "Кузов", GroupName = "{Tabs}/Основные")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[RefSource("FrameId", "Name")]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string FrameName
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(FrameName));
			}
		}
	}

	/// <summary>
	/// Nullable and not Required, unlike FrameId, so a row may carry no engine; setting null over
	/// null raises nothing, while null to 3 raises a notification.
	/// </summary>
	[Display(Name = "Двигатель #", GroupName = "{Tabs}/Основные")]
	[ColumnInvisible(true)]
	[Source(typeof(VehicleEngineModel), "Id", "Name")]
	public int? EngineId
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(EngineId));
			}
		}
	}

	[Display(Name = "Двигатель", GroupName = "{Tabs}/Основные")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[RefSource("EngineId", "Name")]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string EngineName
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(EngineName));
			}
		}
	}

	[Display(Name = "Опция", GroupName = "{Tabs}/Основные")]
	[ColumnInvisible(true)]
	public HistoryOptionKind? OptionKind
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(OptionKind));
			}
		}
	}

	/// <summary>
	/// Non-nullable, so until it is assigned it holds its enum's zero value, even while OptionKind
	/// is null.
	/// </summary>
	[Display(Name = "Состояние опции", GroupName = "{Tabs}/Основные")]
	[ColumnInvisible(true)]
	public TestValueOptionState OptionState
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(OptionState));
			}
		}
	}

	/// <summary>
	/// Shares the display name of OptionKind but is Computed; only OptionKind and OptionState are
	/// written.
	/// </summary>
	[Display(Name = "Опция", GroupName = "{Tabs}/Основные")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string OptionText
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(OptionText));
			}
		}
	}

	/// <summary>
	/// The only editable free-text column; StringLength(2000) makes validation reject a
	/// 2001-character value, and the ordinal comparison treats "1,5" replacing "1.5" as a change.
	/// </summary>
	[Display(Name = "Значение", GroupName = "{Tabs}/Основные")]
	[StringLength(2000)]
	public string Value
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(Value));
			}
		}
	}

	[Display(Name = "Уточнённость")]
	[ReadOnly(true)]
	[ColumnInvisible(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int Specificity
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(Specificity));
			}
		}
	}

	/// <summary>
	/// Optional like EngineId: nullable and without Required.
	/// </summary>
	[Display(Name = "Чек-лист #", GroupName = "{Tabs}/Основные")]
	[ColumnInvisible(true)]
	[Source(typeof(DocChecklistModel), "Id", "Name")]
	public int? ChecklistId
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ChecklistId));
			}
		}
	}

	[Display(Name = "Чек-лист", GroupName = "{Tabs}/Основные")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[RefSource("ChecklistId", "Name")]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string ChecklistName
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(ChecklistName));
			}
		}
	}

	/// <summary>
	/// This property and the ones after it are Computed and read-only, so EF loads them but never
	/// includes them in inserts or updates.
	/// </summary>
	[Display(Name = "Вид параметра")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public ParameterType ParameterType
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ParameterType));
			}
		}
	}

	[Display(Name = "Количество знаков после запятой (для чисел)")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int ParameterFraction
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ParameterFraction));
			}
		}
	}

	/// <summary>
	/// Nullable string: string.Equals treats null and null as equal, and null versus an empty
	/// string as different.
	/// </summary>
	[Display(Name = "Набор значений")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string? ParameterComboValues
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(ParameterComboValues));
			}
		}
	}

	[Display(Name = "Формат вывода")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public OutputFormat OutputFormat
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(OutputFormat));
			}
		}
	}

	[Display(Name = "Диапазон числа, от")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public decimal? RangeFrom
	{
		get;
		set
		{
			// decimal equality compares value, not scale, so replacing 1.0 with 1.00 raises no
			// notification.
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(RangeFrom));
			}
		}
	}

	[Display(Name = "Диапазон числа, до")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public decimal? RangeTo
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(RangeTo));
			}
		}
	}

	/// <summary>
	/// Nullable like the range bounds, so a missing value stays null rather than becoming 0.
	/// </summary>
	[Display(Name = "Дребезг: дельта")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public decimal? Delta
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(Delta));
			}
		}
	}

	[Display(Name = "Дребезг: шаг")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public decimal? Step
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(Step));
			}
		}
	}
}
