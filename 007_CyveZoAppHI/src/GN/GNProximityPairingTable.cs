/*
 * Decodes a byte-array property that holds a proximity pairing table into readable parts. The
 * whole payload can be shown as colon-separated hex. When the payload is exactly 22 bytes, bytes
 * 0–3 are read as a network address, byte 4 as an accessory type code and bytes 6–21 as a 16-byte
 * hopping table. ToString combines the three field getters and maps the type code to a short
 * label.
 */
using BLE;
using Common.Logging;
using static System.BitConverter;
using static System.Linq.Enumerable;
using CyveZo.App.HI.Platform;
using System;

namespace CyveZo.App.HI.GN
{
    public class GNProximityPairingTable : ByteArrayProperty
    {
        /// <summary>
        /// Get the pairing table - as hex string
        /// </summary>
        public string GetProximityPairingTable()
        {
            if (Data == null || Data.Length == 0)
            {
                return "";
            }

            // BitConverter.ToString gives dash-separated hex pairs, so bytes 0x0A, 0x1B become
            // "0A-1B" and then "0A:1B".
            return BitConverter.ToString(Data).Replace("-", ":");
        }

        public string GetNetworkAddress()
        {
            // Any length other than 22 counts as unparsed and gives an empty string, so a short or
            // long payload never yields a partial address.
            if (Data == null || Data.Length != 22)
            {
                return "";
            }

            byte[] addr = new byte[4];
            Buffer.BlockCopy(Data, 0, addr, 0, 4);
            return BitConverter.ToString(addr).Replace("-", ":");
        }

        public byte GetAccessoryType()
        {
            if (Data == null || Data.Length != 22)
            {
                return 0;
            }

            byte[] type = new byte[1]; 
            // The accessory type is the single byte at index 4.
            Buffer.BlockCopy(Data, 4, type, 0, 1);
            return type[0];
        }

        public string GetHoppingTable()
        {
            if (Data == null || Data.Length != 22)
            {
                return "";
            }

            byte[] table = new byte[16];
            // Copies indexes 6 through 21, which ends exactly at the 22-byte length checked above.
            Buffer.BlockCopy(Data, 6, table, 0, 16);
            return BitConverter.ToString(table).Replace("-", ":");
        }

        public override string ToString()
        {
            string accTypeName = "";
            // Unlisted codes fall to "Unknown", and so does the 0 returned for a payload of the
            // wrong length.
            switch(GetAccessoryType())
            {
                case 0x01:
                    accTypeName = "SAS";
                    break;

                case 0x02:
                    accTypeName = "SM";
                    break;

                case 0x03:
                    accTypeName = "SAS2";
                    break;

                case 0x04:
                    accTypeName = "SM2";
                    break;

                case 0x05:
                    accTypeName = "SMPRO2";
                    break;

                case 0x06:
                    accTypeName = "SMMIC2";
                    break;

                case 0x08:
                    accTypeName = "BTB";
                    break;

                case 0x09:
                    accTypeName = "BTB2";
                    break;

                case 0x0C:
                    accTypeName = "RC";
                    break;

                case 0x0D:
                    accTypeName = "RC2";
                    break;

                default:
                    accTypeName = "Unknown";
                    break;
            }

            // Each getter checks the length again, so a malformed payload prints an empty address
            // and hopping table with the type "0 - Unknown".
            return string.Format("Network Address: {0}\nAccessory Type : {1} - {2}\nHopping Table  : {3}",
                GetNetworkAddress(),
                GetAccessoryType(),
                accTypeName,
                GetHoppingTable());
        }
    } // class
}
