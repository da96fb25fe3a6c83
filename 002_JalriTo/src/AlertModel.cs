/*
 * Holds one row of the alerts table: a header, message text, an AlertType kind, a date, and an
 * optional Source name with SourceId for the object the alert concerns. Each setter returns early
 * when the new value equals the stored one; otherwise it stores the value and raises
 * PropertyChanged through BaseModel, so bound views refresh only on real changes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo;

[Display(Name = "Уведомления")]
[Table("alerts")]
public class AlertModel : BaseModel
{
    [Display(Name = "Текст")]
    [Required]
    public string? Message
    {
        get;
        set
        {
            // Static Equals(object, object) compares strings by content, so assigning an equal but
            // separate string instance raises no event.
            if (Equals(value, field))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    [Display(Name = "Заголовок")]
    [Required]
    public string? Header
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

    [Display(Name = "Тип")]
    [Required]
    [EnumDataType(typeof(AlertType))]
    public AlertType Type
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
    /// Source is limited to 128 characters but is not Required, so null passes validation.
    /// </summary>
    [Display(Name = "Наименование объекта")]
    [StringLength(128)]
    public string? Source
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
    /// SourceId is a plain int, so it reads 0 until it is assigned.
    /// </summary>
    [Display(Name = "Идентификатор объекта")]
    public int SourceId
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

    [Display(Name = "Дата")]
    [Required]
    public DateTime Dated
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
