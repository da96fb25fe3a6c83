/*
 * Base for document models that may be linked to a header record. HeaderId records that link, and
 * the computed GlIcon exposes it as an image for list columns.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Text.Json.Serialization;

namespace JalriTo;

public class BaseDocModel : BaseModel
{
    [Display(Name = "Заголовок #")]
    [ReadOnly(true)]
    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    public int? HeaderId
    {
        get;
        set
        {
            if (Equals(value, field))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(GlIcon));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// GlIcon is computed from HeaderId: null gives Resources.empty and any value gives
    /// Resources.provided. It is excluded from both JSON serializers and marked as computed for the
    /// database.
    /// </summary>
    [Display(Name = " ")]
    [ColumnVisibleIndex(1)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public Image? GlIcon => this.HeaderId == null ? Resources.empty : Resources.provided;
}
