/*
 * Static helpers that resolve services from the MvvmCross IoC container on each call: one decides
 * whether a program change or disconnect should return the app to its root, the other reports
 * whether maps are enabled.
 */
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;

namespace SmartApp.ViewModel
{
    public static class ViewModelHelper
    {
        public static bool ShouldGoToRootOnProgramChangeOrDisconnect(Program program)
        {
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            // && binds tighter than ||, so the connection check applies only to Left programs: an
            // active Left program returns true only when no sound processor is connected, while
            // inactive, Both or None programs always return true.
            return !program.IsActive
                   || program.Side == ProgramSide.Both
                   || program.Side == ProgramSide.None
                   || program.Side == ProgramSide.Left
                   && !connectionService.IsAnySoundProcessorConnected();
        }

        public static bool CanNavigateToMapView()
        {
            return Mvx.IoCProvider.Resolve<IFeatureConfiguration>().MapsIsEnabled;
        }
    }
}
