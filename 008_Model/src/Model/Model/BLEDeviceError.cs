/*
 * Declares a void callback receiving a BLEDeviceException, the type of IConnectionManager's
 * BLEDeviceError event.
 */
using BLE;

namespace Model
{
    public delegate void BLEDeviceError(BLEDeviceException bleDeviceException);
    
}
