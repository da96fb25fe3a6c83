/*
 * Property attribute holding a name string, given here as a property name or "Now".
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class DefaultValueNameAttribute : Attribute
{
    public DefaultValueNameAttribute(string value)
    {
        Name = value;
    }


    public string Name { get; set; }
}
