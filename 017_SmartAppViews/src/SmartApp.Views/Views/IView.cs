using SmartApp.ViewModel;

namespace SmartApp.Views.Views
{
    /// <summary>
    /// A page of the app (ViewResolver finds it by its view model's type).
    /// </summary>
    public interface IView
    {
    }

    public interface IView<TViewModel> : IView where TViewModel : ViewModelBase
    {
        TViewModel ViewModel { get; set; }
    }
}
