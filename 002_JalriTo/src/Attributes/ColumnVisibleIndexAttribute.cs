/*
 * Property attribute that stores an integer table position, fixed by the constructor but still
 * settable afterwards.
 */
using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class ColumnVisibleIndexAttribute : Attribute
{
    public ColumnVisibleIndexAttribute(int visibleIndex)
    {
        VisibleIndex = visibleIndex;
    }

    /// <summary>
    /// Порядковый номер в таблице
    /// </summary>
    public int VisibleIndex { get; set; }
}
