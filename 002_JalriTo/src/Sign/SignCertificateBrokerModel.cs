/*
 * Maps one broker-to-certificate link. BrokerId and CertificateId are the editable foreign keys.
 * The broker name, certificate owner, validity dates, active flag, serial number and thumbprint
 * are marked Computed, so EF reads them back from the database but leaves them out of inserts and
 * updates. Every property uses one pattern: the setter writes its backing field and raises
 * OnPropertyChanged only when the new value differs, so a bound view gets one notification per
 * real change.
 */
using JalriTo.Attributes;
using JalriTo.Sign;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Sign;

[Display(Name = "Сертификаты брокеров")]
[Table("sign_certificates_brokers")]
[UseView]
[MenuPath("RefMenu|Электронная подпись", Order = 2)]
public class SignCertificateBrokerModel : BaseModel
{
	[Display(Name = "Брокер #")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(BrokerModel), "Id", "Name")]
	public int BrokerId
	{
		get;
		// `field` is the property's own backing store; comparing first means that setting BrokerId
		// to 5 when it already holds 5 raises nothing.
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(BrokerId));
			}
		}
	}

	/// <summary>
	/// Computed, so assigning it changes only the in-memory object; to point the row at another
	/// broker, set BrokerId instead.
	/// </summary>
	[Display(Name = "Брокер")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	[RefSource(nameof(BrokerId), nameof(BrokerModel.Name))]
	public string BrokerName
	{
		get;
		set
		{
			// string.Equals on two strings is ordinal and case-sensitive and treats two nulls as
			// equal, so changing "abc" to "ABC" notifies but null to null does not.
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(BrokerName));
			}
		}
	}

	[Display(Name = "Сертификат #")]
	[Required]
	[ColumnInvisible(true)]
	[Source(typeof(SignCertificateModel), "Id", "OwnerName")]
	public int CertificateId
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(CertificateId));
			}
		}
	}

	[Display(Name = "Владелец (по сертификату)")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string OwnerName
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(OwnerName));
			}
		}
	}

	[Display(Name = "Действителен с")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? ValidFrom
	{
		get;
		set
		{
			// Lifted comparison on DateTime?: null to a date, or a date to null, counts as a
			// change; null to null does not.
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ValidFrom));
			}
		}
	}

	[Display(Name = "Действителен по")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? ValidTo
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(ValidTo));
			}
		}
	}

	[Display(Name = "Ключ действует по")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public DateTime? KeyValidTo
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(KeyValidTo));
			}
		}
	}

	[Display(Name = "Действует")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public bool CertificateIsActive
	{
		get;
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(nameof(CertificateIsActive));
			}
		}
	}

	[Display(Name = "Серийный номер")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string SerialNumber
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(SerialNumber));
			}
		}
	}

	[Display(Name = "Отпечаток")]
	[ReadOnly(true)]
	[PropertyInvisible(true)]
	[ColumnInvisible(true)]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public string Thumbprint
	{
		get;
		set
		{
			if (!string.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(nameof(Thumbprint));
			}
		}
	}
}
