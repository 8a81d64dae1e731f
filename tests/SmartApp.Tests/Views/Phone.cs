using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Host;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using Xunit;

namespace SmartApp.Tests.Views
{
    /// <summary>
    /// The phone, in English unless a test names another language, with the app started as the host starts it: a
    /// person reads the screen the host prints (<see cref="Screen.Describe"/>) and does the host's commands on it
    /// (<see cref="Screen.Do"/>).
    /// </summary>
    internal static class Phone
    {
        public static void Start(bool freshInstall = true, string language = "en-US")
        {
            // Set before launch, so the app loads its texts in that language. The default applies
            // to threads that set no culture of their own.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(language);
            AppTests.Launch(freshInstall);
        }

        /// <summary>A fresh install taken through the terms and Welcome's demo to Home, with both demo sides connected.</summary>
        public static async Task<Dictionary<Side, IConnectionDevice>> StartDemo()
        {
            Start();
            await Shows("page TermsAgreementView");
            Do("tap Agree");
            await Shows("page WelcomeView");
            Do("scroll webView");
            await Shows("button \"Demo\" [welcomeButton]\n");
            Do("tap Demo");
            await Shows("page HomeView");
            var devices = Mvx.IoCProvider.Resolve<IConnectionService>().Devices;
            // Home can appear before the demo sides connect. Callers get both devices already
            // connected.
            await LiveModelTests.WaitUntil(() => devices.Values.All(d => d.State == SoundProcessorState.Connected), 20);
            return devices;
        }

        /// <summary>Does the command, as typed into the host; the screen must take it without a word.</summary>
        public static void Do(string command)
        {
            // Screen.Do returns null when it takes the command; any text it returns fails the
            // test.
            Assert.Null(Screen.Do(command));
            // Settled after each command, so the next Describe reflects it.
            Screen.Settle();
        }

        /// <summary>Waits until the screen shows the text (a page's name, a text, a [name]...) and returns the screen.</summary>
        public static async Task<string> Shows(string text, int seconds = 20)
        {
            var screen = Screen.Describe();
            // Polls every 200 ms. With 20 seconds the screen is read about 100 times, and a
            // failure prints the last screen.
            for (var waited = 0; !screen.Contains(text); waited += 200)
            {
                Assert.True(waited < seconds * 1000, $"the screen does not show {text}:\n{screen}");
                await Task.Delay(200);
                screen = Screen.Describe();
            }
            return screen;
        }
    }
}
