/*
 * Runs a delegate on a new background thread in the single-threaded apartment and hands back its
 * return value or exception as a task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velsabex.Utils;

// выполняет работу на выделенном STA-потоке: COM-объекты требуют STA
public static class StaThread
{
    public static Task<T> RunAsync<T>(Func<T> body, string name = "Velsabex.Sta")
    {
        // Continuations run asynchronously, so code awaiting this task does not resume on the STA
        // thread that completed it.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try
            {
                tcs.TrySetResult(body());
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        })
        {
            IsBackground = true,
            Name = name
        };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();

        return tcs.Task;
    }
}
