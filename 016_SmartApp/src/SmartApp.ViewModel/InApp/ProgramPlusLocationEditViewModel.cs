/*
 * Drives the screen where a program can be tied to a map location as it is saved as a user-defined
 * program. The data constructor loads the program and any location already stored for it: a stored
 * location starts with both permission flags true, while a missing one is seeded from the device's
 * current coordinates. OnUseLocation asks for permission and sets the flags that gate saving.
 * SaveLocationAndCloseView then inserts, replaces or deletes the location and passes to
 * SaveChangesAndNavigateHome, which creates or updates the program and returns to the root. While
 * the screen is subscribed, an active-program or sound-processor change can also send the user to
 * the root.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using SmartApp.Core;
using SmartApp.Core.Events;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MvvmCross;

namespace SmartApp.ViewModel.InApp
{
    public class ProgramPlusLocationEditViewModel : ViewModelBase
    {
        private readonly Location currentLocation;
        private readonly Program currentProgram;
        private readonly string programIconPath;
        private readonly IConnectionService connectionService;
        private readonly ILocationManagerService locationManager;
        private readonly IProgramRepository programRepository;
        private readonly ILocationRepository locationRepository;
        /// <summary>
        /// True only when no location was stored for the program at construction; on save it
        /// chooses between insert and the delete paths.
        /// </summary>
        private readonly bool isNewLocation;

        private ICommand saveLocationAndCloseViewCommand;
        private ICommand goToNextViewCommand;
        private ICommand showContextualHelp;
        private ICommand skipAndClearCommand;

        private double latitude;
        private double longitude;

        /// <summary>
        /// The asked flag enables GoToNextViewCommand and decides whether any location change is
        /// saved; the received flag picks the repository operation and whether the new program gets
        /// the location.
        /// </summary>
        private bool askedPermissionToGeoTagUDP;
        private bool permissionReceivedToGeoTagUDP;

        private readonly string programName;

        /// <summary>
        /// This constructor only sets the screen name and leaves the services null, so Initialize
        /// and the commands need the three-argument constructor, which chains here.
        /// </summary>
        public ProgramPlusLocationEditViewModel()
        {
            ScreenName = ScreenNameType.UDPFindLocationScreen;
        }

        public ProgramPlusLocationEditViewModel(string programId, string programIconPath, string programName) : this()
        {
            locationManager = Mvx.IoCProvider.Resolve<ILocationManagerService>();
            locationRepository = Mvx.IoCProvider.Resolve<ILocationRepository>();
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            currentProgram = programRepository.GetById(programId);
            this.programIconPath = programIconPath;
            this.programName = programName;

            // A stored location counts as an earlier opt-in, so both flags start true and the map
            // starts at the stored coordinates.
            if (locationRepository.GetByProgramId(programId) != null)
            {
                currentLocation = locationRepository.GetByProgramId(programId);
                longitude = currentLocation.Longitude;
                latitude = currentLocation.Latitude;
                permissionReceivedToGeoTagUDP = true;
                askedPermissionToGeoTagUDP = true;
            }
            else
            {
                isNewLocation = true;
                // A new location gets an empty name, the location manager's current coordinates
                // and the fixed radius; it gets a name only if it is inserted on save.
                currentLocation = new Location("", locationManager.CurrentLatitude, locationManager.CurrentLongitude, Location.RadiusFixed);
                longitude = currentLocation.Longitude;
                latitude = currentLocation.Latitude;
                permissionReceivedToGeoTagUDP = false;
                askedPermissionToGeoTagUDP = false;
            }
        }

        public override Task Initialize()
        {
            // Removing each handler before adding it keeps exactly one subscription per event,
            // even if Initialize runs again on the same instance.
            connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.ActiveProgramChanged += HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged += HandleActiveProgramOrConnectionStateChanged;
            return base.Initialize();
        }

        public ICommand SaveLocationAndCloseViewCommand =>
            saveLocationAndCloseViewCommand ??
            (saveLocationAndCloseViewCommand = new Command(async () => { await SaveLocationAndCloseView(); }));

        /// <summary>
        /// Unlike SaveLocationAndCloseViewCommand, this command can execute only while
        /// AskedPermissionToGeoTagUDP is true; that property's setter asks it to re-evaluate.
        /// </summary>
        public ICommand GoToNextViewCommand =>
            goToNextViewCommand ??
            (goToNextViewCommand = new Command(async () => { await SaveLocationAndCloseView(); }, () => AskedPermissionToGeoTagUDP));

        /// <summary>
        /// Unlike the others, this command is created anew on each read.
        /// </summary>
        public ICommand NavigationBackCommand => new Command(async () => await Close());

        public ICommand ShowContextualHelp =>
            showContextualHelp ??
            (showContextualHelp = new Command(async () => await GoToRoot()));

        /// <summary>
        /// Skipping leaves the location untouched and goes straight to creating or updating the
        /// program.
        /// </summary>
        public ICommand SkipAndClearCommand =>
            skipAndClearCommand ?? (skipAndClearCommand = new Command(async () => await SaveChangesAndNavigateHome()));

        /// <summary>
        /// Recomputed from the repository on every read, leaving out the location being edited,
        /// matched by Id.
        /// </summary>
        public List<Location> OtherLocations => locationRepository.Locations.Where(x => x.Id != currentLocation.Id).ToList();

        public bool AskedPermissionToGeoTagUDP
        {
            get => askedPermissionToGeoTagUDP;
            // ChangeCanExecute is what enables or disables GoToNextViewCommand; the
            // null-conditional cast does nothing if that command has not been read yet.
            set
            {
                askedPermissionToGeoTagUDP = value;
                RaisePropertyChanged(() => AskedPermissionToGeoTagUDP);
                (goToNextViewCommand as Command)?.ChangeCanExecute();
            }
        }

        public async Task OnUseLocation(IPermissionService permissionService)
        {
            // Always-on permission is requested only after when-in-use succeeds, so a refusal at
            // either step leaves the result false; the two callbacks are handed to the permission
            // service for its prompts.
            permissionReceivedToGeoTagUDP = await permissionService.RequestLocationPermissionsWhenInUseIfNeeded(OnShowPermission, OnPermissionRefused);
            if (permissionReceivedToGeoTagUDP)
            {
                permissionReceivedToGeoTagUDP = await permissionService.RequestLocationPermissionsAlwaysIfNeeded(OnShowPermission, OnPermissionRefused);
            }

            // Both flags end equal, granted or refused, and they are set through the properties so
            // bindings and the Done command's CanExecute are notified.
            if (permissionReceivedToGeoTagUDP)
            {
                AskedPermissionToGeoTagUDP = true;
                PermissionReceivedToGeoTagUDP = true;
            }
            else
            {
                AskedPermissionToGeoTagUDP = false;
                PermissionReceivedToGeoTagUDP = false;
            }
        }

        public bool PermissionReceivedToGeoTagUDP
        {
            get => permissionReceivedToGeoTagUDP;
            set
            {
                permissionReceivedToGeoTagUDP = value;
                RaisePropertyChanged(() => PermissionReceivedToGeoTagUDP);
            }
        }

        public double Latitude
        {
            get => latitude;
            set
            {
                latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        public double Longitude
        {
            get => longitude;
            set
            {
                longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        public string NamePlaceholderText => TextSource.GetText("Location.Edit.NamePlaceholder");
        public string MapViewTitle => TextSource.GetText("GUI.Udp.Location");
        public string DoneButtonText => TextSource.GetText("GUI.Generic.Done");
        public string UseLocationText => TextSource.GetText("GUI.Udp.UseLocation");
        public string DontUseLocationText => TextSource.GetText("GUI.Udp.NotUseLocation");
        public string UDPLocationToolTip => TextSource.GetText("ContextualSupport.UDPmap.01");

        private async Task SaveLocationAndCloseView()
        {
            //Only save a location if the user has decided to share location with the app
            if (AskedPermissionToGeoTagUDP)
            {
                // The coordinates come from the bound properties, which may have changed since
                // construction, and the radius is reset to the fixed value every time.
                currentLocation.Latitude = Latitude;
                currentLocation.Longitude = Longitude;
                currentLocation.Radius = Location.RadiusFixed;

                // Example: an existing location saved with permission takes the third branch,
                // deleting the stored record and inserting the edited one in its place.
                if (isNewLocation && permissionReceivedToGeoTagUDP)
                {
                    // Example: a program named "Music" gives the location the name "Based on
                    // Music".
                    currentLocation.Name = $"Based on {currentProgram.Name}";

                    locationRepository.Insert(currentLocation);
                    Tracking.SendEvent("Location", "Add");
                    // The count is read after the insert, so it includes the new location.
                    Tracking.SendEvent("Location", "Count", "Number", locationRepository.Locations.Count);
                }
                else if (!isNewLocation && !permissionReceivedToGeoTagUDP)
                {
                    locationRepository.Delete(currentLocation);
                    Tracking.SendEvent("Location", "Update");
                }
                else if (!isNewLocation && permissionReceivedToGeoTagUDP)
                {
                    locationRepository.Delete(currentLocation);
                    locationRepository.Insert(currentLocation);
                    Tracking.SendEvent("Location", "Update");
                }

                // Syncing runs after whichever branch ran, so the location manager picks up the
                // repository's current set.
                locationManager.SyncLocations();
            }

            // Program save and navigation happen whether or not a location was saved.
            await SaveChangesAndNavigateHome();
        }

        private async Task SaveChangesAndNavigateHome()
        {
            // A program that is not yet user-defined becomes a new user-defined program through
            // the connection service, carrying the location only if permission was received; an
            // existing user-defined program is renamed, and the location is relinked to it.
            if (!currentProgram.IsUserDefined)
            {
                Location locationInUdp = permissionReceivedToGeoTagUDP ? currentLocation : null;
                connectionService.CreateAddAndActivateNewUserDefinedProgram(currentProgram, programIconPath, locationInUdp, programName);

                string typeValue = "Program Type Plus";
                // PlusStreaming is the only type tracked under its own label; every other type is
                // reported as "Program Type Plus".
                if (currentProgram.ProgramType == ProgramType.PlusStreaming)
                {
                    typeValue = "Program Type Plus Streaming";
                }

                // Counts the repository's programs of the same type as the current program, for
                // the Count event.
                var programNbrOfType = programRepository.Programs.Count(x => x.ProgramType == currentProgram.ProgramType);
                Tracking.SendEvent("Program", "Add", typeValue, currentProgram.ProgramNumber);
                Tracking.SendEvent("Program", "Count", typeValue, programNbrOfType);
            }
            else
            {
                currentProgram.Name = programName;
                programRepository.Update(currentProgram);
                // The location is relinked and updated here whatever the permission flags say.
                currentLocation.ProgramId = currentProgram.Id;
                locationRepository.Update(currentLocation);
            }

            await GoToRoot();
        }

        /// <summary>
        /// An async void event handler: the raiser cannot await it, and exceptions from GoToRoot do
        /// not reach the caller.
        /// </summary>
        private async void HandleActiveProgramOrConnectionStateChanged(object sender, EventArgs e)
        {
            // When the helper says the edited program no longer applies, the screen leaves;
            // otherwise the handler stays subscribed and nothing happens.
            if (ViewModelHelper.ShouldGoToRootOnProgramChangeOrDisconnect(currentProgram))
            {
                // Unsubscribe before navigating
                connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
                connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;

                // Navigation has to run on the main thread, so events raised on other threads are
                // marshalled through the dispatcher.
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
