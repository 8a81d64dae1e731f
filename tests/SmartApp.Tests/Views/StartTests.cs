using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.Views;
using SmartApp.Views.Views.Onboarding;
using Xamarin.Forms;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class StartTests
    {
        [Fact]
        public async Task AFreshInstallStartsTheShellOnTheTermsAndAgreeingShowsWelcome()
        {
            AppTests.Launch();

            var shell = Assert.IsType<AppShell>(Shell.Current);
            await LiveModelTests.WaitUntil(() => shell.CurrentPage is TermsAgreementView, 20);
            var terms = (TermsAgreementView)shell.CurrentPage;

            AppTests.OnMainThread(() => ButtonOf(terms, terms.ViewModel.GoToNextViewCommand).SendClicked());

            await LiveModelTests.WaitUntil(() => shell.CurrentPage is WelcomeView, 20);
        }

        /// <summary>The button of the page that runs the command.</summary>
        private static Button ButtonOf(Element element, ICommand command)
        {
            if (element is Button button && button.Command == command)
            {
                return button;
            }
            return element.LogicalChildren.Select(child => ButtonOf(child, command)).FirstOrDefault(found => found != null);
        }
    }
}
