using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Bluetooth;
using Common;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Droid;
using SmartApp.ViewModel.InApp.Home;
using Simulation;

namespace SmartApp.Host
{
    /// <summary>
    /// Plays Android and the screen: starts the app's MainActivity on the main looper of the Android stand-in, as the
    /// system does when the app is launched, prints the connection state, then the current page; then does the commands
    /// read from the standard input (tap, type, toggle, slide, scroll, back, alert, quit), printing the page after each.
    /// With the argument `pair`, a simulated P6 pair (left and right sound processor) is in range from the start; with
    /// `country=XX`, the recipient's country is XX, as the clinic's registration would have stored it (the firmware
    /// update is offered only in the countries its bundle names; no code of the app sets it); with `nolock`, the phone
    /// has no screen lock. The phone's own commands: `restart` (the app swiped away and opened again) and
    /// `bluetooth on|off` (its quick settings).
    /// </summary>
    public static class Program
    {
        private static MainActivity running;

        public static void Main(string[] args)
        {
            Xamarin.Forms.Page.AnswerAlert = Screen.WaitForAnswer;
            if (Array.IndexOf(args, "pair") >= 0)
            {
                PairInRange();
            }
            if (Array.IndexOf(args, "nolock") >= 0)
            {
                ((KeyguardManager)Application.Context.GetSystemService(Android.Content.Context.KeyguardService)).IsKeyguardSecure = false;
            }
            Launch();

            foreach (var country in args.Where(a => a.StartsWith("country=")))
            {
                Mvx.IoCProvider.Resolve<ISettingsService>().RecipientCountry = country.Substring("country=".Length);
            }

            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var hearingSystem = Singleton.Get<Model.IHearingModel>().Result.CurrentHearingSystem;
            Console.WriteLine($"Bluetooth {(connectionService.IsBluetoothEnabled ? "on" : "off")}, left {connectionService.Devices[Side.Left].State}, right {connectionService.Devices[Side.Right].State}, "
                + $"hearing system {hearingSystem.GetHearingSystemConfiguration()}");

            for (var command = "start"; command != null && command.Trim() != "quit"; command = Console.ReadLine())
            {
                if (command != "start")
                {
                    if (Console.IsInputRedirected)
                    {
                        Console.WriteLine($"> {command}");
                    }
                    string said;
                    try
                    {
                        said = command.Trim() switch
                        {
                            "restart" => Restart(),
                            "bluetooth on" => BluetoothAdapter.DefaultAdapter.Enable() ? null : "Bluetooth is on already",
                            "bluetooth off" => BluetoothAdapter.DefaultAdapter.Disable() ? null : "Bluetooth is off already",
                            _ => Screen.Do(command, Console.Write),
                        };
                    }
                    catch (Exception e)
                    {
                        said = $"error: {e.Message}";
                    }
                    if (said != null)
                    {
                        Console.WriteLine(said);
                    }
                }
                Screen.Settle();
                Console.Write(Screen.Describe());
            }
        }

        /// <summary>
        /// Starts the app as the phone does when a person opens it: MainActivity is created, started and resumed on the
        /// main looper. Each start stands for a new process on the same phone (settings, secure storage, files and the
        /// instruments kept): its messenger and the home screen's one view model (HomeViewModel.Instance, which the
        /// shell's home page takes) are new, so what an earlier start left behind hears nothing of it.
        /// </summary>
        public static void Launch()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            typeof(HomeViewModel).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            running = new MainActivity();
            Screen.OnMain(() =>
            {
                running.PerformCreate(null);
                running.PerformStart();
                running.PerformResume();
                return 0;
            });
        }

        /// <summary>Closes the app started last, as a person swiping it away: the system pauses, stops and destroys its activity.</summary>
        public static void Close()
        {
            var closed = running;
            running = null;
            Screen.OnMain(() =>
            {
                closed?.PerformPause();
                closed?.PerformStop();
                closed?.PerformDestroy();
                return 0;
            });
        }

        /// <summary>The app swiped away and opened again; not while an alert holds the main looper.</summary>
        private static string Restart()
        {
            if (Screen.AlertWaits)
            {
                return "an alert waits: alert yes|no";
            }
            Close();
            Launch();
            return null;
        }

        /// <summary>A simulated P6 pair in range: the right one tells its side, and each names the other as its partner.</summary>
        public static void PairInRange()
        {
            var left = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", "7C:A1:5D:00:46:01");
            var right = (SimulatedHearingInstrument)SimulatedInstrument.Load("P6Instrument", "7C:A1:5D:00:46:02");
            right.Change("CyveZo.App.HI.GN.GNLeftRight", new byte[] { 1 });
            right.Change("CyveZo.App.HI.GN.GNOwnID", new byte[] { 0x11, 0x22, 0x33, 0x44 });
            right.Change("CyveZo.App.HI.GN.GNOtherID", new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            left.Appear();
            right.Appear();
        }
    }
}
