/*
 * Describes one planned staffing entry: a staff member in a position with a StaffPlanType,
 * optionally bound to a laboratory lane, for a set of claim types, valid from Start to an optional
 * Expired and ordered by Sort. It maps to the staff_plan table, and most stored ids have a
 * read-only, database-computed name beside them for display. RefSource pairs the lane, position
 * and staff names with their ids. Every setter compares before storing and calls OnPropertyChanged
 * only on a change, so reassigning equal values raises no notification.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Laboratory;

/// <summary>
/// Плановое штатное расписание в разрезе линий лабораторий
/// </summary>
[Display(Name = "Штатное расписание")]
[Table("staff_plan")]
[UseView]
[MenuPath("RefMenu|Лаборатории", pos: 7)]
public class StaffPlanModel : BaseModel
{
    /// <summary>
    /// Наименование лаборатории
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string LaboratoryName { get => _LaboratoryName; set { if (_LaboratoryName == value) return; _LaboratoryName = value; OnPropertyChanged(nameof(LaboratoryName)); } }
    /// <summary>
    /// LaboratoryName has no id property and no RefSource in this class; it is declared only as a
    /// database-computed, read-only text.
    /// </summary>
    string _LaboratoryName;

    /// <summary>
    /// Линия #
    /// </summary>
    [Display(Name = "Линия #")]
    [Source(typeof(LaboratoryLaneModel), "Id", "DisplayName")]
    [ColumnInvisible(true)]
    [DefaultValueName(nameof(LaboratoryLaneId))]
    public int? LaboratoryLaneId { get => _LaboratoryLaneId; set { if (_LaboratoryLaneId == value) return; _LaboratoryLaneId = value; OnPropertyChanged(nameof(LaboratoryLaneId)); } }
    /// <summary>
    /// The lane link is nullable, so an entry may have no lane at all; DefaultValueName is given
    /// this property's own name.
    /// </summary>
    int? _LaboratoryLaneId;

    /// <summary>
    /// Линия
    /// </summary>
    [Display(Name = "Линия")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryLaneId), "Name")]
    public string LaboratoryLaneName { get => _LaboratoryLaneName; set { if (_LaboratoryLaneName == value) return; _LaboratoryLaneName = value; OnPropertyChanged(nameof(LaboratoryLaneName)); } }
    string _LaboratoryLaneName;

    /// <summary>
    /// Тип подписи
    /// </summary>
    [Display(Name = "Тип подписи")]
    [Required, EnumDataType(typeof(StaffPlanType))]
    public StaffPlanType StaffType { get => _StaffType; set { if (_StaffType == value) return; _StaffType = value; OnPropertyChanged(nameof(StaffType)); } }
    /// <summary>
    /// EnumDataType makes validation reject a value cast from an integer that matches no
    /// StaffPlanType member; Required alone would pass any enum value because an enum is never
    /// null.
    /// </summary>
    StaffPlanType _StaffType;

    /// <summary>
    /// Должность #
    /// </summary>
    [Display(Name = "Должность #")]
    [Required, Source(typeof(StaffPositionModel), "Id", "Name")]
    [ColumnInvisible(true)]
    public int PositionId { get => _PositionId; set { if (_PositionId == value) return; _PositionId = value; OnPropertyChanged(nameof(PositionId)); } }
    /// <summary>
    /// PositionId and StaffId are non-nullable ints, so Required never fails for them: an unset
    /// link stays 0 and still passes validation.
    /// </summary>
    int _PositionId;

    /// <summary>
    /// Должность
    /// </summary>
    [Display(Name = "Должность")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(PositionId), nameof(StaffPositionModel.Name))]
    public string PositionName { get => _PositionName; set { if (_PositionName == value) return; _PositionName = value; OnPropertyChanged(nameof(PositionName)); } }
    /// <summary>
    /// This RefSource uses nameof(StaffPositionModel.Name), so renaming that property updates the
    /// reference, whereas the lane and staff names rely on the literal string "Name".
    /// </summary>
    string _PositionName;

    /// <summary>
    /// Сотрудник #
    /// </summary>
    [Display(Name = "Сотрудник #")]
    [Required, Source(typeof(StaffModel), "Id", "Name")]
    [ColumnInvisible(true)]
    public int StaffId { get => _StaffId; set { if (_StaffId == value) return; _StaffId = value; OnPropertyChanged(nameof(StaffId)); } }
    int _StaffId;

    /// <summary>
    /// Сотрудник
    /// </summary>
    [Display(Name = "Сотрудник")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(StaffId), "Name")]
    public string StaffName { get => _StaffName; set { if (_StaffName == value) return; _StaffName = value; OnPropertyChanged(nameof(StaffName)); } }
    string _StaffName;

    /// <summary>
    /// Типы заявок #
    /// </summary>
    [Display(Name = "Типы заявок #")]
    [ColumnInvisible(true)]
    public string ClaimTypes { get => _ClaimTypes; set { if (_ClaimTypes == value) return; _ClaimTypes = value; OnPropertyChanged(nameof(ClaimTypes)); } }
    /// <summary>
    /// ClaimTypes is a non-nullable string with no length limit, and no RefSource pairs it with
    /// ClaimTypesName.
    /// </summary>
    string _ClaimTypes;

    /// <summary>
    /// Типы заявок
    /// </summary>
    [Display(Name = "Типы заявок")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string ClaimTypesName { get => _ClaimTypesName; set { if (_ClaimTypesName == value) return; _ClaimTypesName = value; OnPropertyChanged(nameof(ClaimTypesName)); } }
    string _ClaimTypesName;

    /// <summary>
    /// Дата начала действия
    /// </summary>
    [Display(Name = "Дата начала действия")]
    [DefaultValueName(value: "Now")]
    [Required]
    public DateTime Start { get => _Start; set { if (_Start == value) return; _Start = value; OnPropertyChanged(nameof(Start)); } }
    DateTime _Start;

    /// <summary>
    /// Дата окончания действия
    /// </summary>
    [Display(Name = "Дата окончания действия")]
    public DateTime? Expired { get => _Expired; set { if (_Expired == value) return; _Expired = value; OnPropertyChanged(nameof(Expired)); } }
    /// <summary>
    /// A null Expired leaves the entry without an end date; Start, as a non-nullable DateTime, can
    /// never be null, so Required always passes for it.
    /// </summary>
    DateTime? _Expired;

    /// <summary>
    /// Порядок вывода
    /// </summary>
    [Display(Name = "Порядок вывода")]
    [Required]
    public int Sort { get => _Sort; set { if (_Sort == value) return; _Sort = value; OnPropertyChanged(nameof(Sort)); } }
    /// <summary>
    /// Sort sets the output order; as an int it defaults to 0 until assigned.
    /// </summary>
    int _Sort;
}
