/*
 * Returns the property's stored value as text through the base GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNPasscode : StringProperty
    {
        public GNPasscode() { }

        public string GetPasscode()
        {
            return GetString();
        }
    }
}
