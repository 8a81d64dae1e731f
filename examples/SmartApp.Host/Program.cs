using System;
using System.Linq;
using Common;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Droid;
using Simulation;

namespace SmartApp.Host
{
    /// <summary>
    /// Plays Android and the screen: starts the app's MainActivity on the main looper of the Android stand-in, as the
    /// system does when the app is launched, prints the connection state, then the current page; then does the commands
    /// read from the standard input (tap, type, toggle, slide, scroll, back, alert, quit), printing the page after each.
    /// With the argument `pair`, a simulated P6 pair (left and right sound processor) is in range from the start; with
    /// `country=XX`, the recipient's country is XX, as the clinic's registration would have stored it (the firmware
    /// update is offered only in the countries its bundle names; no code of the app sets it).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Xamarin.Forms.Page.AnswerAlert = Screen.WaitForAnswer;
            if (Array.IndexOf(args, "pair") >= 0)
            {
                PairInRange();
            }
            var activity = new MainActivity();
            Screen.OnMain(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                return 0;
            });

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
                        said = Screen.Do(command);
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
