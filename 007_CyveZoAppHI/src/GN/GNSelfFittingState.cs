/*
 * Writes a self-fitting state as a two-byte payload: the state byte followed by 0x00.
 */
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    public class GNSelfFittingState : PlatformProperty
    {
        public Task SetSelfFittingState(byte state)
        {
            return Write(new byte[] { state, 0x00 });
        }
    }
}
