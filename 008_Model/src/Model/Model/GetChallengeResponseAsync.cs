/*
 * Declares an awaitable callback that maps a challenge byte array to a response byte array.
 */
using System.Threading.Tasks;

namespace Model
{
    public delegate Task<byte[]> GetChallengeResponseAsync(byte[] challenge);
}
