/*
 * Declares four bindable properties and no behaviour of its own, so whatever binds to them decides
 * their effect. The two flags default to false, the command to null and the bar colour to
 * transparent. A frame that sets nothing therefore carries values that are all off.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace SmartApp.Views.Controls.NavigationControl
{
    /// <summary>
    /// The frame of a page's content: its top bar's colour, whether the tooltip button and the close icon show, and
    /// the command the tooltip button runs.
    /// </summary>
    public class AppFrame : ContentView
    {
        public static readonly BindableProperty ToolTipIsEnabledProperty = BindableProperty.Create(nameof(ToolTipIsEnabled), typeof(bool), typeof(AppFrame), false);
        /// <summary>
        /// There is no default, so ShowToolTipCommand is null until it is set or bound, and
        /// whatever runs it has to allow for that.
        /// </summary>
        public static readonly BindableProperty ShowToolTipCommandProperty = BindableProperty.Create(nameof(ShowToolTipCommand), typeof(ICommand), typeof(AppFrame));
        public static readonly BindableProperty CloseViewIconEnabledProperty = BindableProperty.Create(nameof(CloseViewIconEnabled), typeof(bool), typeof(AppFrame), false);
        public static readonly BindableProperty NavigationBarBackgroundColorProperty = BindableProperty.Create(nameof(NavigationBarBackgroundColor), typeof(Color), typeof(AppFrame), Color.Transparent);

        /// <summary>
        /// Each CLR property only forwards to GetValue and SetValue. Bindings and styles set the
        /// bindable property directly and do not go through these accessors, so logic added here
        /// would not run for them.
        /// </summary>
        public bool ToolTipIsEnabled
        {
            get => (bool)GetValue(ToolTipIsEnabledProperty);
            set => SetValue(ToolTipIsEnabledProperty, value);
        }

        public ICommand ShowToolTipCommand
        {
            get => (ICommand)GetValue(ShowToolTipCommandProperty);
            set => SetValue(ShowToolTipCommandProperty, value);
        }

        public bool CloseViewIconEnabled
        {
            get => (bool)GetValue(CloseViewIconEnabledProperty);
            set => SetValue(CloseViewIconEnabledProperty, value);
        }

        public Color NavigationBarBackgroundColor
        {
            get => (Color)GetValue(NavigationBarBackgroundColorProperty);
            set => SetValue(NavigationBarBackgroundColorProperty, value);
        }
    }
}
