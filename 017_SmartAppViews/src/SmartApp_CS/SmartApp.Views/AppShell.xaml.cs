using SmartApp.ViewModel.InApp.RemoteLiveAssist;

namespace SmartApp.Views;

using System;
using XamlCompilation = Xamarin.Forms.Xaml.XamlCompilationAttribute;
using XamlCompilationOptions = Xamarin.Forms.Xaml.XamlCompilationOptions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using Newtonsoft.Json;
using Serilog;
using SmartApp.Core;
using SmartApp.Core.Helpers;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Tracking;
using SmartApp.Views.Views;
using SmartApp.Views.Views.InApp.Home;
using SmartApp.ViewModel.FlyoutMenu;
using SmartApp.ViewModel.InApp.Home;
using Xamarin.Essentials;
using Xamarin.Forms;

/// <summary>
/// Main shell host for the App
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppShell
{
    /// <summary>
    /// The close flyout command.
    /// </summary>
    private ICommand closeFlyoutCommand;

    /// <summary>
    /// The forget device command.
    /// </summary>
    private ICommand forgetDeviceCommand;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppShell"/> class.
    /// </summary>
    public AppShell()
    {
        this.InitializeComponent();
        Shell.SetTabBarIsVisible(this, false);
        // The flyout stays disabled until a route containing "home" is navigated to.
        this.FlyoutBehavior = FlyoutBehavior.Disabled;

        // The view model triggers navigation through these delegates, so they must be assigned
        // before it raises any request.
        this.ViewModel.NavigationRequested = this.HandleNavigationRequest;
        this.ViewModel.NavigationRequestedSkipCurrent = this.HandleNavigationRequestSkipCurrent;
        this.ViewModel.NavigationToRootRequested = this.HandleNavigationToRootRequest;
        this.ViewModel.ModalNavigationRequested = this.HandleModalNavigationRequest;
        this.ViewModel.ModalCloseRequested = this.HandleModalCloseRequested;
        this.ViewModel.PopupRequested = this.HandlePopupRequested;
        this.ViewModel.DisplayAlert = this.OnDisplayAlert;
    }

    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        // While a firmware upgrade is in progress every shell navigation is cancelled, and
        // base.OnNavigating is not called for it.
        if (ViewModel.FirmwareUpgradeIsInProgress)
            args.Cancel();
        else
        {
            base.OnNavigating(args);
            // The "//" prefix is stripped only for the log text and the check below. A missing
            // target yields an empty string, so it never matches "home".
            string route = args.Target?.Location?.ToString()?.Replace("//", "") ?? string.Empty;
            // The flyout is only switched on here, once a route containing "home" is reached.
            // Nothing in these two overrides switches it back off.
            if (route.Contains("home"))
            {
                Shell.SetFlyoutBehavior(this, FlyoutBehavior.Flyout);
                this.FlyoutBehavior = FlyoutBehavior.Flyout;
            }

            Log.Logger.Information($"{nameof(AppShell)}.{nameof(this.OnNavigating)}: navigating to {route}");
        }
    }

    protected override void OnNavigated(ShellNavigatedEventArgs args)
    {
        base.OnNavigated(args);
        string route = args.Current?.Location?.ToString()?.Replace("//", "") ?? string.Empty;
        if (route.Contains("home"))
        {
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Flyout);
            this.FlyoutBehavior = FlyoutBehavior.Flyout;
        }

        Log.Logger.Information($"{nameof(AppShell)}.{nameof(this.OnNavigated)}: navigated to {route}");
    }

    /// <summary>
    /// Gets the close flyout menu.
    /// </summary>
    public ICommand CloseFlyoutMenu => this.closeFlyoutCommand ??= new Command(() =>
        {
            Shell.Current.FlyoutIsPresented = false;
        });

    /// <summary>
    /// Gets the forget device command.
    /// </summary>
    public ICommand ForgetDeviceCommand => this.forgetDeviceCommand ??= new Command(() =>
    {
        // Does nothing when HomeViewModel.Instance is null.
        HomeViewModel.Instance?.ForgetDeviceAndNavigateToWelcomeView.Execute(null);
    });

    /// <summary>
    /// Handles the navigation request.
    /// </summary>
    /// <param name="uri">The shell URI.</param>
    /// <param name="animate">Flag indicating whether to animate.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleNavigationRequest(ShellUri uri, bool animate = true)
    {
        // Navigation and flyout changes run on the main thread. The flyout is closed before the
        // target is resolved.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // flyout should always be closed before any navigation.
            Shell.Current.FlyoutIsPresented = false;

            try
            {
                // This instance is only a shape template for DeserializeAnonymousType. Fields
                // missing from the payload keep these defaults, so such a payload takes the native
                // push path.
                var anonymousType = new
                {
                    HasAbsoluteRoutePath = false,
                    View = string.Empty
                };

                var targetPageDescriptor = JsonConvert.DeserializeAnonymousType(uri.Payload, anonymousType);

                // Absolute routes go through Shell routing and disable the flyout. Any other
                // payload is resolved to a page and pushed onto this shell's navigation stack.
                if (targetPageDescriptor.HasAbsoluteRoutePath)
                {
                    // Absolute route path
                    this.FlyoutBehavior = FlyoutBehavior.Disabled;
                    await Shell.Current.GoToAsync(uri.Path, animate);
                    return;
                }

                //// Native navigation
                var targetPage = ViewResolver.GetPageFor(targetPageDescriptor.View, uri.Payload);
                await this.Navigation.PushAsync(targetPage, animate);
            }
            catch (Exception exception)
            {
                IExceptionTrackingService exceptionTracking;
                if (Mvx.IoCProvider.TryResolve<IExceptionTrackingService>(out exceptionTracking))
                {
                    exceptionTracking.TrackException(exception, new Dictionary<string, string>
                    {
                        { "Failed to Perform Navigation:", exception.Message ?? "" },
                        { "Where", nameof(this.HandleNavigationRequest) }
                    }, ErrorAttachmentLog.AttachmentWithText(ExceptionHelper.FlattenException(exception), "Exception.txt"));
                }

                // The exception is rethrown after tracking, so the awaited task still faults for
                // the caller. Tracking is skipped when no IExceptionTrackingService is registered.
                throw;
            }
        });
    }

    /// <summary>
    /// Handles the navigation request skip current.
    /// </summary>
    /// <param name="uri">The shell URI.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleNavigationRequestSkipCurrent(ShellUri uri)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // flyout should always be closed before any navigation.
            Shell.Current.FlyoutIsPresented = false;

            var anonymousType = new
            {
                HasAbsoluteRoutePath = false,
                View = string.Empty
            };

            var targetPageDescriptor = JsonConvert.DeserializeAnonymousType(uri.Payload, anonymousType);

            if (targetPageDescriptor.HasAbsoluteRoutePath)
            {
                // Absolute route path
                this.FlyoutBehavior = FlyoutBehavior.Disabled;
                this.Navigation.RemovePage(this);
                await Shell.Current.GoToAsync(uri.Path);
            }
            else
            {
                //// Native navigation
                var targetPage = ViewResolver.GetPageFor(targetPageDescriptor.View, uri.Payload);
                // The last entry of the stack is the page being shown. Inserting the target before
                // it and then popping replaces the current page, so Back skips it. An empty stack
                // makes the index -1 and throws.
                var currentPage = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1];
                this.Navigation.InsertPageBefore(targetPage, currentPage);
                await this.Navigation.PopAsync().ConfigureAwait(false);
            }
        });
    }

    /// <summary>
    /// Handles the modal navigation request.
    /// </summary>
    /// <param name="targetViewModelType">Type of the target view model.</param>
    /// <param name="parameter">The navigation parameter.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleModalNavigationRequest(Type targetViewModelType, object parameter)
    {
        // On the main thread the push runs directly. Both branches build the same page with the
        // same bar colour.
        if (MainThread.IsMainThread)
        {
            var targetPage = new NavigationPage(ViewResolver.GetPageFor(targetViewModelType, parameter)) { BarBackgroundColor = Color.FromHex("#F1BE48") };
            await this.Navigation.PushModalAsync(targetPage, true);
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var targetPage = new NavigationPage(ViewResolver.GetPageFor(targetViewModelType, parameter)) { BarBackgroundColor = Color.FromHex("#F1BE48") };
                await this.Navigation.PushModalAsync(targetPage, true);
            });
        }

        // Sent only after the modal push has completed, whichever branch ran.
        MessagingCenter.Send(new ModalPageIsOpenedMessage(), nameof(ModalPageIsOpenedMessage));
    }

    /// <summary>
    /// Handles the popup requested.
    /// </summary>
    /// <param name="targetViewModelType">Type of the target view model.</param>
    /// <param name="parameter">The navigation parameter.</param>
    /// <param name="isFullScreen">If set to <c>true</c> is full screen.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandlePopupRequested(Type targetViewModelType, object parameter, bool isFullScreen)
    {
        // The popup is resolved on the calling thread. Only Setup and Show are moved to the main
        // thread, and Show waits for Setup to finish.
        var targetPopup = ViewResolver.GetPopupFor(targetViewModelType, parameter);

        if (this.Dispatcher.IsInvokeRequired)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await targetPopup.Setup();
                targetPopup.Show(isFullScreen);
            });
        }
        else
        {
            await targetPopup.Setup();
            targetPopup.Show(isFullScreen);
        }
    }

    /// <summary>
    /// Handles the close requested.
    /// </summary>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleCloseRequested()
    {
        await this.Navigation.PopAsync(true);
    }

    /// <summary>
    /// Handles the go to root.
    /// </summary>
    /// <param name="animated">Flag indicating whether to animate.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleGoToRoot(bool animated = true)
    {
        await this.Navigation.PopToRootAsync(animated);
    }

    /// <summary>
    /// Handles the modal close requested.
    /// </summary>
    /// <param name="animated">Flag indicating whether to animate.</param>
    /// <param name="broadCastModalClose">Flag indicating whether to broadcast the modal close event.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleModalCloseRequested(bool animated = true, bool broadCastModalClose = true)
    {
        // With no modal open this is a no-op and no close message is sent. The message is only
        // sent after the pop has completed.
        if (this.Navigation.ModalStack.Count > 0)
        {
            await this.Navigation.PopModalAsync(animated);

            if (broadCastModalClose)
            {
                MessagingCenter.Send(new ModalPageIsClosedMessage(), nameof(ModalPageIsClosedMessage));
            }
        }
    }

    /// <summary>
    /// Handles the navigation to root request.
    /// </summary>
    /// <param name="uri">The shell URI.</param>
    /// <returns>A <see cref="Task"/> object.</returns>
    public async Task HandleNavigationToRootRequest(ShellUri uri)
    {
        // flyout should always be closed before any navigation.
        Shell.Current.FlyoutIsPresented = false;
        // The route change is awaited before popping, so the pop applies to the stack left by the
        // new route.
        await Shell.Current.GoToAsync(uri.Path);
        await Shell.Current.Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Toggle logging view.
    /// </summary>
    /// <param name="sender">Toggle sender</param>
    /// <param name="e">Toggled event args</param>
    private void ToggleLoggingView(object sender, ToggledEventArgs e)
    {
        this.ViewModel.ShowLogging.Execute(null);
    }

    private void HandlePageTapped(object sender, ItemTappedEventArgs e)
    {
            var menuItem = (MenuItemModel)e.Item;

            // A null item passes the cast and is skipped by this pattern. Any other item type
            // makes the cast throw.
            if (menuItem is { IsEnabled: true })
            {
                menuItem.PageNavigationCommand?.Execute(null);
            }
    }

    private Task<bool> OnDisplayAlert(string title, string message, string accept, string cancel)
    {
        // Forwards to this page's DisplayAlert so the view model can show alerts without a page
        // reference.
        return AlertHelper.DoDisplayAlert(this.DisplayAlert, title, message, accept, cancel);
    }
}
