// Stand-in for MvvmCross's commands (MvvmCross.Commands): MvxCommand runs an action, MvxAsyncCommand a task, each an
// ICommand a view binds to. They can always execute, so CanExecuteChanged is never raised.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>An ICommand whose work is a task.</summary>
    public interface IMvxAsyncCommand : ICommand
    {
    }

    public class MvxCommand : ICommand
    {
        private readonly Action execute;

        public MvxCommand(Action execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    /// <summary>
    /// Execute starts the task and returns; the task goes on where it was started (an await in it comes back to the
    /// caller's synchronization context), and an exception it ends with is raised there, as from an async void method.
    /// </summary>
    public class MvxAsyncCommand : IMvxAsyncCommand
    {
        private readonly Func<Task> execute;

        public MvxAsyncCommand(Func<Task> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await execute();
    }
}
