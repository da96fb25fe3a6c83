/*
 * Defines the stored record for a vehicle model, mapped to the vehicle_models table. Each model
 * belongs to a brand through BrandId and carries a required Name and a Code1C value. As in
 * VehicleFrameModel, each setter returns early on an equal value and otherwise calls
 * OnPropertyChanged with its own name. VehicleFrameModel points to this type through ModelId and
 * shows its Name.
 */
using JalriTo.Attributes;
using JalriTo.Interfaces;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Vehicle
{
    [Display(Name = "Модели")]
    [Table("vehicle_models")]
    [MenuPath("RefMenu|Транспортные средства", menuOrder: 999, checkProtectedAccess: false,
        menuFormType: MenuFormType.List)]
    [UseView]
    public class VehicleModelModel : BaseModel
    {
        /// <summary>
        /// BrandId is the id of the owning VehicleBrandModel, with Id as its key and Name as its
        /// text in the Source attribute. Until it is set it stays 0.
        /// </summary>
        private int _brandId;
        [Display(Name = "Марка #", GroupName = "{Tabs}/Основные")]
        [Required]
        [ColumnInvisible(true)]
        [Source(typeof(VehicleBrandModel), "Id", "Name")]
        public int BrandId
        {
            get => _brandId;
            set
            {
                if (_brandId == value) return;
                _brandId = value;
                OnPropertyChanged(nameof(BrandId));
            }
        }

        /// <summary>
        /// BrandName is read-only and marked Computed, so its value comes from the database, and
        /// RefSource pairs it with BrandId and VehicleBrandModel.Name. Setting BrandId neither
        /// changes nor signals it.
        /// </summary>
        private string _brandName;
        [Display(Name = "Марка", GroupName = "{Tabs}/Основные")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(BrandId), nameof(VehicleBrandModel.Name))]
        public string BrandName
        {
            get => _brandName;
            set
            {
                if (string.Equals(_brandName, value, StringComparison.Ordinal)) return;
                _brandName = value;
                OnPropertyChanged(nameof(BrandName));
            }
        }

        private string _name;
        [Display(Name = "Наименование", GroupName = "{Tabs}/Основные")]
        [Required]
        [StringLength(300)]
        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a change.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _code1C;
        [Display(Name = "Код 1С", GroupName = "{Tabs}/Дополнительно")]
        [StringLength(50)]
        public string Code1C
        {
            get => _code1C;
            set
            {
                if (string.Equals(_code1C, value, StringComparison.Ordinal)) return;
                _code1C = value;
                OnPropertyChanged(nameof(Code1C));
            }
        }
    }
}
