/*
 * Base for all models: the key Id, the audit fields CreatedBy and Created, an optimistic lock
 * counter, and INotifyPropertyChanged. Every change notification goes through
 * OnPropertyChanged(string), whether it is reached from the alias methods, the Set helper or a
 * name taken through the dynamic PropertyNames object. That object answers any member access with
 * the member's own name.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace JalriTo;

public class BaseModel : INotifyPropertyChanged
{
    /// <summary>
    /// ColumnVisibleIndex 0 puts Id first; CreatedBy and Created use 999 and 998 to stay last.
    /// </summary>
    [Display(Name = "#")]
    [ReadOnly(true)]
    [Key]
    [ColumnVisibleIndex(0)]
    public int Id
    {
        get;
        set
        {
            // Id is an int, so == compares values directly without boxing.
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
    /// Hidden from property grids by Browsable(false) but still notifies when it changes.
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

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The ?. call makes raising an event with no subscribers a no-op.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // The models raise PropertyChanged under these other names too; each one hands on to
    // OnPropertyChanged.
    protected void DoPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    protected void OnChanged(string propertyName) => OnPropertyChanged(propertyName);

    /// <summary>
    /// For the property that the lambda reads, as in OnPropertyChanged(x => x.Name).
    /// </summary>
    protected void OnPropertyChanged(Func<dynamic, object?> property) => OnPropertyChanged((string)property(PropertyNames.Instance));

    /// <summary>
    /// Stores a changed value and raises PropertyChanged for it; false when the value is unchanged.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // EqualityComparer<T>.Default compares T without boxing; strings compare by content and
        // reference types without Equals overrides compare by reference.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Property names as the models write them: Props.Name, Properties.Name and __Property.Name
    /// all give "Name".
    /// </summary>
    protected static dynamic Props => PropertyNames.Instance;

    protected static dynamic Properties => PropertyNames.Instance;

    protected static dynamic __Property => PropertyNames.Instance;

    /// <summary>
    /// Any member read on this object returns its name, so x =&gt; x.Name yields "Name" and the
    /// string cast in the lambda overload succeeds. A lambda that returns anything other than a
    /// member read fails that cast.
    /// </summary>
    private sealed class PropertyNames : DynamicObject
    {
        /// <summary>
        /// The object keeps no state, so one shared instance serves every call.
        /// </summary>
        public static readonly PropertyNames Instance = new();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = binder.Name;
            // Returning true for every name means no member access on this object can fail at run
            // time.
            return true;
        }
    }
}
