/*
 * Contract for rows that can be flagged not applicable through NotApplicable.
 */
namespace JalriTo.Parameters;

public interface INotApplicableRow
{
    bool NotApplicable { get; set; }
}
