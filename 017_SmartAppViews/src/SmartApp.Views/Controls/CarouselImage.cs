using System;
using SmartApp.ViewModel.InApp.ProgramSelection;
using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A program's icon in the carousel: a tap raises Click, a long press LongPressHandler (the platform detects it;
    /// LongPress plays it).
    /// </summary>
    public class CarouselImage : Image
    {
        public static readonly BindableProperty ModelObjectProperty = BindableProperty.Create(nameof(ModelObject), typeof(ProgramItem), typeof(CarouselImage));

        public CarouselImage()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Click?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Click;

        public event EventHandler LongPressHandler;

        public ProgramItem ModelObject
        {
            get => (ProgramItem)GetValue(ModelObjectProperty);
            set => SetValue(ModelObjectProperty, value);
        }

        public void LongPress() => LongPressHandler?.Invoke(this, EventArgs.Empty);
    }
}
