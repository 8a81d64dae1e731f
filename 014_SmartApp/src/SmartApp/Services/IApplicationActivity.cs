/*
 * Two app lifecycle interfaces with the same shape. Both raise foreground and background events,
 * expose the app state and toggle status bar visibility. Only the delegate lets the app state be
 * set.
 */
using System;

namespace SmartApp.Core.Services
{
    /// <summary>
    /// App activity delegate.
    /// </summary>
    public interface IAppActivityDelegate
    {
        event EventHandler EnteredForeground;
        event EventHandler EnteredBackground;
        string CurrentAppState { get; set; }
        void ChangeStatusBarVisibility(bool hidden); 
    }

    public interface IApplicationActivityService
    {
        event EventHandler AppEnteredForeground;

        event EventHandler AppEnteredBackground;

        string CurrentAppState { get; }
        void ChangeStatusBarVisibility(bool hidden);
    }
}
