/*
 * Contract for reporting an exception together with string parameters and an App Center
 * attachment, and for switching reporting on or off.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace SmartApp.Core.Services.Tracking
{
    public interface IExceptionTrackingService
    {
        Boolean Enabled { get; set; }

        void TrackException(Exception exception, Dictionary<String, String> parameters, ErrorAttachmentLog errorAttachmentLog);
    }
}
