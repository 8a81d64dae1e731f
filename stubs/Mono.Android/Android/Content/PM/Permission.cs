// Stand-in for Android.Content.PM (Mono.Android).
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
