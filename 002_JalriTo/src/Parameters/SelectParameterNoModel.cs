/*
 * Maps a select_parameters row that ties a report name and sort code to a parameter id. Name, Tag
 * and Type are database-computed and read-only, so they come from the store. ReportName,
 * ReportSort and ParameterId are the required values not marked read-only. Each property carries
 * Browsable(false) or the project's PropertyInvisible attribute, and each setter notifies only
 * when the value changes.
 */
using JalriTo.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("select_parameters")]
    [Display(Name = "Параметры (для выбора)")]
    [UseView]
    public class SelectParameterNoModel : BaseModel
    {
        /// <summary>
        /// Наименование
        /// </summary>
        [Display(Name = "Наименование")]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [ReadOnly(true)]
        public string Name { get => name; set { if (string.Equals(name, value)) return; name = value; RaisePropertyChanged(nameof(Name)); } }
        /// <summary>
        /// Read-only and database-computed, so it is expected from the store. The setter still
        /// compares ordinally and notifies on a change.
        /// </summary>
        private string name;

        /// <summary>
        /// Тэг
        /// </summary>
        [Display(Name = "Обозначение в макете")]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [ReadOnly(true)]
        public string Tag { get => tag; set { if (string.Equals(tag, value)) return; tag = value; RaisePropertyChanged(nameof(Tag)); } }
        /// <summary>
        /// Gets the same computed, read-only handling as Name.
        /// </summary>
        private string tag;

        /// <summary>
        /// Код сортировки для отчета
        /// </summary>
        [Display(Name = "Сортировка для отчета")]
        [Required]
        [Browsable(false)]
        public int ReportSort { get => reportSort; set { if (reportSort == value) return; reportSort = value; RaisePropertyChanged(nameof(ReportSort)); } }
        /// <summary>
        /// Required cannot fail on an int, so 0 is accepted as a sort code.
        /// </summary>
        private int reportSort;

        /// <summary>
        /// Наименование отчета
        /// </summary>
        [Display(Name = "Наименование отчета")]
        [Required]
        [StringLength(50)]
        [Browsable(false)]
        public string ReportName { get => reportName; set { if (string.Equals(reportName, value)) return; reportName = value; RaisePropertyChanged(nameof(ReportName)); } }
        /// <summary>
        /// Required rejects null or blank text, and StringLength caps it at 50 characters, far
        /// shorter than ParameterModel.Name's 300.
        /// </summary>
        private string reportName;

        /// <summary>
        /// ИД параметра
        /// </summary>
        [Display(Name = "Параметр #")]
        [Required]
        [Browsable(false)]
        public int ParameterId { get => parameterId; set { if (parameterId == value) return; parameterId = value; RaisePropertyChanged(nameof(ParameterId)); } }
        /// <summary>
        /// Holds the id as a plain int with no navigation property. Required accepts 0, so an unset
        /// id passes validation.
        /// </summary>
        private int parameterId;

        /// <summary>
        /// Параметр тип
        /// </summary>
        [Display(Name = "Параметр тип")]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [ReadOnly(true)]
        [Browsable(false)]
        public ParameterType Type { get => type; set { if (type == value) return; type = value; RaisePropertyChanged(nameof(Type)); } }
        /// <summary>
        /// Computed and read-only like Name, and it uses the same ParameterType enum as
        /// ParameterModel.Type.
        /// </summary>
        private ParameterType type;
    }
}
