/*
 * Exposes the inherited GetByteArray result under an audiogram-specific getter name.
 */
namespace CyveZo.App.HI.GN
{
    public class GNAudiograms : ByteArrayProperty
    {
        public string GetAudiograms()
        {
            return this.GetByteArray();
        }
    }
}
