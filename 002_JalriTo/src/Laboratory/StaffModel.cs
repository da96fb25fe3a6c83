/*
 * Describes a laboratory staff member, mapped to the staff table and tied to one laboratory
 * through LaboratoryId. It keeps four name forms: the full name, its genitive form, initials with
 * surname, and that form's genitive. Only the full and short forms are required. LaboratoryName
 * and Name are computed by the database and read-only. Its Policy attribute names LaboratoryId
 * under the same policy name as LaboratoryBrokerModel. Each setter compares first and calls
 * OnPropertyChanged only on a change.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Сотрудники")]
    [Table("staff")]
    [MenuPath("RefMenu|Лаборатории", 5, false)]
    [UseView]
    [Policy("LaboratoryId", "LaboratoryPolicy")]
    public class StaffModel : BaseModel
    {
        /// <summary>
        /// Backing fields; LaboratoryId starts at 0 and each name field at null.
        /// </summary>
        private int _laboratoryId;
        private string _laboratoryName;
        private string _nameFull;
        private string _nameRod;
        private string _nameShort;
        private string _nameShortRod;
        private string _name;
        
        
        [Display(Name = "Лаборатория #")]
        [Required]
        [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
        [ColumnInvisible(true)]
        [DefaultValueName("LaboratoryId")]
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

        [Display(Name = "ФИО")]
        [Required]
        [StringLength(300)]
        public string NameFull
        {
            get { return _nameFull; }
            set
            {
                if (string.Equals(_nameFull, value, System.StringComparison.Ordinal)) return;
                _nameFull = value;
                OnPropertyChanged(nameof(NameFull));
            }
        }

        [Display(Name = "ФИО (род.падеж)")]
        [StringLength(300)]
        public string NameRod
        {
            get { return _nameRod; }
            set
            {
                if (string.Equals(_nameRod, value, System.StringComparison.Ordinal)) return;
                _nameRod = value;
                OnPropertyChanged(nameof(NameRod));
            }
        }
        
        [Display(Name = "Инициалы и фамилия")]
        [Required]
        [StringLength(300)]
        public string NameShort
        {
            get { return _nameShort; }
            set
            {
                if (string.Equals(_nameShort, value, System.StringComparison.Ordinal)) return;
                _nameShort = value;
                OnPropertyChanged(nameof(NameShort));
            }
        }
        
        [Display(Name = "Инициалы и фамилия (род. падеж)")]
        [StringLength(300)]
        public string NameShortRod
        {
            get { return _nameShortRod; }
            set
            {
                if (string.Equals(_nameShortRod, value, System.StringComparison.Ordinal)) return;
                _nameShortRod = value;
                OnPropertyChanged(nameof(NameShortRod));
            }
        }

        [Display(Name = "Наименование")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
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
    }
}
