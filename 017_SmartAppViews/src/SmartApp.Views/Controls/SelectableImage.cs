using SmartApp.Views.Models;
using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// An image that can be checked (a mute or expand button, a chosen icon) and carries the item it shows.
    /// </summary>
    public class SelectableImage : Image
    {
        public static readonly BindableProperty ModelObjectProperty = BindableProperty.Create(nameof(ModelObject), typeof(SelectableItem), typeof(SelectableImage));

        public bool IsChecked { get; set; }

        public SelectableItem ModelObject
        {
            get => (SelectableItem)GetValue(ModelObjectProperty);
            set => SetValue(ModelObjectProperty, value);
        }
    }
}
