using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class StartTests
    {
        [Fact]
        public async Task AFreshInstallShowsTheTermsWhoseDisagreeAlertsAndStaysAndAgreeGoesToWelcome()
        {
            Phone.Start();
            await Phone.Shows("page TermsAgreementView");

            var alerts = Page.Alerts.Count;
            Phone.Do("tap Disagree");
            Assert.Equal(alerts + 1, Page.Alerts.Count);
            Assert.Equal("Terms not accepted", Page.Alerts[alerts].Title);
            await Phone.Shows("page TermsAgreementView");

            Phone.Do("tap Agree");
            await Phone.Shows("page WelcomeView");
        }
    }
}
