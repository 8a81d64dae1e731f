/*
 * Drives the trusted-bond screen by starting the bond procedure on the service and listening to
 * its events. It maps each service stage to a coarser phase and turns that phase into the progress
 * text and image the view binds to. Every phase change is published as a TrustedBondStageMessage,
 * followed by property-change notices for both display properties, so other listeners and the view
 * stay in step. InitializeTrustedBondProcess must be called to attach the handlers and start.
 * Setup completion detaches them, marks the phase Established and closes the view.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Serilog;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.ViewModel.Enumerations;
using SmartApp.ViewModel.Messages;

namespace SmartApp.ViewModel
{
public class TrustedBondViewModel : ViewModelBase
    {
        private readonly ITrustedBondService trustedBondService;
        private readonly ISettingsService settingsService;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Current phase shown by the view; it starts at the enum's default value and changes only
        /// through SetTrustedBondPhaseAndPublishIfNeeded or FinishTrustedBondProcedure.
        /// </summary>
        private TrustedBondPhase trustedBondPhase;

        private IAccountSettingsService accountSettingsService;

        /// <summary>
        /// Dependencies are resolved from the MvvmCross IoC container here, so they must be
        /// registered before this view model is created.
        /// </summary>
        public TrustedBondViewModel()
        {
            ScreenName = ScreenNameType.TrustedBondView;
            trustedBondService = Mvx.IoCProvider.Resolve<ITrustedBondService>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }

        /// <summary>
        /// Starts the procedure; calling it again does not duplicate handlers because
        /// StartTrustedBondProcedure detaches each one before attaching it.
        /// </summary>
        public void InitializeTrustedBondProcess()
        {
            StartTrustedBondProcedure();
        }

        /// <summary>
        /// Maps the phase to a localized text key; Started, ShouldStart and any phase not listed
        /// share the same connecting text, so only BootRequested, Established and Failed show
        /// distinct wording.
        /// </summary>
        public string TrustedBondProgressText
        {
            get
            {
                switch (trustedBondPhase)
                {
                case TrustedBondPhase.BootRequested:
                    return TextSource.GetText("GuidedConnect.TrustedBond.Description01");
                case TrustedBondPhase.Establishing:
                    return TextSource.GetText("GuidedConnect.Connecting.List");
                case TrustedBondPhase.Established:
                    return TextSource.GetText("GuidedConnect.TrustedBond.List");
                case TrustedBondPhase.Failed:
                    return TextSource.GetText("GuidedConnect.TrustedBond.Description02");
                case TrustedBondPhase.Started:
                    return TextSource.GetText("GuidedConnect.Connecting.List");
                default:
                    return TextSource.GetText("GuidedConnect.Connecting.List");
                }
            }
        }

        /// <summary>
        /// Detaches the state-change and setup-completed handlers after base cleanup, so the
        /// service stops calling those handlers on this view model.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            trustedBondService.TrustedBondStateChanged -= HandleTrustedBondStateChanged;
            trustedBondService.TrustedBondSetupCompleted -= HandleTrustedBondSetupCompleted;
        }

        /// <summary>
        /// Picks an image for the sound processor model recorded at initial setup; ShouldStart
        /// through Established share the instruction image, and any phase not listed yields an
        /// empty path.
        /// </summary>
        public string TrustedBondProgressImagePath
        {
            get
            {
                switch (trustedBondPhase)
                {
                    case TrustedBondPhase.ShouldStart:
                    case TrustedBondPhase.Started:
                    case TrustedBondPhase.Establishing:
                    case TrustedBondPhase.Established:
                        return IconHelper.GetConnectTrustedBondImageInstructionPathForSoundProcessorModel(settingsService.InitialSoundProcessorModelSetup);
                    case TrustedBondPhase.BootRequested:
                        return IconHelper.GetConnectRestartPromptImagePathForSoundProcessorModel(settingsService.InitialSoundProcessorModelSetup);
                    case TrustedBondPhase.Failed:
                        return IconHelper.GetConnectErrorGeneralImagePathForSoundProcessorModel(settingsService.InitialSoundProcessorModelSetup);
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Each handler is removed before it is added; in C# removing a handler that is not
        /// attached does nothing, so repeated starts leave one subscription per event instead of
        /// duplicates that would fire twice. The handlers are attached before StartProcedure so
        /// that events raised during the start are not missed.
        /// </summary>
        private void StartTrustedBondProcedure()
        {
            trustedBondService.TrustedBondStateChanged -= HandleTrustedBondStateChanged;
            trustedBondService.TrustedBondStateChanged += HandleTrustedBondStateChanged;
            trustedBondService.TrustedBondSetupCompleted -= HandleTrustedBondSetupCompleted;
            trustedBondService.TrustedBondSetupCompleted += HandleTrustedBondSetupCompleted;
            trustedBondService.TrustedBondConnectionLost -= HandleTrustedBondConnectionLost;
            trustedBondService.TrustedBondConnectionLost += HandleTrustedBondConnectionLost;
            trustedBondService.TrustedBondTimeElapsed -= HandleTrustedBondTimeElapsed;
            trustedBondService.TrustedBondTimeElapsed += HandleTrustedBondTimeElapsed;

            trustedBondService.StartProcedure();
            // Announces Started without changing trustedBondPhase, so the displayed text and image
            // stay as they are until the first phase change.
            messenger.Publish(new TrustedBondStageMessage(this) { TrustedBondPhase = TrustedBondPhase.Started });
        }

        /// <summary>
        /// Handlers are detached first so that late service events cannot move the phase away from
        /// Established; unlike the other phase changes, this message is published without checking
        /// whether the phase changed.
        /// </summary>
        private async Task FinishTrustedBondProcedure()
        {
            trustedBondService.TrustedBondStateChanged -= HandleTrustedBondStateChanged;
            trustedBondService.TrustedBondSetupCompleted -= HandleTrustedBondSetupCompleted;
            trustedBondService.TrustedBondConnectionLost -= HandleTrustedBondConnectionLost;
            trustedBondService.TrustedBondTimeElapsed -= HandleTrustedBondTimeElapsed;
            trustedBondPhase = TrustedBondPhase.Established;
            messenger.Publish(new TrustedBondStageMessage(this) { TrustedBondPhase = trustedBondPhase });
            await RaisePropertyChanged(() => TrustedBondProgressText);
            await RaisePropertyChanged(() => TrustedBondProgressImagePath);
        }

        /// <summary>
        /// Reads the stage from the service rather than from the event args. For example, Stage2
        /// followed by Stage4 both map to Started, so the second event finds the phase unchanged
        /// and publishes nothing. Stages not listed here leave the phase as it is.
        /// </summary>
        private async void HandleTrustedBondStateChanged(object sender, EventArgs e)
        {
            var stage = trustedBondService.CurrentStage;
            Log.Logger.Information($"HandleTrustedBondStateChanged, currentStage: {stage}");
            switch (stage)
            {
                case TrustedBondStage.Stage2:
                case TrustedBondStage.Stage4:
                    await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.Started);
                    break;
                case TrustedBondStage.Stage5:
                    await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.BootRequested);
                    break;
                case TrustedBondStage.Stage6:
                case TrustedBondStage.Stage7A:
                case TrustedBondStage.Stage7B:
                    await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.Establishing);
                    break;
                case TrustedBondStage.TrustedBondSetupFailedAfterRetry:
                    await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.Failed);
                    break;
            }
        }

        /// <summary>
        /// A timeout is handled like a failed setup and shows the failure text and error image.
        /// </summary>
        private async void HandleTrustedBondTimeElapsed(object sender, EventArgs e)
        {
            await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.Failed);
        }

        /// <summary>
        /// Does nothing when the phase is unchanged, so repeated service events send no duplicate
        /// messages and cause no redundant UI refreshes.
        /// </summary>
        private async Task SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase phase)
        {
            if (trustedBondPhase != phase)
            {
                trustedBondPhase = phase;
                messenger.Publish(new TrustedBondStageMessage(this) { TrustedBondPhase = trustedBondPhase });
                await RaisePropertyChanged(() => TrustedBondProgressText);
                await RaisePropertyChanged(() => TrustedBondProgressImagePath);
            }
        }

        /// <summary>
        /// Finishes before closing, so the Established message and property updates go out while
        /// the view model is still open.
        /// </summary>
        private async void HandleTrustedBondSetupCompleted(object sender, EventArgs e)
        {
            await FinishTrustedBondProcedure();
            await Close();
        }

        /// <summary>
        /// Losing the connection also ends in Failed, the same outcome as a timeout.
        /// </summary>
        private async void HandleTrustedBondConnectionLost(object sender, EventArgs e)
        {
             await SetTrustedBondPhaseAndPublishIfNeeded(TrustedBondPhase.Failed);
        }
    }
}
