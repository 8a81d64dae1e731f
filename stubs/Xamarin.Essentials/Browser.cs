// Stand-in for Xamarin.Essentials' Browser: there is no browser here; a page the app opens is kept as the last one opened.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External,
    }

    public static class Browser
    {
        public static string LastOpened { get; private set; }

        /// <summary>
        /// Opens nothing, unlike Essentials.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            LastOpened = uri;
            return Task.CompletedTask;
        }
    }
}
