using System;

namespace JalriTo.Attributes;

/// <summary>
/// Используется для указания столбца в представлении mobile_Ref для sqLite - чтобы не выбирать все поля
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class MobileFieldAttribute : Attribute
{
    /// <summary>
    /// Carries no data; its presence alone marks the property.
    /// </summary>
    public MobileFieldAttribute()
    {

    }
}
