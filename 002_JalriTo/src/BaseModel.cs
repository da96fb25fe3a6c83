using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace JalriTo;

public class BaseModel : INotifyPropertyChanged
{
    [Display(Name = "#")]
    [ReadOnly(true)]
    [Key]
    [ColumnVisibleIndex(0)]
    public int Id
    {
        get;
        set
        {
            // The event fires only on a real change and after the field is stored, so handlers
            // read the new value.
            if (value == field)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    [Display(Name = "Ответственный #")]
    [ReadOnly(true)]
    [StringLength(128)]
    [ColumnVisibleIndex(999)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? CreatedBy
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

    [Display(Name = "Дата создания")]
    [DisplayFormat(DataFormatString = "dd.MM.yyyy HH:mm:ss")]
    [ReadOnly(true)]
    [ColumnVisibleIndex(998)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime? Created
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
    /// Hidden from property grids by Browsable(false).
    /// </summary>
    [Browsable(false)]
    public int? OptimisticLockField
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

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property. Pass a name explicitly for a dependent
    /// property, as BaseDocModel does for GlIcon.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // ?. reads the handler once, so an unsubscribe between the check and the call cannot cause
        // a null call.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
