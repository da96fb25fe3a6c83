/*
 * Links one gauge to one laboratory lane in the gauges_lanes table. It holds both integer keys
 * and, for each key, a name computed by the database. Setters store a value and raise
 * OnPropertyChanged only when the new value differs from the current one. The class-level Policy
 * attribute pairs LaboratoryLaneId with the string LaboratoryLanePolicy.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Линии оборудования")]
    [Table("gauges_lanes")]
    [UseView]
    [MenuPath("RefMenu|Оборудование", 3, false, null, MenuFormType.List)]
    [Policy(nameof(LaboratoryLaneId),"LaboratoryLanePolicy")]
    public class GaugeLaneModel : BaseModel
    {
        /// <summary>
        /// Ссылка на оборудование
        /// </summary>
        [Display(Name = "Оборудование #")]
        [Required]
        [Source(typeof(GaugeModel), "Id", "Name")]
        [ColumnInvisible]
        public int GaugeId { get => _GaugeId; set { if (_GaugeId == value) return; _GaugeId = value; OnPropertyChanged(nameof(GaugeId)); } }
        /// <summary>
        /// Both keys are non-nullable ints that default to 0, and Required cannot reject 0 on a
        /// value type.
        /// </summary>
        private int _GaugeId;

        /// <summary>
        /// Название оборудования
        /// </summary>
        [Display(Name = "Оборудование")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("GaugeId", "Name")]
        public string? GaugeName { get => _GaugeName; set { if (_GaugeName == value) return; _GaugeName = value; OnPropertyChanged(nameof(GaugeName)); } }
        private string? _GaugeName;

        /// <summary>
        /// Ссылка на линию лаборатории
        /// </summary>
        [Display(Name = "Линия #")]
        [Required]
        [Source(typeof(LaboratoryLaneModel), "Id", "DisplayName")]
        [ColumnInvisible]
        public int LaboratoryLaneId { get => _laboratoryLaneId; set { if (_laboratoryLaneId == value) return; _laboratoryLaneId = value; OnPropertyChanged(nameof(LaboratoryLaneId)); } }
        /// <summary>
        /// The Source above names DisplayName as the lane's display member. The RefSource on
        /// LaboratoryLaneName below names Name. Keep this difference in mind when changing either
        /// attribute.
        /// </summary>
        private int _laboratoryLaneId;

        /// <summary>
        /// Название линии лаборатории
        /// </summary>
        [Display(Name = "Линия")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("LaboratoryLaneId", "Name")]
        public string? LaboratoryLaneName { get => _laboratoryLaneName; set { if (_laboratoryLaneName == value) return; _laboratoryLaneName = value; OnPropertyChanged(nameof(LaboratoryLaneName)); } }
        /// <summary>
        /// Being computed and read-only, this lane name is not meant to be written back; it only
        /// mirrors the lane chosen through LaboratoryLaneId.
        /// </summary>
        private string? _laboratoryLaneName;

    }
}
