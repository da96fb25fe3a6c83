/*
 * Attribute carrying a settable Name; without AttributeUsage it fits any target.
 */
using System;

namespace JalriTo.Attributes;

public class TagAttribute : Attribute
{
    public TagAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}
