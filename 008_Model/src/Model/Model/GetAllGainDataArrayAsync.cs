/*
 * Declares an awaitable callback yielding a byte array, the type of IHearingInstrument's
 * OnGetAllGainDataArrayAsync event.
 */
using System.Threading.Tasks;

namespace Model
{
    public delegate Task<byte[]> GetAllGainDataArrayAsync();
}
