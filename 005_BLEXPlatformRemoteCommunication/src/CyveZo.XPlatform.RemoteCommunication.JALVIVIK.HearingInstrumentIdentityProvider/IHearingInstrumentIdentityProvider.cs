using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider
{
    /// <summary>
    /// Tells which hearing instrument a BLE device is.
    /// </summary>
    public interface IHearingInstrumentIdentityProvider
    {
        Task<HearingInstrumentIdentity> GetHearingInstrumentIdentity(IBleDevice device);
    }
}
