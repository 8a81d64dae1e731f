/*
 * Platform hook that returns the safe-area layout margins as a Xamarin.Forms Size.
 */
using Xamarin.Forms;

namespace SmartApp.Core.Helpers
{
    public interface ISafeAreaMeter
    {
        Size GetSafeAreaLayoutMargins();
    }
}
