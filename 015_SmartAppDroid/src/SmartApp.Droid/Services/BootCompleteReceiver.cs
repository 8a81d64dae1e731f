/*
 * Runs when the device finishes booting. It registers a persistence manager built from the
 * receiver's context, then uses it to build a settings service and sets its
 * NotificationAreScheduled flag to false, so the flag starts cleared after every restart.
 */
using Android.App;
using Android.Content;
using Common;
using Persistence;
using Persistence.Droid;
using SmartApp.View.Droid.Services.Settings;

namespace SmartApp.View.Droid.Services
{
    /// <summary>
    /// Exported is required because boot broadcasts come from the system, outside the app. The
    /// filter covers the standard boot action, the locked (direct-boot) variant and two vendor
    /// quick-boot actions.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED", "android.intent.action.LOCKED_BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON", "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class BootCompleteReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The registration must come before the Get call below, which reads back this same
            // manager.
            Singleton.Set<IPersistenceManager>(new PersistenceDroidManagerFactory(context));

            new SettingsService(context, Singleton.Get<IPersistenceManager>().Result).NotificationAreScheduled = false;
        }
    }
}
