using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using CyveZo.App.Model.Droid.Managers;
using CyveZo.App.Model.Managers;
using Xunit;

namespace SmartApp.Tests.Model
{
    public class AppStateTests
    {
        /// <summary>
        /// The app-state manager follows the activities through the lifecycle callbacks the app registers: in the
        /// foreground while one is started (also while a second activity takes over), focused while one is resumed.
        /// </summary>
        [Fact]
        public async Task TheAppStateFollowsTheActivitiesLifecycle()
        {
            // The manager is built by its factory as the app does, then driven only through the
            // callbacks.
            var manager = (IAppStateManager)await new AppStateManagerFactory().CreateInstance();
            var changes = new List<(bool Active, bool Focused)>();
            manager.AppStateChanged += (s, e) => changes.Add((e.New.IsAppActive, e.New.IsAppFocused));
            var callbacks = new AppStateActivityLifecycleCallbacks(manager);
            var main = new Activity();
            // Registered on the Application the activities share, and removed in finally so no
            // later test gets these callbacks.
            main.Application.RegisterActivityLifecycleCallbacks(callbacks);
            try
            {
                main.PerformCreate(null);
                main.PerformStart();
                main.PerformResume();
                Assert.True(manager.IsAppActive);
                Assert.True(manager.IsAppFocused);

                // A second activity opens over the first, as Android orders it: the first pauses, the second starts
                // and resumes, then the first stops. The app stays in front throughout; the focus passes over.
                var second = new Activity();
                main.PerformPause();
                second.PerformStart();
                second.PerformResume();
                main.PerformStop();
                Assert.True(manager.IsAppActive);
                Assert.True(manager.IsAppFocused);

                // Taken while still in front, so it must complete only once the last activity
                // stops.
                var background = manager.WaitForBackgroundAsync();
                second.PerformPause();
                Assert.False(manager.IsAppFocused);
                // Losing the focus alone does not count as going to the background.
                Assert.False(background.IsCompleted);
                second.PerformStop();
                Assert.False(manager.IsAppActive);
                await background.WaitAsync(System.TimeSpan.FromSeconds(5));

                // Create and start give (true, false), resume (true, true), main pause (true,
                // false), second resume (true, true), second pause (true, false), second stop
                // (false, false); main stop and second start change nothing.
                Assert.Equal(new[] { (true, false), (true, true), (true, false), (true, true), (true, false), (false, false) }, changes);
            }
            finally
            {
                main.Application.UnregisterActivityLifecycleCallbacks(callbacks);
            }
        }
    }
}
