/*
 * Declares an awaitable callback yielding ADLInfo, the type of IHearingInstrument's
 * OnGetADLInfoAsync event.
 */
using System.Threading.Tasks;

namespace Model
{
    public delegate Task<ADLInfo> GetADLInfoAsync();
}
