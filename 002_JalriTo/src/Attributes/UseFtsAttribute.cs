/*
 * Property marker whose get-only UseFts flag is always true, so presence matters.
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class UseFtsAttribute : Attribute
{
    public bool UseFts { get; } = true;
}
