// Stand-in for Android.Runtime (Mono.Android).
namespace Android.Runtime
{
    /// <summary>Updates the generated resource ids of libraries with the app's: the stand-in's ids are final as built.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
