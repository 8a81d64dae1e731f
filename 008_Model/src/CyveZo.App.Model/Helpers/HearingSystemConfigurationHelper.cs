using CyveZo.App.Model.Managers.Scanning;
using ILogger = Common.Logging.ILogger;
using LogProvider = Common.Logging.LogProvider;

namespace CyveZo.App.Model.Helpers
{
    public static class HearingSystemConfigurationHelper
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(HearingSystemConfigurationHelper));

        public static bool IsMonaural(this BleScanHiItem hi)
        {
            // As an HI's own id is always set, we check the other id instead
            return (hi.OtherId == 0);
        }

        public static bool IsBinaural(this BleScanHiItem hi)
        {
            // As an HI's own id is always set, we check the other id instead
            return (hi.OtherId != 0);
        }

        public static bool IsConfigurationUndefined(this BleScanHiItem hi)
        {
            return (hi.OwnId == 0);
        }

        public static bool IsBimodal(this BleScanHiItem hi, ulong? fitFittingOtherNetworkId)
        {
            if (fitFittingOtherNetworkId == null)
            {
                Logger.Trace("fitFittingOtherNetworkId was null");
                return false;
            }

            return hi.IsBinaural() && (fitFittingOtherNetworkId == 0);
        }
    }
}
