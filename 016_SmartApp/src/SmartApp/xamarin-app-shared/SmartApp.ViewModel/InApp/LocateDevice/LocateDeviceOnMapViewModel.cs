/*
 * Screen model for the full-screen device map. It builds its own LocateDeviceMapViewModel, passes
 * on that model's pin list along with text labels, and refreshes the map each time the view
 * appears. Both commands just close the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using SmartApp.Core;
using SmartApp.Core.Services.Tracking;
using MvvmCross.ViewModels;

namespace SmartApp.ViewModel.InApp.LocateDevice
{
    public class LocateDeviceOnMapViewModel : ViewModelBase
    {
        private ICommand backButton;
        private ICommand closeCommand;

        public LocateDeviceOnMapViewModel()
        {
            ScreenName = ScreenNameType.LocationNavigation;
            MapViewModel = new LocateDeviceMapViewModel();
        }

        /// <summary>
        /// Commands are created on first read and then cached, so bindings get the same instance
        /// each time.
        /// </summary>
        public ICommand CloseCommand => this.closeCommand ?? (this.closeCommand = new Command(async () =>
        {
            await this.Close();
        }));

        public ICommand NavigationBackCommand => this.backButton ?? (this.backButton = new Command(async () =>
        {
            await this.Close();
        }));

        public LocateDeviceMapViewModel MapViewModel { get; set; }

        public string LeftSoundProcessor => this.TextSource.GetText("GUI.Soundprocessor.Left");

        public string RightSoundProcessor => this.TextSource.GetText("GUI.Soundprocessor.Right");

        public string LocateMapToolTip => this.TextSource.GetText("ContextualSupport.LocateMap.01");

        public IEnumerable<SmartApp.Core.Services.Locations.Location> SPLocations => this.MapViewModel.SPlocations;

        /// <summary>
        /// Called when the view appears. Awaiting the refresh means the caller resumes only after
        /// the map center, span and pins are set.
        /// </summary>
        public async Task HandleViewAppearing()
        {
            await MapViewModel.UpdateMapsIfNeeded();
        }
    }
}
