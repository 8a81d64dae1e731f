/*
 * Platform hook that clears every stored web cookie.
 */
namespace SmartApp.Core.Helpers
{
    public interface ICookieManagerHelper
    {
        void ClearAllCookies();
    }
}
