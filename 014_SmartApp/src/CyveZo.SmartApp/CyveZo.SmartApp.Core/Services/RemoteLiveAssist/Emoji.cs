/*
 * Builds a string from one or more Unicode code points. ToString converts each with
 * char.ConvertFromUtf32, so code points above U+FFFF become surrogate pairs. A null array gives an
 * empty string.
 */
using System.Text;

namespace SmartApp.Core.Services.RemoteLiveAssist
{
    public class Emoji
    {
        private readonly int[] codes;

        public Emoji(int[] codes)
        {
            this.codes = codes;
        }

        public Emoji(int code)
        {
            this.codes = new[] { code };
        }

        public override string ToString()
        {
            if (this.codes == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder(this.codes.Length);

            foreach (var c in this.codes)
            {
                sb.Append(char.ConvertFromUtf32(c));
            }

            return sb.ToString();
        }
    }
}
