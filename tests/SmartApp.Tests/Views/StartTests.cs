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

            // The alert count from before the tap.
            var alerts = Page.Alerts.Count;
            Phone.Do("tap Disagree");
            // Disagree adds exactly one alert and keeps the terms page.
            Assert.Equal(alerts + 1, Page.Alerts.Count);
            Assert.Equal("Terms not accepted", Page.Alerts[alerts].Title);
            await Phone.Shows("page TermsAgreementView");

            Phone.Do("tap Agree");
            await Phone.Shows("page WelcomeView");
        }

        /// <summary>zh-CN has no texts of its own (their folder is zh-cn): the China release's default texts stay.</summary>
        [Fact]
        public async Task AChinesePhoneShowsTheTermsInChinese()
        {
            // The language reaches the app as its UI culture.
            Phone.Start(language: "zh-CN");

            var screen = await Phone.Shows("page TermsAgreementView");
            Assert.Contains("\"使用条款与隐私\"\n  web [webView] \"使用条款与隐私 使用条款与隐私 请阅读并接受", screen);
            Assert.Contains("button \"同意\"\n  button \"不同意\"", screen);
        }
    }
}
