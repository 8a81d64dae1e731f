// Stand-in for Android.OS Bundle and LocaleList (Mono.Android): a bundle holds values by key (the app reads strings
// from it: the manifest's meta-data, a notification's title and text).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private sealed class Text : Java.Lang.Object
        {
            private readonly string _value;

            public Text(string value)
            {
                _value = value;
            }

            public override string ToString() => _value;
        }

        private readonly Dictionary<string, Java.Lang.Object> _values = new Dictionary<string, Java.Lang.Object>();

        public void PutString(string key, string value) => _values[key] = value == null ? null : new Text(value);

        public string GetString(string key) => (string)Get(key);

        public Java.Lang.Object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    public sealed class LocaleList : Java.Lang.Object
    {
        private readonly Java.Util.Locale[] _locales;

        internal LocaleList(params Java.Util.Locale[] locales)
        {
            _locales = locales;
        }

        public int Size() => _locales.Length;

        public Java.Util.Locale Get(int index) => index >= 0 && index < _locales.Length ? _locales[index] : null;
    }
}
