using System;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class ColumnInvisibleAttribute : Attribute
{
    /// <summary>
    /// Passing false explicitly keeps the column visible even though the attribute is present.
    /// </summary>
    public ColumnInvisibleAttribute(bool columnInvisible = true)
    {
        ColumnInvisible = columnInvisible;
    }

    /// <summary>
    /// true, если по умолчанию столбец невидим в таблице
    /// </summary>
    public bool ColumnInvisible { get; set; }
}
