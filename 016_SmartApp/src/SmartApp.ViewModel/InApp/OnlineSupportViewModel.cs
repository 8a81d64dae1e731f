/*
 * Backs the support screen with localized titles, descriptions and link targets read from
 * TextSource by key, and with commands that open those links in a browser, write a contact email
 * or close the screen. Constructing the view model clears every stored cookie through the cookie
 * helper resolved from the IoC container, so a web session from an earlier visit is dropped before
 * any link opens. The contact command builds a mailto URI and, if no app accepts it, copies the
 * address to the clipboard instead.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;
using SmartApp.Core;
using System;
using Xamarin.Essentials;
using SmartApp.Core.Helpers;
using MvvmCross;

namespace SmartApp.ViewModel.InApp
{
    public class OnlineSupportViewModel : ViewModelBase
    {
        private ICommand navigationBackCommand;
        private ICommand openBrowserOnlineSupportCommand;
        private ICommand openBrowserCustomerServiceCommand;
        private ICommand openBrowserCompatibilityCommand;
        private ICommand openContactUsCommand;

        public OnlineSupportViewModel()
        {
            ScreenName = ScreenNameType.OnlineSupportScreen;

            //Clear the cookies so it won't login automatically the next time
            Mvx.IoCProvider.Resolve<ICookieManagerHelper>().ClearAllCookies();
        }

        /// <summary>
        /// Each command is built on first read and cached in its backing field, so every binding
        /// reuses one instance.
        /// </summary>
        public ICommand NavigationBackCommand =>
            navigationBackCommand ?? (navigationBackCommand = new Command(async () => await Close()));

        public ICommand OpenBrowserOnlineSupportCommand =>
            openBrowserOnlineSupportCommand ?? (openBrowserOnlineSupportCommand = new Command(async () => await BrowserHelper.OpenUrlAsync(OnlineSupportLinkText)));

        public ICommand OpenContactUsCommand =>
            openContactUsCommand ?? (openContactUsCommand = new Command(async () =>
            {
                // Example: title "Contact", app name "Demo" and version "2.1" give the subject
                // "Contact - Demo - 2.1" before escaping.
                var subject = $"{TitleTextContactUs} - {AppInfo.Name} - {AppInfo.VersionString}";
                // Subject and body are percent-escaped so that spaces, ampersands or question
                // marks in the localized text cannot break the query, while the address is
                // inserted as it stands.
                var mailto = $"mailto:{ContactUsLinkText}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(ContactUsDescriptionText)}";
                var successful = false;

                // Any exception from building the Uri or from launching is swallowed, which leaves
                // successful false, so the clipboard fallback still runs.
                try
                {
                    successful = await Launcher.TryOpenAsync(new Uri(mailto));
                }
                catch
                {
                }

                // When nothing handled the link, the user gets only the address on the clipboard,
                // without the subject or body.
                if (!successful)
                {
                    await Clipboard.SetTextAsync(ContactUsLinkText);
                }
            }));

        public ICommand OpenBrowserCustomerServiceCommand =>
            openBrowserCustomerServiceCommand ?? (openBrowserCustomerServiceCommand = new Command(async () => await BrowserHelper.OpenUrlAsync(CustomerServiceLinkText)));

        public ICommand OpenBrowserCompatibilityCommand =>
            openBrowserCompatibilityCommand ?? (openBrowserCompatibilityCommand = new Command(async () => await BrowserHelper.OpenUrlAsync(CompatibilityLinkText)));

        public string HeaderText => TextSource.GetText("Content.Support.Title");
        public string TitleTextOnlineSupport => TextSource.GetText("Content.OnlineSupport.Title");
        public string TitleTextCompatibility => TextSource.GetText("Content.Compatibility.Title");
        public string TitleTextCustomerService => TextSource.GetText("Content.CustomerService.Title");
        public string TitleTextContactUs => TextSource.GetText("ContactUs.");
        public string DescriptionText => TextSource.GetText("Content.OnlineSupport.Description");
        public string OnlineSupportLinkText => TextSource.GetText("Link.OnlineSupport.Link");
        public string ContactUsLinkText => TextSource.GetText("ContactUs.Email");
        public string CompatibilityTitleText => TextSource.GetText("Content.Compatibility.Title");
        public string CompatibilityDescriptionText => TextSource.GetText("Content.Compatibility.Description");
        public string CompatibilityLinkText => TextSource.GetText("Link.Compatibility.Link");
        public string CustomerServiceTitleText => TextSource.GetText("Content.CustomerService.Title");
        public string CustomerServiceDescriptionText => TextSource.GetText("Content.CustomerService.Description");
        public string ContactUsDescriptionText => TextSource.GetText("ContactUs.Message");
        public string iOSLinkText => TextSource.GetText("Link.CustomerService.iOS");
        public string AndroidLinkText => TextSource.GetText("Link.CustomerService.Android");
        /// <summary>
        /// The platform is checked on every read: iOS gets the iOS link, and every other runtime
        /// platform gets the Android link.
        /// </summary>
        public string CustomerServiceLinkText => Device.RuntimePlatform == Device.iOS
            ? iOSLinkText
            : AndroidLinkText;
    }
}
