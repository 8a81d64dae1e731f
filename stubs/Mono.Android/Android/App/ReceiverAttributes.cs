// Stand-in for the Android.App manifest attributes of a broadcast receiver (Mono.Android): the stand-in's system reads
// them as the manifest (see Context: a broadcast reaches the enabled receivers that filter its action).
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
