/*
 * Lifecycle contract: IAppState exposes the active and focused flags. IAppStateManager adds the
 * lifecycle entry points (start, sleep, resume, focus, lost focus), two AppStateChangedEventArgs
 * events, a ConfirmedDuration, and awaitable waits for a duration, the foreground or the
 * background.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers
{
    public interface IAppState
    {
        bool IsAppActive { get; }

        bool IsAppFocused { get; }
    }

    public interface IAppStateManager : IAppState
    {
        event EventHandler<AppStateChangedEventArgs> AppStateChanged;

        event EventHandler<AppStateChangedEventArgs> AppStateConfirmed;

        TimeSpan ConfirmedDuration { get; }

        void OnStart();

        void OnSleep();

        void OnResume();

        void OnFocus();

        void OnLostFocus();

        /// <summary>
        /// Both tokens default to none, so without a token the wait can only end on its own
        /// condition.
        /// </summary>
        Task WaitAsync(TimeSpan duration, CancellationToken cancelationToken = default(CancellationToken));

        Task WaitForForegroundAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForBackgroundAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
