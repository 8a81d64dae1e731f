/*
 * MvvmCross application entry. The two-flag constructor passes the device and Android flags to
 * InitApp.InitOnConstructor. Initialize registers a text provider builder and its provider as
 * singletons.
 */
using SmartApp.Core;
using SmartApp.Core.Services.Text;
using SmartApp.ViewModels;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.ViewModels;

#pragma warning disable CS0618

namespace SmartApp.ViewModel
{
    public class App : MvxApplication
    {

        public App()
            : base()
        {
        }

        public App(bool runningInDevice, bool runningOnDroid)
        {
            InitApp.InitOnConstructor(runningInDevice, runningOnDroid);
        }

        public override void Initialize()
        {                   
            TextProviderBuilder builder = new TextProviderBuilder();
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProviderBuilder>(builder);
            // Both registrations come from one builder instance, so the resolved IMvxTextProvider
            // is the one that builder owns.
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(builder.TextProvider);
        }
    }
}
