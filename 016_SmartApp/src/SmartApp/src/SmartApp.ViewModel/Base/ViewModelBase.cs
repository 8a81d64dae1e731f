/*
 * Provides a shared base for view models that hands navigation, modals, popups, alerts and
 * activity dialogs to callback properties a hosting view assigns, so the view model never handles
 * pages itself. Each wrapper method checks its callback and quietly does nothing when none is set,
 * except the two permission alerts, which throw. It also lazily creates a localized text source
 * and a tracking service, and exposes bindable layout values such as safe-area heights.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Serilog;
using SmartApp.Core;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Tracking;
using Xamarin.Essentials;
using Xamarin.Forms;
using IAppSettings = SmartApp.Core.Interfaces.IAppSettings;

namespace SmartApp.ViewModel
{
    public class ViewModelBase : MvxViewModel
    {
        /// <summary>
        /// Backing fields for TextSource and Tracking; each stays null until its property is first
        /// read.
        /// </summary>
        private IMvxLanguageBinder textSource;
        private ITrackingService tracking;
        /// <summary>
        /// Backing fields for the bindable layout properties below; each setter raises a change
        /// notification.
        /// </summary>
        private bool hasBottomSafeArea;
        private int topNavigationBarHeight;
        private int bottomSafeAreaHeight;
        private int topSafeAreaHeight;
        private bool hasTopSafeArea;
        private bool hideBackNavigationButton;
        private bool toolTipIsEnabled;
        /// <summary>
        /// Cached so NavigationBackCommand returns the same Command instance on every read.
        /// </summary>
        private ICommand navigationBackCommand;

        /// <summary>
        /// Asynchronous hook for subclasses; the base version completes at once without doing any
        /// work.
        /// </summary>
        public virtual async Task Setup()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Synchronous hook for subclasses; empty in the base.
        /// </summary>
        public virtual void Clear()
        {
        }

        /// <summary>
        /// Created on first read and then reused; every GetText key in this class resolves through
        /// this binder, built with the "General" and "Common" arguments.
        /// </summary>
        public IMvxLanguageBinder TextSource =>
            textSource ?? (textSource = new MvxLanguageBinder("General", "Common"));

        /// <summary>
        /// Resolved from the MvvmCross IoC container on first read, so an ITrackingService must be
        /// registered before TrackView first runs.
        /// </summary>
        public ITrackingService Tracking => tracking ?? (tracking = Mvx.IoCProvider.Resolve<ITrackingService>());

        public ScreenNameType ScreenName { get; set; }

        /// <summary>
        /// Navigation callbacks set by the hosting view; while one is null, the matching method
        /// below returns without doing anything.
        /// </summary>
        public Func<ShellUri, bool, Task> NavigationRequested { get; set; }

        public Func<ShellUri, Task> NavigationRequestedSkipCurrent { get; set; }

        public Func<ShellUri, Task> NavigationToRootRequested { get; set; }

        public Func<Type, object, Task> ModalNavigationRequested { get; set; }

        public Func<Type, object, bool, Task> PopupRequested { get; set; }

        public Func<Task> CloseRequested { get; set; }

        public Action CloseRequestedSync { get; set; }

        public Func<bool, Task> GoToRootRequested { get; set; }

        public Func<bool, bool, Task> ModalCloseRequested { get; set; }

        public Action ShowActivityDialogRequested { get; set; }

        public Action CloseActivityDialogRequested { get; set; }

        /// <summary>
        /// Screens left at ScreenNameType.None are not tracked; otherwise the enum's name is set as
        /// the screen name before the view event is sent.
        /// </summary>
        public void TrackView()
        {
            if (ScreenName == ScreenNameType.None)
            {
                return;
            }

            Tracking.SetScreenName(ScreenName.ToString());
            Tracking.SendAppView();
        }

        /// <summary>
        /// Logs the target, then picks one callback: the normal path passes the animate flag, but
        /// the skip-current path receives only the URI. Example: NavigateTo(uri, true, false) calls
        /// NavigationRequestedSkipCurrent(uri), and the false is dropped.
        /// </summary>
        public async Task NavigateTo(ShellUri uri, bool skipCurrentPageInNavigationFlow = false, bool animate = true)
        {
            Log.Logger.Information($"NavigateTo {uri.BaseUrl}");
            if (skipCurrentPageInNavigationFlow == false)
            {
                if (NavigationRequested != null)
                {
                    await NavigationRequested(uri, animate);
                }

                return;
            }

            if (NavigationRequestedSkipCurrent != null)
            {
                await NavigationRequestedSkipCurrent(uri);
            }
        }

        public async Task NavigateGoToRoot(ShellUri uri)
        {
            if (NavigationToRootRequested != null)
            {
                await NavigationToRootRequested(uri);
            }
        }

        /// <summary>
        /// Passes the view model type rather than an instance, so the host decides how to build the
        /// modal from TViewModel and the parameter.
        /// </summary>
        public async Task NavigateToModal<TViewModel>(object parameter = null) where TViewModel : ViewModelBase
        {
            if (ModalNavigationRequested != null)
            {
                await ModalNavigationRequested.Invoke(typeof(TViewModel), parameter);
            }
        }

        public async Task DisplayPopup<TViewModel>(object parameter = null, bool isFullScreen = false) where TViewModel : ViewModelBase
        {
            if (PopupRequested != null)
            {
                await PopupRequested.Invoke(typeof(TViewModel), parameter, isFullScreen);
            }
        }

        public void ShowActivityDialog()
        {
            ShowActivityDialogRequested?.Invoke();
        }

        public void CloseActivityDialog()
        {
            CloseActivityDialogRequested?.Invoke();
        }

        public async Task Close()
        {
            if (CloseRequested != null)
            {
                await CloseRequested();
            }
        }

        /// <summary>
        /// The command wraps Close in an async lambda, so Execute returns before the close callback
        /// has finished.
        /// </summary>
        public ICommand NavigationBackCommand => navigationBackCommand ??
                                                 (navigationBackCommand =
                                                     new Command(async () => { await Close(); }));

        public async Task GoToRoot(bool animated = true)
        {
            if (GoToRootRequested != null)
            {
                await GoToRootRequested(animated);
            }
        }

        /// <summary>
        /// Alert callback called with a title, a message and two button texts, returning the user's
        /// choice; unlike the navigation callbacks, code here throws when it is unset.
        /// </summary>
        public Func<string, string, string, string, Task<bool>> DisplayAlert { get; set; }

        /// <summary>
        /// Builds a permission rationale alert. The title and accept text default to the location
        /// rationale, and the switch swaps in the body, and for BluetoothLE also the title, by
        /// permission and platform. Any other combination, such as a platform other than Android or
        /// iOS, leaves the body empty.
        /// </summary>
        protected virtual async Task<bool> OnShowPermission(PermissionType permission)
        {
            var title = TextSource.GetText("System.Notification.Location.PairingRationalSetting.Title");
            var body = string.Empty;
            var acceptButton = TextSource.GetText("GUI.Generic.Continue");
            var denyButton = string.Empty;

            var platform = Device.RuntimePlatform;

            switch (permission)
            {
                case PermissionType.BackgroundLocation when platform == Device.Android:
                    body = TextSource.GetText("System.Notification.Location.PairingRational.Text");
                    break;
                case PermissionType.ForegroundLocation when platform == Device.Android:
                    body = TextSource.GetText("System.Notification.Location.AlwaysAndWhileUsing.Android");
                    break;
                case PermissionType.BluetoothLE when platform == Device.Android:
                    title = TextSource.GetText("System.Notification.General.PermissionRequired.Title");
                    body = TextSource.GetText("System.Notification.Bluetooth.Permission.Text");
                    break;
                case PermissionType.BackgroundLocation when platform == Device.iOS:
                    body = TextSource.GetText("System.Notification.Location.Always");
                    break;
                case PermissionType.ForegroundLocation when platform == Device.iOS:
                    body = TextSource.GetText("System.Notification.Location.AlwaysAndWhileUsing");
                    break;
                case PermissionType.BluetoothLE when platform == Device.iOS:
                    title = TextSource.GetText("System.Notification.General.PermissionRequired.Title");
                    body = TextSource.GetText("System.Notification.Bluetooth.Always");
                    break;
            }

            // Checked only after the texts are built; the alert's own result is ignored, and the
            // method returns true once the callback completes.
            if (DisplayAlert == null)
            {
                throw new InvalidOperationException("DisplayAlert is null");
            }
            await DisplayAlert(title, body, acceptButton, denyButton);
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Shows a go-to-settings alert; when the callback returns true, the platform IAppSettings
        /// service obtained through DependencyService opens the app settings. The permission
        /// argument does not change any of the texts.
        /// </summary>
        protected async Task OnPermissionRefused(PermissionType permission)
        {
            var title = TextSource.GetText("System.Notification.Location.PairingRationalSetting.Title");
            var acceptButton = TextSource.GetText("GUI.Generic.GoToAppSettings");
            var okButton = TextSource.GetText("System.Notification.Location.PairingRationalSetting.Acknowledge");
            var cancelButton = TextSource.GetText("GUI.Generic.Cancel");

            if (DisplayAlert == null)
            {
                throw new InvalidOperationException("DisplayAlert is null");
            }
            var openSettings = await DisplayAlert(title, acceptButton, okButton, cancelButton);
            if (openSettings)
            {
                DependencyService.Get<IAppSettings>().Open();
            }
        }

        /// <summary>
        /// broadCastModalClose is only passed through; its effect depends on the host's callback.
        /// </summary>
        public async Task CloseModal(bool animated = true, bool broadCastModalClose = true)
        {
            if (ModalCloseRequested != null)
            {
                await ModalCloseRequested(animated, broadCastModalClose);
            }
        }

        /// <summary>
        /// Each layout setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool HideBackNavigationButton
        {
            get => hideBackNavigationButton;
            set
            {
                hideBackNavigationButton = value;
                RaisePropertyChanged(() => HideBackNavigationButton);
            }
        }

        public bool HasTopSafeArea
        {
            get => hasTopSafeArea;
            set
            {
                hasTopSafeArea = value;
                RaisePropertyChanged(() => HasTopSafeArea);
            }
        }

        public bool HasBottomSafeArea
        {
            get => hasBottomSafeArea;
            set
            {
                hasBottomSafeArea = value;
                RaisePropertyChanged(() => HasBottomSafeArea);
            }
        }

        public int TopSafeAreaHeight
        {
            get => topSafeAreaHeight;

            set
            {
                topSafeAreaHeight = value;
                RaisePropertyChanged(() => TopSafeAreaHeight);
            }
        }

        public int BottomSafeAreaHeight
        {
            get => bottomSafeAreaHeight;
            set
            {
                bottomSafeAreaHeight = value;
                RaisePropertyChanged(() => BottomSafeAreaHeight);
            }
        }

        public int TopNavigationBarHeight
        {
            get => topNavigationBarHeight;
            set
            {
                topNavigationBarHeight = value;
                RaisePropertyChanged(() => TopNavigationBarHeight);
            }
        }

        public bool ToolTipIsEnabled
        {
            get => toolTipIsEnabled;
            set
            {
                toolTipIsEnabled = value;
                RaisePropertyChanged(() => ToolTipIsEnabled);
            }
        }
    }
}
