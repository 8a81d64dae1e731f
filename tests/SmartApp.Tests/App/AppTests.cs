using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Common;
using CyveZo.App.Model.Managers;
using Model;
using MvvmCross;
using MvvmCross.Localization;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Notifications;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.BLE;
using SmartApp.Tests.Model;
using Xunit;
using Program = SmartApp.Core.Services.Programs.Program;

namespace SmartApp.Tests.App
{
    public class AppTests
    {
        /// <summary>
        /// The phone starts the app as the host does (<see cref="Host.Program.Launch"/>), after closing the app an earlier
        /// launch left running: each launch is a new process. A fresh install has no settings and no stored programs yet.
        /// </summary>
        internal static void Launch(bool freshInstall = true)
        {
            // Ends whatever an earlier launch left running, so state held by that launch does not
            // carry into this one.
            Host.Program.Close();
            if (freshInstall)
            {
                var context = Android.App.Application.Context;
                // Deleting the default preferences file (package name plus "_preferences") drops
                // every stored setting.
                context.DeleteSharedPreferences(context.PackageName + "_preferences");
                // A new temporary directory for each fresh install starts the launch with no
                // stored programs.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("smartapp").FullName);
            }
            Host.Program.Launch();
        }

        /// <summary>Runs on the app's main thread, as the screens do, and waits for it.</summary>
        internal static void OnMainThread(Action action)
        {
            Exception failed = null;
            var done = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Caught on the main thread and rethrown on the test thread, so a failure
                    // fails the test and does not end up in the looper.
                    failed = e;
                }
                // Set even after a failure, or the wait below would always run out.
                done.Set();
            });
            // 30000 ms is 30 seconds.
            Assert.True(done.Wait(30000), "the main thread did not answer");
            if (failed != null)
            {
                // The caught exception is kept as the inner exception, with its own stack trace.
                throw new AggregateException(failed);
            }
        }

        private static async Task<IConnectionService> ConnectDemo()
        {
            Launch();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            // Demo mode is set before Connect(true), so the connection goes to the demo sound
            // processors.
            OnMainThread(() => connectionService.SetDemoMode(true));
            await connectionService.Connect(true);
            // Connect can return before the devices are connected, so this waits until every
            // device reports Connected.
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);
            return connectionService;
        }

        [Fact]
        public void StartUpRunsInitAppLoadsTheTextsAndKeepsSettingsAndProgramsOverARestart()
        {
            Launch();

            Assert.True(Singleton.Get<IAppStateManager>().Result.IsAppActive);
            Assert.NotNull(Mvx.IoCProvider.Resolve<IPresetRepository>().GetPreset(1));
            Assert.False(string.IsNullOrEmpty(new MvxLanguageBinder("General", "Common").GetText("Link.Privacy")));
            // Changed before the restart so the relaunch can show it was persisted.
            Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = "DK";
            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            programs.SwitchToRepository(ProgramRepositoryType.Standard);
            programs.Insert(new Program("Everyday", "", ProgramSide.Left, 1, "sp_program_1_wht", 0, 0, 0, null, false));

            // Keeps the preferences and the data directory, so only the process state is new.
            Launch(freshInstall: false);

            Assert.Equal("DK", Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry);
            // Resolved again because the instance from before the restart belongs to the closed
            // launch.
            programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            programs.SwitchToRepository(ProgramRepositoryType.Standard);
            // The program was inserted with "sp_program_1_wht", and after the restart the
            // "_default" path is expected.
            Assert.Equal("sp_program_1_default", programs.Programs.Single().IconPathNormal);
        }

        [Fact]
        public async Task DemoSoundProcessorsConnectAndTakeProgramsVolumesPresetsAndMelodies()
        {
            var connectionService = await ConnectDemo();
            var hearingSystem = Singleton.Get<IHearingModel>().Result.CurrentHearingSystem;
            var melodies = new List<HearingInstrumentMelody>();
            var changed = new List<string>();
            hearingSystem.HILeft.PropertyChanged += (sender, e) =>
            {
                changed.Add(e.PropertyName);
                if (e.PropertyName == nameof(IHearingInstrument.Melody))
                {
                    melodies.Add(hearingSystem.HILeft.Melody);
                }
            };
            var left = connectionService.Devices[Side.Left];
            // Not the active program, so ChangeProgram has to switch to a different one.
            var program = Mvx.IoCProvider.Resolve<IProgramRepository>().Programs.First(p => p.Side != ProgramSide.Right && !p.IsActive);

            // Read before the main-thread block changes anything, so the value is one step below
            // the level at the start.
            var streamingLevel = left.StreamingLevel - 1;
            OnMainThread(() =>
            {
                connectionService.ChangeProgram(program.Id);
                left.VolumeLevel = left.VolumeLevel - 1;
                left.VolumeMute = true;
                left.ApplyPreset(Mvx.IoCProvider.Resolve<IPresetRepository>().GetPreset(2));
                left.StreamingLevel = streamingLevel;
                left.BassLevel = 2;
                left.TrebleLevel = -1;
            });
            await connectionService.PlayMelody(Melody.LowBatteryWarning);
            await connectionService.IndicatePattern(VisualIndication.Program1Selected);

            // ProgramNumber counts from 1 and SelectedProgramIndex counts from 0, so program 2
            // gives index 1.
            Assert.Equal(program.ProgramNumber - 1, (int)hearingSystem.HILeft.SelectedProgramIndex);
            Assert.True(left.VolumeMute);
            Assert.Contains(HearingInstrumentMelody.LowBatteryWarning, melodies);
            Assert.Equal((2, -1, streamingLevel), (left.BassLevel, left.TrebleLevel, left.StreamingLevel));
            // The visual indication is only seen as a change of the Led property.
            Assert.Contains(nameof(IHearingInstrument.Led), changed);
        }

        [Fact]
        public async Task AUserDefinedProgramIsCreatedActivatedKeptOverARestartAndDeletedWithItsLocation()
        {
            var connectionService = await ConnectDemo();
            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            var locations = Mvx.IoCProvider.Resolve<ILocationRepository>();
            var basedOn = programs.Programs.First();
            var location = new Location("Home", 55.68, 12.57, 100);
            locations.Insert(location);

            OnMainThread(() => connectionService.CreateAddAndActivateNewUserDefinedProgram(basedOn, "udp_icon_everyday_default", location, "At home"));

            var created = programs.Programs.Single(p => p.Name == "At home");
            // The new program gets its own id and does not reuse the id of the program it is based
            // on.
            Assert.NotEqual(basedOn.Id, created.Id);
            Assert.Equal(created.Id, locations.GetByProgramId(created.Id).ProgramId);

            // The created program and its location must survive a relaunch that keeps the data.
            Launch(freshInstall: false);
            programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            locations = Mvx.IoCProvider.Resolve<ILocationRepository>();
            created = programs.GetById(created.Id);
            Assert.Equal("At home", created.Name);

            locations.Delete(locations.GetByProgramId(created.Id));
            programs.Delete(created);
            Assert.Null(programs.GetById(created.Id));
            Assert.Null(locations.GetByProgramId(created.Id));
        }

        [Fact]
        public async Task ConnectingWithBluetoothOffEndsInTheBluetoothOffStatus()
        {
            Launch();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            OnMainThread(() => connectionService.SetDemoMode(false));
            // Re-enabled in the finally block so that later tests start with Bluetooth on.
            Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Disable();
            try
            {
                // Connects only once the service sees Bluetooth as off, so the connect runs
                // against that state.
                await LiveModelTests.WaitUntil(() => !connectionService.IsBluetoothEnabled, 20);
                await connectionService.Connect(true);

                await LiveModelTests.WaitUntil(() => connectionService.CurrentConnectionStatus == ConnectionProgressStatus.BluetoothStateOff, 20);
                Assert.All(connectionService.Devices.Values, device => Assert.Equal(SoundProcessorState.Disconnected, device.State));
            }
            finally
            {
                Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Enable();
            }
        }

        [Fact]
        public async Task APresetWithACutOffOutsideTheAllowedSetIsRefused()
        {
            var connectionService = await ConnectDemo();
            var preset = new PresetRepository("[{\"Id\": 1, \"ProgramType\": \"Everyday\", \"Name\": \"Odd\", \"IsMiddleSupported\": false, \"FirstCutOffFrequency\": 800, \"BassOffSet\": 1, \"TrebleOffset\": 1}]").GetPreset(1);

            Assert.ThrowsAny<ArgumentException>(() => connectionService.Devices[Side.Left].ApplyPreset(preset));
        }

        [Fact]
        public async Task TheSimulatedPairIsDetectedBondedThroughTheTrustedBondStagesReportedControlledAndUpdated()
        {
            // Every test uses its own addresses, so simulated instruments from different tests are
            // never confused.
            using var pair = new LiveModelTests.Pair("7C:A1:5D:00:36:01", "7C:A1:5D:00:36:02");
            Launch();
            // Set after Launch because the connection manager comes from that launch.
            pair.Connection = Singleton.Get<IConnectionManager>().Result;
            Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = "DK";
            var detection = Mvx.IoCProvider.Resolve<IDetectionService>();
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var trustedBond = Mvx.IoCProvider.Resolve<ITrustedBondService>();
            var stages = new List<TrustedBondStage>();
            trustedBond.TrustedBondStateChanged += (sender, e) => stages.Add(trustedBond.CurrentStage);

            OnMainThread(() =>
            {
                connectionService.SetDemoMode(false);
                detection.StartScanning();
            });
            // Waits until both instruments of the pair are detected; other detected devices are
            // not counted.
            await LiveModelTests.WaitUntil(() => detection.DetectedSoundProcessors.Count(d => d.Guid == DroidBLE.Uuid(pair.Left) || d.Guid == DroidBLE.Uuid(pair.Right)) == 2, 20);
            await detection.StopScanning();
            var left = detection.DetectedSoundProcessors.Single(d => d.Guid == DroidBLE.Uuid(pair.Left));
            var right = detection.DetectedSoundProcessors.Single(d => d.Guid == DroidBLE.Uuid(pair.Right));
            Assert.Equal((Side.Left, Side.Right, "Baha6"), (left.Side, right.Side, left.Model));
            await detection.CreateBond(left, right);
            OnMainThread(() =>
            {
                trustedBond.StartProcedure();
                connectionService.Connect(left, right);
            });
            await LiveModelTests.WaitUntil(() => connectionService.Devices.Values.All(d => d.State == SoundProcessorState.Connected), 60);

            Assert.Equal(TrustedBondStage.TrustedConnected, stages.Last());
            Assert.True(stages.IndexOf(TrustedBondStage.StartingTrustedBond) < stages.IndexOf(TrustedBondStage.TrustedConnected));
            var device = connectionService.Devices[Side.Left];
            Assert.Equal(("00170123456", "Baha6", "1.4.2", BatteryLevel.High), (device.SerialNumber, device.Model, device.FirmwareVersion, device.BatteryLevel));

            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            Func<Program, bool> secondOnTheLeft = p => p.ProgramNumber == 2 && p.Side != ProgramSide.Right;
            await LiveModelTests.WaitUntil(() => programs.Programs.Any(secondOnTheLeft), 40);
            OnMainThread(() => connectionService.ChangeProgram(programs.Programs.First(secondOnTheLeft).Id));
            // The first byte of the simulated active-program value is zero-based, so program
            // number 2 reads as 1.
            await LiveModelTests.WaitUntil(() => pair.Left.Value("CyveZo.App.HI.GN.GNCurrentActiveProgram")[0] == 1, 20);

            Assert.True(connectionService.IsFirmwareUpdateAvailable(Side.Left));
            Mvx.IoCProvider.Resolve<IBadgeService>().UpdateBadgeNotification();
            var drawer = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            var notification = Assert.Single(drawer.GetActiveNotifications()).Notification;
            // The badge number and the text are checked against the text resources, so the test
            // does not depend on the language.
            Assert.Equal((2, new MvxLanguageBinder("General", "Common").GetText("RFU.Notification.Description")),
                (notification.Number, notification.Extras.GetString(Android.App.Notification.ExtraText)));
        }
    }
}
