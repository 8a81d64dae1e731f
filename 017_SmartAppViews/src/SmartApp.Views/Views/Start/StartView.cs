using SmartApp.ViewModel;
using Xamarin.Forms;

namespace SmartApp.Views.Views.Start
{
    /// <summary>
    /// The first page of the shell (route onboarding/start): it shows the app's logo and, on appearing, goes on to
    /// the page the app's state asks for (terms, guided connect or home).
    /// </summary>
    public class StartView : ViewBase<StartViewModel>
    {
        public StartView()
        {
            ViewModel = new StartViewModel();
            Shell.SetNavBarIsVisible(this, false);
            Content = new Image { Source = "baha_smart_app_logo", VerticalOptions = LayoutOptions.Center };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.GoToNextViewCommand.Execute(null);
        }
    }
}
