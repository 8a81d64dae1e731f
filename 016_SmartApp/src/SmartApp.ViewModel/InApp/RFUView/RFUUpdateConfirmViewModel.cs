/*
 * Confirms a firmware update for the device on one side. The confirm command reads that side's
 * battery level; unless it is Full, it shows a warning alert and stops. Otherwise it navigates to
 * the progress screen with the side name in the payload and then starts the update for that side.
 * Only the side-taking constructor resolves the services the confirm command uses. The remaining
 * properties return localized texts.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using SmartApp.Core;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;
using System.Collections.Generic;
using MvvmCross;

namespace SmartApp.ViewModel.InApp
{
    public class RFUUpdateConfirmViewModel : ViewModelBase
    {
        private const string LOGGING_CATEGORY = "RFUUpgrade - StartView";

        private readonly Side sideToUpdate;
        private readonly IFirmwareUpdateService firmwareUpdateService;
        private readonly IConnectionService connectionService;

        public RFUUpdateConfirmViewModel() {
            ScreenName = ScreenNameType.RFUUpdateConfirmationView;
        }

        public RFUUpdateConfirmViewModel(Side sideToUpdate) : this() {
            this.sideToUpdate = sideToUpdate;
            this.firmwareUpdateService = Mvx.IoCProvider.Resolve<IFirmwareUpdateService>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
        }

        /// <summary>
        /// A new Command is built on every property read rather than cached.
        /// </summary>
        public ICommand ConfirmUpgradeCommand => new Command(async () =>
        {
            // Use 'Side' as string for navigation since it currently requires casting to Int32.
            var sideName = Enum.GetName(sideToUpdate.GetType(), sideToUpdate);
            // Looks up the connected device for the chosen side by indexing Devices with it.
            var batteryLevel = connectionService.Devices[sideToUpdate].BatteryLevel;

            // Any level other than Full blocks the update, including partially charged levels.
            if (batteryLevel != BatteryLevel.Full)
            {
                // Shows a warning with an OK button and an empty second button text, then returns
                // without navigating or updating.
                await DisplayAlert?.Invoke(TextSource.GetText("RFU.ConfirmUpdate.BatteryWarningTitle"),
                    TextSource.GetText("RFU.ConfirmUpdate.BatteryWarningText"),
                    TextSource.GetText("GUI.Generic.Ok"), string.Empty);
                return;
            }

            var payload = new List<(string Name, string Value)>
            {
                ("side", sideName)
            };

            // Navigation is awaited first so the progress screen is showing before the update
            // starts.
            await NavigateTo(NavigationRoute.RFUUpdateProgressView.SetValueInPayload(payload));

            await firmwareUpdateService.PerformUpdateAsync(sideToUpdate);
        });

#pragma warning disable CS0618 // Skip the deprecation warning
        public ICommand NavigationBackCommand => new Command(async () => await GoToRoot(true));
#pragma warning restore CS0618

        public string HeaderText => TextSource.GetText("RFU.ConfirmUpdate.Title");
        public string InstructionText => TextSource.GetText("RFU.ConfirmUpdate.Instruction");
        public string UpgradeDescription1 => TextSource.GetText("RFU.Confirm.Description1");
        public string UpgradeDescription2 => TextSource.GetText("RFU.Confirm.Description2");
        public string UpgradeDescription3 => TextSource.GetText("RFU.ConfirmUpdate.Description3");
        public string UpgradeDescription4 => TextSource.GetText("RFU.ConfirmUpdate.Description4");
        public string UpgradeButtonText => TextSource.GetText("RFU.ConfirmUpdate.ConfirmButtonTitle");
        public string CancelButtonText => TextSource.GetText("RFU.ConfirmUpdate.LaterButtonTitle");
    }
}
