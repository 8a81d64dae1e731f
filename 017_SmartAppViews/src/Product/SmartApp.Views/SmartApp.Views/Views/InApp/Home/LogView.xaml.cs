/*
 * Binds the view to the shared HomeViewModel instance, passes a newly checked radio button's text
 * to it as the log level, and toggles the logging item's expansion on button click.
 */
using System;
using SmartApp.ViewModel.InApp.Home;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogView
    {
        public LogView()
        {
            InitializeComponent();           
            BindingContext = ViewModel;
        }

        private HomeViewModel ViewModel => HomeViewModel.Instance;

        private void LogLevel_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != null)
            {
                // Only a checked state is forwarded; a false or null state is ignored, so the
                // level is set from the selected button.
                if (e.IsChecked.Value)
                {
                    ViewModel.SetLogLevel((sender as SfRadioButton)?.Text);
                }
            }
        }

        private void ChangeLogLevelButton_OnClicked(object sender, EventArgs e)
        {   
            LoggingItem.IsExpanded = !LoggingItem.IsExpanded;
        }
    }
}
