/*
 * Returns the payload as text through the inherited byte-array formatter.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNWordRecognition : ByteArrayProperty
    {
        public string GetWordRecognition()
        {
            return GetByteArray();
        }
    }
}
