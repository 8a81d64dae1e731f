// Stand-in for Android.Content (Mono.Android): the app's context, intents and broadcast receivers.
// Broadcasts reach the receivers registered for their action on the main looper, as on the phone.
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual string PackageName => "com.cyvezo.smartapp";

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Named(name);

        public virtual bool DeleteSharedPreferences(string name) => SharedPreferences.Delete(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == "bluetooth" ? new BluetoothManager(this) : null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter, this));
            }
            return null;
        }

        /// <summary>The stand-in's phone grants every permission the app asks for.</summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual void SendBroadcast(Intent intent) => Broadcast(intent);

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
        }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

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
