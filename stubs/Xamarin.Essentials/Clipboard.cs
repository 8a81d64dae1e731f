// Stand-in for Xamarin.Essentials' Clipboard: the phone's one clipboard for the life of the process, holding the text
// last set.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static readonly object gate = new object();
        private static string text;

        /// <summary>Stand-in only: the text on the clipboard (null when nothing was set).</summary>
        public static string Text
        {
            get
            {
                lock (gate)
                {
                    return text;
                }
            }
        }

        public static Task SetTextAsync(string value)
        {
            lock (gate)
            {
                text = value;
            }
            return Task.CompletedTask;
        }
    }
}
