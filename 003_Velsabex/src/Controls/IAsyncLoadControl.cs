/*
 * Contract for controls that load their data asynchronously and report completion through the
 * DataLoaded event.
 */
namespace Velsabex.Controls;

public interface IAsyncLoadControl
{
    bool IsDataLoaded { get; }
    event EventHandler? DataLoaded;
}
