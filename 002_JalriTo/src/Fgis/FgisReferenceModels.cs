namespace JalriTo.Fgis;

/// <summary>
/// Entries of FGIS registry lists that the FGIS draft reads by their FgisId and Name.
/// </summary>
[Display(Name = "ФГИС Показатели")]
[Table("fgis_measures")]
[MenuPath("RefMenu|ФГИС", caption: "Показатели")]
public class FgisMeasureModel : FgisBaseModel;

[Display(Name = "ФГИС Единицы измерения")]
[Table("fgis_units")]
[MenuPath("RefMenu|ФГИС", caption: "Единицы измерения")]
public class FgisUnitModel : FgisBaseModel;

/// <summary>
/// Norm documents (methods) of the registry; those mapped to a laboratory go with its protocols.
/// </summary>
[Display(Name = "ФГИС Нормативные документы")]
[Table("fgis_norm_docs")]
[MenuPath("RefMenu|ФГИС", caption: "Нормативные документы")]
public class FgisNormDocModel : FgisBaseModel;

[Display(Name = "ФГИС Методы испытаний")]
[Table("fgis_testing_methods")]
[MenuPath("RefMenu|ФГИС", caption: "Методы испытаний")]
public class FgisTestingMethodModel : FgisBaseModel;

/// <summary>
/// Functions (roles) of an FGIS employee in a protocol.
/// </summary>
[Display(Name = "ФГИС Функции сотрудников")]
[Table("fgis_employee_functions")]
[MenuPath("RefMenu|ФГИС", caption: "Функции сотрудников")]
public class FgisEmployeeFunctionModel : FgisBaseModel;
