/*
 * Read-only contract for a named expression text with an Id and a VersionSeq.
 */
namespace JalriTo.Interfaces
{
    public interface IRoslynExpression
    {
        int Id { get; }
        string Name { get; }
        string Expression { get; }
        int VersionSeq { get; }
    }
}
