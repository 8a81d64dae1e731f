/*
 * Asynchronous handler that receives a characteristic and the bytes written to it.
 */
using System.Threading.Tasks;

namespace BLE
{
    public delegate Task BLEWriteCallback(BLECharacteristics characteristics, byte[] written);
}
