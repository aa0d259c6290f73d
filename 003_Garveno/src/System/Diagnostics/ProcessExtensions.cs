/*
 * Turns a process's Exited event into a task that a token can cancel; the second overload also
 * races that task against a timeout.
 */
using System.Threading;
using System.Threading.Tasks;

namespace System.Diagnostics
{
    public static class ProcessExtensions
    {
        public static Task WaitForExitAsync(
            this Process process, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<object>();
            // Exited is raised only when this is true, so without it the task would finish only
            // through cancellation.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => tcs.TrySetResult(null);
            // The process may have exited before the handler was attached.
            if (process.HasExited)
                tcs.TrySetResult(null);
            if (cancellationToken != default)
            {
                var registration = cancellationToken.Register(() => tcs.TrySetCanceled());
                tcs.Task.ContinueWith(t => registration.Dispose());
            }

            return tcs.Task;
        }

        public static async Task<bool> WaitForExitAsync(
            this Process process, int milliseconds, CancellationToken cancellationToken = default)
        {
            var exited = process.WaitForExitAsync(cancellationToken);

            // Returns false once the delay wins even though the process may still exit later; if
            // the token fires first, awaiting the cancelled task throws an
            // OperationCanceledException.
            if (await Task.WhenAny(exited, Task.Delay(milliseconds)) == exited)
            {
                await exited;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
