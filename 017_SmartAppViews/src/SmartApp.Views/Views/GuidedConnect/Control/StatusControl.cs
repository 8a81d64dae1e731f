/*
 * Lays out one checklist row as a three-column grid: left icon, text that takes the remaining
 * width, and right icon. Every child binds to this control's own bindable properties, with source
 * set to this, so the values come from whoever sets them on the control, not from its
 * BindingContext. Each icon's visibility is a read-only property computed from two flags, and the
 * OnPropertyChanged override re-raises it whenever either flag changes.
 */
using Xamarin.Forms;

namespace SmartApp.Views.Views.GuidedConnect.Control
{
    /// <summary>
    /// A row of the guided connect's checklist: the step's text between an icon for the left and one for the right
    /// sound processor, each shown while that side is there and its state icon enabled.
    /// </summary>
    public class StatusControl : Grid
    {
        public static readonly BindableProperty IconLeftProperty = BindableProperty.Create(nameof(IconLeft), typeof(string), typeof(StatusControl));
        public static readonly BindableProperty IconRightProperty = BindableProperty.Create(nameof(IconRight), typeof(string), typeof(StatusControl));
        public static readonly BindableProperty StatusTextProperty = BindableProperty.Create(nameof(StatusText), typeof(string), typeof(StatusControl));
        /// <summary>
        /// Both HasControl flags and both StateIconEnabled flags default to false, so both icons
        /// stay hidden until a side's two flags are set to true.
        /// </summary>
        public static readonly BindableProperty HasLeftControlProperty = BindableProperty.Create(nameof(HasLeftControl), typeof(bool), typeof(StatusControl), false);
        public static readonly BindableProperty HasRightControlProperty = BindableProperty.Create(nameof(HasRightControl), typeof(bool), typeof(StatusControl), false);
        public static readonly BindableProperty StatusCheckCompleteLeftProperty = BindableProperty.Create(nameof(StatusCheckCompleteLeft), typeof(bool), typeof(StatusControl), false);
        public static readonly BindableProperty StatusCheckCompleteRightProperty = BindableProperty.Create(nameof(StatusCheckCompleteRight), typeof(bool), typeof(StatusControl), false);
        public static readonly BindableProperty IsLeftStateIconEnabledProperty = BindableProperty.Create(nameof(IsLeftStateIconEnabled), typeof(bool), typeof(StatusControl), false);
        public static readonly BindableProperty IsRightStateIconEnabledProperty = BindableProperty.Create(nameof(IsRightStateIconEnabled), typeof(bool), typeof(StatusControl), false);

        public StatusControl()
        {
            // The Auto columns shrink to zero width while their images are hidden, which gives the
            // text the full row.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            };
            var left = new Image();
            // A binding with source: this reads the property directly from the control, so setting
            // BindingContext on the row does not affect it.
            left.SetBinding(Image.SourceProperty, new Binding(nameof(IconLeft), source: this));
            // Binds to a computed property that has no bindable property behind it, so it updates
            // only because the override below raises a change for LeftIconIsVisible.
            left.SetBinding(IsVisibleProperty, new Binding(nameof(LeftIconIsVisible), source: this));
            var text = new Label { TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            text.SetBinding(Label.TextProperty, new Binding(nameof(StatusText), source: this));
            var right = new Image();
            right.SetBinding(Image.SourceProperty, new Binding(nameof(IconRight), source: this));
            right.SetBinding(IsVisibleProperty, new Binding(nameof(RightIconIsVisible), source: this));
            Children.Add(left, 0, 0);
            Children.Add(text, 1, 0);
            Children.Add(right, 2, 0);
        }

        public string IconLeft { get => (string)GetValue(IconLeftProperty); set => SetValue(IconLeftProperty, value); }

        public string IconRight { get => (string)GetValue(IconRightProperty); set => SetValue(IconRightProperty, value); }

        public string StatusText { get => (string)GetValue(StatusTextProperty); set => SetValue(StatusTextProperty, value); }

        public bool HasLeftControl { get => (bool)GetValue(HasLeftControlProperty); set => SetValue(HasLeftControlProperty, value); }

        public bool HasRightControl { get => (bool)GetValue(HasRightControlProperty); set => SetValue(HasRightControlProperty, value); }

        public bool StatusCheckCompleteLeft { get => (bool)GetValue(StatusCheckCompleteLeftProperty); set => SetValue(StatusCheckCompleteLeftProperty, value); }

        public bool StatusCheckCompleteRight { get => (bool)GetValue(StatusCheckCompleteRightProperty); set => SetValue(StatusCheckCompleteRightProperty, value); }

        public bool IsLeftStateIconEnabled { get => (bool)GetValue(IsLeftStateIconEnabledProperty); set => SetValue(IsLeftStateIconEnabledProperty, value); }

        public bool IsRightStateIconEnabled { get => (bool)GetValue(IsRightStateIconEnabledProperty); set => SetValue(IsRightStateIconEnabledProperty, value); }

        /// <summary>
        /// For example, if HasLeftControl is true and IsLeftStateIconEnabled is false, this is
        /// false and the left image is hidden.
        /// </summary>
        public bool LeftIconIsVisible => HasLeftControl && IsLeftStateIconEnabled;

        public bool RightIconIsVisible => HasRightControl && IsRightStateIconEnabled;

        /// <summary>
        /// SetValue on a bindable property calls this method with that property's name, which
        /// matches the nameof checks. The nested calls pass LeftIconIsVisible or
        /// RightIconIsVisible, which match neither condition, so the nested call raises one event
        /// and stops without recursing further.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Runs first, so the change to the flag itself is announced before the change to the
            // visibility derived from it.
            base.OnPropertyChanged(propertyName);
            if (propertyName is nameof(HasLeftControl) or nameof(IsLeftStateIconEnabled))
            {
                OnPropertyChanged(nameof(LeftIconIsVisible));
            }
            if (propertyName is nameof(HasRightControl) or nameof(IsRightStateIconEnabled))
            {
                OnPropertyChanged(nameof(RightIconIsVisible));
            }
        }
    }
}
