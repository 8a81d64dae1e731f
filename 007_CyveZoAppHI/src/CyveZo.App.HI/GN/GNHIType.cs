/*
 * Reads a two-bit labelled vector. Bit 0 marks a "VA" device and bit 1 marks that a passcode is
 * enabled. Each getter rebuilds the vector from the current Data.
 */
using CyveZo.App.HI.Platform;
using Common;

namespace CyveZo.App.HI.GN
{
    public class GNHIType : PlatformProperty
    {
        public GNHIType() { }

        private const int NB_OF_HI_TYPE_BITS = 2;
        private static readonly string[] LABELS_FOR_TYPES = { "VA", "PC" };

        public BitVector GetHIType()
        {
            if (Data != null && Data.Length > 0)
                return new BitVector(Data, NB_OF_HI_TYPE_BITS, LABELS_FOR_TYPES);
            // Without data, the vector is built from only the bit count and the labels.
            return new BitVector(NB_OF_HI_TYPE_BITS, LABELS_FOR_TYPES);
        }

        public bool GetVADevice()
        {
            return GetHIType()[0];
        }

        public bool GetPasscodeEnabled()
        {
            return GetHIType()[1];
        }

        public override string ToString()
        {
            return GetHIType().ToString();
        }
    }
}
