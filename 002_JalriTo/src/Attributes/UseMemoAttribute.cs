/*
 * Property marker: Value is always true, Popup stays false unless set.
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class UseMemoAttribute : Attribute
{
    public bool Value { get; } = true;

    public bool Popup { get; set; }
}
