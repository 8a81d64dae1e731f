// Stand-in for Xamarin.Forms' Command and Command<T>: an ICommand that runs an action when it can execute;
// ChangeCanExecute tells the bound views to ask CanExecute again (CanExecuteChanged).
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public Command(Action execute) : this(execute, null)
        {
        }

        public Command(Action execute, Func<bool> canExecute)
            : this(Parameterless(execute), canExecute == null ? null : _ => canExecute())
        {
        }

        internal Command(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        /// <summary>Runs the action (whether it can execute is the caller's question, as with any ICommand).</summary>
        public void Execute(object parameter) => execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static Action<object> Parameterless(Action execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
            return _ => execute();
        }
    }

    /// <summary>A command whose parameter is a T (null, or a T; anything else cannot execute and is refused).</summary>
    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(execute == null ? null : (Action<object>)(o => execute(Parameter(o))), o => o == null || o is T)
        {
        }

        private static T Parameter(object parameter) => parameter == null ? default
            : parameter is T value ? value
            : throw new InvalidCastException($"The command takes a {typeof(T).Name}, not a {parameter.GetType().Name}.");
    }
}
