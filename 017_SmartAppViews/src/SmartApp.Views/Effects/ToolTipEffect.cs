using Xamarin.Forms;

namespace SmartApp.Views.Effects
{
    public enum TooltipPosition
    {
        Top
    }

    /// <summary>
    /// A tooltip attached to a view: its text, colours and position, and whether it shows now. The platform draws it;
    /// here the view keeps what it was given.
    /// </summary>
    public static class ToolTipEffect
    {
        public static readonly BindableProperty HasTooltipProperty = BindableProperty.CreateAttached("HasTooltip", typeof(bool), typeof(ToolTipEffect), false);
        public static readonly BindableProperty ShowToolTipProperty = BindableProperty.CreateAttached("ShowToolTip", typeof(bool), typeof(ToolTipEffect), false);
        public static readonly BindableProperty TextProperty = BindableProperty.CreateAttached("Text", typeof(string), typeof(ToolTipEffect), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(ToolTipEffect), Color.Black);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(ToolTipEffect), Color.White);
        public static readonly BindableProperty ViewNameProperty = BindableProperty.CreateAttached("ViewName", typeof(string), typeof(ToolTipEffect), null);
        public static readonly BindableProperty PositionProperty = BindableProperty.CreateAttached("Position", typeof(TooltipPosition), typeof(ToolTipEffect), TooltipPosition.Top);

        public static void SetShowToolTip(BindableObject view, bool value) => view.SetValue(ShowToolTipProperty, value);
    }
}
