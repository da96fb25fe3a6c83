/*
 * Represents one stored electronic-signature certificate as a row of sign_certificates: owner
 * name, validity dates, key expiry, active flag, thumbprint, serial number, issuer, subject and
 * the raw certificate bytes. Each setter compares the incoming value with its backing field and
 * raises a change notification only when they differ, so assigning an equal value again stays
 * silent. Every property except IsActive and RawData is marked ReadOnly, and only KeyValidTo and
 * IsActive lack Required.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Sign;

[Display(Name = "Сертификаты ЭП")]
[Table("sign_certificates")]
[MenuPath("RefMenu|Электронная подпись", 999, false, null, MenuFormType.List, Order = 0)]
public class SignCertificateModel : BaseModel
{
	#region PRIVATE_FIELDS

	private string _ownerName;
	private DateTime _validFrom;
	private DateTime _validTo;
	private DateTime? _keyValidTo;
	/// <summary>
	/// A freshly constructed certificate counts as active until IsActive is explicitly set to
	/// false.
	/// </summary>
	private bool _isActive = true;
	private string _thumbprint;
	private string _serialNumber;
	private string _issuer;
	private string _subject;
	private byte[]? _rawData;

	#endregion
	#region PUBLIC_PROPERTIES

	[Display(Name = "Владелец (по сертификату)")]
	[Required]
	[StringLength(250)]
	[ReadOnly(true)]
	public string OwnerName
	{
		get { return _ownerName; }
		set { 
				// The ordinal comparison is case-sensitive, so changing "abc" to "ABC" counts as a
				// change, while null to null does not.
				if (string.Equals(_ownerName, value, StringComparison.Ordinal)) return;
				_ownerName = value;
 
				OnPropertyChanged(Properties. OwnerName);
			}
	}

	[Display(Name = "Действителен с")]
	[Required]
	[ReadOnly(true)]
	public DateTime ValidFrom
	{
		get { return _validFrom; }
		set { 
				// DateTime.Equals compares ticks only, so a value that differs just in Kind (local
				// versus UTC with the same ticks) is treated as unchanged and raises nothing.
				if (DateTime.Equals(_validFrom, value)) return;
				_validFrom = value;
 
				OnPropertyChanged(Properties. ValidFrom);
			}
	}

	[Display(Name = "Действителен по")]
	[Required]
	[ReadOnly(true)]
	public DateTime ValidTo
	{
		get { return _validTo; }
		set { 
				if (DateTime.Equals(_validTo, value)) return;
				_validTo = value;
 
				OnPropertyChanged(Properties. ValidTo);
			}
	}

	[Display(Name = "Ключ действует по")]
	[ReadOnly(true)]
	public DateTime? KeyValidTo
	{
		get { return _keyValidTo; }
		set { 
				// Nullable.Equals treats two nulls as equal and null against any date as
				// different, so clearing the date does raise a notification.
				if (Nullable.Equals(_keyValidTo, value)) return;
				_keyValidTo = value;
 
				OnPropertyChanged(Properties. KeyValidTo);
			}
	}

	[Display(Name = "Действует")]
	public bool IsActive
	{
		get { return _isActive; }
		set { 
				if (_isActive == value) return;
				_isActive = value;
 
				OnPropertyChanged(Properties. IsActive);
			}
	}

	/// <summary>
	/// The 40-character limit fits a 20-byte SHA-1 thumbprint written as hexadecimal.
	/// </summary>
	[Display(Name = "Отпечаток")]
	[Required]
	[StringLength(40)]
	[ReadOnly(true)]
	public string Thumbprint
	{
		get { return _thumbprint; }
		set { 
				if (string.Equals(_thumbprint, value, StringComparison.Ordinal)) return;
				_thumbprint = value;
 
				OnPropertyChanged(Properties. Thumbprint);
			}
	}

	[Display(Name = "Серийный номер")]
	[Required]
	[StringLength(128)]
	[ReadOnly(true)]
	public string SerialNumber
	{
		get { return _serialNumber; }
		set { 
				if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
				_serialNumber = value;
 
				OnPropertyChanged(Properties. SerialNumber);
			}
	}

	[Display(Name = "Издатель")]
	[Required]
	[StringLength(1000)]
	[ReadOnly(true)]
	[ColumnInvisible(true)]
	public string Issuer
	{
		get { return _issuer; }
		set { 
				if (string.Equals(_issuer, value, StringComparison.Ordinal)) return;
				_issuer = value;
 
				OnPropertyChanged(Properties. Issuer);
			}
	}

	[Display(Name = "Субъект")]
	[Required]
	[StringLength(1000)]
	[ReadOnly(true)]
	[ColumnInvisible(true)]
	public string Subject
	{
		get { return _subject; }
		set { 
				if (string.Equals(_subject, value, StringComparison.Ordinal)) return;
				_subject = value;
 
				OnPropertyChanged(Properties. Subject);
			}
	}

	[Display(Name = "Сертификат")]
	[Required]
	[ColumnInvisible(true)]
	[PropertyInvisible(true)]
	public byte[]? RawData
	{
		get { return _rawData; }
		set { 
				// object.Equals on arrays compares references: assigning a new array with
				// identical bytes still raises a notification, while changing bytes inside the
				// current array raises none.
				if (object.Equals(_rawData, value)) return;
				_rawData = value;
 
				OnPropertyChanged(Properties. RawData);
			}
	}

	#endregion
}
