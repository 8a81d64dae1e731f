/*
 * Returns the property's value as text by passing straight through to the base class's GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNDevInfoFamilyName : StringProperty
    {
        public GNDevInfoFamilyName() { }

        public string GetDevInfoFamilyName()
        {
            return GetString();
        }
    }
}
