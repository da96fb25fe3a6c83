/*
 * Marker attribute with no data and no AttributeUsage restriction.
 */
using System;

namespace JalriTo.Attributes;

public class ChooseDirectoryAttribute : Attribute
{
}
