/*
 * Code-behind for compiled XAML markup, exposing a command that sets IsOpen to false.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecurityWarning
    {
       public SecurityWarning()
       {
           InitializeComponent();
       }

       /// <summary>
       /// Each read of this property builds a new Command.
       /// </summary>
       public ICommand CloseCommand => new Command(() => { IsOpen = false; });
    }
}
