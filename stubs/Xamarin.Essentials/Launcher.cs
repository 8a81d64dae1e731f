// Stand-in for Xamarin.Essentials' Launcher on Android: a URI opens in the app that shows it (an Android VIEW intent,
// started from the current activity, or from the application with a new task); the stand-in phone takes every intent
// (Context.StartedActivities keeps it), so the launch succeeds. A file opens by its path, as the phone has no file provider.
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
            // Always true here; Essentials gives false when no app can handle the URI.
            return Task.FromResult(true);
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return TryOpenAsync(new Uri(request.File.FullPath));
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
