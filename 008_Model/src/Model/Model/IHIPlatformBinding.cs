/*
 * Binds one hearing instrument to an HI platform: attach asynchronously, optionally skipping the
 * security status check or supplying trusted bond data, detach with a forget flag, and build BLE
 * advertisement packages.
 */
using System.Threading.Tasks;
using BLE;
using CyveZo.App.HI;

namespace Model
{
    public interface IHIPlatformBinding
    {
        IHearingInstrument HearingInstrument { get; }
        IHIPlatform HIPlatform { get; }

        Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrument, IHIPlatform hiPlatform, bool skipSecurityStatusCheck, TrustedBondInformation? trustedBondInformationParam = null);
        void DetachHearingInstrumentFromHIPlatform(bool forget);
        BLEAdvertisementPackage CreateBLEAdvertisementPackage();
    }
}
