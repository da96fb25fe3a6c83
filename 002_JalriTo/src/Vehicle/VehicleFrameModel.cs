/*
 * Defines the stored record for a vehicle frame, mapped to the vehicle_frames table. It holds a
 * name, an optional transmission type and drive type, ids linking it to a model, a category and an
 * engine, and read-only names for those links. Each setter returns early when the new value equals
 * the stored one. Otherwise it stores the value and calls OnPropertyChanged with its own name, so
 * assigning an unchanged value raises nothing. DisplayName has no field: each read recomputes it
 * through FrameVariants.DisplayName from Name, TransmissionType and DriveType, so the setters of
 * those three also signal DisplayName.
 */
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Interfaces;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Vehicle
{
    /// <summary>
    /// The Table attribute maps the class to vehicle_frames, and each property's GroupName places
    /// it in either the {Tabs}/Основные group or the {Tabs}/Дополнительно group.
    /// </summary>
    [Display(Name = "Кузова")]
    [Table("vehicle_frames")]
    [MenuPath("RefMenu|Транспортные средства", menuOrder: 999, checkProtectedAccess: false,
        menuFormType: MenuFormType.List)]
    [UseView]
    public class VehicleFrameModel : BaseModel, ICommentsModel
    {
        private string _name;
        [Display(Name = "Наименование", GroupName = "{Tabs}/Основные")]
        [Required]
        [StringLength(300)]
        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Sedan" to "sedan" counts as a
                // change and notifies, while null to null returns early.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                // DisplayName is derived from Name, so it has to be signalled as well, and it is
                // raised before Name itself.
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Null is a valid state meaning any transmission type, and it is passed as null into
        /// FrameVariants.DisplayName.
        /// </summary>
        private TransmissionType? _transmissionType;
        /// <summary>Тип КПП. NULL — доступен любой вариант КПП (перечень
        /// TransmissionType)</summary>
        [Display(Name = "Тип КПП (пусто — любой)", GroupName = "{Tabs}/Основные")]
        public TransmissionType? TransmissionType
        {
            get => _transmissionType;
            set
            {
                // For the nullable enum, null == null is true and returns early, while null
                // against any value counts as a change.
                if (_transmissionType == value) return;
                _transmissionType = value;
                // The composite DisplayName must be refreshed whenever any of its three inputs
                // changes, as in Name.
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(TransmissionType));
            }
        }

        private DriveType? _driveType;
        /// <summary>Тип привода (перечень DriveType). NULL — любой привод</summary>
        [Display(Name = "Тип привода (пусто — любой)", GroupName = "{Tabs}/Основные")]
        public DriveType? DriveType
        {
            get => _driveType;
            set
            {
                if (_driveType == value) return;
                _driveType = value;
                // DriveType is the third input of DisplayName, so it notifies DisplayName the same
                // way as Name and TransmissionType.
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(DriveType));
            }
        }

        /// <summary>Собирается из Name, TransmissionType и DriveType;
        /// скрыт в карточке и в списке</summary>
        [Display(Name = "Кузов (с КПП и приводом)")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [ColumnInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string DisplayName => FrameVariants.DisplayName(Name, TransmissionType, DriveType);

        /// <summary>
        /// Comments notifies only its own name because it is not part of DisplayName, and
        /// StringLength caps it at 500 characters.
        /// </summary>
        private string _comments;
        [Display(Name = "Комментарий")]
        [StringLength(500)]
        public string Comments
        {
            get => _comments;
            set
            {
                if (string.Equals(_comments, value, StringComparison.Ordinal)) return;
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// ModelId is the id of the parent VehicleModelModel, and the Source attribute names Id as
        /// its key and Name as its text. Until it is set it stays 0, the int default.
        /// </summary>
        private int _modelId;
        [Display(Name = "Модель #", GroupName = "{Tabs}/Основные")]
        [Required]
        [ColumnInvisible(true)]
        [Source(typeof(VehicleModelModel), "Id", "Name")]
        public int ModelId
        {
            get => _modelId;
            set
            {
                if (_modelId == value) return;
                _modelId = value;
                OnPropertyChanged(nameof(ModelId));
            }
        }

        /// <summary>
        /// Because it is marked Computed, the value comes from the database, and RefSource ties it
        /// to ModelId and VehicleModelModel.Name. Setting ModelId neither changes nor signals
        /// ModelName.
        /// </summary>
        private string _modelName;
        [Display(Name = "Модель", GroupName = "{Tabs}/Основные")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(ModelId), nameof(VehicleModelModel.Name))]
        public string ModelName
        {
            get => _modelName;
            set
            {
                if (string.Equals(_modelName, value, StringComparison.Ordinal)) return;
                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        /// <summary>
        /// Unlike ModelName, CategoryCode and EngineName, BrandName carries no RefSource, and this
        /// class holds no brand id; the brand relates to the frame only through the model's
        /// BrandId.
        /// </summary>
        private string _brandName;
        [Display(Name = "Марка", GroupName = "{Tabs}/Основные")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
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

        /// <summary>
        /// The Source attribute selects VehicleCategoryModel.Code as the text, so the category is
        /// shown by its code rather than by a name.
        /// </summary>
        private int _categoryId;
        [Display(Name = "Категория #", GroupName = "{Tabs}/Основные")]
        [Required]
        [ColumnInvisible(true)]
        [Source(typeof(VehicleCategoryModel), "Id", "Code")]
        public int CategoryId
        {
            get => _categoryId;
            set
            {
                if (_categoryId == value) return;
                _categoryId = value;
                OnPropertyChanged(nameof(CategoryId));
            }
        }

        /// <summary>
        /// CategoryCode follows the category chosen by CategoryId through RefSource, and setting
        /// CategoryId does not update or signal it.
        /// </summary>
        private string _categoryCode;
        [Display(Name = "Категория", GroupName = "{Tabs}/Основные")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(CategoryId), nameof(VehicleCategoryModel.Code))]
        public string CategoryCode
        {
            get => _categoryCode;
            set
            {
                if (string.Equals(_categoryCode, value, StringComparison.Ordinal)) return;
                _categoryCode = value;
                OnPropertyChanged(nameof(CategoryCode));
            }
        }

        /// <summary>
        /// EngineId is keyed and labelled like ModelId, but against VehicleEngineModel.
        /// </summary>
        private int _engineId;
        [Display(Name = "Двигатель #", GroupName = "{Tabs}/Основные")]
        [Required]
        [ColumnInvisible(true)]
        [Source(typeof(VehicleEngineModel), "Id", "Name")]
        public int EngineId
        {
            get => _engineId;
            set
            {
                if (_engineId == value) return;
                _engineId = value;
                OnPropertyChanged(nameof(EngineId));
            }
        }

        private string _engineName;
        [Display(Name = "Двигатель", GroupName = "{Tabs}/Основные")]
        [ReadOnly(true)]
        [PropertyInvisible(true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [RefSource(nameof(EngineId), nameof(VehicleEngineModel.Name))]
        public string EngineName
        {
            get => _engineName;
            set
            {
                if (string.Equals(_engineName, value, StringComparison.Ordinal)) return;
                _engineName = value;
                OnPropertyChanged(nameof(EngineName));
            }
        }

        /// <summary>
        /// Checked is a plain flag that is stored and notified like the other properties and
        /// affects no other property.
        /// </summary>
        private bool _checked;
        [Display(Name = "Проверено", GroupName = "{Tabs}/Основные")]
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                OnPropertyChanged(nameof(Checked));
            }
        }

        /// <summary>
        /// Code1C sits in the {Tabs}/Дополнительно group and is limited to 50 characters.
        /// </summary>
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
