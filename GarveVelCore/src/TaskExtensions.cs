/*
 * Runs a task without awaiting it at the call site while still passing any fault to a handler.
 */
using System;
using System.Threading.Tasks;

namespace GarveVel.Core;

public static class TaskExtensions
{
    /// <summary>Observes a fire-and-forget operation without silently swallowing faults.</summary>
    public static async void Forget(this Task task, Action<Exception> onError)
    {
        try
        {
            // Cancellation, including TaskCanceledException, is dropped quietly.
            await task;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // onError must not throw. In this async void method its exception has no caller to
            // reach.
            onError(ex);
        }
    }
}
