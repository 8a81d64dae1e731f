/*
 * Produces bytes on demand for the data-source overload of IBLECharacteristics.Write.
 */
namespace BLE
{
    public delegate byte[] DataToWrite();
}
