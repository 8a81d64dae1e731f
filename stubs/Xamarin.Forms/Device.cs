// Stand-in for Xamarin.Forms' Device: the platform the app runs on (Android unless the host sets another), a phone,
// written left to right; code for the main thread goes through Xamarin.Essentials' MainThread (the Android
// stand-in's main looper: at once when already on it, else posted). Dispatcher is the same for a bindable object.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// Settable here, and Idiom and FlowDirection too; in Forms RuntimePlatform comes from the
        /// platform, and the other two cannot be set from outside it.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        public static FlowDirection FlowDirection { get; set; } = FlowDirection.LeftToRight;

        public static bool IsInvokeRequired => !MainThread.IsMainThread;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Calls back on the main thread after each interval while the callback answers true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }
    }

    public interface IDispatcher
    {
        bool IsInvokeRequired { get; }

        void BeginInvokeOnMainThread(Action action);
    }

    internal sealed class Dispatcher : IDispatcher
    {
        public static Dispatcher Main { get; } = new Dispatcher();

        public bool IsInvokeRequired => Device.IsInvokeRequired;

        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
