/*
 * Holds one test-indicator row in gosts_indicators: a characteristic with its unit, requirement,
 * decision criterion and result template. It links by id to a required clause and an optional
 * conclusion, and shows each through a read-only, database-computed name paired by RefSource.
 * Sort, the composite and grouping-break flags and the slots header are plain stored values, while
 * Start, Expired and IsActive bound when the row applies. NormDocText, Name and DisplayName are
 * read-only computed values. Every setter raises OnPropertyChanged only on a real change.
 */
using JalriTo.Attributes;
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace JalriTo.Gosts
{
    [Display(Name = "Показатели испытаний")]
    [Table("gosts_indicators")]
    [UseView]
    [MenuPath("RefMenu|Показатели", 3)]
    public class TestIndicatorModel : BaseModel
    {
        /// <summary>
        /// Points at a GostClauseModel row by Id; the picker lists clauses by Code, and
        /// GostClauseName below shows that Code.
        /// </summary>
        private int _gostClauseId;
        /// <summary>
        /// As an int this starts at 0, so a fresh indicator holds 0 until a clause is picked.
        /// </summary>
        [Display(Name = "Подпункт #")]
        [Source(typeof(GostClauseModel), "Id", "Code")]
        [ColumnInvisible(true)]
        [Required]
        public int GostClauseId
        {
            get => _gostClauseId;
            set
            {
                if (_gostClauseId == value) return;
                _gostClauseId = value;
                OnPropertyChanged(nameof(GostClauseId));
            }
        }

        private string _gostClauseName = null!;
        [Display(Name = "Подпункт")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("GostClauseId", "Code")]
        public string GostClauseName
        {
            get => _gostClauseName;
            set
            {
                if (_gostClauseName == value) return;
                _gostClauseName = value;
                OnPropertyChanged(nameof(GostClauseName));
            }
        }

        /// <summary>
        /// Optional, so the indicator may have no conclusion and this stays null. Both the Source
        /// picker and ConclusionName's RefSource name the Text column of TestConclusionModel.
        /// </summary>
        private int? _conclusionId;
        [Display(Name = "Заключение #")]
        [Source(typeof(TestConclusionModel), "Id", "Text")]
        [ColumnInvisible(true)]
        public int? ConclusionId
        {
            get => _conclusionId;
            set
            {
                if (_conclusionId == value) return;
                _conclusionId = value;
                OnPropertyChanged(nameof(ConclusionId));
            }
        }

        private string _conclusionName = null!;
        [Display(Name = "Заключение")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("ConclusionId", "Text")]
        public string ConclusionName
        {
            get => _conclusionName;
            set
            {
                if (_conclusionName == value) return;
                _conclusionName = value;
                OnPropertyChanged(nameof(ConclusionName));
            }
        }

        /// <summary>
        /// Required sort code. As an int it defaults to 0, so indicators left at the default share
        /// one code and this field alone does not fix their order.
        /// </summary>
        private int _sort;
        [Display(Name = "Код сортировки")]
        [Required]
        public int Sort
        {
            get => _sort;
            set
            {
                if (_sort == value) return;
                _sort = value;
                OnPropertyChanged(nameof(Sort));
            }
        }

        /// <summary>
        /// With AllowEmptyStrings left false, Required rejects an empty or whitespace-only string
        /// here as well as null.
        /// </summary>
        private string _characteristic = null!;
        [Display(Name = "Определяемая характеристика")]
        [Required]
        [UseMemo]
        public string Characteristic
        {
            get => _characteristic;
            set
            {
                if (_characteristic == value) return;
                _characteristic = value;
                OnPropertyChanged(nameof(Characteristic));
            }
        }

        /// <summary>
        /// StringLength lets null pass, so Unit may be omitted, but text longer than 100 characters
        /// fails validation.
        /// </summary>
        private string? _unit;
        [Display(Name = "Единицы измерения")]
        [StringLength(100)]
        public string? Unit
        {
            get => _unit;
            set
            {
                if (_unit == value) return;
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }

        /// <summary>
        /// Optional memo text; null and "" are different values, so switching between them does
        /// raise a notification.
        /// </summary>
        private string? _requirement;
        [Display(Name = "Требование")]
        [UseMemo]
        public string? Requirement
        {
            get => _requirement;
            set
            {
                if (_requirement == value) return;
                _requirement = value;
                OnPropertyChanged(nameof(Requirement));
            }
        }

        private string? _decisionCriterion;
        [Display(Name = "Критерий принятия решения")]
        [UseMemo]
        public string? DecisionCriterion
        {
            get => _decisionCriterion;
            set
            {
                if (_decisionCriterion == value) return;
                _decisionCriterion = value;
                OnPropertyChanged(nameof(DecisionCriterion));
            }
        }

        private string? _resultTemplate;
        [Display(Name = "Результат (шаблон)")]
        [UseMemo]
        public string? ResultTemplate
        {
            get => _resultTemplate;
            set
            {
                if (_resultTemplate == value) return;
                _resultTemplate = value;
                OnPropertyChanged(nameof(ResultTemplate));
            }
        }

        /// <summary>
        /// Plain flags, as is ConclusionGroupBreak below; both start false on a new instance.
        /// </summary>
        private bool _isComposite;
        [Display(Name = "Составной результат")]
        [Required]
        public bool IsComposite
        {
            get => _isComposite;
            set
            {
                if (_isComposite == value) return;
                _isComposite = value;
                OnPropertyChanged(nameof(IsComposite));
            }
        }

        private bool _conclusionGroupBreak;
        [Display(Name = "Разрыв группировки заключения")]
        [Required]
        public bool ConclusionGroupBreak
        {
            get => _conclusionGroupBreak;
            set
            {
                if (_conclusionGroupBreak == value) return;
                _conclusionGroupBreak = value;
                OnPropertyChanged(nameof(ConclusionGroupBreak));
            }
        }

        /// <summary>
        /// Optional and capped at 1000 characters by StringLength, with null allowed.
        /// </summary>
        private string? _slotsHeader;
        [Display(Name = "Предзаголовок слотов")]
        [StringLength(1000)]
        public string? SlotsHeader
        {
            get => _slotsHeader;
            set
            {
                if (_slotsHeader == value) return;
                _slotsHeader = value;
                OnPropertyChanged(nameof(SlotsHeader));
            }
        }

        /// <summary>
        /// EnumDataType adds validation against the IndicatorDocuments definition on top of the
        /// property type, so a value cast in from an arbitrary integer can fail.
        /// </summary>
        private IndicatorDocuments _documents;
        [Display(Name = "Документ")]
        [Required]
        [EnumDataType(typeof(IndicatorDocuments))]
        public IndicatorDocuments Documents
        {
            get => _documents;
            set
            {
                if (_documents == value) return;
                _documents = value;
                OnPropertyChanged(nameof(Documents));
            }
        }

        /// <summary>
        /// nameof(DateTime.Now) is just the string "Now", so DefaultValueName receives a name, not
        /// a date.
        /// </summary>
        private DateTime _start;
        [Display(Name = "Дата начала действия")]
        [DefaultValueName(nameof(DateTime.Now))]
        [Required]
        public DateTime Start
        {
            get => _start;
            set
            {
                // DateTime == compares ticks only, so a value that differs only in Kind counts as
                // unchanged and the old Kind is kept.
                if (_start == value) return;
                _start = value;
                OnPropertyChanged(nameof(Start));
            }
        }

        /// <summary>
        /// Nullable end date; the setter takes any value, with no check against Start.
        /// </summary>
        private DateTime? _expired;
        [Display(Name = "Дата окончания действия")]
        public DateTime? Expired
        {
            get => _expired;
            set
            {
                if (_expired == value) return;
                _expired = value;
                OnPropertyChanged(nameof(Expired));
            }
        }

        /// <summary>
        /// Unlike the other flags this starts true, so a new indicator is active until cleared.
        /// </summary>
        private bool _isActive = true;
        [Display(Name = "Действует")]
        [Required]
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// NormDocText, Name and DisplayName are marked database-computed and read-only, with no
        /// RefSource, so their values come from storage rather than from anything set in this
        /// class.
        /// </summary>
        private string _normDocText = null!;
        [Display(Name = "Нормативный документ")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string NormDocText
        {
            get => _normDocText;
            set
            {
                if (_normDocText == value) return;
                _normDocText = value;
                OnPropertyChanged(nameof(NormDocText));
            }
        }

        /// <summary>
        /// Hidden as both a property and a column, yet TestIndicatorValueModel pairs its
        /// TestIndicatorName with this Name column.
        /// </summary>
        private string _name = null!;
        [Display(Name = "Наименование")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// TestIndicatorValueModel's Source picker lists indicators by this DisplayName column.
        /// </summary>
        private string _displayName = null!;
        [Display(Name = "Отображаемое имя")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (_displayName == value) return;
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }
}
