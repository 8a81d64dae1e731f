/*
 * Holds a title and an icon path that do not change, plus a Selected flag that notifies bindings
 * when it is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SmartApp.Views.Models
{
    /// <summary>
    /// An icon the user may pick (the icons of a user program).
    /// </summary>
    public class SelectableItem : INotifyPropertyChanged
    {
        private bool selected;

        public SelectableItem(string title, string iconPath)
        {
            Title = title;
            IconPath = iconPath;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; }

        public string IconPath { get; }

        public bool Selected
        {
            get => selected;
            // Raises PropertyChanged on every set, even when the new value equals the old one.
            set
            {
                selected = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
