/*
 * Records change-history entries in the logs table: the operation performed, the object kind and
 * its id, a required text payload, and a database-computed date. It satisfies ICreatedIndexModel
 * through CreatedIndex. The class attributes place it in the settings menu as a list form. Setters
 * skip equal values before notifying.
 */
using JalriTo.Interfaces;

namespace JalriTo
{
	/// <summary>
	/// Объект журнала событий
	/// </summary>
	[Schema.Table("logs")]
	[Display(Name = "История изменений")]
	[Attributes.MenuPath("SettingsMenu", 999, false, null, MenuFormType.List, [3, 9])]
	public class LogModel : BaseModel, ICreatedIndexModel
	{
		private LogOperationType _operation;
		private string? _source;
		private int _sourceId;
		private string? _data;
		private DateTime? _createdIndex;

		/// <summary>
		/// Произведённая операция
		/// </summary>
		[Display(Name = "Операция")]
		[Required]
		[EnumDataType(typeof(LogOperationType))]
		public LogOperationType Operation
		{
			get => _operation;
			set
			{
				if (_operation == value) return;
				_operation = value;
				OnPropertyChanged(x => x.Operation);
			}
		}

		/// <summary>
		/// Сущность данных
		/// </summary>
		[Display(Name = "Объект")]
		[Required]
		[StringLength(128)]
		public string? Source
		{
			get => _source;
			set
			{
				// Source is capped at 128 characters and compared case-sensitively, so differing
				// only in case still notifies.
				if (string.Equals(_source, value)) return;
				_source = value;
				OnPropertyChanged(x => x.Source);
			}
		}

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		[Display(Name = "Идентификатор объекта")]
		[Required]
		public int SourceId
		{
			get => _sourceId;
			set
			{
				if (_sourceId == value) return;
				_sourceId = value;
				OnPropertyChanged(x => x.SourceId);
			}
		}

		/// <summary>
		/// Data is Required but has no StringLength, so validation sets no upper limit, though an
		/// empty string fails.
		/// </summary>
		[Display(Name = "Данные")]
		[Required]
		public string? Data
		{
			get => _data;
			set
			{
				if (string.Equals(_data, value)) return;
				_data = value;
				OnPropertyChanged(x => x.Data);
			}
		}

		/// <summary>
		/// CreatedIndex is computed by the database and nullable; the display format shows only
		/// day, month and year, and the lifted == in the setter treats two nulls as equal.
		/// </summary>
		[Display(Name = "Дата")]
		[Browsable(false)]
		[ReadOnly(true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		[DisplayFormat(DataFormatString = "dd.MM.yyyy")]
		public DateTime? CreatedIndex
		{
			get => _createdIndex;
			set
			{
				if (_createdIndex == value) return;
				_createdIndex = value;
				OnPropertyChanged(x => x.CreatedIndex);
			}
		}
	}
}
