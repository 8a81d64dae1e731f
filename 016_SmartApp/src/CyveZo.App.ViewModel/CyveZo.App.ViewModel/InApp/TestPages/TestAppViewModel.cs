/*
 * Backs a test page with fixed English labels and commands that throw exceptions on purpose or
 * navigate to the data log view. The settings service is resolved from the MvvmCross container in
 * the constructor. Two private helpers are marked Conditional("DEBUG"), so calls to them are
 * compiled only when the DEBUG symbol is defined. One helper turns on a flag, and the other writes
 * a fixed serial number for a side into the settings.
 */
using SmartApp.Core;
using SmartApp.Core.Services.Settings;
using Nito.AsyncEx;
using Serilog;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;
using static SmartApp.Core.Exceptions.ShellUriExtensions;


namespace SmartApp.ViewModel.InApp.TestPages
{
    public class TestAppViewModel : ViewModelBase
    {
        private ICommand generateArgumentExceptionCommand;
        private ICommand generateDataExceptionCommand;
        private readonly ISettingsService settingsService;
        private Command setRightSerialNumberInSettingServiceCommand;
        private Command setLeftSerialNumberInSettingServiceCommand;
        private ICommand showDataLogTestViewView;

        public TestAppViewModel():base()
        {
            ScreenName = SmartApp.Core.Services.Tracking.ScreenNameType.TestApp;
            // Resolved once here, so every later use shares this one service instance.
            settingsService = MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();
        }

        public string ViewExplainerText => "This page provides features to test the application by throwing exceptions";


        public string DummySerialNumberText => "Add fake serial number to settingService in debug";
        public string RightSerialNumberText => "Right serial number";

        public string LeftSerialNumberText => "Left serial number";

        public string ThrowDataExceptionButtonText => "Throw Data";

        public string ThrowArgumentNullExceptionButtonText => "Throw ArgumentNull";

        public string NavigateToDatalogButtonText => "DataLog screen";

        /// <summary>
        /// Builds the command on first read and caches it, so each later read returns the same
        /// instance.
        /// </summary>
        public ICommand ShowDataLogTestViewView => showDataLogTestViewView ?? (showDataLogTestViewView = new Command(
            async () =>
            {
                await NavigateTo(NavigationRoute.DataLogTestView);
            }
        ));

        /// <summary>
        /// Stays false unless EnableAdditionalLoggingMenuInDebug runs, because the setter is
        /// private.
        /// </summary>
        public bool IsAdditionalLoggingMenuInDebugEnabled { get; private set; }

        /// <summary>
        /// gets a command for testing argumentNullException
        /// </summary>
        public ICommand GenerateArgumentNullExceptionCommand =>
            generateArgumentExceptionCommand = new Command(
                async () =>
                {
                    // The async lambda is passed to Command as an Action, so the exception is not
                    // handed back to the caller of Execute and is raised on the synchronization
                    // context instead.
                    throw new ArgumentNullException();
                });

        /// <summary>
        /// Get a command for testing dataException
        /// </summary>
        public ICommand GenerateDataExceptionCommand =>
            generateDataExceptionCommand = new Command(
                async () =>
                {
                    throw new DataException();
                });

        public ICommand SetRightSerialNumberInSettingServiceCommand =>
            setRightSerialNumberInSettingServiceCommand = new Command(
                async () =>
                {
                });

        public ICommand SetLeftSerialNumberInSettingServiceCommand =>
            setLeftSerialNumberInSettingServiceCommand = new Command(
                async () =>
                {
                });

        /// <summary>
        /// Under Conditional the method must return void, and calls to it are removed from builds
        /// without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void EnableAdditionalLoggingMenuInDebug()
        {
            IsAdditionalLoggingMenuInDebugEnabled = true;
        }

        [Conditional("DEBUG")]
        private void SetDummySerialNumber(Side side)
        {
            // Demo mode blocks the change, and the method logs a warning and returns before any
            // serial number is written.
            if (settingsService.DemoMode)
            {
                Log.Logger.Warning("SetDummySerialNumber - Not possible to set serial number!");
                return;
            }

            // Each side gets its own fixed value, and a Side value other than Right or Left writes
            // nothing.
            if (side == Side.Right)
            {
                var serialNumber = "3010170000001";
                settingsService.SetSerialNumber(side, serialNumber);

                Log.Logger.Warning($"{nameof(SetDummySerialNumber)} - setting dummy serial number {serialNumber} to {side} in setting service ");

            }

            if (side == Side.Left)
            {

                var serialNumber = "3010170000002";
                settingsService.SetSerialNumber(side, serialNumber);
                Log.Logger.Warning($"{nameof(SetDummySerialNumber)} - setting dummy serial number {serialNumber} to {side} in setting service ");
            }
        }
    }
}
