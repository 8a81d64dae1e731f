// Stand-in for Xamarin.Essentials' Launcher on Android: a URI opens in the app that shows it (an Android VIEW intent,
// started from the current activity, or from the application with a new task); the stand-in phone takes every intent
// (Context.StartedActivities keeps it), so the launch succeeds.
using System;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            var intent = new Intent("android.intent.action.VIEW", Android.Net.Uri.Parse(uri.OriginalString));
            if (Platform.CurrentActivity != null)
            {
                Platform.CurrentActivity.StartActivity(intent);
            }
            else
            {
                Android.App.Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
            }
            return Task.FromResult(true);
        }
    }
}
