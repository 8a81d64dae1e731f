// Stand-in for Xamarin.Forms' BindableObject: for now an object that tells when one of its properties changed.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
