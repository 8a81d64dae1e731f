// Stands for the app's generated Resource class (Resource.designer.cs) under the root namespace of the app version whose
// services name it (SmartApp.View.Droid): the same app, so the same ids as SmartApp.Droid.Resource.
#pragma warning disable 1591

namespace SmartApp.View.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource : global::SmartApp.Droid.Resource
    {
    }
}
#pragma warning restore 1591
