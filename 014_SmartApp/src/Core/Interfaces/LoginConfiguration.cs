namespace SmartApp.ViewModel.Onboarding
{
    /// <summary>
    /// What a web view's login page is set up with.
    /// </summary>
    public class LoginConfiguration
    {
    }
}
