// Stand-in for Xamarin.Forms' DependencyService: the platform's implementation of an interface. The app's start
// registers its platform services in its one container, Mvx.IoCProvider (015 MainActivity registers IAppSettings
// there), so Get answers from it; null when nothing is registered for the interface.
using MvvmCross;

namespace Xamarin.Forms
{
    public static class DependencyService
    {
        public static T Get<T>() where T : class => Mvx.IoCProvider.TryResolve<T>(out var implementation) ? implementation : null;
    }
}
