/*
 * Handler type for IBLECharacteristics.OnCharacteristicChanged, which passes the characteristic
 * itself.
 */
namespace BLE
{
    public delegate void CharacteristicChanged(IBLECharacteristics characteristics);
}
