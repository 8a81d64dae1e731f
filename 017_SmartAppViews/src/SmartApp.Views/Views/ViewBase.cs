/*
 * Base page for Shell views whose binding context is a TViewModel. Each time the page appears, it
 * gives the view model delegates that forward navigation, modal, popup and close requests to the
 * application's AppShell. It also raises the view model's property changes as page property
 * changes, wires the activity dialog, applies back-button settings and records a page view.
 * Safe-area and navigation-bar heights are stored on the page and copied onto the view model, and
 * two of the height setters also produce GridLength values for row binding. On disappearing, the
 * page detaches the property relay and the activity-dialog hooks.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.App.Common;
using SmartApp.Core;
using SmartApp.ViewModel;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using SmartApp.Views.Controls;
using SmartApp.Views.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartApp.Views.Views
{
    /// <summary>
    /// Shell fills Payload from the "payload" query parameter of the navigation URI.
    /// GetParameterFromPayload can then read JSON values from it.
    /// </summary>
    [QueryProperty(nameof(Payload), "payload")]
    public class ViewBase<TViewModel> : ContentPage, IView<TViewModel>, IView where TViewModel : ViewModelBase, new()
    {
        #region Variables
        /// <summary>
        /// Following the device theme is the default. Turning on dark or light mode clears the
        /// other two flags through their setters.
        /// </summary>
        bool useDeviceThemeSettings = true, useDarkMode, useLightMode;

        int
            topSafeAreaHeight,
            bottomSafeAreaHeight,
            topNavigationBarHeight;

        bool
            useCustomTopSafeArea,
            useCustomBottomSafeArea,
            hasTopAreaCompensation,
            hasBottomSafeArea;

        GridLength
            statusBarGridHeight,
            topNavigationBarGridHeight;

        readonly ActivityDialog activityDialog;
        #endregion

        #region Properties
        public string Payload { get; set; }

        public TViewModel ViewModel
        {
            get => GetValue(BindingContextProperty) as TViewModel;
            set => SetValue(BindingContextProperty, value);
        }

        public bool UseDarkMode
        {
            get => useDarkMode;
            set
            {
                useDarkMode = value;
                // Only a true value changes the app theme, and setting false leaves UserAppTheme
                // as it was. The nested setters receive false, so they store it without changing
                // the theme again.
                if (useDarkMode)
                {
                    UseLightMode = UseDeviceThemeSettings = false;
                    Application.Current.UserAppTheme = OSAppTheme.Dark;
                }
            }
        }

        public bool UseLightMode
        {
            get => useLightMode;
            set
            {
                useLightMode = value;
                if (useLightMode)
                {
                    UseDarkMode = UseDeviceThemeSettings = false;
                    Application.Current.UserAppTheme = OSAppTheme.Light;
                }
            }
        }

        public bool UseDeviceThemeSettings
        {
            get => useDeviceThemeSettings;
            set
            {
                useDeviceThemeSettings = value;
                // Unspecified makes the app follow the operating system theme. Setting true here
                // does not clear UseDarkMode or UseLightMode.
                if (useDeviceThemeSettings) { Application.Current.UserAppTheme = OSAppTheme.Unspecified; }
            }
        }

        public bool HasTopSafeArea
        {
            get => hasTopAreaCompensation;
            set
            {
                hasTopAreaCompensation = value;
                // ViewModel must be set before this setter runs, otherwise this dereference
                // throws. The same holds for the other setters that copy their value onto the view
                // model.
                ViewModel.HasTopSafeArea = value;
                OnPropertyChanged();
            }
        }

        public bool HasBottomSafeArea
        {
            get => hasBottomSafeArea;
            set
            {
                hasBottomSafeArea = value;
                ViewModel.HasBottomSafeArea = value;
                OnPropertyChanged();
            }
        }

        public bool UseCustomTopSafeArea
        {
            get => useCustomTopSafeArea;
            set
            {
                useCustomTopSafeArea = value;
                OnPropertyChanged();
            }
        }

        public bool UseCustomBottomSafeArea
        {
            get => useCustomBottomSafeArea;
            set
            {
                useCustomBottomSafeArea = value;
                OnPropertyChanged();
            }
        }

        public int TopSafeAreaHeight
        {
            get => topSafeAreaHeight;
            set
            {
                topSafeAreaHeight = value;
                ViewModel.TopSafeAreaHeight = value;
                // For example, a value of 20 yields an absolute 20-unit row height. That raises
                // its own change notification before this property raises its notification.
                StatusBarGridHeight = new GridLength(value, GridUnitType.Absolute);
                OnPropertyChanged();
            }
        }

        private bool toolTipIsEnabled;
        public bool ToolTipIsEnabled
        {
            get => toolTipIsEnabled;
            set
            {
                toolTipIsEnabled = value;
                // Unlike the neighbouring setters, this setter raises no change notification.
                ViewModel.ToolTipIsEnabled = value;
            }
        }

        public int BottomSafeAreaHeight
        {
            get => bottomSafeAreaHeight;
            set
            {
                bottomSafeAreaHeight = value;
                ViewModel.BottomSafeAreaHeight = value;
                OnPropertyChanged();
            }
        }

        public int TopNavigationBarHeight
        {
            get => topNavigationBarHeight;
            set
            {
                topNavigationBarHeight = value;
                ViewModel.TopNavigationBarHeight = value;
                // The GridLength mirror is updated before this property's own notification, as
                // TopSafeAreaHeight does for the status bar row.
                TopNavigationBarGridHeight = new GridLength(value, GridUnitType.Absolute);
                OnPropertyChanged();
            }
        }
        #endregion

        #region Device Specific properties
        public GridLength StatusBarGridHeight
        {
            get => statusBarGridHeight;
            set
            {
                statusBarGridHeight = value;
                OnPropertyChanged();
            }
        }

        public GridLength TopNavigationBarGridHeight
        {
            get => topNavigationBarGridHeight;
            set
            {
                topNavigationBarGridHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks the forward arrow image when the device flow direction is right-to-left, and the
        /// back arrow otherwise.
        /// </summary>
        public string NavigateBackImage => (Device.FlowDirection != FlowDirection.RightToLeft ? "back_blk.png" : "forward_blk.png");

        public string NavigateBackImageWhite => (Device.FlowDirection != FlowDirection.RightToLeft ? "back_wht.png" : "forward_wht.png");
        #endregion

        #region Commands
        ICommand closeCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards. The actual closing is left
        /// to the view model's CloseModal.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new Command(async () => await ViewModel.CloseModal()));
        #endregion

        /// <summary>
        /// The cast runs on every access, so it throws if the main page is not an AppShell.
        /// </summary>
        AppShell AppShell => ((AppShell)Application.Current.MainPage);

        public bool OverRideBackButton { get; set; }
        public bool UserDefinedBackButton { get; set; }
        public bool HideBackNavigationButton { get; set; }

        protected ViewBase()
        {
            activityDialog = new ActivityDialog();
        }

        #region Lifecycle Management
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // These delegates are reassigned on each appearance, so the page that appeared most
            // recently handles the view model's requests.
            ViewModel.NavigationRequested = HandleNavigationRequest;
            ViewModel.NavigationRequestedSkipCurrent = HandleNavigationRequestSkipCurrent;
            ViewModel.ModalNavigationRequested = HandleModalNavigationRequest;
            ViewModel.CloseRequested = HandleCloseRequested;
            ViewModel.ModalCloseRequested = HandleModalCloseRequested;
            ViewModel.GoToRootRequested = HandleGoToRoot;
            ViewModel.PopupRequested = HandlePopupRequested;
            ViewModel.NavigationToRootRequested = HandleNavigationToRootRequest;
            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            ViewModel.PropertyChanged += HandleViewModelPropertyChanged;

            // OnDisappearing resets these to null, so each appearance leaves exactly one handler
            // attached.
            ViewModel.ShowActivityDialogRequested += HandleShowActivityDialogRequested;
            ViewModel.CloseActivityDialogRequested += HandleCloseActivityDialogRequested;



            // An override installs an enabled behavior with the direction-aware back icon.
            // Otherwise, unless a subclass manages the button itself, any behavior is cleared back
            // to Shell's default.
            if (OverRideBackButton)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    IsEnabled = true,
                    IconOverride = NavigateBackImage
                });
            }
            else if (!UserDefinedBackButton) { Shell.SetBackButtonBehavior(this, null); }

            // This runs after the block above, so hiding wins over any behavior set there. The
            // blank icon and null command leave nothing to tap, and the view model is informed
            // through its own flag.
            if (HideBackNavigationButton)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    IsEnabled = false,
                    Command = null,
                    IconOverride = "empty.png"
                });
                ViewModel.HideBackNavigationButton = true;
            }


            // Track page view with current view name.
            ViewModel.TrackView();
        }

        /// <summary>
        /// The navigation delegates stay assigned after the page disappears. Only the property
        /// relay and the activity-dialog hooks are removed here.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            ViewModel.ShowActivityDialogRequested = null;
            ViewModel.CloseActivityDialogRequested = null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Parses data as a JSON object and returns the named property as text, or null if the
        /// property is absent. For example, {"id":5} with the name "id" gives "5". The parse throws
        /// if data is not a valid JSON object.
        /// </summary>
        protected string GetParameterFromPayload(string data, string name)
        {
            var json = Newtonsoft.Json.Linq.JObject.Parse(data);
            var value = json[name];
            return value?.ToString();
        }

        protected Task<bool> OnDisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }
        #endregion

        #region ViewModel triggered event handlers
        /// <summary>
        /// Shows or closes the single dialog instance created in the constructor.
        /// </summary>
        void HandleShowActivityDialogRequested() => activityDialog.Show();

        void HandleCloseActivityDialogRequested() => activityDialog.Close();

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(e.PropertyName);

        /// <summary>
        /// These handlers pass the view model's request unchanged to AppShell, which performs the
        /// navigation.
        /// </summary>
        private async Task HandleNavigationRequest(ShellUri uri, bool animate = true) => await AppShell.HandleNavigationRequest(uri, animate);

        private async Task HandleNavigationRequestSkipCurrent(ShellUri uri) => await AppShell.HandleNavigationRequestSkipCurrent(uri);

        private async Task HandleModalNavigationRequest(Type targetViewModelType, object parameter) => await AppShell.HandleModalNavigationRequest(targetViewModelType, parameter);

        private async Task HandlePopupRequested(Type targetViewModelType, object parameter, bool isFullScreen) => await AppShell.HandlePopupRequested(targetViewModelType, parameter, isFullScreen);

        private async Task HandleModalCloseRequested(bool animated = true, bool broadCastModalClose = true) => await AppShell.HandleModalCloseRequested(animated, broadCastModalClose);

        private async Task HandleNavigationToRootRequest(ShellUri uri) => await AppShell.HandleNavigationToRootRequest(uri);
        #endregion

        #region ViewModel invoked event handlers
        /// <summary>
        /// Detaching first stops the page from relaying changes while it is being navigated away
        /// from. The shell then performs the close or the return to root.
        /// </summary>
        private async Task HandleCloseRequested()
        {
            ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            await AppShell.HandleCloseRequested();
        }

        private async Task HandleGoToRoot(bool animated = true)
        {
            ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            await AppShell.HandleGoToRoot(animated);
        }
        #endregion
    }
}
