/*
 * Holds one claim record that the Table attribute maps to doc_claims. It covers status,
 * laboratory, number and date, the applicant's identity and contacts, the incoming mail, vehicle
 * data, device data and blank references. Every property uses the same pattern: a private backing
 * field, a getter that returns it, and a setter that returns early when the new value equals the
 * current one, otherwise stores it and then calls OnPropertyChanged from BaseDocModel with the
 * property's name. Many references come in pairs: an integer id with a Source attribute naming a
 * model type plus its key and display columns, and a read-only, database-computed string with the
 * matching display text. Nothing in the class keeps the two halves of a pair in step, and no
 * property reads or writes another.
 */
using JalriTo.Attributes;
using JalriTo.Blanks;
using JalriTo.Interfaces;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Sign;
using JalriTo.Vehicle;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Documents
{
    /// <summary>
    /// Модель заявки
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Документы заявителей")]
    [System.ComponentModel.DataAnnotations.Schema.Table("doc_claims")]
    [MenuPath("DocMenu", 999, false, null, MenuFormType.List, null, null)]
    [UseView]
    [Policy("LaboratoryId", "LaboratoryPolicy")]
    public class DocClaimModel : BaseDocModel, ICreatedIndexModel, ICommentsModel
    {
        /// <summary>
        /// Backing field for the status reference; null means no status is selected, and the
        /// StatusId setter compares against this value before raising any change notification.
        /// </summary>
        private int? _statusId;
        /// <summary>
        /// Статус
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Статус #")]
        [Source(typeof(StatusModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? StatusId
        {
            get => _statusId;
            set
            {
                // Lifted nullable comparison: null equals null, so assigning null twice raises
                // nothing, while going from 3 to null or from null to 3 counts as a change and
                // falls through to the assignment.
                if (_statusId == value) return;
                _statusId = value;
                // The field is written before notifying, so any handler that reads StatusId back
                // inside the notification sees the new value rather than the old one.
                OnPropertyChanged(nameof(StatusId));
            }
        }

        /// <summary>
        /// Display text paired with StatusId through RefSource; it is ReadOnly and
        /// database-computed, and the StatusId setter never touches it, so changing StatusId in
        /// memory leaves this text unchanged.
        /// </summary>
        private string? _statusName;
        /// <summary>
        /// Статус
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Статус")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [RefSource("StatusId", "Name")]
        [PropertyInvisible(true)]
        public string? StatusName
        {
            get => _statusName;
            set
            {
                // String == compares contents ordinally, so assigning an equal but distinct string
                // instance does nothing, while null and the empty string are different values and
                // do trigger a notification.
                if (_statusName == value) return;
                _statusName = value;
                OnPropertyChanged(nameof(StatusName));
            }
        }

        /// <summary>
        /// Non-nullable flag that is false on a new instance; it is read-only, database-computed
        /// and carries PropertyInvisible.
        /// </summary>
        private bool _workReady;
        /// <summary>
        /// Готова к работе
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Готова к работе")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public bool WorkReady
        {
            get => _workReady;
            set
            {
                // With a bool only a real flip, true to false or false to true, gets past this
                // guard.
                if (_workReady == value) return;
                _workReady = value;
                OnPropertyChanged(nameof(WorkReady));
            }
        }

        /// <summary>
        /// Timestamp shown with the pattern dd.MM.yyyy HH:mm: day, month and four-digit year
        /// separated by dots, then hours on a 24-hour clock and minutes. Seconds are dropped from
        /// the display only, and the stored value keeps them.
        /// </summary>
        private System.DateTime? _workQueued;
        /// <summary>
        /// В очереди с
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "В очереди с")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [System.ComponentModel.DataAnnotations.DisplayFormat(DataFormatString = "dd.MM.yyyy HH:mm")]
        [PropertyInvisible(true)]
        public System.DateTime? WorkQueued
        {
            get => _workQueued;
            set
            {
                // Nullable DateTime equality compares ticks only, so two values for the same
                // instant that differ only in DateTimeKind count as equal and raise no
                // notification.
                if (_workQueued == value) return;
                _workQueued = value;
                OnPropertyChanged(nameof(WorkQueued));
            }
        }

        /// <summary>
        /// Nullable SignJobStatus; null stays distinct from every enum value, so a row without a
        /// sign status is not confused with the enum's default value.
        /// </summary>
        private SignJobStatus? _signStatus;
        /// <summary>
        /// Подпись
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Подпись")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public SignJobStatus? SignStatus
        {
            get => _signStatus;
            set
            {
                // Enum values compare by their underlying numeric value, so assigning the same
                // state again is skipped.
                if (_signStatus == value) return;
                _signStatus = value;
                OnPropertyChanged(nameof(SignStatus));
            }
        }

        /// <summary>
        /// Required laboratory reference. As a non-nullable int it starts at 0 on a new instance,
        /// and Required does not reject 0, because for a value type only null fails that check. The
        /// class-level Policy attribute names this property by string, so a rename must update that
        /// string too.
        /// </summary>
        private int _laboratoryId;
        /// <summary>
        /// Лаборатория
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Лаборатория #")]
        [System.ComponentModel.DataAnnotations.Required]
        [Source(typeof(LaboratoryModel), "Id", "Name")]
        [ColumnInvisible(true)]
        [DefaultValueName("LaboratoryId")]
        public int LaboratoryId
        {
            get => _laboratoryId;
            set
            {
                // Integer comparison; setting the same laboratory id again leaves the field
                // untouched and raises no event.
                if (_laboratoryId == value) return;
                _laboratoryId = value;
                OnPropertyChanged(nameof(LaboratoryId));
            }
        }

        /// <summary>
        /// Display text for LaboratoryId, tied through RefSource to its Name column; it is
        /// read-only and computed, so changing LaboratoryId does not refresh it in memory.
        /// </summary>
        private string? _laboratoryName;
        /// <summary>
        /// Лаборатория
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [RefSource("LaboratoryId", "Name")]
        [PropertyInvisible(true)]
        public string? LaboratoryName
        {
            get => _laboratoryName;
            set
            {
                if (_laboratoryName == value) return;
                _laboratoryName = value;
                OnPropertyChanged(nameof(LaboratoryName));
            }
        }

        /// <summary>
        /// Required claim number. Like LaboratoryId it starts at 0, which Required accepts, and its
        /// DefaultValueName key is DocClaimNo.
        /// </summary>
        private int _no;
        /// <summary>
        /// Номер
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Номер")]
        [System.ComponentModel.DataAnnotations.Required]
        [DefaultValueName("DocClaimNo")]
        public int No
        {
            get => _no;
            set
            {
                if (_no == value) return;
                _no = value;
                OnPropertyChanged(nameof(No));
            }
        }

        /// <summary>
        /// Required date. DateTime is a value type that defaults to DateTime.MinValue, which passes
        /// Required, so that attribute does not catch an unset date.
        /// </summary>
        private DateTime _dated;
        /// <summary>
        /// Дата
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Дата")]
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime Dated
        {
            get => _dated;
            set
            {
                // The comparison is exact to the tick, so a value that differs by a single tick
                // counts as a change and notifies.
                if (_dated == value) return;
                _dated = value;
                OnPropertyChanged(nameof(Dated));
            }
        }

        /// <summary>
        /// ClaimType is a non-nullable enum field, so it starts at the enum's zero value, and
        /// Required cannot detect that no type was ever chosen.
        /// </summary>
        private ClaimType _claimType;
        /// <summary>
        /// Тип заявки
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Тип заявки")]
        [System.ComponentModel.DataAnnotations.Required]
        public ClaimType ClaimType
        {
            get => _claimType;
            set
            {
                if (_claimType == value) return;
                _claimType = value;
                OnPropertyChanged(nameof(ClaimType));
            }
        }

        /// <summary>
        /// Marked Required, but a bool always has a value, so Required never fails for it and false
        /// is a valid stored state.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// Проверен
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Проверен")]
        [System.ComponentModel.DataAnnotations.Required]
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                OnPropertyChanged(nameof(Checked));
            }
        }

        /// <summary>
        /// Optional broker reference resolved against BrokerModel by its Id and Name columns; null
        /// means no broker.
        /// </summary>
        private int? _brokerId;
        /// <summary>
        /// Брокер
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Брокер #")]
        [Source(typeof(BrokerModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? BrokerId
        {
            get => _brokerId;
            set
            {
                if (_brokerId == value) return;
                _brokerId = value;
                OnPropertyChanged(nameof(BrokerId));
            }
        }

        /// <summary>
        /// Broker display text, read-only and database-computed; unlike StatusName, it carries no
        /// RefSource attribute naming BrokerId.
        /// </summary>
        private string? _brokerName;
        /// <summary>
        /// Брокер
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Брокер")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? BrokerName
        {
            get => _brokerName;
            set
            {
                if (_brokerName == value) return;
                _brokerName = value;
                OnPropertyChanged(nameof(BrokerName));
            }
        }

        /// <summary>
        /// The default! initializer only silences the nullable warning. The field really holds null
        /// until Client is first assigned, so the getter can return null on a fresh instance
        /// despite the non-nullable type.
        /// </summary>
        private string _client = default!;
        /// <summary>
        /// Заявитель
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Заявитель")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Client
        {
            get => _client;
            set
            {
                // Because the field starts as null, the first assignment of any non-null string
                // passes this check and notifies. Required validation rejects null, empty and, by
                // default, whitespace-only strings.
                if (_client == value) return;
                _client = value;
                OnPropertyChanged(nameof(Client));
            }
        }

        /// <summary>
        /// Free-text applicant document with no StringLength limit on the property.
        /// </summary>
        private string? _clientDocument;
        /// <summary>
        /// Документ заявителя
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Документ заявителя")]
        public string? ClientDocument
        {
            get => _clientDocument;
            set
            {
                if (_clientDocument == value) return;
                _clientDocument = value;
                OnPropertyChanged(nameof(ClientDocument));
            }
        }

        /// <summary>
        /// Applicant address, also without a StringLength attribute.
        /// </summary>
        private string? _clientAddress;
        /// <summary>
        /// Адрес заявителя
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Адрес заявителя")]
        public string? ClientAddress
        {
            get => _clientAddress;
            set
            {
                if (_clientAddress == value) return;
                _clientAddress = value;
                OnPropertyChanged(nameof(ClientAddress));
            }
        }

        /// <summary>
        /// Identifier from another system, capped at 100 characters by StringLength and marked
        /// PropertyInvisible.
        /// </summary>
        private string? _externalKey;
        /// <summary>
        /// Ключ внешней системы
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Ключ внешней системы")]
        [PropertyInvisible(true)]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string? ExternalKey
        {
            get => _externalKey;
            set
            {
                if (_externalKey == value) return;
                _externalKey = value;
                OnPropertyChanged(nameof(ExternalKey));
            }
        }

        /// <summary>
        /// Limited to 50 characters by StringLength. Validation counts only the length, so any
        /// characters, including spaces and dashes, pass when the total is 50 or fewer.
        /// </summary>
        private string? _inn;
        /// <summary>
        /// ИНН
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "ИНН")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string? Inn
        {
            get => _inn;
            set
            {
                if (_inn == value) return;
                _inn = value;
                OnPropertyChanged(nameof(Inn));
            }
        }

        /// <summary>
        /// Same 50-character limit as Inn: a value of exactly 50 characters passes and one of 51
        /// fails.
        /// </summary>
        private string? _snils;
        /// <summary>
        /// СНИЛС
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "СНИЛС")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string? Snils
        {
            get => _snils;
            set
            {
                if (_snils == value) return;
                _snils = value;
                OnPropertyChanged(nameof(Snils));
            }
        }

        /// <summary>
        /// Tighter limit: a 15-character string validates, and a 16-character one fails
        /// StringLength.
        /// </summary>
        private string? _ogrn;
        /// <summary>
        /// ОГРН
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "ОГРН")]
        [System.ComponentModel.DataAnnotations.StringLength(15)]
        public string? Ogrn
        {
            get => _ogrn;
            set
            {
                if (_ogrn == value) return;
                _ogrn = value;
                OnPropertyChanged(nameof(Ogrn));
            }
        }

        /// <summary>
        /// Up to 500 characters of free text; only the length is checked, not any phone format.
        /// </summary>
        private string? _phone;
        /// <summary>
        /// Телефон
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Телефон")]
        [System.ComponentModel.DataAnnotations.StringLength(500)]
        public string? Phone
        {
            get => _phone;
            set
            {
                if (_phone == value) return;
                _phone = value;
                OnPropertyChanged(nameof(Phone));
            }
        }

        /// <summary>
        /// As with Phone, only the length is enforced; StringLength(500) does not check the address
        /// format.
        /// </summary>
        private string? _email;
        /// <summary>
        /// Email
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Email")]
        [System.ComponentModel.DataAnnotations.StringLength(500)]
        public string? Email
        {
            get => _email;
            set
            {
                if (_email == value) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// Sender text, at most 500 characters; with MailSubject and MailDated it describes a mail
        /// message, and all three carry ColumnInvisible.
        /// </summary>
        private string? _mailFrom;
        /// <summary>
        /// Email от кого
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Email от кого")]
        [ColumnInvisible(true)]
        [System.ComponentModel.DataAnnotations.StringLength(500)]
        public string? MailFrom
        {
            get => _mailFrom;
            set
            {
                if (_mailFrom == value) return;
                _mailFrom = value;
                OnPropertyChanged(nameof(MailFrom));
            }
        }

        /// <summary>
        /// Subject text may run to 1000 characters, twice the limit of the mail address fields.
        /// </summary>
        private string? _mailSubject;
        /// <summary>
        /// Тема email
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Тема email")]
        [ColumnInvisible(true)]
        [System.ComponentModel.DataAnnotations.StringLength(1000)]
        public string? MailSubject
        {
            get => _mailSubject;
            set
            {
                if (_mailSubject == value) return;
                _mailSubject = value;
                OnPropertyChanged(nameof(MailSubject));
            }
        }

        /// <summary>
        /// Optional mail timestamp; unlike WorkQueued, it carries no DisplayFormat of its own.
        /// </summary>
        private DateTime? _mailDated;
        /// <summary>
        /// Дата email
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Дата email")]
        [ColumnInvisible(true)]
        public DateTime? MailDated
        {
            get => _mailDated;
            set
            {
                if (_mailDated == value) return;
                _mailDated = value;
                OnPropertyChanged(nameof(MailDated));
            }
        }

        /// <summary>
        /// Optional reference into VehicleBrandModel. The brand, model, frame and engine ids are
        /// independent nullable fields, and nothing here checks that a chosen model belongs to the
        /// chosen brand.
        /// </summary>
        private int? _brandId;
        /// <summary>
        /// Марка
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Марка #")]
        [Source(typeof(VehicleBrandModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? BrandId
        {
            get => _brandId;
            set
            {
                if (_brandId == value) return;
                _brandId = value;
                OnPropertyChanged(nameof(BrandId));
            }
        }

        /// <summary>
        /// Brand display text, read-only and computed; setting BrandId does not update it in
        /// memory.
        /// </summary>
        private string? _brandName;
        /// <summary>
        /// Марка
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Марка")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? BrandName
        {
            get => _brandName;
            set
            {
                if (_brandName == value) return;
                _brandName = value;
                OnPropertyChanged(nameof(BrandName));
            }
        }

        /// <summary>
        /// Optional VehicleModelModel reference, displayed through that model's Name column.
        /// </summary>
        private int? _modelId;
        /// <summary>
        /// Модель
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Модель #")]
        [Source(typeof(VehicleModelModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? ModelId
        {
            get => _modelId;
            set
            {
                if (_modelId == value) return;
                _modelId = value;
                OnPropertyChanged(nameof(ModelId));
            }
        }

        /// <summary>
        /// Model display text, database-computed and read-only like the other name properties.
        /// </summary>
        private string? _modelName;
        /// <summary>
        /// Модель
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Модель")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? ModelName
        {
            get => _modelName;
            set
            {
                if (_modelName == value) return;
                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        /// <summary>
        /// Optional frame reference into VehicleFrameModel, displayed by Name.
        /// </summary>
        private int? _frameId;
        /// <summary>
        /// Кузов
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Кузов #")]
        [Source(typeof(VehicleFrameModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? FrameId
        {
            get => _frameId;
            set
            {
                if (_frameId == value) return;
                _frameId = value;
                OnPropertyChanged(nameof(FrameId));
            }
        }

        private string? _frameName;
        /// <summary>
        /// Кузов
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Кузов")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? FrameName
        {
            get => _frameName;
            set
            {
                if (_frameName == value) return;
                _frameName = value;
                OnPropertyChanged(nameof(FrameName));
            }
        }

        /// <summary>
        /// Optional engine reference into VehicleEngineModel, stored separately from EngineCapacity
        /// and Power, which are entered as plain numbers.
        /// </summary>
        private int? _engineId;
        /// <summary>
        /// Двигатель
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Двигатель #")]
        [Source(typeof(VehicleEngineModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? EngineId
        {
            get => _engineId;
            set
            {
                if (_engineId == value) return;
                _engineId = value;
                OnPropertyChanged(nameof(EngineId));
            }
        }

        private string? _engineName;
        /// <summary>
        /// Двигатель
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Двигатель")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? EngineName
        {
            get => _engineName;
            set
            {
                if (_engineName == value) return;
                _engineName = value;
                OnPropertyChanged(nameof(EngineName));
            }
        }

        /// <summary>
        /// This lookup differs from the others: its Source displays the Code column of
        /// VehicleCategoryModel rather than Name, and the paired text property is CategoryCode.
        /// </summary>
        private int? _categoryId;
        /// <summary>
        /// Категория транспортного средства
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Категория транспортного средства #")]
        [Source(typeof(VehicleCategoryModel), "Id", "Code")]
        [ColumnInvisible(true)]
        public int? CategoryId
        {
            get => _categoryId;
            set
            {
                if (_categoryId == value) return;
                _categoryId = value;
                OnPropertyChanged(nameof(CategoryId));
            }
        }

        /// <summary>
        /// Holds the Code value that RefSource names on the row selected by CategoryId.
        /// </summary>
        private string? _categoryCode;
        /// <summary>
        /// Категория
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Категория")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [RefSource("CategoryId", "Code")]
        [PropertyInvisible(true)]
        public string? CategoryCode
        {
            get => _categoryCode;
            set
            {
                if (_categoryCode == value) return;
                _categoryCode = value;
                OnPropertyChanged(nameof(CategoryCode));
            }
        }

        /// <summary>
        /// VIN text capped at 50 characters; this class does no format or check-digit validation.
        /// </summary>
        private string? _vin;
        /// <summary>
        /// Номер кузова VIN
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Номер кузова VIN")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string? Vin
        {
            get => _vin;
            set
            {
                if (_vin == value) return;
                _vin = value;
                OnPropertyChanged(nameof(Vin));
            }
        }

        /// <summary>
        /// Free-text vehicle type with no length limit, kept separate from the CategoryId lookup.
        /// </summary>
        private string? _vehicleDescription;
        /// <summary>
        /// Тип автомобиля
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Тип автомобиля")]
        public string? VehicleDescription
        {
            get => _vehicleDescription;
            set
            {
                if (_vehicleDescription == value) return;
                _vehicleDescription = value;
                OnPropertyChanged(nameof(VehicleDescription));
            }
        }

        /// <summary>
        /// Plain nullable year with no range attribute, so values such as 0 or negative numbers
        /// pass validation here.
        /// </summary>
        private int? _releaseYear;
        /// <summary>
        /// Год выпуска
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Год выпуска")]
        public int? ReleaseYear
        {
            get => _releaseYear;
            set
            {
                if (_releaseYear == value) return;
                _releaseYear = value;
                OnPropertyChanged(nameof(ReleaseYear));
            }
        }

        /// <summary>
        /// Whole-number capacity; because the type is int?, a fractional value has to be converted
        /// by the caller before it can be assigned.
        /// </summary>
        private int? _engineCapacity;
        /// <summary>
        /// Объем
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Объем")]
        public int? EngineCapacity
        {
            get => _engineCapacity;
            set
            {
                if (_engineCapacity == value) return;
                _engineCapacity = value;
                OnPropertyChanged(nameof(EngineCapacity));
            }
        }

        /// <summary>
        /// Decimal keeps fractions exactly. Decimal equality compares numeric value, so assigning
        /// 150.00 when 150.0 is stored raises no notification, and the stored scale stays 150.0.
        /// </summary>
        private decimal? _power;
        /// <summary>
        /// Мощность
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Мощность")]
        public decimal? Power
        {
            get => _power;
            set
            {
                if (_power == value) return;
                _power = value;
                OnPropertyChanged(nameof(Power));
            }
        }

        /// <summary>
        /// Nullable integer weight with no range check; nothing here requires it to stay below
        /// MaxWeight.
        /// </summary>
        private int? _equipedWeight;
        /// <summary>
        /// СНАР МАССА
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "СНАР МАССА")]
        public int? EquipedWeight
        {
            get => _equipedWeight;
            set
            {
                if (_equipedWeight == value) return;
                _equipedWeight = value;
                OnPropertyChanged(nameof(EquipedWeight));
            }
        }

        /// <summary>
        /// Nullable integer; like EquipedWeight, null means no value was entered.
        /// </summary>
        private int? _maxWeight;
        /// <summary>
        /// РММ
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "РММ")]
        public int? MaxWeight
        {
            get => _maxWeight;
            set
            {
                if (_maxWeight == value) return;
                _maxWeight = value;
                OnPropertyChanged(nameof(MaxWeight));
            }
        }

        /// <summary>
        /// Device identifier text, up to 300 characters.
        /// </summary>
        private string? _glonassId;
        /// <summary>
        /// ИД Абонентского терминала
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "ИД Абонентского терминала")]
        [System.ComponentModel.DataAnnotations.StringLength(300)]
        public string? GlonassId
        {
            get => _glonassId;
            set
            {
                if (_glonassId == value) return;
                _glonassId = value;
                OnPropertyChanged(nameof(GlonassId));
            }
        }

        /// <summary>
        /// Device model text, also capped at 300 characters.
        /// </summary>
        private string? _glonassModel;
        /// <summary>
        /// Модель устройства
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Модель устройства")]
        [System.ComponentModel.DataAnnotations.StringLength(300)]
        public string? GlonassModel
        {
            get => _glonassModel;
            set
            {
                if (_glonassModel == value) return;
                _glonassModel = value;
                OnPropertyChanged(nameof(GlonassModel));
            }
        }

        /// <summary>
        /// Rear seat count held as int?, while SeatsQty is free text, so this class does not keep
        /// the two consistent.
        /// </summary>
        private int? _backSeatsCnt;
        /// <summary>
        /// Количество мест сзади
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Количество мест сзади")]
        public int? BackSeatsCnt
        {
            get => _backSeatsCnt;
            set
            {
                if (_backSeatsCnt == value) return;
                _backSeatsCnt = value;
                OnPropertyChanged(nameof(BackSeatsCnt));
            }
        }

        /// <summary>
        /// Blank reference into GlBlankModel; BlankNoName is its RefSource-linked display text.
        /// </summary>
        private int? _blankNoId;
        /// <summary>
        /// № бланка
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ бланка #")]
        [ColumnInvisible(true)]
        [Source(typeof(GlBlankModel), "Id", "Name")]
        public int? BlankNoId
        {
            get => _blankNoId;
            set
            {
                if (_blankNoId == value) return;
                _blankNoId = value;
                OnPropertyChanged(nameof(BlankNoId));
            }
        }

        private string? _blankNoName;
        /// <summary>
        /// № бланка
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ бланка")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        [RefSource("BlankNoId", "Name")]
        public string? BlankNoName
        {
            get => _blankNoName;
            set
            {
                if (_blankNoName == value) return;
                _blankNoName = value;
                OnPropertyChanged(nameof(BlankNoName));
            }
        }

        /// <summary>
        /// First additional blank. Both this and BlankAdd2NoId point at GlBlankAddModel, and
        /// nothing here stops them from holding the same id.
        /// </summary>
        private int? _blankAddNoId;
        /// <summary>
        /// № доп. бланка 1
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ доп. бланка 1 #")]
        [ColumnInvisible(true)]
        [Source(typeof(GlBlankAddModel), "Id", "Name")]
        public int? BlankAddNoId
        {
            get => _blankAddNoId;
            set
            {
                if (_blankAddNoId == value) return;
                _blankAddNoId = value;
                OnPropertyChanged(nameof(BlankAddNoId));
            }
        }

        private string? _blankAddNoName;
        /// <summary>
        /// № доп. бланка 1
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ доп. бланка 1")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        [RefSource("BlankAddNoId", "Name")]
        public string? BlankAddNoName
        {
            get => _blankAddNoName;
            set
            {
                if (_blankAddNoName == value) return;
                _blankAddNoName = value;
                OnPropertyChanged(nameof(BlankAddNoName));
            }
        }

        /// <summary>
        /// Second additional blank, from the same source as BlankAddNoId; each id has its own
        /// RefSource-linked name property.
        /// </summary>
        private int? _blankAdd2NoId;
        /// <summary>
        /// № доп. бланка 2
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ доп. бланка 2 #")]
        [ColumnInvisible(true)]
        [Source(typeof(GlBlankAddModel), "Id", "Name")]
        public int? BlankAdd2NoId
        {
            get => _blankAdd2NoId;
            set
            {
                if (_blankAdd2NoId == value) return;
                _blankAdd2NoId = value;
                OnPropertyChanged(nameof(BlankAdd2NoId));
            }
        }

        private string? _blankAdd2NoName;
        /// <summary>
        /// № доп. бланка 2
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "№ доп. бланка 2")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        [RefSource("BlankAdd2NoId", "Name")]
        public string? BlankAdd2NoName
        {
            get => _blankAdd2NoName;
            set
            {
                if (_blankAdd2NoName == value) return;
                _blankAdd2NoName = value;
                OnPropertyChanged(nameof(BlankAdd2NoName));
            }
        }

        /// <summary>
        /// Optional checklist reference into DocChecklistModel, displayed by Name.
        /// </summary>
        private int? _checkListId;
        /// <summary>
        /// Чек-лист
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Чек-лист #")]
        [Source(typeof(DocChecklistModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? CheckListId
        {
            get => _checkListId;
            set
            {
                if (_checkListId == value) return;
                _checkListId = value;
                OnPropertyChanged(nameof(CheckListId));
            }
        }

        /// <summary>
        /// Checklist display text, read-only and computed, with no RefSource attribute on this
        /// property.
        /// </summary>
        private string? _checkListName;
        /// <summary>
        /// Чек-лист
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Чек-лист")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        public string? CheckListName
        {
            get => _checkListName;
            set
            {
                if (_checkListName == value) return;
                _checkListName = value;
                OnPropertyChanged(nameof(CheckListName));
            }
        }

        /// <summary>
        /// Read-only, computed date. Browsable(false) hides it from designers and property grids
        /// that honour that attribute, and dd.MM.yyyy shows the date without any time part.
        /// </summary>
        private DateTime? _createdIndex;
        /// <summary>
        /// Дата (виртуальный индекс)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Дата (индекс)")]
        [ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [System.ComponentModel.DataAnnotations.DisplayFormat(DataFormatString = "dd.MM.yyyy")]
        public DateTime? CreatedIndex
        {
            get => _createdIndex;
            set
            {
                if (_createdIndex == value) return;
                _createdIndex = value;
                OnPropertyChanged(nameof(CreatedIndex));
            }
        }

        /// <summary>
        /// Database-computed and read-only, with both PropertyInvisible and ColumnInvisible
        /// applied; this class never builds it from other fields.
        /// </summary>
        private string? _name;
        /// <summary>
        /// Наименование
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Наименование")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        public string? Name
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
        /// Editable comment, at most 500 characters.
        /// </summary>
        private string? _comments;
        /// <summary>
        /// Комментарий
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Комментарий")]
        [System.ComponentModel.DataAnnotations.StringLength(500)]
        public string? Comments
        {
            get => _comments;
            set
            {
                if (_comments == value) return;
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// The field name's casing (_checklistComments) differs from the property's
        /// (CheckListComments); nameof in the setter keeps the notification name as
        /// CheckListComments.
        /// </summary>
        private string? _checklistComments;
        /// <summary>
        /// Комментарий (чек-лист)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Комментарий (чек-лист)")]
        [ReadOnly(true)]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public string? CheckListComments
        {
            get => _checklistComments;
            set
            {
                if (_checklistComments == value) return;
                _checklistComments = value;
                OnPropertyChanged(nameof(CheckListComments));
            }
        }

        /// <summary>
        /// Colour as free text, up to 100 characters.
        /// </summary>
        private string? _color;
        /// <summary>
        /// Цвет
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Цвет")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string? Color
        {
            get => _color;
            set
            {
                if (_color == value) return;
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Drive type as free text, up to 250 characters.
        /// </summary>
        private string? _driveType;
        /// <summary>
        /// Привод
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Привод")]
        [System.ComponentModel.DataAnnotations.StringLength(250)]
        public string? DriveType
        {
            get => _driveType;
            set
            {
                if (_driveType == value) return;
                _driveType = value;
                OnPropertyChanged(nameof(DriveType));
            }
        }

        /// <summary>
        /// Seat count stored as a string of up to 250 characters rather than a number, so any text
        /// passes and arithmetic needs parsing first.
        /// </summary>
        private string? _seatsQty;
        /// <summary>
        /// Количество мест
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Количество мест")]
        [System.ComponentModel.DataAnnotations.StringLength(250)]
        public string? SeatsQty
        {
            get => _seatsQty;
            set
            {
                // Strings compare ordinally, so changing "5" to "5 " with a trailing space counts
                // as a change and notifies.
                if (_seatsQty == value) return;
                _seatsQty = value;
                OnPropertyChanged(nameof(SeatsQty));
            }
        }

    }
}
