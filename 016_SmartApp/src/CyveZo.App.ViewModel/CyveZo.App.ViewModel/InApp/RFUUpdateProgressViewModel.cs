/*
 * Drives a firmware update progress screen for one side by passing events from the resolved
 * firmware update service on to bound properties. Percentage events make bindings re-read the
 * percent and status values. Progress events set the completed and failed flags and then refresh
 * the outcome texts, icon and button label. Both handlers run their work on the main thread. The
 * close command becomes executable once the update ends, whether it succeeded, failed or timed
 * out, and it detaches the handlers through Clear before returning to the root.
 */
using System;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Events;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Connection;
using Xamarin.Forms;


namespace SmartApp.ViewModel.InApp
{
    public class RFUUpdateProgressViewModel : ViewModelBase
    {
        private const string LOGGING_CATEGORY = "RFUUpgrade - ProgressView";
        private readonly Side sideToUpdate;
        private readonly IFirmwareUpdateService firmwareUpdateService;

        private Command closeCommand;
        private bool firmwareUpgradeCompleted = false;
        private bool firmwareUpgradeFailedAndRetry = false;
        private bool firmwareUpgradeFailed = false;
        private string firmwareUpgradeFailedText = null;


        public RFUUpdateProgressViewModel()
        {
            ScreenName = SmartApp.Core.Services.Tracking.ScreenNameType.FirmwareUpgradeProgress;
        }

        /// <summary>
        /// Clear, PercentComplete and FirmwareUpgradeIsInProgress read the service that is resolved
        /// here, so they need an instance built through this overload.
        /// </summary>
        public RFUUpdateProgressViewModel(Side sideToUpdate) : this()
        {
            this.sideToUpdate = sideToUpdate;
            this.firmwareUpdateService = Mvx.IoCProvider.Resolve<IFirmwareUpdateService>();

            firmwareUpdateService.PercentageCompleteChanged += HandlePercentageCompleteChanged;
            firmwareUpdateService.UpdateProgressChanged += HandleProgressChanged;
        }

        /// <summary>
        /// Detaches both handlers so the service no longer raises events into this view model. Both
        /// close branches call it before navigating away.
        /// </summary>
        public override void Clear()
        {
            firmwareUpdateService.PercentageCompleteChanged -= HandlePercentageCompleteChanged;
            firmwareUpdateService.UpdateProgressChanged -= HandleProgressChanged;
        }

        /// <summary>
        /// The command can only execute while FirmwareUpgradeCompleted is true, and the progress
        /// handler sets that flag on failure and timeout as well as on success.
        /// </summary>
        public Command CloseCommand => closeCommand ?? (closeCommand = new Command(async () =>
        {
            if (FirmwareUpgradeCompleted)
            {
                Clear();
                await GoToRoot();
            }
            else if (FirmwareUpgradeFailed)
            {
                Serilog.Log.Logger.Warning("RFU upgrade failed!");
                Clear();
                await GoToRoot();
            }
        }, CanExecuteClickCommand));


        public bool CanExecuteClickCommand()
        {
            return FirmwareUpgradeCompleted;
        }

        public string HeaderText
        {
            get { return TextSource.GetText("RFU.Progress.Title"); }
        }

        /// <summary>
        /// Failure is checked first. A timeout sets both flags, and the fail description is shown
        /// instead of the completed text.
        /// </summary>
        public string ProgressStatusText
        {
            get
            {
                if (FirmwareUpgradeFailed)
                    return TextSource.GetText("RFU.Progress.FailDescription1");

                return FirmwareUpgradeCompleted
                    ? TextSource.GetText("RFU.Progress.Complete")
                    : TextSource.GetText("RFU.Progress.Progress");
            }
        }

        public string FirmwareUpgradeFailedText => firmwareUpgradeFailedText;

        public string StepsText
        {
            get { return TextSource.GetText("RFU.Progress.Progress"); }
        }

        /// <summary>
        /// A value of 42 gives "42 " followed by the localized suffix.
        /// </summary>
        public string PercentCompletedText
        {
            get { return $"{PercentComplete} " + TextSource.GetText("RFU.Progress.PercentCompleted"); }
        }

        public string MessageDuringProgressText
        {
            get { return TextSource.GetText("RFU.Progress.MessageDuringProgress"); }
        }

        public string UpgradeCompletedButtonText
        {
            // Failure wins over completion: Exit when failed, otherwise Done, even while the
            // update is still running.
            get { return (FirmwareUpgradeFailed) ? TextSource.GetText("GUI.Generic.Exit") : TextSource.GetText("GUI.Generic.Done"); }
        }

        public string ProgressStatusIcon
        {
            // Chosen only by the failed flag, so the tick is also returned while the update is in
            // progress.
            get { return (FirmwareUpgradeFailed) ? "red_cross" : "green_tick"; }
        }

        public int PercentComplete => firmwareUpdateService.PercentageComplete;

        public bool FirmwareUpgradeCompleted
        {
            get { return firmwareUpgradeCompleted; }

            // Each assignment re-evaluates the close command's can-execute state, and this is what
            // enables the command when the update ends.
            set
            {
                firmwareUpgradeCompleted = value;
                CloseCommand.ChangeCanExecute();
                RaisePropertyChanged(() => FirmwareUpgradeCompleted);
            }
        }

        public bool FirmwareUpgradeIsInProgress => firmwareUpdateService.FirmwareUpgradeIsInProgress;

        public bool FirmwareUpgradeFailed
        {
            get { return firmwareUpgradeFailed; }

            // Unlike FirmwareUpgradeCompleted, this setter raises no notification. The progress
            // handler raises it after each assignment.
            set
            {
                firmwareUpgradeFailed = value;
            }
        }

        /// <summary>
        /// Timeout and failure each store their own description and set both flags. Success sets
        /// only the completed flag. In-progress clears the completed flag but leaves any earlier
        /// failed flag set.
        /// </summary>
        private void HandleProgressChanged(object sender, FirmwareUpdateProgressChangedEventArgs firmwareUpdateProgress)
        {
            AsyncDispatcher.ExecuteOnMainThreadAsync(() =>
            {
                switch (firmwareUpdateProgress.Progress)
                {
                    case FirmwareUpdateProgress.TimedOut:
                        firmwareUpgradeFailedText = TextSource.GetText("RFU.Progress.FailDescription3");
                        FirmwareUpgradeFailed = true;
                        FirmwareUpgradeCompleted = true;
                        RaisePropertyChanged(() => FirmwareUpgradeFailed);
                        break;

                    case FirmwareUpdateProgress.Failed:
                        firmwareUpgradeFailedText = TextSource.GetText("RFU.Progress.FailDescription2");
                        FirmwareUpgradeFailed = true;
                        FirmwareUpgradeCompleted = true;
                        RaisePropertyChanged(() => FirmwareUpgradeFailed);
                        break;

                    case FirmwareUpdateProgress.Succeeded:
                        FirmwareUpgradeCompleted = true;
                        break;

                    case FirmwareUpdateProgress.Inprogress:
                        FirmwareUpgradeCompleted = false;
                        break;
                }

                // These notifications are raised after every event, including values no case
                // matches, so bindings always re-read the outcome properties.
                RaisePropertyChanged(() => FirmwareUpgradeCompleted);
                RaisePropertyChanged(() => FirmwareUpgradeFailedText);
                RaisePropertyChanged(() => ProgressStatusText);
                RaisePropertyChanged(() => ProgressStatusIcon);
                RaisePropertyChanged(() => UpgradeCompletedButtonText);
            }
            , true);
        }

        /// <summary>
        /// The event carries no data. It only tells bindings to re-read PercentComplete and the
        /// texts derived from it, which pull current values from the service.
        /// </summary>
        private void HandlePercentageCompleteChanged(object sender, EventArgs e)
        {
            AsyncDispatcher.ExecuteOnMainThreadAsync(() =>
            {
                RaisePropertyChanged(() => PercentComplete);
                RaisePropertyChanged(() => PercentCompletedText);
                RaisePropertyChanged(() => ProgressStatusText);
                RaisePropertyChanged(() => FirmwareUpgradeIsInProgress);
                RaisePropertyChanged(() => ProgressStatusIcon);
                RaisePropertyChanged(() => FirmwareUpgradeFailed);
                RaisePropertyChanged(() => UpgradeCompletedButtonText);
            }
            , true);
        }
    }
}
