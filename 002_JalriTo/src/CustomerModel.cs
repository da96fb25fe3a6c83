/*
 * Defines the persisted counterparty record for the customers table: names, registration codes,
 * signatory details, bank account and contacts, each a nullable string with Display, length and
 * group attributes. The attributes set validation limits and the "{Tabs}/..." group each field
 * appears under. Every property follows one pattern: a private backing field, a getter that
 * returns it, and a setter that exits on an equal value and otherwise stores it and raises change
 * notification through the base class. Listeners therefore hear only of real changes.
 */
namespace JalriTo
{
    /// <summary>
    /// Контрагент
    /// </summary>
    [Schema.Table("customers")]
    [Display(Name = "Контрагенты")]
    [Attributes.MenuPath("RefMenu")]
    public class CustomerModel : BaseModel
    {
		/// <summary>
		/// All backing fields start as null and are private, so within this class only the property
		/// setters write them, and each such write raises a notification.
		/// </summary>
		private string? _name;
		private string? _fullName;
		private string? _inn;
		private string? _kpp;
		private string? _ogrn;
		private string? _okpo;
		private string? _boss;
		private string? _bossRod;
		private string? _bossShort;
		private string? _bossShortRod;
		private string? _bossPosition;
		private string? _bossPositionRod;
		private string? _bossBasis;
		private string? _bankName;
		private string? _bankBik;
		private string? _bankCA;
		private string? _bankAccount;
		private string? _address;
		private string? _phone;
		private string? _fax;
		private string? _email;

		/// <summary>
		/// Name is one of only two Required properties here (BossBasis is the other), limited to
		/// 500 characters.
		/// </summary>
		[Display(Name = "Наименование")]
		[StringLength(500)]
		[Required]
		public string? Name
		{
			get => _name;
			// string.Equals is ordinal and case-sensitive and treats two nulls as equal: assigning
			// "abc" over "abc" returns early with no event, while "abc" over "ABC" or null over ""
			// stores and notifies. The field is written before OnPropertyChanged runs, so handlers
			// read the new value.
			set { if (string.Equals(_name, value)) return; _name = value; OnPropertyChanged(x => x.Name); }
		}

		[Display(Name = "Полное наименование")]
		[StringLength(500)]
		public string? FullName
		{
			get => _fullName;
			set { if (string.Equals(_fullName, value)) return; _fullName = value; OnPropertyChanged(x => x.FullName); }
		}

		/// <summary>
		/// StringLength sets only a maximum here, so Inn values of 10 and 12 characters both pass;
		/// StringLength also accepts null, so the field may stay empty.
		/// </summary>
		[Display(Name = "ИНН", GroupName = "{Tabs}/Реквизиты")]
		[StringLength(12)]
		public string? Inn
		{
			get => _inn;
			set { if (string.Equals(_inn, value)) return; _inn = value; OnPropertyChanged(x => x.Inn); }
		}

		[Display(Name = "КПП", GroupName = "{Tabs}/Реквизиты")]
		[StringLength(9)]
		public string? Kpp
		{
			get => _kpp;
			set { if (string.Equals(_kpp, value)) return; _kpp = value; OnPropertyChanged(x => x.Kpp); }
		}

		[Display(Name = "ОГРН", GroupName = "{Tabs}/Реквизиты")]
		[StringLength(15)]
		public string? Ogrn
		{
			get => _ogrn;
			set { if (string.Equals(_ogrn, value)) return; _ogrn = value; OnPropertyChanged(x => x.Ogrn); }
		}

		[Display(Name = "ОКПО", GroupName = "{Tabs}/Реквизиты")]
		[StringLength(14)]
		public string? Okpo
		{
			get => _okpo;
			set { if (string.Equals(_okpo, value)) return; _okpo = value; OnPropertyChanged(x => x.Okpo); }
		}

		[Display(Name = "Руководитель", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? Boss
		{
			get => _boss;
			set { if (string.Equals(_boss, value)) return; _boss = value; OnPropertyChanged(x => x.Boss); }
		}

		/// <summary>
		/// The Rod properties hold the forms their Display names label as genitive case; nothing
		/// here derives them from the properties above, so each must be set on its own.
		/// </summary>
		[Display(Name = "Руководитель (род.падеж)", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? BossRod
		{
			get => _bossRod;
			set { if (string.Equals(_bossRod, value)) return; _bossRod = value; OnPropertyChanged(x => x.BossRod); }
		}

		[Display(Name = "Руководитель, фамилия и инициалы", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? BossShort
		{
			get => _bossShort;
			set { if (string.Equals(_bossShort, value)) return; _bossShort = value; OnPropertyChanged(x => x.BossShort); }
		}

		[Display(Name = "Руководитель, фамилия и инициалы (род.падеж)", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? BossShortRod
		{
			get => _bossShortRod;
			set { if (string.Equals(_bossShortRod, value)) return; _bossShortRod = value; OnPropertyChanged(x => x.BossShortRod); }
		}

		[Display(Name = "Должность", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? BossPosition
		{
			get => _bossPosition;
			set { if (string.Equals(_bossPosition, value)) return; _bossPosition = value; OnPropertyChanged(x => x.BossPosition); }
		}

		[Display(Name = "Должность (род.падеж)", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		public string? BossPositionRod
		{
			get => _bossPositionRod;
			set { if (string.Equals(_bossPositionRod, value)) return; _bossPositionRod = value; OnPropertyChanged(x => x.BossPositionRod); }
		}

		/// <summary>
		/// Required and given a default-value name equal to the property's own name; an empty or
		/// null basis fails validation even though the other signatory fields are optional.
		/// </summary>
		[Display(Name = "Действует на основании", GroupName = "{Tabs}/Подписи")]
		[StringLength(300)]
		[Required]
		[Attributes.DefaultValueName("BossBasis")]
		public string? BossBasis
		{
			get => _bossBasis;
			set { if (string.Equals(_bossBasis, value)) return; _bossBasis = value; OnPropertyChanged(x => x.BossBasis); }
		}

		[Display(Name = "Банк", GroupName = "{Tabs}/Банковский счет")]
		[StringLength(300)]
		public string? BankName
		{
			get => _bankName;
			set { if (string.Equals(_bankName, value)) return; _bankName = value; OnPropertyChanged(x => x.BankName); }
		}

		/// <summary>
		/// MinimumLength equal to the maximum makes the length exact: a 9-character BIK passes, an
		/// 8-character one fails; null still passes because the property is not Required.
		/// </summary>
		[Display(Name = "Банк, БИК", ShortName = "БИК", GroupName = "{Tabs}/Банковский счет")]
		[StringLength(9, MinimumLength = 9)]
		public string? BankBik
		{
			get => _bankBik;
			set { if (string.Equals(_bankBik, value)) return; _bankBik = value; OnPropertyChanged(x => x.BankBik); }
		}

		/// <summary>
		/// This and BankAccount both demand exactly 20 characters, so a value of 19 or 21
		/// characters fails validation while null is accepted.
		/// </summary>
		[Display(Name = "Банк, к/с", ShortName = "К/с", GroupName = "{Tabs}/Банковский счет")]
		[StringLength(20, MinimumLength = 20)]
		public string? BankCA
		{
			get => _bankCA;
			set { if (string.Equals(_bankCA, value)) return; _bankCA = value; OnPropertyChanged(x => x.BankCA); }
		}

		[Display(Name = "Банк, счет", ShortName = "Счет", GroupName = "{Tabs}/Банковский счет")]
		[StringLength(20, MinimumLength = 20)]
		public string? BankAccount
		{
			get => _bankAccount;
			set { if (string.Equals(_bankAccount, value)) return; _bankAccount = value; OnPropertyChanged(x => x.BankAccount); }
		}

		[Display(Name = "Адрес", GroupName = "{Tabs}/Контакты")]
		[StringLength(500)]
		public string? Address
		{
			get => _address;
			set { if (string.Equals(_address, value)) return; _address = value; OnPropertyChanged(x => x.Address); }
		}

		[Display(Name = "Телефон", GroupName = "{Tabs}/Контакты")]
		[StringLength(500)]
		public string? Phone
		{
			get => _phone;
			set { if (string.Equals(_phone, value)) return; _phone = value; OnPropertyChanged(x => x.Phone); }
		}

		[Display(Name = "Факс", GroupName = "{Tabs}/Контакты")]
		[StringLength(500)]
		public string? Fax
		{
			get => _fax;
			set { if (string.Equals(_fax, value)) return; _fax = value; OnPropertyChanged(x => x.Fax); }
		}

		[Display(Name = "Email", GroupName = "{Tabs}/Контакты")]
		[StringLength(500)]
		public string? Email
		{
			get => _email;
			set { if (string.Equals(_email, value)) return; _email = value; OnPropertyChanged(x => x.Email); }
		}
    }
}
