/*
 * An analytics contract for category/action events with an optional label and value, plus app
 * views, screen names and a tracking switch.
 */
using System;

namespace SmartApp.Core.Services.Tracking
{
    public interface ITrackingService
    {
        void SendEvent(string eventCategory, string eventAction, string eventLabel = null, float? eventValue = null);

        void SendAppView();
        
        void SetScreenName(String name);

        bool DisableTracking { get; set; }
    }
}
