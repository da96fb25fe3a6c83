using System;

namespace JalriTo.Attributes;

/// <summary>
/// Используется для указания источника данных, исходя из которого будет заполнен выпадающий список
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SourceAttribute : Attribute
{
    /// <summary>
    /// Используется для указания источника данных, исходя из которого будет заполнен выпадающий список
    /// </summary>
    /// <param name="type">тип объекта с табличной информацией</param>
    /// <param name="valueMember">Столбец источника, значение которого будет присвоено свойству с атрибутом Source. По умолчанию "Id"</param>
    /// <param name="displayMember">Столбец (расчетное поле), который будет отображен в выпадающем списке. По умолчанию "Name"</param>
    public SourceAttribute(Type type, string valueMember = "Id", string displayMember = "Name")
    {
        // DisplayMember has no setter, so it can only be set through the constructor.
        Type = type;
        DisplayMember = displayMember;
        ValueMember = valueMember;
    }

    /// <summary>
    /// Тип класса, объекты которого будут источником данных
    /// </summary>
    public Type Type { get; set; }
    /// <summary>
    /// Имя расчетного значения из которого берется значение для отображения пользователю
    /// </summary>
    public string DisplayMember { get; }
    /// <summary>
    /// Используется для указания имени поля в представлении в базе
    /// </summary>
    public string ValueMember { get; set; }
}
