/*
 * A Xamarin.Forms page that creates and binds its own RemoteAlertViewModel, gets the MvvmCross
 * messenger, and drops any device-update subscription when the page leaves the screen.
 */
using SmartApp.ViewModel.InApp.Settings;
using MvvmCross;
using SmartApp.Core.Services.Connection;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteAlertView : ViewBase<RemoteAlertViewModel>
    {
        MvxSubscriptionToken deviceUpdateToken;
        readonly IMvxMessenger messenger;

        public RemoteAlertView()
        {
            ViewModel = new RemoteAlertViewModel();
            InitializeComponent();
            BindingContext = ViewModel;

            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Setting the token to null after unsubscribing makes later OnDisappearing calls skip
            // this block, so each token is unsubscribed at most once.
            if (deviceUpdateToken != null)
            {
                messenger.Unsubscribe<DeviceUpdateMessage>(deviceUpdateToken);
                deviceUpdateToken = null;
            }
        }
    }
}
