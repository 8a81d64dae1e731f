// Stand-in for Xamarin.Essentials' MainThread on Android: the app's main thread is the main looper of the Android
// stand-in (where the start runs and the phone's callbacks arrive); code for it runs at once when already there, else
// is posted to the looper (InvokeOnMainThreadAsync: its task ends when the code has run there).
using System;
using System.Threading.Tasks;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => System.Threading.Thread.CurrentThread == Looper.MainLooper.Thread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (IsMainThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var completion = new TaskCompletionSource<object>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
