/*
 * Holds one test-address row, mapped to the fgis_address table. It ties the FGIS id and value
 * inherited from FgisBaseModel to a required laboratory and an optional laboratory address. Each
 * id property has a read-only companion name, marked database-computed and paired with that id by
 * RefSource, so the name is read back rather than edited. Every setter compares against the stored
 * value first and calls OnPropertyChanged only on a real change.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Fgis
{
    [Display(Name = "ФГИС Адреса проведения испытаний")]
    [Table("fgis_address")]
    [MenuPath("RefMenu|ФГИС", 999, false, formTitle: "Адреса")]
    [UseView]
    public class FgisAddressModel : FgisBaseModel
    {
        /// <summary>
        /// An int field starts at 0, so a new record holds 0 here until a laboratory is assigned.
        /// </summary>
        private int _laboratoryId;
        /// <summary>
        /// nameof(LaboratoryId) hands DefaultValueName the plain string "LaboratoryId".
        /// </summary>
        [Display(Name = "Лаборатория #")]
        [Required]
        [Source(typeof(JalriTo.Laboratory.LaboratoryModel), "Id", "Name")]
        [ColumnInvisible(true)]
        [DefaultValueName(nameof(LaboratoryId))]
        public int LaboratoryId
        {
            get => _laboratoryId;
            set
            {
                if (_laboratoryId == value) return;
                _laboratoryId = value;
                OnPropertyChanged(nameof(LaboratoryId));
            }
        }

        /// <summary>
        /// null! only silences the nullable warning; the field still holds null until a value is
        /// loaded or set.
        /// </summary>
        private string _laboratoryName = null!;
        [Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("LaboratoryId", "Name")]
        public string LaboratoryName
        {
            get => _laboratoryName;
            set
            {
                if (_laboratoryName == value) return;
                _laboratoryName = value;
                OnPropertyChanged(nameof(LaboratoryName));
            }
        }

        /// <summary>
        /// Nullable, so unlike LaboratoryId the address may stay unset; null compared with null
        /// counts as equal and raises no notification.
        /// </summary>
        private int? _laboratoryAddressId;
        [Display(Name = "Адрес лаборатории #")]
        [Source(typeof(JalriTo.Laboratory.LaboratoryAddressModel), "Id", "Name")]
        [ColumnInvisible(true)]
        public int? LaboratoryAddressId
        {
            get => _laboratoryAddressId;
            set
            {
                if (_laboratoryAddressId == value) return;
                _laboratoryAddressId = value;
                OnPropertyChanged(nameof(LaboratoryAddressId));
            }
        }

        private string _laboratoryAddressName = null!;
        [Display(Name = "Адрес лаборатории")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("LaboratoryAddressId", "Name")]
        public string LaboratoryAddressName
        {
            get => _laboratoryAddressName;
            set
            {
                if (_laboratoryAddressName == value) return;
                _laboratoryAddressName = value;
                OnPropertyChanged(nameof(LaboratoryAddressName));
            }
        }

        /// <summary>
        /// UsePi and UsePte are independent flags that both start false, so a row may carry both,
        /// either or neither.
        /// </summary>
        private bool _usePi;
        [Display(Name = "Использовать для протоколов испытаний")]
        [Required]
        public bool UsePi
        {
            get => _usePi;
            set
            {
                if (_usePi == value) return;
                _usePi = value;
                OnPropertyChanged(nameof(UsePi));
            }
        }

        private bool _usePte;
        [Display(Name = "Использовать для протоколов тех.экспертизы")]
        [Required]
        public bool UsePte
        {
            get => _usePte;
            set
            {
                if (_usePte == value) return;
                _usePte = value;
                OnPropertyChanged(nameof(UsePte));
            }
        }
    }
}
