namespace JalriTo
{
	/// <summary>
	/// Файл
	/// </summary>
	[Schema.Table("files")]
	[Display(Name = "Файлы")]
	public class FileModel : BaseModel
	{
		/// <summary>
		/// Type defaults to the first FileType value, so Required does not reject an unset enum
		/// here.
		/// </summary>
		private FileType _type;
		private string? _filename;
		private string? _mimeType;
		private byte[]? _data;

		/// <summary>
		/// Тип файла
		/// </summary>
		[Display(Name = "Вид")]
		[EnumDataType(typeof(FileType))]
		[Required]
		public FileType Type
		{
			get => _type;
			set
			{
				if (_type == value) return;
				_type = value;
				OnPropertyChanged(x => x.Type);
			}
		}

		/// <summary>
		/// Имя файла
		/// </summary>
		[Display(Name = "Имя файла")]
		[StringLength(500)]
		[Required]
		public string? Filename
		{
			get => _filename;
			set
			{
				if (string.Equals(_filename, value)) return;
				_filename = value;
				OnPropertyChanged(x => x.Filename);
			}
		}

		/// <summary>
		/// The file's name as lookups show it (their display member is Name).
		/// </summary>
		[NotMapped]
		[Browsable(false)]
		public string? Name => Filename;

		/// <summary>
		/// Тип содержимого файла
		/// </summary>
		[Display(Name = "Тип файла")]
		[Browsable(false)]
		[StringLength(300)]
		[Required]
		public string? MimeType
		{
			get => _mimeType;
			set
			{
				if (string.Equals(_mimeType, value)) return;
				_mimeType = value;
				OnPropertyChanged(x => x.MimeType);
			}
		}

		/// <summary>
		/// Тело файла
		/// </summary>
		[Display(Name = "Данные")]
		[Browsable(false)]
		[Editable(false)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		public byte[]? Data
		{
			get => _data;
			set
			{
				// Equals on byte arrays compares references: assigning a new array with the same
				// bytes still raises a change notice, while changing bytes inside the current
				// array raises none.
				if (Equals(_data, value)) return;
				_data = value;
				OnPropertyChanged(x => x.Data);
			}
		}
	}
}
