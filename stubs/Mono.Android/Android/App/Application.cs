// Stand-in for Android.App Application and Activity (Mono.Android): the app's one Application and its activities. The
// stand-in's system moves an activity through its lifecycle with the Perform* calls (as Android's ActivityThread does):
// each runs the activity's own On* method, and the Application tells the registered lifecycle callbacks.
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
    public class Application : global::Android.Content.Context
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }

        private static readonly Application app = new Application();
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>The app's context: its one Application.</summary>
        public static global::Android.Content.Context Context => app;

        internal static Application Instance => app;

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
            {
                _callbacks.Remove(callback);
            }
        }

        internal void Dispatch(System.Action<IActivityLifecycleCallbacks> tell)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToArray();
            }
            foreach (var callback in callbacks)
            {
                tell(callback);
            }
        }
    }

    public class Activity : global::Android.Content.Context
    {
        public Application Application => Application.Instance;

        /// <summary>The activity's window (Android.Views), whose flags the app sets.</summary>
        public global::Android.Views.Window Window { get; } = new global::Android.Views.Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Stand-in only (the system's call): the activity is created.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        /// <summary>Stand-in only (the system's call): the activity becomes visible.</summary>
        public void PerformStart()
        {
            OnStart();
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        /// <summary>Stand-in only (the system's call): the activity comes to the front and takes the input.</summary>
        public void PerformResume()
        {
            OnResume();
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        /// <summary>Stand-in only (the system's call): the activity loses the input (a dialog or another app in front).</summary>
        public void PerformPause()
        {
            OnPause();
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        /// <summary>Stand-in only (the system's call): the activity is no longer visible.</summary>
        public void PerformStop()
        {
            OnStop();
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        /// <summary>Stand-in only (the system's call): the activity is destroyed.</summary>
        public void PerformDestroy()
        {
            OnDestroy();
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }
    }
}
