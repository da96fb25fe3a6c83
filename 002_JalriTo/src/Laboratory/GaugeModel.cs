/*
 * Holds one piece of laboratory equipment in the gauges table. A record has identification
 * strings, two flags, a category, free-text specifications, a sort key and two names computed by
 * the database. Tag and GaugeName are non-nullable strings initialised with null!, so they carry
 * no real value until a setter assigns one. Each setter skips an equal value and otherwise calls
 * OnPropertyChanged from BaseModel. The Policy attribute pairs Id with the string GaugeLanePolicy;
 * Id is not declared here and so comes from BaseModel's hierarchy.
 */
using JalriTo.Parameters;
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Оборудование ")]
    [Table("gauges")]
    [UseView]
    [MenuPath("RefMenu|Оборудование", 1, false, null, MenuFormType.List)]
    [Policy(nameof(Id),"GaugeLanePolicy")]
    public class GaugeModel : BaseModel
    {
        /// <summary>
        /// Ссылка на линии лаборатории (может быть несколько через запятую)
        /// </summary>
        [Display(Name = "Линии")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string? LaboratoryLanesName { get => _laboratoryLanesName; set { if (_laboratoryLanesName == value) return; _laboratoryLanesName = value; OnPropertyChanged(nameof(LaboratoryLanesName)); } }
        /// <summary>
        /// This is a single string, not a collection, so any number of lanes has to be expressed
        /// inside that one text.
        /// </summary>
        private string? _laboratoryLanesName;

        /// <summary>
        /// как называется на макете измерительного стенда
        /// </summary>
        [Display(Name = "Обозначение в макете")]
        [Required]
        [StringLength(300)]
        public string Tag { get => _tag; set { if (_tag == value) return; _tag = value; OnPropertyChanged(nameof(Tag)); } }
        /// <summary>
        /// Required rejects null and, by default, empty or whitespace-only strings. The null!
        /// starting value therefore fails validation until Tag is set, and StringLength limits it
        /// to 300 characters.
        /// </summary>
        private string _tag = null!;

        /// <summary>
        /// инвентарный номер
        /// </summary>
        [Display(Name = "Инвентарный номер")]
        [StringLength(300)]
        public string? InvNo { get => _invNo; set { if (_invNo == value) return; _invNo = value; OnPropertyChanged(nameof(InvNo)); } }
        private string? _invNo;

        /// <summary>
        /// заводской номер
        /// </summary>
        [Display(Name = "Заводской номер")]
        [StringLength(300)]
        public string? FactoryNo { get => _factoryNo; set { if (_factoryNo == value) return; _factoryNo = value; OnPropertyChanged(nameof(FactoryNo)); } }
        /// <summary>
        /// InvNo and FactoryNo are optional and are each capped at 300 characters.
        /// </summary>
        private string? _factoryNo;

        /// <summary>
        /// В наличии
        /// </summary>
        [Display(Name = "Действует")]
        [Required]
        public bool IsActive { get => _isActive; set { if (_isActive == value) return; _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
        /// <summary>
        /// A bool can never be null, so Required always passes here. IsActive and HasChecks both
        /// start as false.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Есть поверки
        /// </summary>
        [Display(Name = "Требуются поверки")]
        [Required]
        public bool HasChecks { get => _hasChecks; set { if (_hasChecks == value) return; _hasChecks = value; OnPropertyChanged(nameof(HasChecks)); } }
        private bool _hasChecks;

        /// <summary>
        /// категория
        /// </summary>
        [Display(Name = "Категория")]
        [Required]
        [EnumDataType(typeof(GaugeCategory))]
        public GaugeCategory GaugeCategory { get => _gaugeCategory; set { if (_gaugeCategory == value) return; _gaugeCategory = value; OnPropertyChanged(nameof(GaugeCategory)); } }
        /// <summary>
        /// EnumDataType fails for a number that is not a defined GaugeCategory member, for example
        /// a cast integer, even though Required passes for any enum value.
        /// </summary>
        private GaugeCategory _gaugeCategory;

        /// <summary>
        /// Диапазон измерений / Технические характеристики
        /// </summary>
        [Display(Name = "Диапазон измерений / Технические характеристики")]
        [UseMemo(Popup = true)]
        public string? MeasurementRange { get => _measurementRange; set { if (_measurementRange == value) return; _measurementRange = value; OnPropertyChanged(nameof(MeasurementRange)); } }
        /// <summary>
        /// MeasurementRange, AccuracyClass and Purpose carry no StringLength, so no annotation
        /// limits their length.
        /// </summary>
        private string? _measurementRange;

        /// <summary>
        /// класс точности, погрешность
        /// </summary>
        [Display(Name = "Класс точности, погрешность")]
        [UseMemo(Popup = true)]
        public string? AccuracyClass { get => _accuracyClass; set { if (_accuracyClass == value) return; _accuracyClass = value; OnPropertyChanged(nameof(AccuracyClass)); } }
        private string? _accuracyClass;

        /// <summary>
        /// Purpose is optional free text, like the two fields above it.
        /// </summary>
        [Display(Name = "Назначение")]
        [UseMemo(Popup = true)]
        public string? Purpose { get => _purpose; set { if (_purpose == value) return; _purpose = value; OnPropertyChanged(nameof(Purpose)); } }
        private string? _purpose;

        /// <summary>
        /// основное наименование
        /// </summary>
        [Display(Name = "Наименование")]
        [UseMemo(Popup = true)]
        [Required]
        public string GaugeName { get => _gaugeName; set { if (_gaugeName == value) return; _gaugeName = value; OnPropertyChanged(nameof(GaugeName)); } }
        /// <summary>
        /// GaugeName and the computed Name share the same display text. GaugeName is the writable,
        /// required one, while Name is read-only and computed.
        /// </summary>
        private string _gaugeName = null!;

        /// <summary>
        /// сортировка
        /// </summary>
        [Display(Name = "Сортировка")]
        [Required]
        public int Sort { get => _sort; set { if (_sort == value) return; _sort = value; OnPropertyChanged(nameof(Sort)); } }
        /// <summary>
        /// Sort is a plain int that defaults to 0. No range is enforced, so duplicates and negative
        /// values are accepted.
        /// </summary>
        private int _sort;

        /// <summary>
        /// это груз
        /// </summary>
        [Display(Name = "Это груз")]
        [Required]
        public bool IsLoad { get => _IsLoad; set { if (_IsLoad == value) return; _IsLoad = value; OnPropertyChanged(nameof(IsLoad)); } }
        private bool _IsLoad;

        /// <summary>
        /// модель + бренд (подставлять модель + бренд, при отсутствии, основное наименование)
        /// </summary>
        [Display(Name = "Наименование")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [ColumnInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string Name { get => _name; set { if (_name == value) return; _name = value; OnPropertyChanged(nameof(Name)); } }
        /// <summary>
        /// This computed Name is the property that the Source and RefSource attributes on
        /// GaugeApplicableModel, GaugeLaneModel and GaugesCheckModel point at for a gauge's display
        /// text.
        /// </summary>
        private string _name = null!;

    }
}
