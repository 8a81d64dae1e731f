// Stand-in for Android.OS Looper and Handler (Mono.Android): a looper is one thread that runs what is posted to it,
// in order; code awaiting on it comes back to it, as on the phone's main thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper("main"));
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Looper(string name)
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public static Looper MainLooper => mainLooper.Value;

        public Thread Thread => _thread;

        internal void Post(Action action) => _queue.Add(action);

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On a phone this ends the app; here the looper reports it and goes on.
                    Console.Error.WriteLine($"Uncaught exception on looper {_thread.Name}: {e}");
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
    }
}
