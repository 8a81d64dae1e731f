/*
 * Asynchronously supplies the bytes for a read of the given characteristic.
 */
using System.Threading.Tasks;

namespace BLE
{
    public delegate Task<byte[]> BLEReadCallback(BLECharacteristics characteristics);
}
