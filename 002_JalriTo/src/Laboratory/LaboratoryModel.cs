/*
 * Describes a laboratory, mapped to the laboratories table, with its name, full name,
 * accreditation record number, phone, email and the customer it belongs to through CustomerId.
 * Other models in this namespace refer to a laboratory by its Id and show its Name, so Name is the
 * label in their lookups. The Policy attribute names Id here, while StaffModel and
 * LaboratoryBrokerModel pass their LaboratoryId under the same policy name. Each setter stores a
 * value and calls OnPropertyChanged only when it differs from the stored one.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Лаборатории")]
    [Table("laboratories")]
    [UseView]
    [MenuPath("RefMenu|Лаборатории", 1, false)]
    [Policy("Id", "LaboratoryPolicy")]
    public class LaboratoryModel : BaseModel
    {
        /// <summary>
        /// Backing fields; CustomerId starts at 0 and every string at null.
        /// </summary>
        private string _name;
        private int _customerId;
        private string _customerName;
        private string _fullName;
        private string _licenseNo;
        private string _phone;
        private string _email;

        [Display(Name = "Наименование")]
        [StringLength(500)]
        [Required]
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

        [Display(Name = "Контрагент #")]
        [ColumnInvisible(true)]
        [Source(typeof(CustomerModel), nameof(CustomerModel.Id), nameof(CustomerModel.Name))]
        [Required]
        public int CustomerId
        {
            get { return _customerId; }
            set
            {
                if (_customerId == value) return;
                _customerId = value;
                OnPropertyChanged(nameof(CustomerId));
            }
        }
        
        [Display(Name = "Контрагент")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                if (string.Equals(_customerName, value, System.StringComparison.Ordinal)) return;
                _customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }
        
        [Display(Name = "Полное наименование")]
        [StringLength(500)]
        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (string.Equals(_fullName, value, System.StringComparison.Ordinal)) return;
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }
        
        [Display(Name = "Номер записи об аккредитации в реестре аккредитованных лиц")]
        [StringLength(200)]
        public string LicenseNo
        {
            get { return _licenseNo; }
            set
            {
                if (string.Equals(_licenseNo, value, System.StringComparison.Ordinal)) return;
                _licenseNo = value;
                OnPropertyChanged(nameof(LicenseNo));
            }
        }

        [Display(Name = "Телефон")]
        [StringLength(500)]
        public string Phone
        {
            get { return _phone; }
            set
            {
                if (string.Equals(_phone, value, System.StringComparison.Ordinal)) return;
                _phone = value;
                OnPropertyChanged(nameof(Phone));
            }
        }
        
        [Display(Name = "Email")]
        [StringLength(500)]
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, System.StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
    }
}
