// Stand-in for MvvmCross's static entry point (Mvx): the app's one IoC container, with the messenger plugin loaded.
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider { get; } = Create();

        private static IMvxIoCProvider Create()
        {
            var container = new MvxIoCContainer();
            container.LazyConstructAndRegisterSingleton(typeof(IMvxMessenger), () => new MvxMessengerHub());
            return container;
        }
    }
}
