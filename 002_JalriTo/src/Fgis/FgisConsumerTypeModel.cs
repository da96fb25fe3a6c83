/*
 * Holds one customer-type row in the fgis_consumer_types table. It derives from BaseModel directly
 * and declares its own FgisId and Name, typing FgisId as a string where FgisBaseModel uses a
 * nullable int. ClaimTypes is stored as edited, with ClaimTypesName as a read-only,
 * database-computed text beside it. Setters notify only on a real change.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace JalriTo.Fgis
{
    [Display(Name = "ФГИС Типы заказчиков")]
    [Table("fgis_consumer_types")]
    [MenuPath("RefMenu|ФГИС", 999, false, formTitle: "Типы заказчиков")]
    public class FgisConsumerTypeModel : BaseModel
    {
        /// <summary>
        /// Held as text, so a value such as "01" stays distinct from "1", and null differs from "".
        /// </summary>
        private string _fgisId = null!;
        [Display(Name = "ФГИС #")]
        public string FgisId
        {
            get => _fgisId;
            set
            {
                if (_fgisId == value) return;
                _fgisId = value;
                OnPropertyChanged(nameof(FgisId));
            }
        }

        private string _name = null!;
        [Display(Name = "ФГИС Значение")]
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _claimTypes = null!;
        [Display(Name = "Типы заявки")]
        [ColumnInvisible(true)]
        public string ClaimTypes
        {
            get => _claimTypes;
            set
            {
                if (_claimTypes == value) return;
                _claimTypes = value;
                OnPropertyChanged(nameof(ClaimTypes));
            }
        }

        /// <summary>
        /// Unlike the computed names in the other models, no RefSource attribute pairs this one
        /// with an id property; it is only marked read-only and database-computed.
        /// </summary>
        private string _claimTypesName = null!;
        [Display(Name = "Типы заявки")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string ClaimTypesName
        {
            get => _claimTypesName;
            set
            {
                if (_claimTypesName == value) return;
                _claimTypesName = value;
                OnPropertyChanged(nameof(ClaimTypesName));
            }
        }

        /// <summary>
        /// Starts false, so a new type is not flagged as an individual entrepreneur until set.
        /// </summary>
        private bool _isIp;
        [Display(Name = "Индивидуальный предприниматель")]
        public bool IsIp
        {
            get => _isIp;
            set
            {
                if (_isIp == value) return;
                _isIp = value;
                OnPropertyChanged(nameof(IsIp));
            }
        }
    }
}
