/*
 * Screen model for locating devices. It holds a level view model and a map view model and switches
 * between a level mode and a map mode through two flags. Its commands close the modal, go back, or
 * open the separate full-screen map.
 */
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using Serilog;
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using SmartApp.Core.Services.Tracking;
using MvvmCross;
using Xamarin.Forms;
using MvvmCross.ViewModels;

namespace SmartApp.ViewModel.InApp.LocateDevice
{
    public class LocateDevicesViewModel : ViewModelBase
    {
        #region attributes
        /// <summary>
        /// Both flags start false. The switch commands always set them to opposite values, so after
        /// either command has run exactly one is true.
        /// </summary>
        private bool showMapView;
        private bool showLevelView;
        private ICommand closeCommand;
        private ICommand showDeviceOnMapCommand;
        private ICommand switchToLevelMode;
        private ICommand switchToMapMode;
        private ICommand backButton;
        #endregion

        public LocateDevicesViewModel()
        {
            ScreenName = ScreenNameType.LocateDevices;
            LevelViewModel = new LocateDeviceLevelViewModel();
            MapViewModel = new LocateDeviceMapViewModel();
        }

        public LocateDeviceLevelViewModel LevelViewModel { get; set; }

        public LocateDeviceMapViewModel MapViewModel { get; set; }

        public ICommand CloseCommand => this.closeCommand ?? (this.closeCommand = new Command(async () =>
        {
            // The level view model is cleared before the modal closes.
            this.LevelViewModel.Clear();
            await this.CloseModal(true, true);
        }));

        public ICommand ShowDeviceOnMapCommand => this.showDeviceOnMapCommand ?? (this.showDeviceOnMapCommand = new Command(async () =>
        {
            // Opens the on-map screen, which builds its own map view model instead of reusing
            // MapViewModel from here.
            await this.NavigateTo(NavigationRoute.LocateDeviceOnMapView, false, true);
        }));

        public ICommand SwitchToLevelMode => this.switchToLevelMode ?? (this.switchToLevelMode = new Command(() =>
        {
            this.ShowMapView = false;
            this.ShowLevelView = true;
        }));

        public ICommand SwitchToMapMode => this.switchToMapMode ?? (this.switchToMapMode = new Command(() =>
        {
            this.ShowMapView = true;
            this.ShowLevelView = false;
        }));

        public ICommand NavigationBackCommand => this.backButton ?? (this.backButton = new Command(async () =>
        {
            await this.Close();
        }));

        public bool ShowMapView
        {
            get => this.showMapView;
            set
            {
                this.showMapView = value;
                this.RaisePropertyChanged(() => this.ShowMapView);
            }
        }

        /// <summary>
        /// Worked out on each read, with no change notification of its own.
        /// </summary>
        public bool CanShowMapView => ViewModelHelper.CanNavigateToMapView();

        public bool ShowLevelView
        {
            get => this.showLevelView;
            set
            {
                this.showLevelView = value;
                this.RaisePropertyChanged(() => this.ShowLevelView);
            }
        }

        public string LocateRSSTopToolTip => this.TextSource.GetText("ContextualSupport.LocateRSSI.01");

        public string LocateRSSBottomToolTip => this.TextSource.GetText(
                "ContextualSupport.LocateRSSI.02");
    }
}
