/*
 * Backs the modal system info screen, deciding which side panels to create and exposing demo and
 * bilateral flags for the view. Each side is shown only when its device entry exists and a serial
 * number for it is stored. The left panel fills SideFirst when present. An Android back press
 * closes the modal through a one-shot subscription.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SmartApp.Analytics;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using Microsoft.AppCenter.Crashes;

namespace SmartApp.ViewModel.InApp.HearingTracker
{
    public class SoundProcessorInfoViewModel : ViewModelBase
    {
        private ICommand closeCommand;
        private ISettingsService settingsService;

        public SoundProcessorInfoViewModel()
        {
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            ScreenName = ScreenNameType.SystemInfo;
            // A lone right panel moves into SideFirst, so SideSecond is set only when both sides
            // qualify, which is what IsBilateral checks.
            if (ShouldDisplaySide(Core.Side.Left))
            {
                SideFirst = new SideInformationViewModel(Core.Side.Left);
            }
            if (ShouldDisplaySide(Core.Side.Right))
            {
                if (SideFirst == null)
                {
                    SideFirst = new SideInformationViewModel(Core.Side.Right);
                }
                else
                {
                    SideSecond = new SideInformationViewModel(Core.Side.Right);
                }
            }
            // The handler unsubscribes itself before closing, so a repeated back press does not
            // trigger a second close.
            MessagingCenter.Subscribe<AndroidBackButtonPressedMessage>(this, "AndroidBackButtonPressedMessage", async (message) =>
            {
                MessagingCenter.Unsubscribe<AndroidBackButtonPressedMessage>(this, "AndroidBackButtonPressedMessage");
                await CloseModal(true, true);
            });
        }

        #region Properties
        public bool IsDemoMode
        {
            get
            {
                return settingsService.DemoMode;
            }
        }

        public bool IsBilateral
        {
            get
            {
                return SideFirst != null && SideSecond != null;
            }
        }
        public SideInformationViewModel SideFirst { get; set; }
        public SideInformationViewModel SideSecond { get; set; }

        #endregion
        /// <summary>
        /// Returns true only when the side's connection device entry is non-null and settings hold
        /// a non-empty serial for that side; any other side value yields false.
        /// </summary>
        private bool ShouldDisplaySide(Core.Side side)
        {
            var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();             
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var connectionDevice = connectionService.Devices[side];

            if (connectionDevice != null)
            {
                if (side == Core.Side.Left)
                {
                    return !string.IsNullOrEmpty(settingsService.SerialLeftSide);
                }                    
                else if (side == Core.Side.Right)
                {
                    return !string.IsNullOrEmpty(settingsService.SerialRightSide);
                }                    
            }
            return false;
        }
    }
}
