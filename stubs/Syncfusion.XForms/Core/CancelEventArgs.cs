// Stand-in for Syncfusion.XForms.Core's CancelEventArgs: what a popup's Opening handlers get; Cancel keeps it shut.
namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : System.ComponentModel.CancelEventArgs
    {
    }
}
