using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core.Services.Settings;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel;
using SmartApp.ViewModel.Onboarding;
using Xunit;

namespace SmartApp.Tests.ViewModels
{
    public class OnboardingTests
    {
        [Fact]
        public async Task AFirstRunGoesThroughTermsWelcomeAndPrivacyToGuidedConnectKeepingTheAnalyticsChoice()
        {
            Screens.Launch();
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(true);

            var start = ViewPart<StartViewModel>.Show(() => new StartViewModel());
            start.Tap(vm => vm.GoToNextViewCommand);
            await start.WaitForVisit("TermsAgreementView");

            var terms = ViewPart<TermsAgreementViewModel>.Show(() => new TermsAgreementViewModel());
            terms.Tap(vm => vm.DisagreeCommand);
            await LiveModelTests.WaitUntil(() => terms.Alerts.Count == 1, 20);
            Assert.Empty(terms.Visited);
            terms.Tap(vm => vm.GoToNextViewCommand);
            await terms.WaitForVisit("WelcomeView");

            var welcome = ViewPart<WelcomeViewModel>.Show(() => new WelcomeViewModel());
            welcome.Tap(vm => vm.GoToNextViewCommand);
            await welcome.WaitForVisit("PrivacyView");
            Assert.True(settings.UserReviewedWelcomeScreen);

            var privacy = ViewPart<PrivacyViewModel>.Show(() => new PrivacyViewModel());
            AppTests.OnMainThread(() =>
            {
                privacy.ViewModel.ButtonEnabled = true;
                privacy.ViewModel.SendAnalyticsIsChecked = false;
            });
            privacy.Tap(vm => vm.GoToNextViewCommand);
            await privacy.WaitForVisit("GuidedConnectView");
            Assert.True(settings.UserReviewedPrivacyScreen);
            Assert.False(settings.UserHasSelectedSendAnalytics);
            Assert.Equal("", TrackedEvents(() => Microsoft.AppCenter.Analytics.Analytics.TrackEvent("HomeView")));

            welcome.Tap(vm => vm.GoToNextViewCommand);
            await LiveModelTests.WaitUntil(() => welcome.Visited.Count == 2, 20);
            Assert.Equal(new[] { "PrivacyView", "GuidedConnectView" }, welcome.Visited);
        }

        /// <summary>What AppCenter Analytics writes while the action runs: the events it tracks.</summary>
        private static string TrackedEvents(Action action)
        {
            var error = Console.Error;
            var written = new StringWriter();
            Console.SetError(written);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return written.ToString();
        }
    }
}
