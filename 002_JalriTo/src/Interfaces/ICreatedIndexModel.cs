namespace JalriTo.Interfaces;

/// <summary>
/// Интерфейс с датой, по которой модель попадает в ISET селект для пересчета.
/// </summary>
public interface ICreatedIndexModel
{
    /// <summary>
    /// Nullable: a model with no date has CreatedIndex = null.
    /// </summary>
    DateTime? CreatedIndex { get; set; }
}
