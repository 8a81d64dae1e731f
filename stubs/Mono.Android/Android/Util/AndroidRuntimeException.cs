// Stand-in for Android.Util.AndroidRuntimeException (Mono.Android): the error the system throws at a call made wrongly
// (starting an activity from a context that is none without NEW_TASK).
namespace Android.Util
{
    public class AndroidRuntimeException : System.Exception
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }
}
