/*
 * Backs a screen where the user picks an icon and enters a name for a program. It either edits a
 * user-defined program or creates a new one from a program that is not user-defined. The
 * constructor that takes a program id loads the program and, for user-defined ones, pre-fills the
 * icon and name. Initialize then subscribes one handler to the active-program and
 * sound-processor-state events. The next command writes edits into the loaded program and branches
 * by platform: Android finishes here and returns to root, while other platforms hand the id,
 * inverted icon path and name to the location edit screen.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using SmartApp.Core;
using SmartApp.Core.Events;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Tracking;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;

namespace SmartApp.ViewModel.InApp
{
    public class ProgramPlusIconSelectionViewModel : ViewModelBase
    {
        private readonly IProgramRepository programRepository;
        private readonly IConnectionService connectionService;
        private readonly Program currentProgram;

        private ICommand goToNextViewCommand;
        private string selectedIconPath;
        private string updatedProgramName;

        /// <summary>
        /// Sets only the screen name, so the services and program stay null; Initialize and
        /// GoToNextViewCommand dereference them and need the program-id constructor.
        /// </summary>
        public ProgramPlusIconSelectionViewModel()
        {
            ScreenName = ScreenNameType.UDPFindIconScreen;
        }

        public ProgramPlusIconSelectionViewModel(string programId) : this()
        {
            this.programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            this.currentProgram = programRepository.GetById(programId);

            // For programs that are not user-defined, icon and name stay null, so CanGoToNextView
            // is false until the user picks an icon and types a name.
            if (currentProgram.IsUserDefined)
            {
                this.SelectedIconPath = currentProgram.IconPathSelected;
                this.UpdatedProgramName = currentProgram.Name;
            }
        }

        public override Task Initialize()
        {
            // Removing before adding keeps exactly one subscription if Initialize runs more than
            // once; removing a handler that was never attached does nothing.
            connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.ActiveProgramChanged += HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged += HandleActiveProgramOrConnectionStateChanged;
            return base.Initialize();
        }

        public string UpdatedProgramName
        {
            get => updatedProgramName;
            // Has no equality check and raises no change for itself, only re-evaluating
            // CanGoToNextView.
            set
            {
                updatedProgramName = value;
                RaisePropertyChanged(() => CanGoToNextView);
            }
        }

        public string EditProgramNameText =>
            currentProgram.IsUserDefined
            ? TextSource.GetText("GUI.Udp.EditFavourite")
            : TextSource.GetText("GUI.Udp.CreateFavourite");

        public string IconViewTitle => TextSource.GetText("GUI.Udp.Icon");
        /// <summary>
        /// iOS shows Continue, matching its navigation on to the location edit screen; every other
        /// platform shows Done.
        /// </summary>
        public string NextButtonText => Device.RuntimePlatform == Device.iOS ? TextSource.GetText("GUI.Generic.Continue") : TextSource.GetText("GUI.Generic.Done");
        public string UdpIconToolTip => TextSource.GetText("ContextualSupport.UDPicon.01");
        /// <summary>
        /// Both values must be non-empty, e.g. a selected icon with a name of "" gives false.
        /// </summary>
        public bool CanGoToNextView => !string.IsNullOrEmpty(SelectedIconPath) && !string.IsNullOrEmpty(UpdatedProgramName);
        public int IconItemsCount => IconHelper.UDP_DEFAULT_ICON_PATH_LIST.Length;

        public string SelectedIconPath
        {
            get => selectedIconPath;
            set
            {
                // Skips both notifications when the same path is assigned again.
                if (selectedIconPath != value)
                {
                    selectedIconPath = value;
                    RaisePropertyChanged(() => SelectedIconPath);
                    RaisePropertyChanged(() => CanGoToNextView);
                }
            }
        }

        /// <summary>
        /// Created on first access and cached, so bindings always get the same command instance.
        /// </summary>
        public ICommand GoToNextViewCommand =>
            goToNextViewCommand ?? (goToNextViewCommand = new Command(async () =>
            {
                if (currentProgram.IsUserDefined)
                {
                    // For user-defined programs, the edits are written straight into the loaded
                    // object, and its normal icon becomes the inverted variant of the selected
                    // path.
                    currentProgram.IconPathNormal = IconHelper.GetInvertedIconPath(SelectedIconPath);
                    currentProgram.Name = UpdatedProgramName;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (!currentProgram.IsUserDefined)
                    {
                        // A program that is not user-defined is left as is, and a new user-defined
                        // program is created from it with the inverted icon and the entered name.
                        connectionService.CreateAddAndActivateNewUserDefinedProgram(currentProgram, IconHelper.GetInvertedIconPath(SelectedIconPath), null, UpdatedProgramName);
                        string typeValue = "Program Type Plus";
                        if (currentProgram.ProgramType == ProgramType.PlusStreaming)
                        {
                            typeValue = "Program Type Plus Streaming";
                        }

                        // Counts programs in the repository that share the source program's type,
                        // reported with the Count event.
                        var programNbrOfType = programRepository.Programs.Count(x => x.ProgramType == currentProgram.ProgramType);
                        Tracking.SendEvent("Program", "Add", typeValue, currentProgram.ProgramNumber);
                        Tracking.SendEvent("Program", "Count", typeValue, programNbrOfType);
                    }

                    // Android returns to root in both the edit and the create case.
                    await GoToRoot();
                }
                else
                {
                    // Non-Android platforms create nothing here; the values travel in the
                    // navigation payload to the location edit view.
                    var iconPath = IconHelper.GetInvertedIconPath(SelectedIconPath);
                    var payload = new List<(string Name, string Value)>
                    {
                        ("ProgramId", currentProgram.Id),
                        ("ProgramIconPath", iconPath),
                        ("ProgramName", UpdatedProgramName)
                    };
                    await NavigateTo(NavigationRoute.ProgramPlusLocationEditView.SetValueInPayload(payload));
                }
            }));

        /// <summary>
        /// Pairs the default icon path at index with its inverted variant; index must lie in 0 to
        /// IconItemsCount - 1, or the array access throws IndexOutOfRangeException.
        /// </summary>
        public (string, string) GetIconItem(int index) => (IconHelper.UDP_DEFAULT_ICON_PATH_LIST[index], IconHelper.GetInvertedIconPath(IconHelper.UDP_DEFAULT_ICON_PATH_LIST[index]));

        /// <summary>
        /// Async void as an event handler, so exceptions from navigation do not reach the event
        /// raiser.
        /// </summary>
        private async void HandleActiveProgramOrConnectionStateChanged(object sender, EventArgs e)
        {
            if (ViewModelHelper.ShouldGoToRootOnProgramChangeOrDisconnect(currentProgram))
            {
                // Unsubscribe before navigating
                connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
                // Unsubscribing before the awaited navigation keeps later events from starting a
                // second GoToRoot.
                connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;

                // The events may be raised off the main thread, so navigation is marshalled there
                // when needed.
                if (AsyncDispatcher.IsOnMainThread)
                {
                    await GoToRoot();
                }
                else
                {
                    await AsyncDispatcher.ExecuteOnMainThreadAsync(async () => await GoToRoot());
                }
            }
        }
    }
}
