/*
 * Records one verification of a gauge in the gauges_checks table. A record holds the gauge key,
 * the verification document text, a Start and Expired date pair, and two enum settings that
 * control how the document and the date are printed. The gauge name and the lane name are computed
 * by the database. Setters store a value and raise OnPropertyChanged only when it differs from the
 * current one.
 */
using JalriTo.Parameters;
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Поверки оборудования")]
    [Table("gauges_checks")]
    [UseView]
    [MenuPath("RefMenu|Оборудование", 2, false, null, MenuFormType.List)]
    public class GaugesCheckModel : BaseModel
    {
        /// <summary>
        /// Ссылка на оборудование
        /// </summary>
        [Display(Name = "Оборудование #")]
        [Required]
        [Source(typeof(GaugeModel), "Id", "Name")]
        [ColumnInvisible]
        public int GaugeId { get => _gaugeId; set { if (_gaugeId == value) return; _gaugeId = value; OnPropertyChanged(nameof(GaugeId)); } }
        /// <summary>
        /// The GaugeId and GaugeName pair is declared the same way as in GaugeApplicableModel and
        /// GaugeLaneModel, through Source and RefSource against GaugeModel's Id and Name.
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
        /// документ поверки
        /// </summary>
        [Display(Name = "Документ поверки")]
        [Required]
        public string Document { get => _document; set { if (_document == value) return; _document = value; OnPropertyChanged(nameof(Document)); } }
        /// <summary>
        /// Document is required, so it cannot be null, empty or whitespace. No StringLength is set,
        /// so its length is unbounded by annotations.
        /// </summary>
        private string _document = null!;

        /// <summary>
        /// когда
        /// </summary>
        [Display(Name = "Дата от")]
        [Required]
        [DefaultValueName(nameof(DateTime.Now))]
        public DateTime Start { get => _start; set { if (_start == value) return; _start = value; OnPropertyChanged(nameof(Start)); } }
        /// <summary>
        /// nameof(DateTime.Now) passes the text "Now" to DefaultValueName rather than a time value.
        /// Start itself defaults to DateTime.MinValue.
        /// </summary>
        private DateTime _start;

        /// <summary>
        /// срок действия
        /// </summary>
        [Display(Name = "Дата до")]
        [Required]
        public DateTime Expired { get => _expired; set { if (_expired == value) return; _expired = value; OnPropertyChanged(nameof(Expired)); } }
        /// <summary>
        /// Expired is a non-nullable DateTime, so Required always passes, and an unassigned value
        /// is DateTime.MinValue.
        /// </summary>
        private DateTime _expired;

        /// <summary>
        /// разделитель между выводом данных о документе поверки и датой поверки при печати
        /// </summary>
        [Display(Name = "Разделитель док.поверки - даты поверки")]
        [Required]
        [EnumDataType(typeof(DelimeterType))]
        public DelimeterType Delimeter { get => _delimeter; set { if (_delimeter == value) return; _delimeter = value; OnPropertyChanged(nameof(Delimeter)); } }
        /// <summary>
        /// An unassigned instance holds the enum's zero value, which passes EnumDataType only if
        /// DelimeterType defines a member equal to 0. The same applies to Format.
        /// </summary>
        private DelimeterType _delimeter;

        /// <summary>
        /// форматирование вывода даты поверки при печати
        /// </summary>
        [Display(Name = "Форматирование вывода даты поверки")]
        [Required]
        [EnumDataType(typeof(GaugesCheckDateFormat))]
        public GaugesCheckDateFormat Format { get => _format; set { if (_format == value) return; _format = value; OnPropertyChanged(nameof(Format)); } }
        private GaugesCheckDateFormat _format;

        /// <summary>
        /// Название линии
        /// </summary>
        [Display(Name = "Линия")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string LaboratoryLaneName { get => _laboratoryLaneName; set { if (_laboratoryLaneName == value) return; _laboratoryLaneName = value; OnPropertyChanged(nameof(LaboratoryLaneName)); } }
        /// <summary>
        /// This property is non-nullable and initialised with null!, yet it is computed, so the
        /// database supplies its value. There is no lane key or RefSource in this class.
        /// </summary>
        private string _laboratoryLaneName = null!;

    }
}
