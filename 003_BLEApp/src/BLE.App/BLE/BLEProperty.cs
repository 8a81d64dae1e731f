/*
 * Characteristic property bit flags backed by ulong and combinable with OR; for example, Read |
 * Notify gives 0x0012.
 */
using System;

namespace BLE
{
    [Flags]
    public enum BLEProperty : ulong
    {
        None = 0,
        Broadcast = 0x0001,
        Read = 0x0002,
        WriteWithoutResponse = 0x0004,
        Write = 0x0008,
        Notify = 0x0010,
        Indicate = 0x0020,
        AuthenticatedSignedWrites = 0x0040,
        ExtendedProperties = 0x0080,
        NotifyEncryptionRequired = 0x0100,
        IndicateEncryptionRequired = 0x0200,
    }
}
