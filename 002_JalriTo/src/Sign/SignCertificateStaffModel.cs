/*
 * Represents the link between a staff member and a signature certificate, mapped to
 * sign_certificates_staff and marked with UseView. StaffId and CertificateId are the only required
 * properties. Every other property is ReadOnly and marked DatabaseGenerated as Computed, which in
 * the data-annotation schema means the store supplies those values rather than the application.
 * The computed properties repeat certificate details such as owner, validity dates, active flag,
 * serial number and thumbprint. Setters follow one pattern: assign and notify only when the new
 * value differs from the backing field.
 */
using JalriTo.Attributes;
using JalriTo.Laboratory;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Sign;

[Display(Name = "Сертификаты сотрудников")]
[Table("sign_certificates_staff")]
[UseView]
[MenuPath("RefMenu|Электронная подпись", 999, false, null, MenuFormType.List, Order = 1)]
public class SignCertificateStaffModel : BaseModel
{
	#region PRIVATE_FIELDS

	/// <summary>
	/// Both ids default to zero until set, and Required never rejects a non-nullable int because it
	/// can't be null, so zero passes validation.
	/// </summary>
	private int _staffId;
	private string _staffName;
	private int _certificateId;
	private string _ownerName;
	private DateTime? _validFrom;
	private DateTime? _validTo;
	private DateTime? _keyValidTo;
	/// <summary>
	/// Defaults to false, unlike IsActive on the certificate model, so a link whose computed values
	/// are not loaded reads as inactive.
	/// </summary>
	private bool _certificateIsActive;
	private string _serialNumber;
	private string _thumbprint;

	#endregion
	#region PUBLIC_PROPERTIES

	[Display(Name = "Сотрудник #")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(StaffModel), "Id", "Name")]
	public int StaffId
	{
		get { return _staffId; }
		set { 
				// Integer ids compare by value, so reassigning the same id raises no notification.
				if (_staffId == value) return;
				_staffId = value;
 
				OnPropertyChanged(Properties. StaffId);
			}
	}

	[Display(Name = "Сотрудник")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	[RefSource("StaffId", "Name")]
	public string StaffName
	{
		get { return _staffName; }
		set { 
				if (string.Equals(_staffName, value, StringComparison.Ordinal)) return;
				_staffName = value;
 
				OnPropertyChanged(Properties. StaffName);
			}
	}

	[Display(Name = "Сертификат #")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(SignCertificateModel), "Id", "OwnerName")]
	public int CertificateId
	{
		get { return _certificateId; }
		set { 
				if (_certificateId == value) return;
				_certificateId = value;
 
				OnPropertyChanged(Properties. CertificateId);
			}
	}

	[Display(Name = "Владелец (по сертификату)")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string OwnerName
	{
		get { return _ownerName; }
		set { 
				if (string.Equals(_ownerName, value, StringComparison.Ordinal)) return;
				_ownerName = value;
 
				OnPropertyChanged(Properties. OwnerName);
			}
	}

	[Display(Name = "Действителен с")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? ValidFrom
	{
		get { return _validFrom; }
		set { 
				if (Nullable.Equals(_validFrom, value)) return;
				_validFrom = value;
 
				OnPropertyChanged(Properties. ValidFrom);
			}
	}

	[Display(Name = "Действителен по")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? ValidTo
	{
		get { return _validTo; }
		set { 
				if (Nullable.Equals(_validTo, value)) return;
				_validTo = value;
 
				OnPropertyChanged(Properties. ValidTo);
			}
	}

	[Display(Name = "Ключ действует по")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? KeyValidTo
	{
		get { return _keyValidTo; }
		set { 
				if (Nullable.Equals(_keyValidTo, value)) return;
				_keyValidTo = value;
 
				OnPropertyChanged(Properties. KeyValidTo);
			}
	}

	[Display(Name = "Действует")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public bool CertificateIsActive
	{
		get { return _certificateIsActive; }
		set { 
				if (_certificateIsActive == value) return;
				_certificateIsActive = value;
 
				OnPropertyChanged(Properties. CertificateIsActive);
			}
	}

	[Display(Name = "Серийный номер")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string SerialNumber
	{
		get { return _serialNumber; }
		set { 
				if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
				_serialNumber = value;
 
				OnPropertyChanged(Properties. SerialNumber);
			}
	}

	[Display(Name = "Отпечаток")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string Thumbprint
	{
		get { return _thumbprint; }
		set { 
				if (string.Equals(_thumbprint, value, StringComparison.Ordinal)) return;
				_thumbprint = value;
 
				OnPropertyChanged(Properties. Thumbprint);
			}
	}

	#endregion
}
