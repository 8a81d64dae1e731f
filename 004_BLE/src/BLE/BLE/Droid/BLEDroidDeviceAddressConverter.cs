using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Bluetooth;

namespace BLE.Droid
{
    public static class BLEDroidDeviceAddressConverter
    {
        static readonly byte[] BASE_UUID = { 0x0E, 0x02, 0xD9, 0xE6, 0x37, 0x1A, 0x4E, 0x25, 0x8B, 0x93, 0x6A, 0x9D, 0xA9, 0x77, 0x3E, 0xF9 };

        public static Guid DeviceToUuid(BluetoothDevice device)
        {
            var deviceAddress = device.Address;

            // A UUID is a GUID that we generate from the device address.
            var uuidBytes = new byte[16];

            // The hex address bytes go at the start.
            int ix = 0;
            foreach (var addrByte in Regex.Split(deviceAddress, ":"))
            {
                uuidBytes[ix++] = byte.Parse(addrByte, System.Globalization.NumberStyles.HexNumber);
            }

            // The rest of the UUID is the same as the base UUID.
            Array.Copy(BASE_UUID, ix, uuidBytes, ix, uuidBytes.Length - ix);

            return new System.Guid(uuidBytes);
        }

        public static string GuidToAddress(Guid identifier)
        {
            byte[] rawBytes = identifier.ToByteArray();

            var addrBytes = new StringBuilder();
            for (var ix = 0; ix < 6; ix++)
            {
                if (addrBytes.Length > 0)
                {
                    addrBytes.Append(":");
                }
                addrBytes.Append(rawBytes[ix].ToString("X2"));
            }

            return addrBytes.ToString();
        }
    }
}
