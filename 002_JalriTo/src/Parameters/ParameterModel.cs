/*
 * Defines a parameter record stored in the parameters table. Each property pairs a private backing
 * field with a setter that returns early when the new value equals the stored one; otherwise it
 * assigns the value and calls RaisePropertyChanged with the property's name. Display attributes
 * give each property a label, a group path and an order. Required, StringLength and EnumDataType
 * state the validation rules. DisplayName, ComboValues and VersionSeq are marked database-computed
 * and read-only, so their values come from the store. No property reads or writes another, so
 * properties can be assigned in any order.
 */
using JalriTo.Attributes;
using JalriTo.Interfaces;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    /// <summary>
    /// Параметры
    /// </summary>
    [Display(Name = "Параметры ")]
    [MenuPath("RefMenu|Параметры", 999)]
    [Table("parameters")]
    [UseView]
    public class ParameterModel : BaseModel, IRoslynExpression
    {
        /// <summary>
        /// Использование
        /// </summary>
        [Display(Name = "Использование", GroupName = "{Tabs}/Основные/Что это", Order = 14)]
        [Required]
        [EnumDataType(typeof(UsageType))]
        public UsageType Usage { get => usage; set { if (usage == value) return; usage = value; this.RaisePropertyChanged(nameof(Usage)); } }
        /// <summary>
        /// Backs Usage, and the setter compares enum values with ==, so assigning the same member
        /// raises no notification. Required can never fail on an enum because it is never null,
        /// while EnumDataType rejects values that are not defined members.
        /// </summary>
        private UsageType usage;

        /// <summary>
        /// Наименование
        /// </summary>
        [Display(Name = "Наименование", GroupName = "{Tabs}/Основные/Что это", Order = 10)]
        [StringLength(300)]
        [Required]
        public string Name { get => name; set { if (string.Equals(name, value)) return; name = value; this.RaisePropertyChanged(nameof(Name)); } }
        /// <summary>
        /// Backs Name. string.Equals is ordinal and null-aware, so going from null to "" counts as
        /// a change, and so does "Abc" to "abc". Required rejects null, empty and whitespace-only
        /// text, and StringLength caps it at 300 characters.
        /// </summary>
        private string name;

        /// <summary>
        /// Начало действия параметра
        /// </summary>
        [Display(Name = "Дата начала действия", GroupName = "{Tabs}/Основные/Срок действия", Order = 20)]
        [DefaultValueName("Now")]
        [Required]
        public DateTime Start { get => start; set { if (DateTime.Equals(start, value)) return; start = value; this.RaisePropertyChanged(nameof(Start)); } }
        /// <summary>
        /// Backs Start. DateTime.Equals compares ticks only, so a value that differs just in Kind
        /// counts as unchanged and is not stored. The field starts at DateTime.MinValue, and
        /// DefaultValueName only names a default for code that reads the attribute.
        /// </summary>
        private DateTime start;

        /// <summary>
        /// Окончания начала действия параметра
        /// </summary>
        [Display(Name = "Дата окончания действия", GroupName = "{Tabs}/Основные/Срок действия", Order = 22)]
        public DateTime? Expired { get => expired; set { if (expired == value) return; expired = value; this.RaisePropertyChanged(nameof(Expired)); } }
        /// <summary>
        /// Backs Expired. Lifted == treats two nulls as equal and null versus any date as
        /// different, so clearing a set date raises a notification. Nothing in this class ties
        /// Expired to Start or to IsActive.
        /// </summary>
        private DateTime? expired;

        /// <summary>
        /// Признак действия
        /// </summary>
        [Display(Name = "Действует", GroupName = "{Tabs}/Основные/Срок действия", Order = 24)]
        public bool IsActive { get => isActive; set { if (isActive == value) return; isActive = value; this.RaisePropertyChanged(nameof(IsActive)); } }
        /// <summary>
        /// Backs IsActive, which is false until set and is stored independently of the Start and
        /// Expired dates.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Тег
        /// </summary>
        [Display(Name = "Обозначение в макете", GroupName = "{Tabs}/Основные/Что это", Order = 12)]
        [StringLength(300)]
        [Required]
        public string Tag { get => tag; set { if (string.Equals(tag, value)) return; tag = value; this.RaisePropertyChanged(nameof(Tag)); } }
        /// <summary>
        /// Backs Tag, with the same ordinal comparison and the same Required and 300-character
        /// rules as Name.
        /// </summary>
        private string tag;

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        [Display(Name = "Отображаемое имя")]
        [ColumnInvisible(true)]
        [PropertyInvisible(true)]
        [ReadOnly(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string DisplayName { get => displayName; set { if (string.Equals(displayName, value)) return; displayName = value; this.RaisePropertyChanged(nameof(DisplayName)); } }
        /// <summary>
        /// Backs DisplayName. It is database-computed and read-only, so it is expected to be filled
        /// from the store, though the setter still notifies when a loaded value differs.
        /// </summary>
        private string displayName;

        /// <summary>
        /// Источник значения
        /// </summary>
        [Display(Name = "Тип параметра", GroupName = "{Tabs}/Значение/Откуда брать", Order = 30)]
        [EnumDataType(typeof(SourceType))]
        [Required]
        public SourceType Source { get => source; set { if (source == value) return; source = value; this.RaisePropertyChanged(nameof(Source)); } }
        /// <summary>
        /// Backs Source. A new instance holds the enum's zero value, which always passes Required
        /// and passes EnumDataType only if zero is a defined member.
        /// </summary>
        private SourceType source;

        /// <summary>
        /// Тип параметра
        /// </summary>
        [Display(Name = "Вид параметра", GroupName = "{Tabs}/Оформление/Вид значения", Order = 50)]
        [EnumDataType(typeof(ParameterType))]
        [Required]
        public ParameterType Type { get => type; set { if (type == value) return; type = value; this.RaisePropertyChanged(nameof(Type)); } }
        /// <summary>
        /// Backs Type, with the same enum validation as Source.
        /// </summary>
        private ParameterType type;

        /// <summary>
        /// Количество знаков после запятой (для чисел)
        /// </summary>
        [Display(Name = "Количество знаков после запятой (для чисел)", GroupName = "{Tabs}/Оформление/Вид значения", Order = 52)]
        [Required]
        public int Fraction { get => fraction; set { if (fraction == value) return; fraction = value; this.RaisePropertyChanged(nameof(Fraction)); } }
        /// <summary>
        /// Backs Fraction. An int is never null, so Required accepts 0 or a negative count, and no
        /// range is checked here.
        /// </summary>
        private int fraction;

        /// <summary>
        /// Формат вывода
        /// </summary>
        [Display(Name = "Формат вывода", GroupName = "{Tabs}/Оформление/Вид значения", Order = 54)]
        [Required]
        [EnumDataType(typeof(OutputFormat))]
        public OutputFormat OutputFormat { get => outputFormat; set { if (outputFormat == value) return; outputFormat = value; this.RaisePropertyChanged(nameof(OutputFormat)); } }
        /// <summary>
        /// Backs OutputFormat, a property that shares its name with its enum type, under the same
        /// enum rules as Source.
        /// </summary>
        private OutputFormat outputFormat;

        /// <summary>
        /// Разделитель (для ввода нескольких значений)
        /// </summary>
        [Display(Name = "Разделитель (для ввода нескольких значений)", GroupName = "{Tabs}/Оформление/Вид значения", Order = 56)]
        [Required]
        [EnumDataType(typeof(DelimeterType))]
        public DelimeterType DelimeterType { get => delimeterType; set { if (delimeterType == value) return; delimeterType = value; this.RaisePropertyChanged(nameof(DelimeterType)); } }
        /// <summary>
        /// Backs DelimeterType, where the property and its enum type share the name as written.
        /// </summary>
        private DelimeterType delimeterType;

        /// <summary>
        /// Многострочное значение: каждая строка значения — отдельная строка в документе, независимо от формата.
        /// </summary>
        [Display(Name = "Многострочное значение (каждая строка — отдельная строка в документе)", GroupName = "{Tabs}/Оформление/Вид значения", Order = 57)]
        public bool Multiline { get => multiline; set { if (multiline == value) return; multiline = value; this.RaisePropertyChanged(nameof(Multiline)); } }
        /// <summary>
        /// Backs Multiline, which is false until set.
        /// </summary>
        private bool multiline;

        /// <summary>
        /// Норма диапазона, от
        /// </summary>
        [Display(Name = "Диапазон (норма), от", GroupName = "{Tabs}/Оформление/Числовые ограничения", Order = 60)]
        public decimal? RangeFrom { get => rangeFrom; set { if (rangeFrom == value) return; rangeFrom = value; this.RaisePropertyChanged(nameof(RangeFrom)); } }
        /// <summary>
        /// Backs RangeFrom. Decimal equality ignores scale, so setting 1.00 over a stored 1.0
        /// returns early and the stored 1.0 keeps its scale.
        /// </summary>
        private decimal? rangeFrom;

        /// <summary>
        /// Норма диапазона, до
        /// </summary>
        [Display(Name = "Диапазон (норма), до", GroupName = "{Tabs}/Оформление/Числовые ограничения", Order = 62)]
        public decimal? RangeTo { get => rangeTo; set { if (rangeTo == value) return; rangeTo = value; this.RaisePropertyChanged(nameof(RangeTo)); } }
        /// <summary>
        /// Backs RangeTo. Either bound may be null, and nothing here keeps RangeFrom at or below
        /// RangeTo.
        /// </summary>
        private decimal? rangeTo;

        /// <summary>
        /// Дельта дребезга
        /// </summary>
        [Display(Name = "Дребезг: дельта (±)", GroupName = "{Tabs}/Оформление/Числовые ограничения", Order = 64)]
        public decimal? Delta { get => delta; set { if (delta == value) return; delta = value; this.RaisePropertyChanged(nameof(Delta)); } }
        /// <summary>
        /// Backs Delta, which is nullable like the range bounds and uses the same scale-insensitive
        /// comparison.
        /// </summary>
        private decimal? delta;

        /// <summary>
        /// Шаг дребезга
        /// </summary>
        [Display(Name = "Дребезг: шаг", GroupName = "{Tabs}/Оформление/Числовые ограничения", Order = 66)]
        public decimal? Step { get => step; set { if (step == value) return; step = value; this.RaisePropertyChanged(nameof(Step)); } }
        /// <summary>
        /// Backs Step. Null means unset and differs from 0 in the setter's check, because null ==
        /// 0m is false.
        /// </summary>
        private decimal? step;

        /// <summary>
        /// Источник (вид) поля
        /// </summary>
        [Display(Name = "Раздел", GroupName = "{Tabs}/Значение/Откуда брать", Order = 38)]
        [Required]
        [EnumDataType(typeof(ParameterView))]
        public ParameterView ParameterView { get => parameterView; set { if (parameterView == value) return; parameterView = value; this.RaisePropertyChanged(nameof(ParameterView)); } }
        /// <summary>
        /// Backs ParameterView, with the same enum validation as Usage.
        /// </summary>
        private ParameterView parameterView;

        /// <summary>
        /// Признак отсутствия истории (своё значение у каждого ТС)
        /// </summary>
        [Display(Name = "Своё у каждого ТС (не из истории кузова)", GroupName = "{Tabs}/Значение/Откуда брать", Order = 39)]
        public bool NoHistory { get => noHistory; set { if (noHistory == value) return; noHistory = value; this.RaisePropertyChanged(nameof(NoHistory)); } }
        /// <summary>
        /// Backs NoHistory, which is false until set.
        /// </summary>
        private bool noHistory;

        /// <summary>
        /// Опция исторички для параметров, хранимых в истории по полю чек-листа (например, "claim/license/reg_number")
        /// </summary>
        [Display(Name = "Опция исторички (хранить по полю чек-листа)", GroupName = "{Tabs}/Значение/Откуда брать", Order = 39)]
        [StringLength(256)]
        public string HistoryOptionPath { get => historyOptionPath; set { if (string.Equals(historyOptionPath, value)) return; historyOptionPath = value; this.RaisePropertyChanged(nameof(HistoryOptionPath)); } }
        /// <summary>
        /// Backs HistoryOptionPath. It is optional, so null passes, and StringLength rejects text
        /// over 256 characters. Its Order of 39 equals NoHistory's, so the two tie in ordering.
        /// </summary>
        private string historyOptionPath;

        /// <summary>
        /// Источник данных для предопределенных
        /// </summary>
        [Display(Name = "Путь к данным (для предопределенных)", GroupName = "{Tabs}/Значение/Откуда брать", Order = 32)]
        public string Path { get => path; set { if (string.Equals(path, value)) return; path = value; this.RaisePropertyChanged(nameof(Path)); } }
        /// <summary>
        /// Backs Path, which has no length limit and no Required rule.
        /// </summary>
        private string path;

        /// <summary>
        /// Заполнение одним параметром для получения факта для второго
        /// </summary>
        [Display(Name = "Выводить значение, когда отмечено", GroupName = "{Tabs}/Условие вывода", Order = 40)]
        public string ShowValueWhenSet { get => shotValueWhenSet; set { if (string.Equals(shotValueWhenSet, value)) return; shotValueWhenSet = value; this.RaisePropertyChanged(nameof(ShowValueWhenSet)); } }
        /// <summary>
        /// Backs ShowValueWhenSet under its own field name, and that property's getter and setter
        /// are its only users here.
        /// </summary>
        private string shotValueWhenSet;

        /// <summary>
        /// Заполнение другим параметром значения вместо данного
        /// </summary>
        [Display(Name = "Выводить замену, когда отмечено", GroupName = "{Tabs}/Условие вывода", Order = 42)]
        public string ShowFallbackWhenSet { get => fallbackWhenSet; set { if (string.Equals(fallbackWhenSet, value)) return; fallbackWhenSet = value; this.RaisePropertyChanged(nameof(ShowFallbackWhenSet)); } }
        /// <summary>
        /// Backs ShowFallbackWhenSet, which is optional text with no length limit.
        /// </summary>
        private string fallbackWhenSet;

        /// <summary>
        /// Текст заменяемый
        /// </summary>
        [Display(Name = "Замена", GroupName = "{Tabs}/Условие вывода", Order = 44)]
        [StringLength(200)]
        public string FallbackText { get => fallbackText; set { if (string.Equals(fallbackText, value)) return; fallbackText = value; this.RaisePropertyChanged(nameof(FallbackText)); } }
        /// <summary>
        /// Backs FallbackText, which is limited to 200 characters and may be null.
        /// </summary>
        private string fallbackText;

        /// <summary>
        /// Источник данных для второй строки
        /// </summary>
        [Display(Name = "Вторая строка: путь к данным", GroupName = "{Tabs}/Значение/Откуда брать", Order = 34)]
        public string SecondPath { get => secondPath; set { if (string.Equals(secondPath, value)) return; secondPath = value; this.RaisePropertyChanged(nameof(SecondPath)); } }
        /// <summary>
        /// Backs SecondPath, which is unbounded optional text like Path.
        /// </summary>
        private string secondPath;

        /// <summary>
        /// Код сортировки
        /// </summary>
        [Display(Name = "Код сортировки", GroupName = "{Tabs}/Основные/Что это", Order = 16)]
        [Required]
        public int Sort { get => sort; set { if (sort == value) return; sort = value; this.RaisePropertyChanged(nameof(Sort)); } }
        /// <summary>
        /// Starts at 999, so a new record gets that sort code unless changed. The initializer
        /// writes the field directly, so construction raises no notification.
        /// </summary>
        private int sort = 999;

        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        [Display(Name = "Значение по умолчанию", GroupName = "{Tabs}/Значение/Откуда брать", Order = 35)]
        public string DefaultValue { get => defaultValue; set { if (string.Equals(defaultValue, value)) return; defaultValue = value; this.RaisePropertyChanged(nameof(DefaultValue)); } }
        /// <summary>
        /// Backs DefaultValue, which is kept as text whatever Type says; this class neither parses
        /// nor checks it.
        /// </summary>
        private string defaultValue;

        /// <summary>
        /// Выражение для вычисления значения
        /// </summary>
        [Display(Name = "Выражение (для вычисляемого)", GroupName = "{Tabs}/Значение/Откуда брать", Order = 36)]
        public string Expression { get => expression; set { if (string.Equals(expression, value)) return; expression = value; this.RaisePropertyChanged(nameof(Expression)); } }
        /// <summary>
        /// Backs Expression, which is stored as plain text; nothing here compiles or validates it.
        /// </summary>
        private string expression;

        /// <summary>
        /// Набор значений для подстановки
        /// </summary>
        [Display(Name = "Набор значений")]
        [ColumnInvisible(true)]
        [PropertyInvisible(true)]
        [ReadOnly(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string ComboValues { get => comboValues; set { if (string.Equals(comboValues, value)) return; comboValues = value; this.RaisePropertyChanged(nameof(ComboValues)); } }
        /// <summary>
        /// Backs ComboValues, which is computed and read-only like DisplayName.
        /// </summary>
        private string comboValues;

        /// <summary>
        /// Версия
        /// </summary>
        [Display(Name = "Версия")]
        [ColumnInvisible(true)]
        [PropertyInvisible(true)]
        [ReadOnly(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public int VersionSeq { get => ver; set { if (ver == value) return; ver = value; this.RaisePropertyChanged(nameof(VersionSeq)); } }
        /// <summary>
        /// Backs VersionSeq under the name ver. It is computed by the store and is 0 on a new
        /// instance.
        /// </summary>
        private int ver;

    }
}
