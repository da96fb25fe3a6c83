/*
 * Describes one link between a laboratory and a broker, mapped to the laboratories_brokers table.
 * The link is stored as two integer keys, LaboratoryId and BrokerId, and their Source attributes
 * tie them to LaboratoryModel and BrokerModel. The matching name properties are computed by the
 * database and read-only to callers. Every setter stores a value and calls OnPropertyChanged only
 * when it differs from the stored one, so repeated assignments stay silent.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    /// <summary>
    /// Брокеры лаборатории.
    /// </summary>
    [Display(Name = "Брокеры лабораторий")]
    [Table("laboratories_brokers")]
    [UseView]
    [MenuPath("RefMenu|Лаборатории", 4, false)]
    [Policy("LaboratoryId", "LaboratoryPolicy")]
    public class LaboratoryBrokerModel : BaseModel
    {
        /// <summary>
        /// Backing fields: the two ints start at 0 and the two strings at null until they are
        /// assigned or loaded.
        /// </summary>
        private int _laboratoryId;
        private string _laboratoryName;
        private int _brokerId;
        private string _brokerName;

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
                // Assigning the current id returns before OnPropertyChanged, so only a real
                // change, such as 3 to 5, is reported.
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
                // Ordinal comparison: "Lab" and "lab" differ and count as a change, while null
                // replaced by null returns early.
                if (string.Equals(_laboratoryName, value, System.StringComparison.Ordinal)) return;
                _laboratoryName = value;
                OnPropertyChanged(nameof(LaboratoryName));
            }
        }

        [Display(Name = "Брокер #")]
        [Required]
        [Source(typeof(BrokerModel), nameof(BrokerModel.Id), nameof(BrokerModel.Name))]
        [ColumnInvisible(true)]
        public int BrokerId
        {
            get { return _brokerId; }
            set
            {
                if (_brokerId == value) return;
                _brokerId = value;
                OnPropertyChanged(nameof(BrokerId));
            }
        }

        [Display(Name = "Брокер")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(BrokerId), nameof(BrokerModel.Name))]
        public string BrokerName
        {
            get { return _brokerName; }
            set
            {
                if (string.Equals(_brokerName, value, System.StringComparison.Ordinal)) return;
                _brokerName = value;
                OnPropertyChanged(nameof(BrokerName));
            }
        }
    }
}
