// Stand-in for the Android.App system services the app asks the context for (Mono.Android): the alarm manager (which the
// app only obtains) and the keyguard manager (whether the phone is protected by a PIN, pattern or password: yes, unless a
// test says otherwise).
namespace Android.App
{
    public sealed class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager()
        {
        }
    }

    public sealed class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager()
        {
        }

        /// <summary>Settable in the stand-in only: the user sets up or removes the screen lock.</summary>
        public bool IsKeyguardSecure { get; set; } = true;
    }
}
