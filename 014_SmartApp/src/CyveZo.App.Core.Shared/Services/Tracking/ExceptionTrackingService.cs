/*
 * Logs each tracked exception's parameters and stack trace at debug level, then forwards it to App
 * Center Crashes only when Enabled is true.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Serilog;

namespace SmartApp.Core.Services.Tracking
{
    public class ExceptionTrackingService : IExceptionTrackingService
    {
        public ExceptionTrackingService()
        {
        }

        public bool Enabled { get; set; }

        public void TrackException(Exception exception, Dictionary<string, string> parameters, ErrorAttachmentLog errorAttachmentLog)
        {
            // Each dictionary entry formats as [key, value], comma-separated. A null dictionary
            // makes string.Join throw.
            var info = string.Join(",", parameters);
             Log.Logger.Debug("TrackException- ShortInfo:" +info +"  exceptionStackTrace: "+exception?.StackTrace);
            if (Enabled)
            {
                Crashes.TrackError(exception, parameters, errorAttachmentLog);
            }
        }
    }
}
