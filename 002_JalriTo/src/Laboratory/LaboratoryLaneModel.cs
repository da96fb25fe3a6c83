/*
 * Describes a laboratory lane, mapped to the laboratory_lanes table and tied to one laboratory
 * address through LaboratoryAddressId. Only LaboratoryAddressId and Name carry validation and can
 * be edited. LaboratoryName, LaboratoryAddressName and DisplayName are computed by the database
 * and marked read-only. Each setter compares with the stored value first and calls
 * OnPropertyChanged only on a change.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Линии лаборатории")]
    [Table("laboratory_lanes")]
    [UseView]
    [MenuPath("RefMenu|Лаборатории", 3, false)]
    public class LaboratoryLaneModel : BaseModel
    {
        private string _laboratoryName;
        private int _laboratoryAddressId;
        private string _laboratoryAddressName;
        private string _name;
        private string _displayName;
        
        /// <summary>
        /// This class holds no laboratory key and this property has no RefSource, so the text
        /// arrives only from the database as a computed value.
        /// </summary>
        [Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string LaboratoryName
        {
            get { return _laboratoryName; }
            set
            {
                if (string.Equals(_laboratoryName, value, System.StringComparison.Ordinal)) return;
                _laboratoryName = value;
                OnPropertyChanged(nameof(LaboratoryName));
            }
        }

        /// <summary>
        /// The Source attribute names LaboratoryAddressModel with its Id and Name;
        /// LaboratoryAddressName below refers to the same Name through RefSource.
        /// </summary>
        [Display(Name = "Адрес лаборатории #")]
        [Source(typeof(LaboratoryAddressModel), nameof(LaboratoryAddressModel.Id), nameof(LaboratoryAddressModel.Name))]
        [ColumnInvisible(true)]
        [DefaultValueName("LaboratoryAddressId")]
        [Required]
        public int LaboratoryAddressId
        {
            get { return _laboratoryAddressId; }
            set
            {
                if (_laboratoryAddressId == value) return;
                _laboratoryAddressId = value;
                OnPropertyChanged(nameof(LaboratoryAddressId));
            }
        }

        [Display(Name = "Адрес лаборатории")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(LaboratoryAddressId), nameof(LaboratoryAddressModel.Name))]
        public string LaboratoryAddressName
        {
            get { return _laboratoryAddressName; }
            set
            {
                if (string.Equals(_laboratoryAddressName, value, System.StringComparison.Ordinal)) return;
                _laboratoryAddressName = value;
                OnPropertyChanged(nameof(LaboratoryAddressName));
            }
        }

        [Display(Name = "Наименование")]
        [Required]
        [StringLength(300)]
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, System.StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        
        /// <summary>
        /// Read-only, hidden by both Invisible attributes and computed by the database, so it is
        /// only ever loaded, never entered.
        /// </summary>
        [Display(Name = "Наименование для справочников")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (string.Equals(_displayName, value, System.StringComparison.Ordinal))
                    return;

                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }
}
