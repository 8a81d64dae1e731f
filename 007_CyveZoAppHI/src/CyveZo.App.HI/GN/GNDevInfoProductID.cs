/*
 * Returns the property's string with trailing spaces trimmed; other trailing characters are kept.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNDevInfoProductID : StringProperty
    {
        public GNDevInfoProductID() { }

        public string GetDevInfoProductID()
        {
            return GetString().TrimEnd(' ');
        }
    }
}
