using System;
using Android.Views;
using CyveZo.App.Model.Managers;
using SmartApp.Core.Services;
using Xamarin.Essentials;

namespace SmartApp.View.Droid.Services
{
    /// <summary>
    /// The app's activity as the shared ApplicationActivityService sees it: in the foreground or not, from the app-state
    /// manager the activity lifecycle drives; the status bar through the window of the current activity.
    /// </summary>
    public class AppActivityDelegate : IAppActivityDelegate
    {
        public const string Active = "Active";
        public const string Inactive = "Inactive";
        public const string Background = "Background";

        public event EventHandler EnteredForeground;
        public event EventHandler EnteredBackground;

        public AppActivityDelegate(IAppStateManager appStateManager)
        {
            CurrentAppState = StateName(appStateManager);
            appStateManager.AppStateChanged += HandleAppStateChanged;
        }

        /// <summary>Active (in front with the input), Inactive (in front behind a dialog) or Background.</summary>
        public string CurrentAppState { get; set; }

        public void ChangeStatusBarVisibility(bool hidden)
        {
            var window = Platform.CurrentActivity?.Window;
            if (window == null)
            {
                return;
            }

            if (hidden)
            {
                window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            else
            {
                window.ClearFlags(WindowManagerFlags.Fullscreen);
            }
        }

        private void HandleAppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            CurrentAppState = StateName(e.New);
            if (e.IsAppActiveChanged)
            {
                (e.New.IsAppActive ? EnteredForeground : EnteredBackground)?.Invoke(this, EventArgs.Empty);
            }
        }

        private static string StateName(IAppState state) =>
            !state.IsAppActive ? Background : state.IsAppFocused ? Active : Inactive;
    }
}
