using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Field)] //для того, чтобы задать текстовое значение для свойства с типом enum
public class EnumTextValueAttribute : Attribute
{
    /// <summary>
    /// Используется для указания текста для перечисляемого свойства
    /// </summary>
    /// <param name="textValue"></param>
    public EnumTextValueAttribute(string textValue)
    {
        // Only fields can carry this attribute, so it applies to enum members, not to properties.
        TextValue = textValue;
    }

    public string TextValue { get; set; }
}
