// Stand-in for Xamarin.Forms' VisualElement and View: an element that could be seen. Its look and place are
// properties that hold their values (nothing is drawn or measured: Width and Height stay 0 unless a host sets its
// size with Layout); its style (the keyed one it is given, else the implicit one of its type found up the tree) and
// triggers set properties; a View has gesture recognizers, whose bindings read the view's binding context.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement));
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) => ((VisualElement)b).Restyle((Style)o, (Style)n));
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), 0d);

        private ResourceDictionary resources;
        private Style implicitStyle;

        public VisualElement()
        {
            Triggers = new ElementList<TriggerBase>(trigger => trigger.AttachTo(this), trigger => trigger.DetachFrom(this));
        }

        public event EventHandler SizeChanged;

        public event EventHandler<FocusEventArgs> Focused;

        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }

        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }

        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }

        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }

        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }

        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }

        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }

        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }

        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        public double Width => (double)GetValue(WidthProperty);

        public double Height => (double)GetValue(HeightProperty);

        public double X { get; private set; }

        public double Y { get; private set; }

        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        public bool IsFocused { get; private set; }

        public IList<TriggerBase> Triggers { get; }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set => resources = value;
        }

        internal override ResourceDictionary ResourcesOrNull => resources;

        /// <summary>Places the element (a host that plays the screen calls it); raises SizeChanged when the size changes.</summary>
        public void Layout(Rectangle bounds)
        {
            var resized = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X;
            Y = bounds.Y;
            SetValueCore(WidthProperty, bounds.Width);
            SetValueCore(HeightProperty, bounds.Height);
            if (resized)
            {
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Focus()
        {
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Style == null && Parent != null && TryFindResource(GetType().FullName, out var found) && found is Style style && style != implicitStyle)
            {
                implicitStyle?.Unapply(this);
                implicitStyle = style;
                style.Apply(this);
            }
        }

        private void Restyle(Style old, Style style)
        {
            implicitStyle?.Unapply(this);
            implicitStyle = null;
            old?.Unapply(this);
            style?.Apply(this);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            GestureRecognizers = new ElementList<IGestureRecognizer>(this);
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }

        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }

        public bool IsFocused { get; }
    }
}
