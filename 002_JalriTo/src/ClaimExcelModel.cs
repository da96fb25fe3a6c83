/*
 * Holds one claim row as a flat record whose properties raise change notifications. Raw values are
 * string properties with a MappingName label, length limits and in places Required. Many of them
 * have a typed or resolved *Found counterpart marked DatabaseGenerated Computed, so an ORM that
 * honours that attribute reads those back instead of writing them. Every property follows the same
 * pattern: the getter returns a private backing field, and the setter returns early on an equal
 * value or else stores it and calls the inherited OnPropertyChanged with a constant from
 * ClaimExcelModelMetadata.PropertyNames. No setter converts, trims or validates, and no setter
 * touches any other property, so raw and *Found values change independently.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;

namespace JalriTo
{
  /// <summary>
  /// Заявки из Excel
  /// </summary>
  /// <remarks>
  /// <para>Заявки из Excel</para>
  /// <para>Промежуточная модель для загрузки данных из Excel.</para>
  /// </remarks>
  [Display(Name = "Заявки из Excel")]
  [Table("claims_excel")]

  public class ClaimExcelModel : BaseModel
  { 
    #region Поля
    /// <summary>
    /// № п/п
    /// </summary>
    private string _Npp;

    /// <summary>
    /// Документ перезаполнения
    /// </summary>
    private int? _DocClaimId;

    /// <summary>
    /// Заявитель
    /// </summary>
    private string _Client;

    /// <summary>
    /// Заявитель
    /// </summary>
    private string _ClientFound;

    /// <summary>
    /// Документ заявителя
    /// </summary>
    private string _ClientDocumentFound;

    /// <summary>
    /// Паспорт, серия номер
    /// </summary>
    private string _Passport;

    /// <summary>
    /// Паспорт, выдан
    /// </summary>
    private string _PassportIssued;

    /// <summary>
    /// ОГРН (для юр.лиц)
    /// </summary>
    private string _Ogrn;

    /// <summary>
    /// Телефон
    /// </summary>
    private string _Phone;

    /// <summary>
    /// Email
    /// </summary>
    private string _Email;

    /// <summary>
    /// ОГРН
    /// </summary>
    private string _OgrnFound;

    /// <summary>
    /// Адрес
    /// </summary>
    private string _Address;

    /// <summary>
    /// Адрес
    /// </summary>
    private string _AddressFound;

    /// <summary>
    /// ИНН
    /// </summary>
    private string _Inn;

    /// <summary>
    /// СНИЛС
    /// </summary>
    private string _Snils;

    /// <summary>
    /// Марка
    /// </summary>
    private string _Brand;

    /// <summary>
    /// Модель
    /// </summary>
    private string _Model;

    /// <summary>
    /// Номер кузова VIN
    /// </summary>
    private string _Vin;

    /// <summary>
    /// Тип кузова
    /// </summary>
    private string _BodyType;

    /// <summary>
    /// Марка
    /// </summary>
    private int? _BrandIdFound;

    /// <summary>
    /// Модель
    /// </summary>
    private int? _ModelIdFound;

    /// <summary>
    /// Номер кузова VIN
    /// </summary>
    private string _VinFound;

    /// <summary>
    /// Кузов
    /// </summary>
    private int? _BodyKindIdFound;

    /// <summary>
    /// Чек-лист
    /// </summary>
    private int? _DocChecklistId;

    /// <summary>
    /// Год выпуска
    /// </summary>
    private string _ReleaseYear;

    /// <summary>
    /// Тип автомобиля
    /// </summary>
    private string _VehicleDescription;

    /// <summary>
    /// Год выпуска
    /// </summary>
    private int? _ReleaseYearFound;

    /// <summary>
    /// Двигатель
    /// </summary>
    private int? _EngineIdFound;

    /// <summary>
    /// Объем
    /// </summary>
    private string _EngineCapacity;

    /// <summary>
    /// Мощность
    /// </summary>
    private string _PowerKw;

    /// <summary>
    /// СНАР МАССА
    /// </summary>
    private string _Weight;

    /// <summary>
    /// РММ
    /// </summary>
    private string _MaxWeight;

    /// <summary>
    /// Двигатель
    /// </summary>
    private string _Engine;

    /// <summary>
    /// Объем
    /// </summary>
    private int? _EngineCapacityFound;

    /// <summary>
    /// Мощность
    /// </summary>
    private decimal? _PowerKwFound;

    /// <summary>
    /// СНАР МАССА
    /// </summary>
    private int? _WeightFound;

    /// <summary>
    /// РММ
    /// </summary>
    private int? _MaxWeightFound;

    /// <summary>
    /// ИД абонентского терминала
    /// </summary>
    private string _GlonassId;

    /// <summary>
    /// Модель устройства
    /// </summary>
    private string _GlonassModel;

    /// <summary>
    /// ИД абонентского терминала
    /// </summary>
    private string _GlonassIdFound;

    /// <summary>
    /// Модель устройства
    /// </summary>
    private string _GlonassModelFound;

    /// <summary>
    /// Цвет
    /// </summary>
    private string _Color;

    /// <summary>
    /// Количество мест
    /// </summary>
    private string _SeatsQty;

    /// <summary>
    /// Привод
    /// </summary>
    private string _DriveType;

    /// <summary>
    /// Файл #
    /// </summary>
    private int _FileId;

    /// <summary>
    /// № строки
    /// </summary>
    private int _RowIndex;

    /// <summary>
    /// Номер бланка
    /// </summary>
    private string _BlankNo;

    /// <summary>
    /// Номер доп. бланка 1
    /// </summary>
    private string _BlankAddNo;

    /// <summary>
    /// Номер доп. бланка 2
    /// </summary>
    private string _BlankAdd2No;

    /// <summary>
    /// № бланка
    /// </summary>
    private string _BlankNoFound;

    /// <summary>
    /// № доп. бланка 1
    /// </summary>
    private string _BlankAddNoFound;

    /// <summary>
    /// № доп. бланка 2
    /// </summary>
    private string _BlankAdd2NoFound;

    /// <summary>
    /// Модель
    /// </summary>
    private object? _ModelIdFoundLookup;

    /// <summary>
    /// Кузов
    /// </summary>
    private object? _BodyKindIdFoundLookup;

    /// <summary>
    /// Двигатель
    /// </summary>
    private object? _EngineIdFoundLookup;

    #endregion Поля

    /// <summary>
    /// № п/п
    /// </summary>
    [Display(Name = "№ п/п")]
    [MappingName("№ п/п")]
    [StringLength(10)]
    public string? Npp
    {
      // Npp allows at most 10 characters under StringLength. The getter returns the stored field
      // unchanged, so a longer value stays in memory until something runs DataAnnotations
      // validation over the object.
      get => _Npp;
      set
      {
        // An ordinal comparison matches exact characters. Setting "a1" over "A1" counts as a
        // change and notifies. Null over null returns early with no event. Null and an empty
        // string count as different, so switching between them raises the event.
        if (string.Equals(_Npp, value, StringComparison.Ordinal)) return;
        _Npp = value;
        // Listeners receive the constant from ClaimExcelModelMetadata.PropertyNames, not a nameof
        // expression. That constant has to keep matching this property's name for any binding
        // keyed on it.
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Npp);
      }
    }

    /// <summary>
    /// Документ перезаполнения
    /// </summary>
    [Display(Name = "Документ перезаполнения")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Source(typeof(JalriTo.Documents.DocClaimModel), nameof(JalriTo.Documents.DocClaimModel.Id), nameof(JalriTo.Documents.DocClaimModel.Name))]
    public int? DocClaimId
    {
      // The database computes this value. The Source attribute ties it to DocClaimModel, with Id
      // as the key and Name as the display text. Being int?, it can be null when no value has been
      // computed.
      get => _DocClaimId;
      set
      {
        // The static object.Equals boxes both int? values and compares them by value. Setting 5
        // over 5, or null over null, returns early. Setting null over 0 is a change and raises the
        // event.
        if (Equals(_DocClaimId, value)) return;
        _DocClaimId = value;
        // The event fires only after the field is updated, so a handler that reads DocClaimId sees
        // the new value.
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.DocClaimId);
      }
    }

    /// <summary>
    /// Заявитель
    /// </summary>
    [MappingName("Заявитель, паспорт, кем выдан")]
    [Display(Name = "Заявитель из файла")]
    [StringLength(2000)]
    [Required]
    public string? Client
    {
      // Client is Required and allows up to 2000 characters. Its MappingName label names the
      // applicant, passport and issuer together in one value. Passport and PassportIssued hold
      // those parts in their own properties.
      get => _Client;
      set
      {
        // The same ordinal rule applies as in Npp: a change of letter case alone counts as a new
        // value and notifies.
        if (string.Equals(_Client, value, StringComparison.Ordinal)) return;
        _Client = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Client);
      }
    }

    /// <summary>
    /// Заявитель
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "Заявитель")]
    [StringLength(2000)]
    public string? ClientFound
    {
      // ClientFound is the computed counterpart of Client and has the same 2000-character limit.
      // Setting Client does not change it.
      get => _ClientFound;
      set
      {
        if (string.Equals(_ClientFound, value, StringComparison.Ordinal)) return;
        _ClientFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ClientFound);
      }
    }

    /// <summary>
    /// Документ заявителя
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "Документ заявителя")]
    public string? ClientDocumentFound
    {
      // ClientDocumentFound is computed and, unlike most string properties here, has no
      // StringLength limit.
      get => _ClientDocumentFound;
      set
      {
        if (string.Equals(_ClientDocumentFound, value, StringComparison.Ordinal)) return;
        _ClientDocumentFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ClientDocumentFound);
      }
    }

    /// <summary>
    /// Паспорт, серия номер
    /// </summary>
    [MappingName("Паспорт, серия номер")]
    [Display(Name = "Паспорт, серия номер из файла")]
    [StringLength(300)]
    public string? Passport
    {
      // Passport holds series and number as one string of up to 300 characters. It is not
      // Required, so it may stay null even when Client is filled.
      get => _Passport;
      set
      {
        if (string.Equals(_Passport, value, StringComparison.Ordinal)) return;
        _Passport = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Passport);
      }
    }

    /// <summary>
    /// Паспорт, выдан
    /// </summary>
    [MappingName("Паспорт, выдан")]
    [Display(Name = "Паспорт, выдан из файла")]
    [StringLength(2000)]
    public string? PassportIssued
    {
      // PassportIssued allows up to 2000 characters, the same as Client and Address.
      get => _PassportIssued;
      set
      {
        if (string.Equals(_PassportIssued, value, StringComparison.Ordinal)) return;
        _PassportIssued = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.PassportIssued);
      }
    }

    /// <summary>
    /// ОГРН (для юр.лиц)
    /// </summary>
    [MappingName("ОГРН (для юр.лиц)")]
    [Display(Name = "ОГРН из файла")]
    [StringLength(15)]
    public string? Ogrn
    {
      // Ogrn allows at most 15 characters. Its label restricts it to legal entities, and it is not
      // Required, so rows for people can leave it null.
      get => _Ogrn;
      set
      {
        if (string.Equals(_Ogrn, value, StringComparison.Ordinal)) return;
        _Ogrn = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Ogrn);
      }
    }

    /// <summary>
    /// Телефон
    /// </summary>
    [MappingName("Телефон")]
    [Display(Name = "Телефон из файла")]
    [StringLength(500)]
    public string? Phone
    {
      // Phone allows up to 500 characters, so it can hold several numbers in one string. Nothing
      // here parses or normalises the value.
      get => _Phone;
      set
      {
        if (string.Equals(_Phone, value, StringComparison.Ordinal)) return;
        _Phone = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Phone);
      }
    }

    /// <summary>
    /// Email
    /// </summary>
    [MappingName("Email")]
    [Display(Name = "Email из файла")]
    [StringLength(500)]
    public string? Email
    {
      // Email has the same 500-character limit as Phone. It is kept as raw text, with no format
      // attribute.
      get => _Email;
      set
      {
        if (string.Equals(_Email, value, StringComparison.Ordinal)) return;
        _Email = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Email);
      }
    }

    /// <summary>
    /// ОГРН
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "ОГРН")]
    public string? OgrnFound
    {
      // OgrnFound is the computed counterpart of Ogrn and carries no length limit, unlike the
      // 15-character raw value.
      get => _OgrnFound;
      set
      {
        if (string.Equals(_OgrnFound, value, StringComparison.Ordinal)) return;
        _OgrnFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.OgrnFound);
      }
    }

    /// <summary>
    /// Адрес
    /// </summary>
    [MappingName("Адрес")]
    [Display(Name = "Адрес из файла")]
    [StringLength(2000)]
    public string? Address
    {
      // Address is the raw address text, up to 2000 characters. AddressFound is its computed
      // counterpart.
      get => _Address;
      set
      {
        if (string.Equals(_Address, value, StringComparison.Ordinal)) return;
        _Address = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Address);
      }
    }

    /// <summary>
    /// Адрес
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "Адрес")]
    [StringLength(2000)]
    public string? AddressFound
    {
      // AddressFound is computed and shares the 2000-character limit of Address.
      get => _AddressFound;
      set
      {
        if (string.Equals(_AddressFound, value, StringComparison.Ordinal)) return;
        _AddressFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.AddressFound);
      }
    }

    /// <summary>
    /// ИНН
    /// </summary>
    [MappingName("ИНН")]
    [Display(Name = "ИНН из файла")]
    [StringLength(50)]
    public string? Inn
    {
      // Inn is kept as a string of up to 50 characters, so leading zeros and separators survive.
      // It has no computed counterpart here.
      get => _Inn;
      set
      {
        if (string.Equals(_Inn, value, StringComparison.Ordinal)) return;
        _Inn = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Inn);
      }
    }

    /// <summary>
    /// СНИЛС
    /// </summary>
    [MappingName("СНИЛС")]
    [Display(Name = "СНИЛС из файла")]
    [StringLength(50)]
    public string? Snils
    {
      // Snils is stored the same way as Inn: a raw string of up to 50 characters with no typed
      // counterpart.
      get => _Snils;
      set
      {
        if (string.Equals(_Snils, value, StringComparison.Ordinal)) return;
        _Snils = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Snils);
      }
    }

    /// <summary>
    /// Марка
    /// </summary>
    [MappingName("Марка")]
    [Display(Name = "Марка из файла")]
    [StringLength(500)]
    [Required]
    public string? Brand
    {
      // Brand is Required and allows up to 500 characters. It is resolved separately into
      // BrandIdFound, an int pointing at VehicleBrandModel.
      get => _Brand;
      set
      {
        if (string.Equals(_Brand, value, StringComparison.Ordinal)) return;
        _Brand = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Brand);
      }
    }

    /// <summary>
    /// Модель
    /// </summary>
    [MappingName("Модель")]
    [Display(Name = "Модель из файла")]
    [StringLength(500)]
    [Required]
    public string? Model
    {
      // Model is Required raw text. The resolved id lives in ModelIdFound, and a related object
      // can be exposed through ModelIdFoundLookup.
      get => _Model;
      set
      {
        if (string.Equals(_Model, value, StringComparison.Ordinal)) return;
        _Model = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Model);
      }
    }

    /// <summary>
    /// Номер кузова VIN
    /// </summary>
    [MappingName("Кузов, VIN")]
    [Display(Name = "Номер кузова из файла")]
    [StringLength(50)]
    [Required]
    public string? Vin
    {
      // Vin is Required and allows up to 50 characters. Its label covers body number and VIN in
      // one value, and VinFound holds the computed counterpart.
      get => _Vin;
      set
      {
        if (string.Equals(_Vin, value, StringComparison.Ordinal)) return;
        _Vin = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Vin);
      }
    }

    /// <summary>
    /// Тип кузова
    /// </summary>
    [MappingName("Тип кузова")]
    [Display(Name = "Доп. кузов из файла")]
    [StringLength(50)]
    public string? BodyType
    {
      // BodyType allows up to 50 characters. Its display name calls it an additional body, and
      // BodyKindIdFound holds a resolved id next to it.
      get => _BodyType;
      set
      {
        if (string.Equals(_BodyType, value, StringComparison.Ordinal)) return;
        _BodyType = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BodyType);
      }
    }

    /// <summary>
    /// Марка
    /// </summary>
    [Display(Name = "Марка")]
    [Source(typeof(JalriTo.Vehicle.VehicleBrandModel), nameof(JalriTo.Vehicle.VehicleBrandModel.Id), nameof(JalriTo.Vehicle.VehicleBrandModel.Name))]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? BrandIdFound
    {
      // BrandIdFound is computed. The Source attribute ties it to VehicleBrandModel, with Id as
      // the key and Name as the display text. It stays null until a value is computed.
      get => _BrandIdFound;
      set
      {
        if (Equals(_BrandIdFound, value)) return;
        _BrandIdFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BrandIdFound);
      }
    }

    /// <summary>
    /// Модель
    /// </summary>
    [Display(Name = "Модель")]
    [Source(typeof(JalriTo.Vehicle.VehicleModelModel), nameof(JalriTo.Vehicle.VehicleModelModel.Id), nameof(JalriTo.Vehicle.VehicleModelModel.Name))]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? ModelIdFound
    {
      // ModelIdFound uses VehicleModelModel as its source. Setting it does not refresh
      // ModelIdFoundLookup, which changes only through its own setter.
      get => _ModelIdFound;
      set
      {
        if (Equals(_ModelIdFound, value)) return;
        _ModelIdFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ModelIdFound);
      }
    }

    /// <summary>
    /// Номер кузова VIN
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "Номер кузова VIN")]
    public string? VinFound
    {
      // VinFound is computed and has no StringLength, unlike Vin with its 50-character limit.
      get => _VinFound;
      set
      {
        if (string.Equals(_VinFound, value, StringComparison.Ordinal)) return;
        _VinFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.VinFound);
      }
    }

    /// <summary>
    /// Кузов
    /// </summary>
    [Display(Name = "Кузов")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? BodyKindIdFound
    {
      // BodyKindIdFound has no Source attribute, unlike BrandIdFound, ModelIdFound and
      // EngineIdFound. Its related object is exposed through BodyKindIdFoundLookup instead.
      get => _BodyKindIdFound;
      set
      {
        if (Equals(_BodyKindIdFound, value)) return;
        _BodyKindIdFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BodyKindIdFound);
      }
    }

    /// <summary>
    /// Чек-лист
    /// </summary>
    [Display(Name = "Чек-лист")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Source(typeof(JalriTo.Documents.DocChecklistModel), nameof(JalriTo.Documents.DocChecklistModel.Id), nameof(JalriTo.Documents.DocChecklistModel.Name))]
    public int? DocChecklistId
    {
      // DocChecklistId is computed and tied through Source to DocChecklistModel, with Id as the
      // key and Name as the display text.
      get => _DocChecklistId;
      set
      {
        if (Equals(_DocChecklistId, value)) return;
        _DocChecklistId = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.DocChecklistId);
      }
    }

    /// <summary>
    /// Год выпуска
    /// </summary>
    [MappingName("Год выпуска")]
    [Display(Name = "Год выпуска из файла")]
    [StringLength(4)]
    [Required]
    public string? ReleaseYear
    {
      // ReleaseYear is a Required string of at most 4 characters. "2019" passes the StringLength
      // check, but "2019 г." has 7 characters and does not. ReleaseYearFound holds the typed int?
      // form.
      get => _ReleaseYear;
      set
      {
        if (string.Equals(_ReleaseYear, value, StringComparison.Ordinal)) return;
        _ReleaseYear = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ReleaseYear);
      }
    }

    /// <summary>
    /// Тип автомобиля
    /// </summary>
    [MappingName("Автомобиль тип, марка, модель категория год двигатель тип, кузов, класс")]
    [Display(Name = "Тип автомобиля из файла")]
    [StringLength(2000)]
    [Required]
    public string? VehicleDescription
    {
      // VehicleDescription is Required and allows up to 2000 characters. Its label lists type,
      // brand, model, category, year, engine, body and class as one combined value.
      get => _VehicleDescription;
      set
      {
        if (string.Equals(_VehicleDescription, value, StringComparison.Ordinal)) return;
        _VehicleDescription = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.VehicleDescription);
      }
    }

    /// <summary>
    /// Год выпуска
    /// </summary>
    [Display(Name = "Год выпуска")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? ReleaseYearFound
    {
      // ReleaseYearFound is the computed int? form of ReleaseYear. Setting ReleaseYear does not
      // update it.
      get => _ReleaseYearFound;
      set
      {
        if (Equals(_ReleaseYearFound, value)) return;
        _ReleaseYearFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ReleaseYearFound);
      }
    }

    /// <summary>
    /// Двигатель
    /// </summary>
    [Display(Name = "Двигатель")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Source(typeof(JalriTo.Vehicle.VehicleEngineModel), nameof(JalriTo.Vehicle.VehicleEngineModel.Id), nameof(JalriTo.Vehicle.VehicleEngineModel.Name))]
    public int? EngineIdFound
    {
      // EngineIdFound is computed and tied through Source to VehicleEngineModel.
      // EngineIdFoundLookup is its hidden companion.
      get => _EngineIdFound;
      set
      {
        if (Equals(_EngineIdFound, value)) return;
        _EngineIdFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.EngineIdFound);
      }
    }

    /// <summary>
    /// Объем
    /// </summary>
    [MappingName("Объем")]
    [Display(Name = "Объем из файла")]
    [StringLength(20)]
    public string? EngineCapacity
    {
      // EngineCapacity is raw text of up to 20 characters. EngineCapacityFound holds the int?
      // counterpart.
      get => _EngineCapacity;
      set
      {
        if (string.Equals(_EngineCapacity, value, StringComparison.Ordinal)) return;
        _EngineCapacity = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.EngineCapacity);
      }
    }

    /// <summary>
    /// Мощность
    /// </summary>
    [MappingName("Мощность ДВС в кВт")]
    [Display(Name = "Мощность из файла")]
    [StringLength(20)]
    public string? PowerKw
    {
      // PowerKw is raw text of up to 20 characters. Its counterpart PowerKwFound is a decimal?, so
      // fractional kilowatt values can be kept.
      get => _PowerKw;
      set
      {
        if (string.Equals(_PowerKw, value, StringComparison.Ordinal)) return;
        _PowerKw = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.PowerKw);
      }
    }

    /// <summary>
    /// СНАР МАССА
    /// </summary>
    [MappingName("СНАР МАССА")]
    [Display(Name = "СНАР МАССА из файла")]
    [StringLength(20)]
    [Required]
    public string? Weight
    {
      // Weight is Required raw text of up to 20 characters. WeightFound holds the int?
      // counterpart.
      get => _Weight;
      set
      {
        if (string.Equals(_Weight, value, StringComparison.Ordinal)) return;
        _Weight = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Weight);
      }
    }

    /// <summary>
    /// РММ
    /// </summary>
    [MappingName("РММ")]
    [Display(Name = "РММ из файла")]
    [StringLength(20)]
    [Required]
    public string? MaxWeight
    {
      // MaxWeight follows the same rules as Weight: Required, at most 20 characters, and a
      // computed int? counterpart in MaxWeightFound.
      get => _MaxWeight;
      set
      {
        if (string.Equals(_MaxWeight, value, StringComparison.Ordinal)) return;
        _MaxWeight = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.MaxWeight);
      }
    }

    /// <summary>
    /// Двигатель
    /// </summary>
    [Display(Name = "Двигатель из файла")]
    [MappingName("Двигатель")]
    [StringLength(250)]
    public string? Engine
    {
      // Engine allows up to 250 characters. EngineIdFound holds the resolved id.
      get => _Engine;
      set
      {
        if (string.Equals(_Engine, value, StringComparison.Ordinal)) return;
        _Engine = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Engine);
      }
    }

    /// <summary>
    /// Объем
    /// </summary>
    [Display(Name = "Объем")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? EngineCapacityFound
    {
      // EngineCapacityFound is computed and stored as int?, so it holds whole numbers only.
      get => _EngineCapacityFound;
      set
      {
        if (Equals(_EngineCapacityFound, value)) return;
        _EngineCapacityFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.EngineCapacityFound);
      }
    }

    /// <summary>
    /// Мощность
    /// </summary>
    [Display(Name = "Мощность")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public decimal? PowerKwFound
    {
      // PowerKwFound is computed and uses decimal? rather than int?, unlike the other numeric
      // *Found properties.
      get => _PowerKwFound;
      set
      {
        // Boxed decimal equality compares numeric value, not scale. Setting 1.00m over 1.0m
        // returns early with no event, even though the stored scale would differ.
        if (Equals(_PowerKwFound, value)) return;
        _PowerKwFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.PowerKwFound);
      }
    }

    /// <summary>
    /// СНАР МАССА
    /// </summary>
    [Display(Name = "СНАР МАССА")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? WeightFound
    {
      // WeightFound is the computed int? counterpart of the raw Weight string.
      get => _WeightFound;
      set
      {
        if (Equals(_WeightFound, value)) return;
        _WeightFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.WeightFound);
      }
    }

    /// <summary>
    /// РММ
    /// </summary>
    [Display(Name = "РММ")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int? MaxWeightFound
    {
      // MaxWeightFound is the computed int? counterpart of MaxWeight.
      get => _MaxWeightFound;
      set
      {
        if (Equals(_MaxWeightFound, value)) return;
        _MaxWeightFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.MaxWeightFound);
      }
    }

    /// <summary>
    /// ИД абонентского терминала
    /// </summary>
    [MappingName("Идентификационный номер (ICCID) абонентского терминала")]
    [Display(Name = "ИД абонентского терминала из файла")]
    [StringLength(500)]
    public string? GlonassId
    {
      // GlonassId holds the terminal identifier as text of up to 500 characters. It is not
      // Required.
      get => _GlonassId;
      set
      {
        if (string.Equals(_GlonassId, value, StringComparison.Ordinal)) return;
        _GlonassId = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.GlonassId);
      }
    }

    /// <summary>
    /// Модель устройства
    /// </summary>
    [MappingName("Модель устройства")]
    [Display(Name = "Модель устройства из файла")]
    [StringLength(500)]
    public string? GlonassModel
    {
      // GlonassModel holds the device model as raw text of up to 500 characters.
      get => _GlonassModel;
      set
      {
        if (string.Equals(_GlonassModel, value, StringComparison.Ordinal)) return;
        _GlonassModel = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.GlonassModel);
      }
    }

    /// <summary>
    /// ИД абонентского терминала
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [StringLength(500)]
    [Display(Name = "ИД абонентского терминала")]
    public string? GlonassIdFound
    {
      // GlonassIdFound is computed but, unlike most *Found strings, also carries a 500-character
      // StringLength matching GlonassId.
      get => _GlonassIdFound;
      set
      {
        if (string.Equals(_GlonassIdFound, value, StringComparison.Ordinal)) return;
        _GlonassIdFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.GlonassIdFound);
      }
    }

    /// <summary>
    /// Модель устройства
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [StringLength(500)]
    [Display(Name = "Модель устройства")]
    public string? GlonassModelFound
    {
      // GlonassModelFound is computed and has the same 500-character limit as GlonassModel.
      get => _GlonassModelFound;
      set
      {
        if (string.Equals(_GlonassModelFound, value, StringComparison.Ordinal)) return;
        _GlonassModelFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.GlonassModelFound);
      }
    }

    /// <summary>
    /// Цвет
    /// </summary>
    [MappingName("Цвет")]
    [StringLength(100)]
    public string? Color
    {
      // Color has no Display attribute, unlike the client and vehicle properties. It allows up to
      // 100 characters and has no computed counterpart.
      get => _Color;
      set
      {
        if (string.Equals(_Color, value, StringComparison.Ordinal)) return;
        _Color = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.Color);
      }
    }

    /// <summary>
    /// Количество мест
    /// </summary>
    [MappingName("Количество мест")]
    [StringLength(250)]
    public string? SeatsQty
    {
      // SeatsQty is kept as a string of up to 250 characters, not a number, so text with
      // non-numeric content is stored as is.
      get => _SeatsQty;
      set
      {
        if (string.Equals(_SeatsQty, value, StringComparison.Ordinal)) return;
        _SeatsQty = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.SeatsQty);
      }
    }

    /// <summary>
    /// Привод
    /// </summary>
    [MappingName("Привод")]
    [StringLength(250)]
    public string? DriveType
    {
      // DriveType is raw text of up to 250 characters, with no Display attribute and no typed
      // counterpart.
      get => _DriveType;
      set
      {
        if (string.Equals(_DriveType, value, StringComparison.Ordinal)) return;
        _DriveType = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.DriveType);
      }
    }

    /// <summary>
    /// Файл #
    /// </summary>
    [MappingName("Файл #")]
    [ColumnInvisible(true)]
    [Source(typeof(FileModel), nameof(FileModel.Id), nameof(FileModel.Name))]
    public int FileId
    {
      // FileId is a non-nullable int, so a new instance starts at 0. It is tied through Source to
      // FileModel, and ColumnInvisible hides it from column display.
      get => _FileId;
      set
      {
        // Plain == on a non-nullable int needs no boxing. Setting 0 over the default 0 raises no
        // event.
        if (_FileId == value) return;
        _FileId = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.FileId);
      }
    }

    /// <summary>
    /// № строки
    /// </summary>
    [MappingName("№ строки")]
    public int RowIndex
    {
      // RowIndex has no Display or length attribute. Like FileId it defaults to 0, and with FileId
      // it places the record within a file.
      get => _RowIndex;
      set
      {
        // Only a different integer notifies, so assigning the same index again is silent.
        if (_RowIndex == value) return;
        _RowIndex = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.RowIndex);
      }
    }

    /// <summary>
    /// Номер бланка
    /// </summary>
    [MappingName("Номер бланка")]
    [Display(Name = "№ бланка из файла")]
    public string? BlankNo
    {
      // BlankNo has no StringLength, so its length is not limited by attributes. BlankNoFound
      // holds the computed counterpart.
      get => _BlankNo;
      set
      {
        if (string.Equals(_BlankNo, value, StringComparison.Ordinal)) return;
        _BlankNo = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankNo);
      }
    }

    /// <summary>
    /// Номер доп. бланка 1
    /// </summary>
    [MappingName("Номер доп. бланка 1")]
    [Display(Name = "№ доп. бланка 1 из файла")]
    public string? BlankAddNo
    {
      // BlankAddNo is the first additional form number, raw and unlimited in length.
      get => _BlankAddNo;
      set
      {
        if (string.Equals(_BlankAddNo, value, StringComparison.Ordinal)) return;
        _BlankAddNo = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankAddNo);
      }
    }

    /// <summary>
    /// Номер доп. бланка 2
    /// </summary>
    [MappingName("Номер доп. бланка 2")]
    [Display(Name = "№ доп. бланка 2 из файла")]
    public string? BlankAdd2No
    {
      // BlankAdd2No is the second additional form number and follows the same pattern as
      // BlankAddNo.
      get => _BlankAdd2No;
      set
      {
        if (string.Equals(_BlankAdd2No, value, StringComparison.Ordinal)) return;
        _BlankAdd2No = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankAdd2No);
      }
    }

    /// <summary>
    /// № бланка
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [Display(Name = "№ бланка")]
    public string? BlankNoFound
    {
      // BlankNoFound is computed. Setting BlankNo does not change it.
      get => _BlankNoFound;
      set
      {
        if (string.Equals(_BlankNoFound, value, StringComparison.Ordinal)) return;
        _BlankNoFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankNoFound);
      }
    }

    /// <summary>
    /// № доп. бланка 1
    /// </summary>
    [Display(Name = "№ доп. бланка 1")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? BlankAddNoFound
    {
      // BlankAddNoFound is the computed counterpart of BlankAddNo.
      get => _BlankAddNoFound;
      set
      {
        if (string.Equals(_BlankAddNoFound, value, StringComparison.Ordinal)) return;
        _BlankAddNoFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankAddNoFound);
      }
    }

    /// <summary>
    /// № доп. бланка 2
    /// </summary>
    [Display(Name = "№ доп. бланка 2")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? BlankAdd2NoFound
    {
      // BlankAdd2NoFound is the computed counterpart of BlankAdd2No.
      get => _BlankAdd2NoFound;
      set
      {
        if (string.Equals(_BlankAdd2NoFound, value, StringComparison.Ordinal)) return;
        _BlankAdd2NoFound = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BlankAdd2NoFound);
      }
    }

    /// <summary>
    /// Модель
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [ReadOnly(true)]
    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    public object? ModelIdFoundLookup
    {
      // ModelIdFoundLookup is typed as object, marked ReadOnly, and hidden both as a column and as
      // a property. It is computed and has a public setter, and nothing here keeps it in step with
      // ModelIdFound.
      get => _ModelIdFoundLookup;
      set
      {
        // For objects, Equals returns true for the same reference or when the left value's Equals
        // says so. For a type without its own Equals, a new instance with the same contents counts
        // as a change and notifies.
        if (Equals(_ModelIdFoundLookup, value)) return;
        _ModelIdFoundLookup = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.ModelIdFoundLookup);
      }
    }
    /// <summary>
    /// Кузов
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [ReadOnly(true)]
    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    public object? BodyKindIdFoundLookup
    {
      // BodyKindIdFoundLookup follows the same pattern as ModelIdFoundLookup, as the object
      // companion of BodyKindIdFound.
      get => _BodyKindIdFoundLookup;
      set
      {
        // The same object equality rule applies here: when the stored value is null, only a null
        // value returns early.
        if (Equals(_BodyKindIdFoundLookup, value)) return;
        _BodyKindIdFoundLookup = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.BodyKindIdFoundLookup);
      }
    }
    /// <summary>
    /// Двигатель
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [ReadOnly(true)]
    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    public object? EngineIdFoundLookup
    {
      // EngineIdFoundLookup is the hidden, read-only, computed object companion of EngineIdFound,
      // with the same setter behaviour as the other two lookups.
      get => _EngineIdFoundLookup;
      set
      {
        if (Equals(_EngineIdFoundLookup, value)) return;
        _EngineIdFoundLookup = value;
        OnPropertyChanged(ClaimExcelModelMetadata.PropertyNames.EngineIdFoundLookup);
      }
    }
  }
}
