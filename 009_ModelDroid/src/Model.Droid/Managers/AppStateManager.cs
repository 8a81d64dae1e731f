/*
 * Tracks whether the Android app as a whole is in the foreground and has focus by counting
 * activity lifecycle events. AppStateActivityLifecycleCallbacks turns activity start and stop into
 * OnResume and OnSleep, and activity resume and pause into OnFocus and OnLostFocus. The Android
 * AppStateManager counts these calls so the base handlers run only when the first activity arrives
 * or the last one leaves, not on every switch between activities. AppStateManagerFactory creates
 * the manager at initialization.
 */
using CyveZo.App.Model.Managers;

namespace CyveZo.App.Model.Droid.Managers
{
    using System;

    using Android.App;
    using Android.OS;

    using global::Common;
    using global::Common.Logging;



    public class AppStateManager : Model.Managers.AppStateManager.AppStateManager
    {

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<AppStateManager>();

        /// <summary>
        /// Number of activities started and not yet stopped. For example: A starts (1), B starts
        /// (2), A stops (1), B stops (0), and only this last step reaches base.OnSleep.
        /// </summary>
        private int _balanceActive;

        /// <summary>
        /// Number of activities resumed and not yet paused. It is counted separately from the
        /// started count because focus changes more often than visibility.
        /// </summary>
        private int _balanceFocus;

        public override void OnResume()
        {
            Logger.Trace("OnResume {0} to {1}", _balanceActive, _balanceActive + 1);

            // Pre-increment, so only the 0 to 1 step forwards to the base, and a second activity
            // starting does not resume again.
            if (++_balanceActive == 1)
            {
                base.OnResume();
            }
        }

        public override void OnSleep()
        {
            Logger.Trace("OnSleep {0} to {1}", _balanceActive, _balanceActive - 1);

            // The count stops at zero. Once it is zero, each further OnSleep still reaches
            // base.OnSleep.
            if (_balanceActive > 0)
            {
                _balanceActive--;
            }

            if (_balanceActive == 0)
            {
                base.OnSleep();
            }
        }

        public override void OnFocus()
        {
            Logger.Trace("OnFocus {0} to {1}", _balanceFocus, _balanceFocus + 1);

            // Only the first resumed activity raises the base focus event.
            if (++_balanceFocus == 1)
            {
                base.OnFocus();
            }
        }

        public override void OnLostFocus()
        {
            Logger.Trace("OnLostFocus {0} to {1}", _balanceFocus, _balanceFocus - 1);

            if (_balanceFocus > 0)
            {
                _balanceFocus--;
            }

            // Base focus loss fires only once no resumed activity is left.
            if (_balanceFocus == 0)
            {
                base.OnLostFocus();
            }
        }
    }

    public class AppStateManagerFactory : IManagerFactory
    {
        public System.Threading.Tasks.Task<object> CreateInstance()
        {
            // Returns a completed task with a new manager on each call.
            return System.Threading.Tasks.Task.FromResult<object>(new AppStateManager());
        }


        public System.Collections.Generic.List<Type> Dependencies
        {
            // Null rather than an empty list.
            get { return null; }
        }

        public ManagerInitializationMode InitializationMode
        {
            get { return ManagerInitializationMode.CreateInstanceOnInit; }
        }
    }

    public class AppStateActivityLifecycleCallbacks :
        Java.Lang.Object,
        global::Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Weak, so registering these callbacks does not keep the manager alive. If the manager has
        /// been collected, every callback does nothing.
        /// </summary>
        private readonly WeakReference<IAppStateManager> _appStateManager;

        public AppStateActivityLifecycleCallbacks(IAppStateManager appStateManager)
        {
            _appStateManager = new WeakReference<IAppStateManager>(appStateManager ?? throw new ArgumentNullException(nameof(appStateManager)));
        }

        public virtual void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Pausing and resuming map to focus. Starting and stopping map to resume and sleep.
        /// </summary>
        public virtual void OnActivityPaused(Activity activity)
        {
            if (_appStateManager.TryGetTarget(out var stateManager))
            {
                stateManager.OnLostFocus();
            }
        }

        public virtual void OnActivityResumed(Activity activity)
        {
            if (_appStateManager.TryGetTarget(out var stateManager))
            {
                stateManager.OnFocus();
            }
        }

        public virtual void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public virtual void OnActivityStarted(Activity activity)
        {
            if (_appStateManager.TryGetTarget(out var stateManager))
            {
                stateManager.OnResume();
            }
        }

        public virtual void OnActivityStopped(Activity activity)
        {
            if (_appStateManager.TryGetTarget(out var stateManager))
            {
                stateManager.OnSleep();
            }
        }
    }
    
}
