// Stand-in for MvvmCross's MvxViewModel: a view model with the lifecycle steps the app's view models override. Nothing
// here drives them (there is no MvvmCross navigation): a view or a parent view model calls them, and the base steps
// have nothing of their own to do.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public abstract class MvxViewModel : MvxNotifyPropertyChanged
    {
        /// <summary>Before the view model is shown: takes what it needs to start.</summary>
        public virtual void Prepare()
        {
        }

        /// <summary>Starts the view model's work; done once the returned task is.</summary>
        public virtual Task Initialize() => Task.CompletedTask;

        /// <summary>The view has appeared.</summary>
        public virtual void ViewAppeared()
        {
        }
    }
}
