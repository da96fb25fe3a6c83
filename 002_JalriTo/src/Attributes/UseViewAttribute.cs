/*
 * Class attribute whose two constructors both set UseView to true; only the string overload fills
 * ViewName, which otherwise stays null.
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class UseViewAttribute : Attribute
{
    public UseViewAttribute()
    {
        UseView = true;
    }

    public UseViewAttribute(string viewName)
    {
        UseView = true;
        ViewName = viewName;
    }

    public bool UseView { get; set; }

    public string ViewName { get; set; }
}
