/*
 * Stores an email address linked to a broker in the brokers_emails table, with an optional
 * comment. Setters notify only on real changes through BaseModel. The SourceAttribute on BrokerId
 * is what lets attachment paths passing through this model resolve to BrokerModel.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using JalriTo.Interfaces;

namespace JalriTo;

[Display(Name = "Почта брокера")]
[Table("brokers_emails")]
public class BrokerEmailModel : BaseModel, ICommentsModel
{
    /// <summary>
    /// Source names BrokerModel with Id as the stored key and Name for display.
    /// AttachedFilesCatalog.TryParsePath follows its Type from a "BrokerId" path segment.
    /// </summary>
    [Display(Name = "Брокер #")]
    [Required]
    [ColumnInvisible(true)]
    [Source(typeof(BrokerModel), nameof(BrokerModel.Id), nameof(BrokerModel.Name))]
    public int BrokerId
    {
        get;
        set
        {
            if (value == field)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The address is checked by Required, a 500-character limit and EmailAddress with a custom
    /// message; Required rejects null and empty text before the format check matters.
    /// </summary>
    [Display(Name = "Адрес")]
    [Required]
    [StringLength(500)]
    [EmailAddress(ErrorMessage = "Это не похоже на адрес почты")]
    public string? Email
    {
        get;
        set
        {
            if (Equals(value, field))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Comments is optional and capped at 500 characters.
    /// </summary>
    [Display(Name = "Комментарий")]
    [StringLength(500)]
    public string? Comments
    {
        get;
        set
        {
            if (Equals(value, field))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }
}
