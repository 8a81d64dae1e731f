// Stand-in for Android.Runtime.JniHandleOwnership (Mono.Android): how a managed peer takes over a Java reference.
// The stand-in has no Java side, so the value is only passed along.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}
