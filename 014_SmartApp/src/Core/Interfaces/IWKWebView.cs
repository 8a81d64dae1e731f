/*
 * Declares the hook that sets up a web view's navigation delegate from a LoginConfiguration.
 */
using SmartApp.ViewModel.Onboarding;

namespace SmartApp.Core.Interfaces
{
    public interface IWKWebView
    {
        void InitNavigationDelegate(LoginConfiguration loginConfiguration);
    }
}
