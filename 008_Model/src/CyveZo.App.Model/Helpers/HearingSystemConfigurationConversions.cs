using CyveZo.App.Model.Managers.Scanning;

namespace CyveZo.App.Model.Helpers
{
    public static class HearingSystemConfigurationConversions
    {
        /// <summary>
        /// XOR gives the same id whichever field holds which value, so both sides of a pair agree.
        /// Example: 0b1100 ^ 0b1010 = 0b0110. Equal ids give 0.
        /// </summary>
        public static ulong CalculateIdForOtherHi(BleScanHiItem hi)
        {
            // Xor owns id with other id explicitly incase they were swapped
            return (hi.OtherId ^ hi.OwnId);
        }
    }
}
