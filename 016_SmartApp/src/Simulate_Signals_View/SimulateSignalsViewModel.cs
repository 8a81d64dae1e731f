/*
 * Builds the list of signals a user can simulate and handles closing the modal. Each list item
 * pairs a melody with its localized label and a visual indication. The constructor sets the screen
 * name and fills MelodyList once. Manual programmes 1 to 4 are listed only when the program
 * repository holds a manual program with that number, and six fixed signals follow. Both the close
 * command and the Android back-button handler unsubscribe from the back-button message before
 * closing. Tapping an item hands off to that item's own SelectionCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Tracking;
using Xamarin.Forms;

namespace SmartApp.ViewModel
{
    public class SimulateSignalsViewModel : ViewModelBase
    {
        private Command closeCommand;
        private ICommand itemTappedCommand;

        public SimulateSignalsViewModel()
        {
            ScreenName = ScreenNameType.FinetuneSimulateSignalsView;
            BuildMelodyList();

            // The handler unsubscribes before awaiting the close, so a second back press arriving
            // during the close is not delivered to this view model.
            MessagingCenter.Subscribe<AndroidBackButtonPressedMessage>(this, "AndroidBackButtonPressedMessage", async message =>
            {
                MessagingCenter.Unsubscribe<AndroidBackButtonPressedMessage>(this, "AndroidBackButtonPressedMessage");
                await CloseModal(animated: true);
            });
        }

        public List<MelodyItem> MelodyList { get; private set; }

        public string MelodyProgram1SelectedText => TextSource.GetText("GUI.Signal.Program1");

        public string MelodyProgram2SelectedText => TextSource.GetText("GUI.Signal.Program2");

        public string MelodyProgram3SelectedText => TextSource.GetText("GUI.Signal.Program3");

        public string MelodyProgram4SelectedText => TextSource.GetText("GUI.Signal.Program4");

        public string MelodyProgramDaiSelectedText => TextSource.GetText("AudibleSignals.MelodyProgramDaiSelected");

        public string MelodyFlightmodeSelectedText => TextSource.GetText("GUI.Signal.Flightmode");

        public string MelodyLowBatteryWarningText => TextSource.GetText("GUI.Signal.LowBattery");

        public string MelodyVolumeChangeText => TextSource.GetText("GUI.Signal.VolumeChange");

        public string MelodyVolumeLimitReachedText => TextSource.GetText("GUI.Signal.VolumeLimit");

        public string MelodySoundProcessorOnText => TextSource.GetText("GUI.Signal.SoundProcessorOn");

        public string MelodyStreamingEnabledText => TextSource.GetText("GUI.Signal.Streaming");

        /// <summary>
        /// Created lazily on first access and cached in closeCommand. Unsubscribing here stops the
        /// back-button handler from closing the modal again after this command has already closed
        /// it.
        /// </summary>
        public Command CloseCommand => closeCommand ?? (closeCommand = new Command(async () =>
        {
            MessagingCenter.Unsubscribe<AndroidBackButtonPressedMessage>(this, "AndroidBackButtonPressedMessage");
            await CloseModal(animated:true);
        }));

        /// <summary>
        /// The tapped item's SelectionCommand runs with a null parameter; a null item would throw a
        /// NullReferenceException here.
        /// </summary>
        public ICommand ItemTappedCommand => itemTappedCommand ?? (itemTappedCommand = new Command<MelodyItem>(melody =>
        {
            melody.SelectionCommand.Execute(null);
        }));

        private void BuildMelodyList()
        {
            // Resolved from the MvvmCross IoC container each time the list is built.
            var programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            // The melodies, visualIndications and labels lists are parallel: index i holds the
            // melody, indication and label for programme i+1.
            List<Melody> melodies = new List<Melody>() { Melody.Programmes1, Melody.Programmes2, Melody.Programmes3, Melody.Programmes4 };
            List<VisualIndication> visualIndications = new List<VisualIndication>() { VisualIndication.ActiveProgramme1, VisualIndication.ActiveProgramme2, VisualIndication.ActiveProgramme3, VisualIndication.ActiveProgramme4 };
            List<string> labels = new List<string>() { MelodyProgram1SelectedText, MelodyProgram2SelectedText, MelodyProgram3SelectedText, MelodyProgram4SelectedText };
            MelodyList = new List<MelodyItem>();
            for (int i = 0; i < 4; i++)
            {
                // Programme numbers are 1-based, so i=0 checks for a manual program numbered 1.
                // For example, if only manual programs 1 and 3 exist, the list starts with the
                // Programmes1 entry, then the Programmes3 entry.
                if (programRepository.DataSource.Any(x => x.ProgramType == ProgramType.Manual && x.ProgramNumber == i + 1))
                {
                    MelodyList.Add(new MelodyItem(melodies[i], labels[i], visualIndications[i]));
                }
            }
            // The six remaining signals are always appended after any programme entries, in this
            // fixed order.
            MelodyList.Add(new MelodyItem(Melody.VolumeChange, MelodyVolumeChangeText, VisualIndication.ChangeVolume));
            MelodyList.Add(new MelodyItem(Melody.VolumeLimit, MelodyVolumeLimitReachedText, VisualIndication.VolumeLimitReached));
            MelodyList.Add(new MelodyItem(Melody.LowBatteryWarning, MelodyLowBatteryWarningText, VisualIndication.BatteryLow));
            MelodyList.Add(new MelodyItem(Melody.SoundProcessorOn, MelodySoundProcessorOnText, VisualIndication.SoundProcessorOn));
            MelodyList.Add(new MelodyItem(Melody.StreamingEnabled, MelodyStreamingEnabledText, VisualIndication.ListenToStream));
            MelodyList.Add(new MelodyItem(Melody.FlightmodeSelected, MelodyFlightmodeSelectedText, VisualIndication.FlightModeOn));
        }
    }
}
