/*
 * Chooses the first real screen after start-up from saved settings and connection state, and
 * supplies the platform-specific security warning text. Users who have not reviewed the welcome or
 * privacy screen, or who are in demo mode, go to terms agreement. Users without arranged sound
 * processors go to guided connect, or straight home on a virtual device. Everyone else goes home
 * and connects.
 */
using System;
using SmartApp.Core;
using SmartApp.Core.Services.Settings;
using Serilog;
using MvvmCross;
using SmartApp.Core.Helpers;
using Xamarin.Essentials;
using System.Windows.Input;
using Xamarin.Forms;
using SmartApp.Core.Services.Connection;

namespace SmartApp.ViewModel
{
    public class StartViewModel : ViewModelBase
    {
        private ICommand goToNextViewCommand;

        public StartViewModel()
        {
        }

        /// <summary>
        /// Read from the settings service on each access, not stored in this view model.
        /// </summary>
        public bool IsDeviceProtected => (Mvx.IoCProvider.Resolve<ISettingsService>()).IsDeviceProtected;

        public string SecurityWarningText =>
            DeviceInfo.Platform == DevicePlatform.iOS
                ? TextSource.GetText("Security.Popup.Ios")
                : TextSource.GetText("Security.Popup.Android");

        public string SecurityWarningDone => TextSource.GetText("GUI.Generic.Done");

        /// <summary>
        /// Created on first access and cached; the services are resolved each time the command
        /// runs.
        /// </summary>
        public ICommand GoToNextViewCommand => goToNextViewCommand ?? (goToNextViewCommand = new Command(async () =>
        {
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            var accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();

            Log.Logger.Information($"GoToNextViewCommand - {nameof(settingsService.DemoMode)}={settingsService.DemoMode}, " +
                                   $"{nameof(connectionService.IsSoundProcessorDemo)}={connectionService.IsSoundProcessorDemo}, " +
                                   $"{nameof(settingsService.UserReviewedWelcomeScreen)}={settingsService.UserReviewedWelcomeScreen}, " +
                                   $"{nameof(settingsService.UserViewedSecurityWarning)}={settingsService.UserViewedSecurityWarning}, " +
                                   $"{nameof(settingsService.IsDeviceProtected)}={settingsService.IsDeviceProtected}, " +
                                   $"{nameof(connectionService.IsSoundProcessorDemo)}={connectionService.IsSoundProcessorDemo}, " +
                                   $"{nameof(connectionService.HasArrangedSoundProcessors)}={connectionService.HasArrangedSoundProcessors}.");

            // Demo mode alone forces the terms route, even when both screens were already
            // reviewed.
            if (!settingsService.UserReviewedWelcomeScreen || !settingsService.UserReviewedPrivacyScreen || settingsService.DemoMode)
            {
                await NavigateTo(NavigationRoute.TermsAgreementView);
            }
            else if (!connectionService.HasArrangedSoundProcessors)
            {
                // On an emulator or simulator the guided connect flow is skipped and no connection
                // is attempted.
                if (DeviceInfo.DeviceType == Xamarin.Essentials.DeviceType.Virtual)
                {
                    await NavigateTo(NavigationRoute.HomeView);
                }
                else
                {
                    // Demo mode is switched off before guided connect opens.
                    connectionService.SetDemoMode(false);
                    await NavigateTo(NavigationRoute.GuidedConnectView);
                    // HasArrangedSoundProcessors was false when this branch began. On iOS the
                    // connect call always happens; on other platforms it happens only if arranged
                    // processors exist once navigation has returned.
                    if (Device.RuntimePlatform == Device.iOS || connectionService.HasArrangedSoundProcessors)
                    {
                        await connectionService.Connect(true);
                    }
                }
            }
            else
            {
                await NavigateTo(NavigationRoute.HomeView);
                // The home view is shown first and the connection is started afterwards.
                await connectionService.Connect(true);
            }
        }));
    }
}
