using System;

namespace JalriTo.Attributes;

/// <summary>
/// Используется при работе с объектом в памяти сервера - базируясь на таком атрибуте можно, например, сортировать записи, содержащие поле типа PropertyName, по значениям PropertyName.RefPropertyName
/// </summary>
/// <param name="propertName">Имя столбца в таблице с искомой информацией</param>
/// <param name="refPropertyName">Имя столбца в таблице, откуда получается значение для заполнения другой таблицы - по умолчанию "Name"</param>
public class RefSourceAttribute : Attribute
{
    /// <summary>
    /// The name of the first parameter is used as written by named-argument callers, so it cannot
    /// be renamed without updating them.
    /// </summary>
    public RefSourceAttribute(string propertName, string refPropertyName = "Name")
    {
        PropertName = propertName;
        RefPropertyName = refPropertyName;
    }


    /// <summary>
    /// Имя столбца в таблице с искомой информацией
    /// </summary>
    public string PropertName { get; set; }
    /// <summary>
    /// Имя столбца в таблице, откуда получается значение для заполнения другой таблицы - по умолчанию "Name"
    /// </summary>
    public string RefPropertyName { get; set; }
}
