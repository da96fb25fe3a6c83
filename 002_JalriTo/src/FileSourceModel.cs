namespace JalriTo
{
	/// <summary>
	/// Связь с файлом
	/// </summary>
	[Schema.Table("files_sources")]
	[Display(Name = "Объекты с файлами")]
	public class FileSourceModel : BaseModel
	{
		/// <summary>
		/// A link row points one stored file at any record through a source name plus id; nothing
		/// here enforces that the pair refers to an existing record.
		/// </summary>
		private string? _source;
		private int _sourceId;
		private int _fileId;
		private string? _clientPhotoId;

		/// <summary>
		/// Представление объекта
		/// </summary>
		[Display(Name = "Наименование объекта")]
		[StringLength(255)]
		[Required]
		public string? Source
		{
			get => _source;
			set
			{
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
				// Zero is the default id; Required does not reject zero for an int, so an unset
				// SourceId or FileId still passes validation.
				if (_sourceId == value) return;
				_sourceId = value;
				OnPropertyChanged(x => x.SourceId);
			}
		}

		/// <summary>
		/// Идентификатор файла
		/// </summary>
		[Display(Name = "Файл #")]
		[Source(typeof(FileModel), nameof(FileModel.Id), nameof(FileModel.Filename))]
		[Required]
		public int FileId
		{
			get => _fileId;
			set
			{
				if (_fileId == value) return;
				_fileId = value;
				OnPropertyChanged(x => x.FileId);
			}
		}

		/// <summary>
		/// Уникальный ключ фотографии, для перехода с локального файла на файл хранилища, без дублирования файла
		/// </summary>
		[Display(Name = "Ключ файла на устройстве")]
		[StringLength(128)]
		[PropertyInvisible(true)]
		public string? ClientPhotoId
		{
			get => _clientPhotoId;
			set
			{
				if (string.Equals(_clientPhotoId, value)) return;
				_clientPhotoId = value;
				OnPropertyChanged(x => x.ClientPhotoId);
			}
		}
	}
}
