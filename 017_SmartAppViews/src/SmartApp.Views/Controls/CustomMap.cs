using Xamarin.Forms.Maps;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// The map that shows where the sound processors were last seen.
    /// </summary>
    public class CustomMap : Map
    {
    }
}
