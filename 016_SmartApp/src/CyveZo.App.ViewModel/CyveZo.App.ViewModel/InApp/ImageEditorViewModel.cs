/*
 * Backs a modal screen that closes either through its close command or when the Android back
 * button message arrives. Whichever path fires first removes the back-button subscription and then
 * closes the modal.
 */
using System;
using System.Windows.Input;
using MvvmCross;
using SmartApp.Core.Services.ContentHandler;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp
{
    public class ImageEditorViewModel : ViewModelBase
    {
        private readonly IHtmlContentHandler contentHandler;
        private ICommand closeCommand;

        public ImageEditorViewModel(object imageSource) : this()
        {
        }

        public ImageEditorViewModel()
        {
            ScreenName = SmartApp.Core.Services.Tracking.ScreenNameType.ImageEditor;
            contentHandler = Mvx.IoCProvider.Resolve<IHtmlContentHandler>();

            // The subscription is keyed on this instance and the message type name, so each
            // Unsubscribe call must pass the same pair to remove it.
            MessagingCenter.Subscribe<SmartApp.Core.Messages.AndroidBackButtonPressedMessage>(this, nameof(SmartApp.Core.Messages.AndroidBackButtonPressedMessage), async message =>
            {
                // Unsubscribing before closing means a second back press does not run this handler
                // again.
                MessagingCenter.Unsubscribe<SmartApp.Core.Messages.AndroidBackButtonPressedMessage>(this, nameof(SmartApp.Core.Messages.AndroidBackButtonPressedMessage));
                await CloseModal(true, true);
            });
        }

        /// <summary>
        /// Created on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new Command(async () =>
        {
            MessagingCenter.Unsubscribe<SmartApp.Core.Messages.AndroidBackButtonPressedMessage>(this, nameof(SmartApp.Core.Messages.AndroidBackButtonPressedMessage));
            await CloseModal(true, true);
        }));

        public string AboutTitleText => TextSource.GetText("GUI.BurgerMenu.About");
    }
}
