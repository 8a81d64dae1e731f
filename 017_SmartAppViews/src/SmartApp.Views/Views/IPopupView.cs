using System.Threading.Tasks;
using SmartApp.ViewModel;

namespace SmartApp.Views.Views
{
    /// <summary>
    /// A popup the shell shows on a view model's request: its view model is set up first.
    /// </summary>
    public interface IPopupView
    {
        Task Setup();

        void Show(bool isFullScreen);
    }

    public interface IPopupView<TViewModel> : IPopupView where TViewModel : ViewModelBase
    {
        TViewModel ViewModel { get; set; }
    }
}
