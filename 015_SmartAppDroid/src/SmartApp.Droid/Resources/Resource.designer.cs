// Stands for the app's Resource class that the Android build (aapt) generates from its Resources/ folder
// (Resource.designer.cs): the ids of the drawables and views the code names. The resources themselves are not in the
// repository; the ids are aapt's, consecutive per type.
#pragma warning disable 1591

namespace SmartApp.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public static partial class Drawable
        {
            // aapt resource value: 0x7F020000
            public const int ic_notification = 2130837504;
        }

        public static partial class Id
        {
            // aapt resource value: 0x7F030000
            public const int eqBassSlider = 2130903040;

            // aapt resource value: 0x7F030001
            public const int eqMidSlider = 2130903041;

            // aapt resource value: 0x7F030002
            public const int eqTrebleValueSlider = 2130903042;
        }
    }
}
#pragma warning restore 1591
