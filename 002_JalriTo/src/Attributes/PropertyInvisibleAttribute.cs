using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class PropertyInvisibleAttribute : Attribute
{
    /// <summary>
    /// Passing false explicitly keeps the property visible in the form even though the attribute is
    /// present.
    /// </summary>
    public PropertyInvisibleAttribute(bool propertyInvisible = true)
    {
        PropertyInvisible = propertyInvisible;
    }

    /// <summary>
    /// true, если по умолчанию невидим в форме
    /// </summary>
    public bool PropertyInvisible { get; set; }
}
