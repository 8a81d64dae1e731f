/*
 * Interprets a 28-byte payload as seven 32-bit environment ids, one per preset, and prints them as
 * labelled lines in hex and decimal.
 */
using System;
using System.Text;
using Common.Logging;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNProgramEnvironmentID : PlatformProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNProgramEnvironmentID>();

        public GNProgramEnvironmentID() { }

        private const int NbOfHIManualPresets = 4;
        private const int NbOfHIPresets = 7;

        static readonly string[] LABELS_FOR_PRESETS = { "P1", "P2", "P3", "P4", "AP", "SAS", "BTB" };

        public uint[] GetProgramEnvironmentIDs()
        {
            if (Data != null && Data.Length == 28)
            {
                uint[] environmentIDs = new uint[NbOfHIPresets];
                // Copies in the platform's native byte order, four bytes per id.
                Buffer.BlockCopy(Data, 0, environmentIDs, 0, 28);

                return environmentIDs;
            }
            else if (Data != null)
            {
                // Other non-null lengths are logged and give null, like missing data.
                logger.Warn("Data with wrong length detected !!! Length: {0}", Data.Length);
            }

            return null;
        }

        public uint GetProgramEnvironmentID(byte presetIndex)
        {
            var environmentIDs = GetProgramEnvironmentIDs();
            // Indexes 7 and above, or unusable data, give 0.
            if (environmentIDs != null && presetIndex < NbOfHIPresets)
            {
                return environmentIDs[presetIndex];
            }
            return 0;
        }

        string FormatProgramEnvironmentID(byte presetIndex)
        {
            uint environmentID = GetProgramEnvironmentID(presetIndex);
            // Label left-aligned to 3 characters, eight hex digits, then decimal right-aligned to
            // 7: id 255 at index 0 gives "P1 : 0x000000FF -     255".
            return $"{LABELS_FOR_PRESETS[presetIndex],-3}: {"0x" + environmentID.ToString("X8")} - {environmentID,7}";
        }

        public override string ToString()
        {
            var buffer = new StringBuilder();
            for (byte i = 0; i < NbOfHIPresets; i++)
            {
                buffer.Append(FormatProgramEnvironmentID(i));
                // Newlines go only between entries, so the text has seven lines and no trailing
                // break.
                if (i < NbOfHIPresets - 1)
                    buffer.Append("\n");
            }
            return buffer.ToString();
        }
    }
}
