/*
 * Attribute with a read-only Name fixed at construction; any target.
 */
using System;

namespace JalriTo.Attributes;

public class MappingNameAttribute : Attribute
{
    public MappingNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
