/*
 * Holds one location name for display in a bindable list.
 */
namespace SmartApp.ViewModel.InApp.HearingTracker
{
    public class LocationItem : ViewModelBase
    {
        public string Name { get; set; }
    }
}
