/*
 * Extends the Syncfusion avatar view with two bindable-style colour properties. Each setter stores
 * the value and then raises a property change notification under the property's name.
 */
using System.Runtime.CompilerServices;
using Syncfusion.XForms.AvatarView;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.Settings
{
    public class ColorBackgroundAvatar : SfAvatarView
    {
        private Color startColor;
        private Color stopcolor;

        public Color StartColor
        {
            get { return startColor; }
            set
            {
                startColor = value;
                OnPropertyChanged(nameof(StartColor));
            }
        }
        /// <summary>
        /// Raises the notification even when the new colour equals the old one.
        /// </summary>
        public Color StopColor { get { return stopcolor; } set
            {
                stopcolor = value;
                OnPropertyChanged(nameof(StopColor));
            } }
    }
}
