/*
 * Backs a modal terms-of-use screen by resolving an HTML content handler at construction, which
 * supplies the page's HTML and base URL on demand. The modal closes either through the bound
 * command or an Android back-button message, and both paths unsubscribe from that message before
 * awaiting CloseModal(true).
 */
using SmartApp.Core.Messages;
using SmartApp.Core.Services.ContentHandler;
using SmartApp.Core.Services.Tracking;
using MvvmCross;
using System.Windows.Input;
using Xamarin.Forms;

namespace SmartApp.ViewModels
{
    public class TermsOfServiceViewModel : ViewModel.ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private ICommand closeCommand;

        public TermsOfServiceViewModel()
        {
            ScreenName = ScreenNameType.TermsOfService;
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();
            // The handler unsubscribes itself first, so later back presses are no longer delivered
            // to this screen once closing starts.
            MessagingCenter.Subscribe<AndroidBackButtonPressedMessage>(this, nameof(AndroidBackButtonPressedMessage), async (message) =>
            {
                MessagingCenter.Unsubscribe<AndroidBackButtonPressedMessage>(this, nameof(AndroidBackButtonPressedMessage));
                await CloseModal(true);
            });
        }

        public ICommand CloseCommand
        {
            get
            {
                // Built lazily on first read and cached in closeCommand, so every binding gets the
                // same instance.
                return closeCommand ?? (closeCommand = new Command(async () =>
                {
                    MessagingCenter.Unsubscribe<AndroidBackButtonPressedMessage>(this, nameof(AndroidBackButtonPressedMessage));
                    await CloseModal(true);
                }));
            }
        }

        public string TitleText
        {
            get { return TextSource.GetText("Content.TermsOfUse.Title"); }
        }

        public string HtmlContent
        {
            // Not cached: each read asks the handler again.
            get => contentHandler.HtmlContentFor(HtmlContentType.TermsOfUse);
        }

        public string BaseUrl
        {
            get => contentHandler.BaseUrlFor(HtmlContentType.TermsOfUse);
        }
    }
}
