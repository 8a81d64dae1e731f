// Stand-in for MvvmCross's MvxNotifyPropertyChanged: INotifyPropertyChanged raised by name, by a property expression,
// or for all properties at once.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is not MemberExpression member)
            {
                throw new ArgumentException("The expression must name a property.", nameof(property));
            }
            return RaisePropertyChanged(member.Member.Name);
        }

        public Task RaisePropertyChanged(string whichProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            return Task.CompletedTask;
        }

        /// <summary>Tells the listeners that every property may have changed (an empty property name).</summary>
        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);
    }
}
