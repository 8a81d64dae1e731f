using System;
using System.Threading;
using Android.OS;
using Common;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Droid;

namespace SmartApp.Host
{
    /// <summary>
    /// Plays Android: starts the app's MainActivity on the main looper of the Android stand-in, as the system does when
    /// the app is launched, then prints the connection state and the current hearing system.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var activity = new MainActivity();
            var started = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                started.Set();
            });
            started.Wait();

            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var hearingSystem = Singleton.Get<Model.IHearingModel>().Result.CurrentHearingSystem;
            Console.WriteLine($"Bluetooth enabled: {connectionService.IsBluetoothEnabled}");
            foreach (var side in new[] { Side.Left, Side.Right })
            {
                Console.WriteLine($"{side} sound processor: {connectionService.Devices[side].State}");
            }
            Console.WriteLine($"Hearing system: {hearingSystem.GetHearingSystemConfiguration()}, left {hearingSystem.HILeft.State}, right {hearingSystem.HIRight.State}");
        }
    }
}
