// Stand-in for Android.Content (Mono.Android): the app's context, intents, broadcast receivers and the screens it opens.
// Broadcasts reach the receivers registered for their action on the main looper, as on the phone, and the receivers the
// app declares in its manifest ([BroadcastReceiver(Enabled = true)] with an [IntentFilter] naming the action), each a new
// instance as Android makes it. The system services are the phone's, one each for the process (the location manager:
// Android.Locations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Telephony;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();
        private static readonly List<Intent> startedActivities = new List<Intent>();

        public const string AlarmService = "alarm";
        public const string KeyguardService = "keyguard";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string TelecomService = "telecom";
        public const string TelephonyService = "phone";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [AlarmService] = new AlarmManager(),
            [KeyguardService] = new KeyguardManager(),
            [LocationService] = new LocationManager(),
            [NotificationService] = new NotificationManager(),
            [TelephonyService] = new TelephonyManager()
        };

        public virtual string PackageName => "com.cyvezo.smartapp";

        public virtual PackageManager PackageManager => new PackageManager(PackageName);

        public virtual ContentResolver ContentResolver => ContentResolver.Phone;

        public virtual Resources Resources => Resources.Phone;

        public virtual AssetManager Assets => AssetManager.App;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Named(name);

        public virtual bool DeleteSharedPreferences(string name) => SharedPreferences.Delete(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // "telecom" is the TelecomManager on a phone; the app names no member of it, so the stand-in has none.
            return name == "bluetooth" ? new BluetoothManager(this) : services.TryGetValue(name, out var service) ? service : null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter, this));
            }
            return null;
        }

        /// <summary>What the user has granted the app (see PackageManager's header: Granted unless a test set otherwise).</summary>
        public virtual Permission CheckSelfPermission(string permission) => PackageManager.GetPermissionState(permission);

        public virtual void SendBroadcast(Intent intent) => Broadcast(intent);

        /// <summary>
        /// Opens the screen the intent names. The stand-in phone shows no other app's screen: it keeps the intent, last
        /// one last, in <see cref="StartedActivities"/>. From a context that is no activity Android wants NewTask.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (!(this is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
            {
                throw new global::Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            }
            lock (startedActivities)
            {
                startedActivities.Add(intent);
            }
        }

        /// <summary>Stand-in only: the intents of the screens the app opened, in order.</summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (startedActivities)
                {
                    return startedActivities.ToList();
                }
            }
        }

        internal static void Broadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
            }
            foreach (var target in targets)
            {
                new Handler(Looper.MainLooper).Post(() => target.Receiver.OnReceive(target.Context, intent));
            }
            foreach (var declared in DeclaredReceivers(intent.Action))
            {
                new Handler(Looper.MainLooper).Post(() => ((BroadcastReceiver)Activator.CreateInstance(declared)).OnReceive(Application.Context, intent));
            }
        }

        /// <summary>The manifest's receivers for an action: the enabled receiver classes of the loaded assemblies that filter it.</summary>
        private static IEnumerable<Type> DeclaredReceivers(string action)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Context).Assembly.GetName().Name))
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                })
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }
    }

    /// <summary>The phone's content providers as the app reaches them; the app only reads the secure settings through it.</summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Phone = new ContentResolver();

        private ContentResolver()
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, global::Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }

        public global::Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
