/*
 * Backs the first screen of the upgrade flow for one hearing side, with its screen name set to
 * FirmwareUpgradeStart for tracking. All displayed strings are read from TextSource by fixed keys
 * on every get. Starting passes the chosen side to the confirm view as a query parameter, while
 * cancelling returns to the navigation root. Each command property builds a new Command on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Exceptions;

namespace SmartApp.ViewModel.InApp
{
    public class RFUUpdateStartViewModel : ViewModelBase
    {
        private const string LOGGING_CATEGORY = "RFUUpgrade - StartView";
        /// <summary>
        /// Holds the default Side value, the enum's zero member, when the parameterless constructor
        /// is used.
        /// </summary>
        private readonly Side sideToUpdate;

        public RFUUpdateStartViewModel()
        {
            ScreenName = SmartApp.Core.Services.Tracking.ScreenNameType.FirmwareUpgradeStart;
        }

        /// <summary>
        /// Chains to the parameterless constructor so that ScreenName is set before the side is
        /// stored.
        /// </summary>
        public RFUUpdateStartViewModel(Side sideToUpdate) : this()
        {
            this.sideToUpdate = sideToUpdate;
        }

        public ICommand StartUpgradeCommand =>
            new Command(async () =>
            {
                // Enum.GetName turns the enum value into its member name, so Side.Right becomes
                // "Right"; it returns null for a value that is not a defined member.
                var sideString = Enum.GetName(typeof(Side), sideToUpdate);

                var queryParameter = new List<(string key, string value)>
                {
                    ("side", sideString)
                };

                // The confirm view gets the side only through this payload, as the pair ("side",
                // "Right") for example.
                await NavigateTo(NavigationRoute.RFUUpdateConfirmView.SetValueInPayload(queryParameter));
            });

        public ICommand BackCommand =>
            new Command(() =>
            {
                // This screen is the bottom screen in the flow. So if the back is pressed the close command should be triggered.
                // This also has to be handled in the view
            }); 

        public ICommand CancelUpgradeCommand =>
            new Command(async () =>
            {
                // Leaves the whole flow rather than stepping back one screen.
                await GoToRoot();
            });

        public string HeaderText
        {
            get { return TextSource.GetText("RFU.StartUpdate.Title"); }
        }

        public string UpgradeDescription1
        {
            get { return TextSource.GetText("RFU.StartUpdate.Description1"); }
        }

        public string UpgradeDescription2
        {
            get { return TextSource.GetText("RFU.StartUpdate.Description2"); }
        }

        public string ReadMoreLinkText
        {
            get { return TextSource.GetText("RFU.StartUpdate.Link"); }
        }

        public string UpgradeDescription3
        {
            get { return TextSource.GetText("RFU.StartUpdate.Description3"); }
        }

        public string RestartSPText
        {
            get { return TextSource.GetText("RFU.StartUpdate.RestartSP"); }
        }

        public string UpgradeButtonText
        {
            get { return TextSource.GetText("RFU.StartUpdate.StartButtonTitle"); }
        }

        public string CancelButtonText
        {
            get { return TextSource.GetText("RFU.StartUpdate.LaterButtonTitle"); }
        }

        /// <summary>
        /// Only forwards the url to BrowserHelper, so the view can open a link without using that
        /// helper itself.
        /// </summary>
        public async Task OpenUrlAsync(string url)
        {
            await BrowserHelper.OpenUrlAsync(url);
        }
    }
}
