// Stand-in for Android.Webkit.CookieManager (Mono.Android): the cookies the app's web views keep, one store for the
// process. The stand-in has no web view: a test or host plays a page that set a cookie (SetCookie).
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<string>> _cookies = new Dictionary<string, List<string>>();

        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value)
        {
            lock (_cookies)
            {
                var name = value.Split('=')[0];
                if (!_cookies.TryGetValue(url, out var list))
                {
                    _cookies[url] = list = new List<string>();
                }
                list.RemoveAll(c => c.Split('=')[0] == name);
                list.Add(value);
            }
        }

        /// <summary>The cookies of the URL as a Cookie header gives them ("a=1; b=2"), or null.</summary>
        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                return _cookies.TryGetValue(url, out var list) && list.Count > 0 ? string.Join("; ", list.Select(c => c.Split(';')[0])) : null;
            }
        }

        public bool HasCookies()
        {
            lock (_cookies)
            {
                return _cookies.Values.Any(l => l.Count > 0);
            }
        }

        /// <summary>Removes every cookie; the callback, if any, hears whether any was removed (a java.lang.Boolean).</summary>
        public void RemoveAllCookies(IValueCallback callback)
        {
            bool removed;
            lock (_cookies)
            {
                removed = _cookies.Values.Any(l => l.Count > 0);
                _cookies.Clear();
            }
            callback?.OnReceiveValue(new Java.Lang.Boolean(removed));
        }

        /// <summary>Writes the cookies to the phone's storage: the stand-in's store is in memory, so nothing to do.</summary>
        public void Flush()
        {
        }
    }
}
