using System.Collections.ObjectModel;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Messages;
using SmartApp.Core.Services;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;

namespace SmartApp.ViewModel.FlyoutMenu
{
    public partial class MenuViewModel
    {
        /// <summary>
        /// The token has to stay in a field, because an MvvmCross messenger subscription ends once
        /// its token is collected.
        /// </summary>
        private MvxSubscriptionToken demoModeChangedToken;
        /// <summary>
        /// Resolves the services, builds the flyout items and keeps them up to date: on firmware update progress,
        /// the RFU badge update, demo mode changes and the logging menu switch.
        /// </summary>
        public MenuViewModel()
        {
            // The services are resolved before any subscription, so a handler never runs with a
            // missing service.
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            firmwareUpdateService = Mvx.IoCProvider.Resolve<IFirmwareUpdateService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            badgeService = Mvx.IoCProvider.Resolve<IBadgeService>();
            exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();

            // The collection exists before the handlers and UpdateFlyoutMenuItems run, so they
            // always find one.
            FlyoutItems = new ObservableCollection<GroupedMenuModel>();

            firmwareUpdateService.UpdateProgressChanged += HandleProgressChanged;
            // SubscribeOnMainThread delivers these messages on the main thread.
            connectionStatusToken = messenger.SubscribeOnMainThread<ConnectStatusMessage>(OnConnectionStatus);
            checkForRfuUpdatesToken = messenger.SubscribeOnMainThread<UpdateRfuBadgeIconStatusActionMessage>(UpdateFlyoutMenuItems);
            demoModeChangedToken = messenger.SubscribeOnMainThread<DemoModeStatusMessage>(OnDemoModeChanged);
            MessagingCenter.Subscribe<ActivateLoggingMenuMessage>(this, nameof(ActivateLoggingMenuMessage), OnMenuItemChangeActivity);

            // The items are built once here, and the RFU badge message later runs the same method.
            UpdateFlyoutMenuItems();
        }
    }
}
