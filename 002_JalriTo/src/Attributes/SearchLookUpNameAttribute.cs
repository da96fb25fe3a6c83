/*
 * Property attribute that only carries a settable Name string set by its constructor.
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class SearchLookUpNameAttribute : Attribute
{
    public SearchLookUpNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}
