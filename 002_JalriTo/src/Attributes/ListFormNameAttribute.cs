using System;

namespace JalriTo.Attributes;

/// <summary>
/// Для того, чтобы обеспечить возможность создание форм для имен отличных от Ref + Имя класса отличного от имени модели (например, RefActRowForClicks1, когда имя модели "ActRow")
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ListFormNameAttribute : Attribute
{
    /// <summary>
    /// Replaces the list form name that would otherwise be built from the model class name.
    /// </summary>
    public ListFormNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}
