// Stand-in for Xamarin.Forms' View, the base of the controls; for now a bindable object only.
namespace Xamarin.Forms
{
    public class View : BindableObject
    {
    }
}
