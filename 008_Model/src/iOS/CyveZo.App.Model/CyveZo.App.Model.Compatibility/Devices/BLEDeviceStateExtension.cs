/*
 * Maps a BLE device state to a hearing instrument state: PAIRING and PAIRED both become Paired,
 * CONNECTING becomes Connecting, and any other value falls through the default to NotUsed.
 */
using BLE;

namespace Model
{
    public static class BLEDeviceStateExtension
    {
        public static HearingInstrumentState HIState(this BLEDeviceState deviceState)
        {
            switch (deviceState)
            {
                // A pairing still in progress already reports as Paired.
                case BLEDeviceState.PAIRING:
                case BLEDeviceState.PAIRED:
                    {
                        return HearingInstrumentState.Paired;
                    }

                case BLEDeviceState.CONNECTING:
                    {
                        return HearingInstrumentState.Connecting;
                    }

                default:
                    {
                        return HearingInstrumentState.NotUsed;
                    }
            }
        }
    }
}
