using System;

namespace JalriTo.Attributes;

/// <summary>
/// Для того, чтобы обеспечить возможность создание форм для имен отличных от Record + Имя класса отличного от имени модели (например, FormActRowForClicks1, когда имя модели "ActRow")
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RecordFormNameAttribute : Attribute
{
    /// <summary>
    /// Replaces the record form name that would otherwise be built from the model class name.
    /// </summary>
    public RecordFormNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}
