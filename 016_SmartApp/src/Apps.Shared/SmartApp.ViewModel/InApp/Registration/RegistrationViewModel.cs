/*
 * Backs the registration summary screen for one sound processor side: it shows the recipient's
 * name, the chosen clinic, the processor's serial and model, and a first fitting date the user can
 * adjust. The side-taking constructor resolves the settings services and seeds the date from the
 * device; Init must then be awaited to load the name and recipient id from secure storage. A date
 * picker edits SelectedFirstFittingDate: OK keeps the pick, and any other close restores the last
 * kept date or the device date.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Analytics;
using SmartApp.ViewModel;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Extensions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Models.Registration;
using SmartApp.Core.Services.Registration;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MvxCommand = MvvmCross.Commands.MvxCommand;

namespace SmartApp.ViewModel.InApp.Registration
{
    public class RegistrationViewModel : ViewModelBase
    {
        #region Private member variables
        private Command customerServiceCommand;
        private Command closeCommand;
        private Command startRegistrationCommand;
        private Command okCommand;
        private Command cancelCommand;

        private IAccountSettingsService accountSettingsService;
        private ISettingsService settingsService;

        private Side side;
        private Clinic clinic;
        private string recipientFull;
        private string recipientId;
        private bool isDatePickerOpen;
        private DateTime? previousSelectedDate;

        private bool isActivityIndicatorVisible;
        #endregion

        #region Constructors
        public RegistrationViewModel()
        {
            ScreenName = ScreenNameType.RegistrationStart;
        }

        /// <summary>
        /// Rejects Side.Unknown; every side-dependent property treats any side other than Right as
        /// left.
        /// </summary>
        public RegistrationViewModel(Side side, Clinic clinic, CaseInstruction caseInstruction) : this()
        {
            if (side == Side.Unknown)
            {
                throw new ArgumentException("Side must not be Unknown");
            }

            // A clinic counts as selected only with a non-blank id and a non-empty name; a null
            // clinic throws here.
            IsClinicSelected = !string.IsNullOrWhiteSpace(clinic.ClinicId) && !string.IsNullOrEmpty(clinic.ClinicName);

            Clinic = clinic;
            CaseInstruction = caseInstruction;
            this.side = side;
            accountSettingsService = Mvx.IoCProvider.Resolve<IAccountSettingsService>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            // The date starts as the device's fitting date, and previousSelectedDate stays null
            // until OK is pressed.
            SelectedFirstFittingDate = FittingDateFromDevice;
            IsActivityIndicatorVisible = false;
        }

        #endregion

        /// <summary>
        /// Must be awaited after construction; until then RecipientFull and RecipientId are null.
        /// </summary>
        public async Task Init()
        {
            await SetNameFromSecureStorage();
        }

        public bool IsActivityIndicatorVisible
        {
            get => isActivityIndicatorVisible;
            set
            {
                isActivityIndicatorVisible = value;
                RaisePropertyChanged("IsActivityIndicatorVisible");
            }
        }

        public bool IsClinicSelected { get; set; }

        public string PhoneText => TextSource.GetText("Registration.Summary.Phone");
        public CaseInstruction CaseInstruction { get; }

        #region commands
        /// <summary>
        /// Commands are created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new Command(async () => await Close()));

        public ICommand CustomerServiceCommand => customerServiceCommand ?? (customerServiceCommand = new Command(async () =>
        {
            // Any platform string other than iOS opens the Android link, and the tracking event is
            // sent only after the browser call completes.
            await BrowserHelper.OpenUrlAsync(Device.RuntimePlatform == "iOS" ? iOSLinkText : AndroidLinkText);

            Tracking.SendEvent("Device Registration", "Customer Service Registration", "Open");
        }));

        public string HeaderText => TextSource.GetText("Registration.Summary.Header");
        public string GroupHeaderPersonalText => TextSource.GetText("Registration.Summary.PersonalDetails");
        public string RecipientNameDescriptionText => TextSource.GetText("Registration.Summary.Name");

        public string RecipientFull
        {
            get => recipientFull;

            set
            {
                recipientFull = value;
                RaisePropertyChanged("RecipientFull");
            }
        }

        public string RecipientId
        {
            get => recipientId;

            private set => recipientId = value;
        }

        public string GroupHeaderDeviceText => side == Side.Right
            ? TextSource.GetText("GUI.Soundprocessor.Right")
            : TextSource.GetText("GUI.Soundprocessor.Left");

        public string SideIcon => side == Side.Right ? "right_side.png" : "left_side.png";

        public bool IsRightSideIconVisible => side == Side.Right;
        public bool IsLeftSideIconVisible => side == Side.Left;

        public string SerialNumberText => TextSource.GetText("GUI.SystemInfo.SoundProcessorSerialNumber");

        /// <summary>
        /// Falls back to an empty string when no serial is stored for the side.
        /// </summary>
        public string SerialNumber => (side == Side.Right ? settingsService.SerialRightSide : settingsService.SerialLeftSide) ?? "";

        public string SoundProcessorModel => settingsService.GetSoundProcessorModel(side) ?? "";
        public string FirstFittingDateText => TextSource.GetText("Registration.Summary.FittingDate");

        public DateTime FittingDateFromDevice => DateTimeHelper.GetFittingDateForDeviceWithTodayOnError(side == Side.Right ? settingsService.FittingIdRightSide : settingsService.FittingIdLeftSide);

        public DateTime SelectedFirstFittingDate { get; set; }

        /// <summary>
        /// Stores the pick as the kept date before closing. Closing resets the date to
        /// previousSelectedDate, which now holds the pick, so the chosen date survives.
        /// </summary>
        public ICommand OkCommand =>
            okCommand ?? (okCommand = new Command(() =>
            {
                previousSelectedDate = SelectedFirstFittingDate;
                RaisePropertyChanged("SelectedFirstFittingDate");
                IsDatePickerOpen = false;
                Tracking.SendEvent("Device Registration", "Fitting Date", "Set");
            }));

        /// <summary>
        /// Example: the device date is D, the user confirms X, then reopens, picks Y and cancels;
        /// the date returns to X. Had nothing been confirmed, it would return to D.
        /// </summary>
        public ICommand CancelCommand =>
            cancelCommand ?? (cancelCommand = new Command(() =>
            {
                ResetFittingDateToPreviousOrDefault();
                IsDatePickerOpen = false;
                Tracking.SendEvent("Device Registration", "Fitting Date", "Cancel");
            }));

        public bool IsDatePickerOpen
        {
            get => isDatePickerOpen;
            set
            {
                // Every close resets the date, so closing the picker by any route other than OK
                // discards an unconfirmed pick.
                if (value == false)
                {
                    ResetFittingDateToPreviousOrDefault();
                }
                isDatePickerOpen = value;
                RaisePropertyChanged("IsDatePickerOpen");
            }
        }

        #endregion

        public string OkText => TextSource.GetText("GUI.Generic.Ok").ToUpper();

        public string CancelText => TextSource.GetText("GUI.Generic.Cancel").ToUpper();
        public string DatePickerHeaderText => TextSource.GetText("Registration.Summary.DatePickerHeader");
        public string YearHeaderText => TextSource.GetText("Registration.Summary.YearHeaderText");
        public string MonthHeaderText => TextSource.GetText("Registration.Summary.MonthHeaderText");
        public string DayHeaderText => TextSource.GetText("Registration.Summary.DayHeaderText");

        public string ClinicText => TextSource.GetText("Registration.Summary.Clinic");
        public string GroupHeaderClinicText => TextSource.GetText("Registration.Summary.Clinic");

        public Clinic Clinic
        {
            get => clinic;
            private set
            {
                clinic = value;
                RaisePropertyChanged("Clinic");
            }
        }

        public string ConsentText => TextSource.GetText("Registration.Summary.Consent");
        public string RegistrationButtonText => TextSource.GetText("Registration.Summary.Register");

        public string CustomerServiceText => TextSource.GetText("Registration.Summary.CustomerService1");

        public string CustomerServiceLinkText => TextSource.GetText("Registration.Summary.CustomerService2");

        public string iOSLinkText => TextSource.GetText("Link.CustomerService.iOS");

        public string AndroidLinkText => TextSource.GetText("Link.CustomerService.Android");


        private async Task SetNameFromSecureStorage()
        {
            var givenName = await accountSettingsService.GetSecureUserSetting(UserInfoType.GivenName);
            var familyName = await accountSettingsService.GetSecureUserSetting(UserInfoType.FamilyName);

            RecipientId = await accountSettingsService.GetSecureUserSetting(UserInfoType.RecipientId);
            // The name parts are joined with one space; when both are empty the result is a single
            // space.
            RecipientFull = givenName + " " + familyName;
        }

        private void ResetFittingDateToPreviousOrDefault()
        {
            // FittingDateFromDevice is recomputed from the stored fitting id on every read.
            SelectedFirstFittingDate = previousSelectedDate ?? FittingDateFromDevice;
            RaisePropertyChanged("SelectedFirstFittingDate");
        }

        private async Task Close()
        {
            // Delegates closing to the CloseRequested handler and awaits it.
            await CloseRequested.Invoke();
        }
    }
}
