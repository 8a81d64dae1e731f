using Android.Webkit;
using SmartApp.Core.Helpers;

namespace SmartApp.View.Droid.Services
{
    /// <summary>
    /// The cookies of the app's web views: the online support screen clears them so that it does not log in by itself next time.
    /// </summary>
    public class CookieManagerHelper : ICookieManagerHelper
    {
        public void ClearAllCookies()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
    }
}
