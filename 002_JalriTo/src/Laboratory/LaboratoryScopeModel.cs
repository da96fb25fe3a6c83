/*
 * Describes one accreditation entry, mapped to the laboratory_scope table: a laboratory is
 * accredited for one test indicator from DateBegin, with an optional DateEnd. LaboratoryId and
 * IndicatorId are the stored keys. LaboratoryName and IndicatorName are computed by the database
 * and refer back to those keys through RefSource. Each property, including the two one-line date
 * properties, calls OnPropertyChanged only when the new value differs from the stored one.
 */
using JalriTo.Attributes;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Gosts;
using System.ComponentModel;


namespace JalriTo.Laboratory
{
    [Display(Name = "Область аккредитации")]
    [Table("laboratory_scope")]
    [UseView]
    [MenuPath("RefMenu|Лаборатории", 9, false)]
    public class LaboratoryScopeModel : BaseModel
    {
        /// <summary>
        /// Backing fields; the ids start at 0, DateBegin at DateTime.MinValue and DateEnd at null.
        /// </summary>
        private int _laboratoryId;
        private string _laboratoryName;
        private int _indicatorId;
        private string _indicatorName;
        private DateTime _dateBegin;
        private DateTime? _dateEnd;
        
        [Display(Name = "Лаборатория #")]
        [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
        [ColumnInvisible(true)]
        [Required]
        public int LaboratoryId
        {
            get { return _laboratoryId; }
            set
            {
                if (_laboratoryId == value) return;
                _laboratoryId = value;
                OnPropertyChanged(nameof(LaboratoryId));
            }
        }

        [Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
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
        /// The Source attribute names TestIndicatorModel with its Id and DisplayName; as an int,
        /// the key passes [Required] even at 0.
        /// </summary>
        [Display(Name = "Показатель #")]
        [Source(typeof(TestIndicatorModel), nameof(TestIndicatorModel.Id), nameof(TestIndicatorModel.DisplayName))]
        [ColumnInvisible(true)]
        [Required]
        public int IndicatorId
        {
            get { return _indicatorId; }
            set
            {
                if (_indicatorId == value) return;
                _indicatorId = value;
                OnPropertyChanged(nameof(IndicatorId));
            }
        }
        
        [Display(Name = "Показатель")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(IndicatorId), nameof(TestIndicatorModel.Name))]
        public string IndicatorName
        {
            get { return _indicatorName; }
            set
            {
                if (string.Equals(_indicatorName, value, System.StringComparison.Ordinal)) return;
                _indicatorName = value;
                OnPropertyChanged(nameof(IndicatorName));
            }
        }
        
        [Display(Name = "Аккредитован с")]
        [DefaultValueName("Now")]
        [Required]
        public DateTime DateBegin { get { return _dateBegin; } set { if (DateTime.Equals(_dateBegin, value)) return; _dateBegin = value; OnPropertyChanged(nameof(DateBegin)); } }
        [Display(Name = "Аккредитован по")]
        public DateTime? DateEnd { get { return _dateEnd; } set { if (Nullable.Equals(_dateEnd, value)) return; _dateEnd = value; OnPropertyChanged(nameof(DateEnd)); } }
    }
}
