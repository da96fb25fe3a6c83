using System;

namespace JalriTo.Attributes;

/// <summary>
/// Задает свойство модели и имя политики доступа к записям
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class PolicyAttribute : Attribute
{
    /// <summary>
    /// PropertyName is given with nameof at the use sites, so renaming the property updates it too.
    /// </summary>
    public PolicyAttribute(string propertyName, string name)
    {
        PropertyName = propertyName;
        Name = name;
    }

    public string PropertyName { get; }

    public string Name { get; }
}
