using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SmartApp.Core
{
    /// <summary>
    /// Runs code on the main (UI) thread: at once when already there, else posted to it.
    /// </summary>
    public static class AsyncDispatcher
    {
        public static bool IsOnMainThread => MainThread.IsMainThread;

        public static Task ExecuteOnMainThreadAsync(Action action, bool waitForCompletion = false)
        {
            return ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            }, waitForCompletion);
        }

        /// <param name="waitForCompletion">Whether the task returned ends when the code has run (else when it is posted).</param>
        public static Task ExecuteOnMainThreadAsync(Func<Task> function, bool waitForCompletion = false)
        {
            var completion = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await function();
                    completion.SetResult(true);
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            });
            return waitForCompletion ? completion.Task : Task.CompletedTask;
        }
    }
}
