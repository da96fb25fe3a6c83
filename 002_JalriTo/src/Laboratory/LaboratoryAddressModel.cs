/*
 * Stores a named set of document addresses for one laboratory in the laboratories_address table,
 * keyed by LaboratoryId. The laboratory's name is computed by the database. Name and Address1 are
 * required, while Address2 and Address3 are optional. Setters follow the compare-then-notify
 * pattern used across these models. The Policy attribute pairs LaboratoryId with the string
 * LaboratoryPolicy.
 */
using JalriTo.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Laboratory
{
    [Display(Name = "Адреса лабораторий")]
    [Table("laboratories_address")]
    [UseView]
    [MenuPath("RefMenu|Лаборатории", 2, false, null, MenuFormType.List)]
    [Policy(nameof(LaboratoryId),"LaboratoryPolicy")]
    public class LaboratoryAddressModel : BaseModel
    {
        /// <summary>
        /// Ссылка на лабораторию
        /// </summary>
        [Display(Name = "Лаборатория #")]
        [Required]
        [Source(typeof(LaboratoryModel), "Id", "Name")]
        [ColumnInvisible]
        [DefaultValueName(nameof(LaboratoryId))]
        public int LaboratoryId { get => _laboratoryId; set { if (_laboratoryId == value) return; _laboratoryId = value; OnPropertyChanged(nameof(LaboratoryId)); } }
        /// <summary>
        /// nameof(LaboratoryId) gives DefaultValueName the text "LaboratoryId", the property's own
        /// name. The int itself defaults to 0, which Required cannot reject.
        /// </summary>
        private int _laboratoryId;

        /// <summary>
        /// Название лаборатории
        /// </summary>
        [Display(Name = "Лаборатория")]
        [ReadOnly(true)]
        [PropertyInvisible]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource("LaboratoryId", "Name")]
        public string? LaboratoryName { get => _laboratoryName; set { if (_laboratoryName == value) return; _laboratoryName = value; OnPropertyChanged(nameof(LaboratoryName)); } }
        private string? _laboratoryName;

        /// <summary>
        /// как будет в документах
        /// </summary>
        [Display(Name = "Наименование")]
        [StringLength(300)]
        [Required]
        public string Name { get => _name; set { if (_name == value) return; _name = value; OnPropertyChanged(nameof(Name)); } }
        /// <summary>
        /// Name must be non-empty and at most 300 characters. It starts as null!, so validation
        /// fails until it is assigned.
        /// </summary>
        private string _name = null!;

        /// <summary>
        /// адрес выдачи получения документов
        /// </summary>
        [Display(Name = "Адрес для документов 1")]
        [Required]
        public string Address1 { get => _address1; set { if (_address1 == value) return; _address1 = value; OnPropertyChanged(nameof(Address1)); } }
        /// <summary>
        /// Address1 is required, so null, empty or whitespace values fail validation. No length
        /// limit is set.
        /// </summary>
        private string _address1 = null!;

        /// <summary>
        /// Address2 and Address3 are nullable with no validation attributes, so they can be left
        /// unset.
        /// </summary>
        [Display(Name = "Адрес для документов 2")]
        public string? Address2 { get => _address2; set { if (_address2 == value) return; _address2 = value; OnPropertyChanged(nameof(Address2)); } }
        private string? _address2;

        [Display(Name = "Адрес для документов 3")]
        public string? Address3 { get => _address3; set { if (_address3 == value) return; _address3 = value; OnPropertyChanged(nameof(Address3)); } }
        private string? _address3;

    }
}
