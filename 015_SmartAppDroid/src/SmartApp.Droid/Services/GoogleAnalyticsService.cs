/*
 * Implements the tracking service and reacts to device status messages. The constructor resolves
 * the exception tracker, sets DisableTracking from the analytics helper, and subscribes to
 * DeviceUpdateMessage on the main thread. On a battery-level update, each available side whose
 * battery is low causes one SendEvent call, so one message can produce two events. Any exception
 * in that handler is passed to the exception tracker, with the flattened exception text attached
 * as a text file.
 */
using SmartApp.Analytics.Helpers;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Helpers;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Tracking;
using System;
using System.Collections.Generic;

namespace SmartApp.View.Droid.Services
{
    public class GoogleAnalyticsService : ITrackingService{

        private readonly IExceptionTrackingService exceptionTrackingService;
        private MvxSubscriptionToken connectionStatusToken;
        /// <summary>
        /// MvvmCross messenger subscriptions are weak by default and end when their token is
        /// collected, so the token is kept in a field for the life of this object.
        /// </summary>
        private MvxSubscriptionToken deviceStatusToken;
        
        public GoogleAnalyticsService()
        {
           exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();

           // Tracking is disabled exactly when the helper reports that analytics should not be
           // enabled.
           this.DisableTracking = !AnalyticsHelper.ShouldGoogleAnalyticsIsEnabledEnabled();

            deviceStatusToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdateMessage);
       }

        public bool DisableTracking { get; set; }

        public void SendEvent(string eventCategory, string eventAction, string eventLabel = null, float? eventValue = null)
        {}

        public void SendAppView() {}

        public void SetScreenName(string name){}

        #region Helper Functions
        private void OnDeviceUpdateMessage(DeviceUpdateMessage message)
        {
            try
            {
                if (message.Status == DeviceUpdateState.BatteryLevel)
                {
                    var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();

                    // Both sides are checked independently, so two low batteries give two events
                    // with the same category and action.
                    foreach (var side in new[] { Side.Right, Side.Left })
                    {
                        if (connectionService.Devices[side].Available &&
                            connectionService.Devices[side].BatteryLevel == BatteryLevel.Low)
                        {
                            SendEvent(TrackingEventCategory.DeviceStatus, TrackingEventAction.DeviceBatteryLow);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The handler catches everything so that a failure here is never thrown back into
                // the messenger's dispatch; the dictionary records the message and the handler's
                // name for later diagnosis.
                exceptionTrackingService?.TrackException(e, new Dictionary<string, string>(){{"Failed to send Google Analytics:", e.Message},{ "Where", "TrackingService: OnDeviceUpdateMessage" }}, Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(e),"Exception.txt"));
            }
        }
        #endregion
}
}
