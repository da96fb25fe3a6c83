/*
 * Maps a document header in gl_headers that points at another record by table name and id; both
 * are Required, and setters skip equal values before notifying.
 */
namespace JalriTo
{
	/// <summary>
	/// Заголовок документа
	/// </summary>
	[Schema.Table("gl_headers")]
	[Display(Name = "Заголовки документов")]
	public class GlHeaderModel : BaseModel
	{
		private string? _sourceName;
		private int _sourceId;

		/// <summary>
		/// Представление таблицы
		/// </summary>
		[Display(Name = "Таблица")]
		[Required]
		public string? SourceName
		{
			get => _sourceName;
			set
			{
				if (string.Equals(_sourceName, value)) return;
				_sourceName = value;
				// Notifies with the nameof string rather than the lambda form the other models
				// use.
				OnPropertyChanged(nameof(SourceName));
			}
		}

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		[Display(Name = "Идентификатор")]
		[Required]
		public int SourceId
		{
			get => _sourceId;
			set
			{
				if (_sourceId == value) return;
				_sourceId = value;
				OnPropertyChanged(nameof(SourceId));
			}
		}
	}
}
