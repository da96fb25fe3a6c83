/*
 * Maps a vehicle inspection to the inspections table, tied to a laboratory by id, with class
 * attributes adding a menu entry, a view, and a policy keyed on LaboratoryId. Vin is the one
 * required text the user supplies. LaboratoryName and Name are read-only and marked
 * database-computed, so the app does not write them on save. Every setter skips equal values and
 * then raises change notification.
 */
namespace JalriTo
{
    /// <summary>
    /// Досмотр
    /// </summary>
    [Schema.Table("inspections")]
    [Display(Name = "Досмотры")]
	[Attributes.MenuPath("RefMenu")]
	[Attributes.UseView]
	[Attributes.Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
    public class InspectionModel : BaseModel
    {
        private int _laboratoryId;
        private string? _laboratoryName;
        private string? _vin;
        private string? _externalKey;
		private string? _name;

        /// <summary>
        /// Ид лаборатории
        /// </summary>
        [Display(Name = "Лаборатория #")]
        [Required]
        [Source(typeof(Laboratory.LaboratoryModel), nameof(Laboratory.LaboratoryModel.Id), nameof(Laboratory.LaboratoryModel.Name))]
        [ColumnInvisible(true)]
        [DefaultValueName(nameof(LaboratoryId))]
        public int LaboratoryId
        {
            get => _laboratoryId;
            set
            {
                if (_laboratoryId == value) return;
                _laboratoryId = value;
                OnPropertyChanged(x => x.LaboratoryId);
            }
        }

        /// <summary>
        /// Представление лаборатории
        /// </summary>
        [Display(Name = "Лаборатория")]
		[ReadOnly(true)]
        [PropertyInvisible(true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		[RefSource(nameof(LaboratoryId), nameof(Laboratory.LaboratoryModel.Name))]
		public string? LaboratoryName
        {
            // RefSource ties this to the Name of the laboratory chosen by LaboratoryId, but
            // nothing in LaboratoryId's setter touches this field.
            get => _laboratoryName;
            set
            {
                if (string.Equals(_laboratoryName, value)) return;
                _laboratoryName = value;
                OnPropertyChanged(x => x.LaboratoryName);
            }
        }

        /// <summary>
        /// VIN
        /// </summary>
        [Display(Name = "Номер кузова VIN")]
        [StringLength(50)]
        [Required]
        public string? Vin
        {
            // Vin is required and capped at 50 characters; the setter compares case-sensitively,
            // so changing only letter case counts as a change.
            get => _vin;
            set
            {
                if (string.Equals(_vin, value)) return;
                _vin = value;
                OnPropertyChanged(x => x.Vin);
            }
        }

        /// <summary>
        /// Уникальный ключ из внешней системы
        /// </summary>
        [Display(Name = "Ключ внешней системы")]
        [StringLength(100)]
        [PropertyInvisible(true)]
        public string? ExternalKey
        {
            // ExternalKey is optional, hidden from the property view and capped at 100 characters.
            get => _externalKey;
            set
            {
                if (string.Equals(_externalKey, value)) return;
                _externalKey = value;
                OnPropertyChanged(x => x.ExternalKey);
            }
        }

		/// <summary>
		/// Представление досмотра
		/// </summary>
		[Display(Name = "Досмотр")]
		[ReadOnly(true)]
		[PropertyInvisible(true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
		[ColumnInvisible(true)]
		public string? Name
		{
			// Name is hidden both as a property and as a column and is computed by the database,
			// so callers need not set it.
			get => _name;
			set
			{
				if (string.Equals(_name, value)) return;
				_name = value;
				OnPropertyChanged(x => x.Name);
			}
		}
    }
}
