/*
 * Holds one value slot of a test indicator in gosts_indicator_values, binding a required
 * indicator, a slot order and an optional label to a required parameter. Each of the two ids has a
 * read-only, database-computed name paired by RefSource. In both cases the Source picker names the
 * DisplayName column, while the computed name names the Name column, so the picker and the grid
 * read different columns. Setters raise OnPropertyChanged only on an actual change.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace JalriTo.Gosts
{
    [Display(Name = "Значения показателей")]
    [Table("gosts_indicator_values")]
    [UseView]
    [MenuPath("RefMenu|Показатели", 4)]
    public class TestIndicatorValueModel : BaseModel
    {
        /// <summary>
        /// Required link to TestIndicatorModel by Id; as an int it holds 0 until an indicator is
        /// picked.
        /// </summary>
        private int _testIndicatorId;
        [Display(Name = "Показатель #")]
        [Source(typeof(TestIndicatorModel), "Id", "DisplayName")]
        [ColumnInvisible(true)]
        [Required]
        public int TestIndicatorId
        {
            get => _testIndicatorId;
            set
            {
                if (_testIndicatorId == value) return;
                _testIndicatorId = value;
                OnPropertyChanged(nameof(TestIndicatorId));
            }
        }

        private string _testIndicatorName = null!;
        [Display(Name = "Показатель")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("TestIndicatorId", "Name")]
        public string TestIndicatorName
        {
            get => _testIndicatorName;
            set
            {
                if (_testIndicatorName == value) return;
                _testIndicatorName = value;
                OnPropertyChanged(nameof(TestIndicatorName));
            }
        }

        /// <summary>
        /// Slot order; as an int it starts at 0, and this class does not check that it is unique
        /// within one indicator.
        /// </summary>
        private int _sort;
        [Display(Name = "Порядок слота")]
        [Required]
        public int Sort
        {
            get => _sort;
            set
            {
                if (_sort == value) return;
                _sort = value;
                OnPropertyChanged(nameof(Sort));
            }
        }

        /// <summary>
        /// Optional, up to 500 characters. Null passes StringLength, and because "" differs from
        /// null, switching between the two raises a notification.
        /// </summary>
        private string? _label;
        [Display(Name = "Метка подзначения")]
        [StringLength(500)]
        public string? Label
        {
            get => _label;
            set
            {
                if (_label == value) return;
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Like TestIndicatorId, this starts at 0 and stays so until a parameter is picked.
        /// </summary>
        private int _parameterId;
        [Display(Name = "Параметр #")]
        [Source(typeof(JalriTo.Parameters.ParameterModel), "Id", "DisplayName")]
        [ColumnInvisible(true)]
        [Required]
        public int ParameterId
        {
            get => _parameterId;
            set
            {
                if (_parameterId == value) return;
                _parameterId = value;
                OnPropertyChanged(nameof(ParameterId));
            }
        }

        private string _parameterName = null!;
        [Display(Name = "Параметр")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("ParameterId", "Name")]
        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value) return;
                _parameterName = value;
                OnPropertyChanged(nameof(ParameterName));
            }
        }
    }
}
