/*
 * Opens a URL in the platform's preferred browser through Xamarin.Essentials and ignores a null or
 * empty URL. Any exception from the launch is caught and reported to the exception tracking
 * service instead of propagating. The report includes the URL, the exception message, and the
 * flattened exception attached as a text file.
 */
using Xamarin.Forms;
using Serilog;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using SmartApp.Core.Services.Tracking;
using MvvmCross;

#pragma warning disable 618
namespace SmartApp.ViewModel
{
    public static class BrowserHelper
    {
        public static async System.Threading.Tasks.Task OpenUrlAsync(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    // The tracker is resolved only on the failure path, so a successful open needs
                    // no tracking registration.
                    var exceptionTracker = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
                    var extraparams = new Dictionary<string, string>
                                                    {
                                                       { $"Failed to open specified url: {url}. Reason:", ex.Message != null ?  ex.Message : ""}
                                                    };

                    // The flattened exception text is attached as Exception.txt next to the
                    // dictionary that holds the URL and message.
                    exceptionTracker.TrackException(ex, extraparams, Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(Core.Helpers.ExceptionHelper.FlattenException(ex), "Exception.txt"));
                }
            }
        }
    }
}
