// Stand-in for Syncfusion's toggle buttons (Syncfusion.XForms.Buttons): ToggleButton, a text that is checked or not
// (IsChecked; each change raises StateChanged), SfRadioButton, one of them that a tap checks, and SfRadioGroup, a stack
// of radio buttons of which one is checked at a time. Tap() is what a user's tap does. Nothing is drawn.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class ToggleButton : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleButton));
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false,
            propertyChanged: (b, o, n) => ((ToggleButton)b).StateChanged?.Invoke(b, new StateChangedEventArgs((bool?)n)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ToggleButton), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ToggleButton), 14d);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(ToggleButton), LineBreakMode.NoWrap);
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(ToggleButton), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(ToggleButton), Color.Default);

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }

        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }

        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        /// <summary>A tap: turns the button over (a radio button is checked).</summary>
        public virtual void Tap()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
            }
        }
    }

    public class SfRadioButton : ToggleButton
    {
        public override void Tap()
        {
            if (IsEnabled)
            {
                IsChecked = true;
            }
        }
    }

    public class SfRadioGroup : StackLayout
    {
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is ToggleButton button)
            {
                button.StateChanged += HandleStateChanged;
            }
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);
            if (child is ToggleButton button)
            {
                button.StateChanged -= HandleStateChanged;
            }
        }

        private void HandleStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != true)
            {
                return;
            }
            foreach (var child in Children)
            {
                if (child != sender && child is ToggleButton other && other.IsChecked == true)
                {
                    other.IsChecked = false;
                }
            }
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }
}
