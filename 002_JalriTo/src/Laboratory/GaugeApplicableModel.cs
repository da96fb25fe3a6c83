/*
 * Describes one record in the gauges_applicable table. The record holds a gauge key, a free-text
 * engine types value and a period from DateBegin to an optional DateEnd. Every property uses the
 * same setter: it compares the value with the backing field, returns early when they are equal,
 * and otherwise stores the value and calls OnPropertyChanged from BaseModel with the property
 * name. The name properties are marked DatabaseGeneratedOption.Computed, so their values come from
 * the database rather than from writes made through this class.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    /// <summary>
    /// The MenuPath number is 4 here, while the other gauge models under the same path string use
    /// 1, 2 and 3.
    /// </summary>
    [Display(Name = "Применимость оборудования")]
    [Table("gauges_applicable")]
    [UseView]
    [MenuPath("RefMenu|Оборудование", 4, false, null, MenuFormType.List)]
    public class GaugeApplicableModel : BaseModel
    {
        /// <summary>
        /// Название линии
        /// </summary>
        [Display(Name = "Линии")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string? LaboratoryLaneName { get => _laboratoryLaneName; set { if (_laboratoryLaneName == value) return; _laboratoryLaneName = value; OnPropertyChanged(nameof(LaboratoryLaneName)); } }
        /// <summary>
        /// Unlike GaugeName, this name has no RefSource and no matching key property in this class,
        /// so nothing here ties it to a lane id.
        /// </summary>
        private string? _laboratoryLaneName;

        /// <summary>
        /// Ссылка на оборудование
        /// </summary>
        [Display(Name = "Оборудование #")]
        [Required]
        [Source(typeof(GaugeModel), "Id", "Name")]
        [ColumnInvisible]
        public int GaugeId { get => _gaugeId; set { if (_gaugeId == value) return; _gaugeId = value; OnPropertyChanged(nameof(GaugeId)); } }
        /// <summary>
        /// Because GaugeId is a non-nullable int, a new instance starts at 0. Required never fails
        /// on a value type, so a 0 still passes validation.
        /// </summary>
        private int _gaugeId;

        /// <summary>
        /// Название оборудования
        /// </summary>
        [Display(Name = "Оборудование")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("GaugeId", "Name")]
        public string? GaugeName { get => _gaugeName; set { if (_gaugeName == value) return; _gaugeName = value; OnPropertyChanged(nameof(GaugeName)); } }
        private string? _gaugeName;

        /// <summary>
        /// Ссылка на типы двигателей
        /// </summary>
        [Display(Name = "Типы двигателя #")]
        [ColumnInvisible]
        [StringLength(100)]
        public string? EngineTypes { get => _engineTypes; set { if (_engineTypes == value) return; _engineTypes = value; OnPropertyChanged(nameof(EngineTypes)); } }
        /// <summary>
        /// The summary calls this a reference, but it is a string, not a key. StringLength caps it
        /// at 100 characters, and null is allowed.
        /// </summary>
        private string? _engineTypes;

        /// <summary>
        /// Название типов двигателей
        /// </summary>
        [Display(Name = "Типы двигателя")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string? EngineTypesName { get => _engineTypesName; set { if (_engineTypesName == value) return; _engineTypesName = value; OnPropertyChanged(nameof(EngineTypesName)); } }
        private string? _engineTypesName;

        /// <summary>
        /// Дата начала действия
        /// </summary>
        [Display(Name = "Дата начала действия")]
        [Required]
        [DefaultValueName(nameof(DateTime.Now))]
        public DateTime DateBegin { get => _dateBegin; set { if (_dateBegin == value) return; _dateBegin = value; OnPropertyChanged(nameof(DateBegin)); } }
        /// <summary>
        /// DateBegin is a non-nullable DateTime, so it always holds some value, DateTime.MinValue
        /// until it is assigned. nameof(DateTime.Now) hands DefaultValueName the text "Now", not
        /// the current time.
        /// </summary>
        private DateTime _dateBegin;

        /// <summary>
        /// Дата окончания действия
        /// </summary>
        [Display(Name = "Дата окончания действия")]
        public DateTime? DateEnd { get => _dateEnd; set { if (_dateEnd == value) return; _dateEnd = value; OnPropertyChanged(nameof(DateEnd)); } }
        /// <summary>
        /// DateEnd is nullable, so the end can stay unset. Assigning null when it is already null
        /// matches the equality check and raises no notification.
        /// </summary>
        private DateTime? _dateEnd;

    }
}
