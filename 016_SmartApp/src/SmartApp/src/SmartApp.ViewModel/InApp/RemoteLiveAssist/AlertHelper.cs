using System;
using System.Threading.Tasks;
using MvvmCross.Localization;

namespace SmartApp.ViewModel.InApp.RemoteLiveAssist
{
    public static class AlertHelper
    {
        /// <summary>
        /// Shows an alert with the page's DisplayAlert; with no cancel text the alert has the accept button alone.
        /// </summary>
        /// <returns>Whether the user accepted.</returns>
        public static Task<bool> DoDisplayAlert(Func<string, string, string, string, Task<bool>> displayAlert, string title, string message, string accept, string cancel)
        {
            return cancel == null
                ? OneButtonAlert(displayAlert, title, message, accept)
                : displayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Asks the user to restart the sound processors (after a fitting they stay in fitting mode until restarted).
        /// </summary>
        public static Task GetRestartSoundProcessorsMessage(IMvxLanguageBinder textSource, Func<string, string, string, string, Task<bool>> displayAlert)
        {
            return DoDisplayAlert(displayAlert, textSource.GetText("Home.RestartSoundProcessors.Title"), textSource.GetText("Home.RestartSoundProcessors.Message"), textSource.GetText("Acknowledge"), null);
        }

        private static async Task<bool> OneButtonAlert(Func<string, string, string, string, Task<bool>> displayAlert, string title, string message, string accept)
        {
            await displayAlert(title, message, null, accept);
            return true;
        }
    }
}
