/*
 * Wraps a carousel entry and notifies bindings when its selection or enabled state changes.
 * IconPath is derived from Selected, so the Selected setter also announces IconPath; Name is read
 * through ModelObject and is null until ModelObject is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SmartApp.ViewModel.InApp.ProgramSelection;

namespace SmartApp.Views.Models
{
    /// <summary>
    /// A program of the home screen's carousel: its icon shows selected or not, its name is its program's.
    /// </summary>
    public class CarouselItem : INotifyPropertyChanged
    {
        private bool selected;
        private bool enabled = true;

        public CarouselItem(string id, string iconPathDefault, string iconPathSelected)
        {
            Id = id;
            IconPathDefault = iconPathDefault;
            IconPathSelected = iconPathSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; }

        public string IconPathDefault { get; }

        public string IconPathSelected { get; }

        /// <summary>
        /// For example, while Selected is true the view shows IconPathSelected, and after Selected
        /// is set to false it shows IconPathDefault.
        /// </summary>
        public string IconPath => Selected ? IconPathSelected : IconPathDefault;

        public string Name => ModelObject?.Name;

        public ProgramItem ModelObject { get; set; }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                OnPropertyChanged();
                // Needed because IconPath has no setter of its own; without this event, a bound
                // image would keep the old icon.
                OnPropertyChanged(nameof(IconPath));
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
