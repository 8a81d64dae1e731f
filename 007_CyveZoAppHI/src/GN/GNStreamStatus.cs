/*
 * Decodes a stream status code whose width depends on the payload: two bytes are read as a 16-bit
 * integer, one byte is used as is, and anything else gives 0. The platform's interface type
 * decides what the codes mean. From Palpatine13 on, 1 (Searching) and 4 (Streaming) count as
 * connected; on earlier interfaces, 0 (Streaming) and 1 (Searching) do. ToString prints the code,
 * its label and the connection state together.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNStreamStatus : PlatformProperty
    {
        public ushort GetStreamStatus()
        {
            if (Data == null || Data.Length == 0) 
            {
                return 0; // Error
            }

            if (Data.Length == 2) // From Palpatine
            {
                // BitConverter uses the machine's byte order; on a little-endian machine, bytes
                // 0x04, 0x00 give 4.
                return System.BitConverter.ToUInt16(Data, 0);
            }
            else if (Data.Length == 1) // From Dooku 1
            {
                return Data[0];
            }

            return 0; // Error
        }

        /// <summary>
        /// Check if connected for the purpose of streaming
        /// </summary>
        public bool IsConnected
        {
            get
            {
                ushort status = GetStreamStatus();
                // The same numeric code means different states on each side of Palpatine13, so
                // this comparison must match the one in ToString.
                if (platform.InterfaceType >= HIInterfaceType.Palpatine13)
                {
                    return status == 1 || status == 4;
                }

                return status == 0 || status == 1;
            }
        }

        public override string ToString()
        {
            string statusString = "";
            if (platform.InterfaceType >= HIInterfaceType.Palpatine13)
            {
                // Palpatine 13 onwards values
                switch (GetStreamStatus())
                {
                    case 0:
                        statusString = "Idle";
                        break;
                    case 1:
                        statusString = "Searching";
                        break;
                    case 2:
                        statusString = "OutOfRange";
                        break;
                    case 3:
                        statusString = "NotFound";
                        break;
                    case 4:
                        statusString = "Streaming";
                        break;
                    default:
                        statusString = "Unknown";
                        break;
                }
            }
            else
            {
                // Dooku 1 and onwards values
                switch (GetStreamStatus())
                {
                    case 0:
                        statusString = "Streaming";
                        break;
                    case 1:
                        statusString = "Searching";
                        break;
                    case 2:
                        statusString = "OutOfRange";
                        break;
                    case 3:
                        statusString = "NotFound";
                        break;
                    default:
                        statusString = "Unknown";
                        break;
                }

            }

            // For example, status 4 prints "4 - Streaming (Connected)" on Palpatine13 or later,
            // but "4 - Unknown (Not Connected)" on an earlier interface.
            return string.Format("{0} - {1} {2}", GetStreamStatus(), statusString, IsConnected ? "(Connected)" : "(Not Connected)");
        }
    }
}
