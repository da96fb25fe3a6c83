/*
 * Describes a time-stamping authority entry in the sign_tsp table: its name and address, a sort
 * position, an active flag, and the time and outcome of its last check. Setters skip equal values;
 * otherwise they store the value and raise OnPropertyChanged with the matching E member.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Sign
{
    /// <summary>Служба штампов времени (TSA).</summary>
    [Display(Name = "Службы штампов времени")]
    [Table("sign_tsp")]
    [MenuPath("RefMenu|Электронная подпись", 999, false, null, MenuFormType.List, null, null, Order = 5)]
    public class SignTspModel : BaseModel
    {
        #region Fields

        private string? _Name;
        /// <summary>Наименование</summary>
        [Display(Name = "Наименование")]
        [Required]
        [StringLength(250)]
        public string? Name
        {
            get { return _Name; }
            set
            {
                if (string.Equals(_Name, value, StringComparison.Ordinal)) return;
                _Name = value;
                OnPropertyChanged(E.Name);
            }
        }

        /// <summary>
        /// Required rejects null, empty and whitespace-only text, and StringLength(500) caps the
        /// length; both apply only when validation runs.
        /// </summary>
        private string? _Address;
        /// <summary>Адрес службы</summary>
        [Display(Name = "Адрес")]
        [Required]
        [StringLength(500)]
        public string? Address
        {
            get { return _Address; }
            set
            {
                if (string.Equals(_Address, value, StringComparison.Ordinal)) return;
                _Address = value;
                OnPropertyChanged(E.Address);
            }
        }

        /// <summary>
        /// A new entry starts at 1, the lowest value Range(1, 999) accepts, so an unedited object
        /// already validates.
        /// </summary>
        private int _Sort = 1;
        /// <summary>Порядок</summary>
        [Display(Name = "Порядок")]
        [Range(1, 999)]
        public int Sort
        {
            get { return _Sort; }
            set
            {
                if (_Sort == value) return;
                _Sort = value;
                OnPropertyChanged(E.Sort);
            }
        }

        /// <summary>
        /// IsActive starts as true, so a newly created entry is active until the flag is cleared.
        /// </summary>
        private bool _IsActive = true;
        /// <summary>Действует</summary>
        [Display(Name = "Действует")]
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive == value) return;
                _IsActive = value;
                OnPropertyChanged(E.IsActive);
            }
        }

        /// <summary>
        /// ReadOnly(true) from System.ComponentModel marks the property read-only for editors that
        /// honour it, but code can still set it through this public setter.
        /// </summary>
        private DateTime? _CheckedAt;
        /// <summary>Момент последней проверки</summary>
        [Display(Name = "Проверена")]
        [ReadOnly(true)]
        public DateTime? CheckedAt
        {
            get { return _CheckedAt; }
            set
            {
                if (Nullable.Equals(_CheckedAt, value)) return;
                _CheckedAt = value;
                OnPropertyChanged(E.CheckedAt);
            }
        }

        /// <summary>
        /// Stores the last check's outcome, capped at 1000 characters under validation. The ordinal
        /// comparison means any change in letter case or text raises a notification.
        /// </summary>
        private string? _CheckResult;
        /// <summary>Итог последней проверки</summary>
        [Display(Name = "Итог проверки")]
        [ReadOnly(true)]
        [StringLength(1000)]
        public string? CheckResult
        {
            get { return _CheckResult; }
            set
            {
                if (string.Equals(_CheckResult, value, StringComparison.Ordinal)) return;
                _CheckResult = value;
                OnPropertyChanged(E.CheckResult);
            }
        }

        #endregion Fields
    }
}
