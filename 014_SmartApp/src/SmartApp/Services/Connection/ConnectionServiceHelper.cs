using System;
using System.Collections.Generic;
using System.Linq;
using SmartApp.Core.Services.Programs;

namespace SmartApp.Core.Services.Connection
{
    internal static class ConnectionServiceHelper
    {
        /// <summary>
        /// The Bluetooth device id a sound processor was stored under, if it is one.
        /// </summary>
        public static Guid? GetGuidFromIdentifier(string identifier)
        {
            return Guid.TryParse(identifier, out var guid) ? guid : (Guid?)null;
        }

        /// <summary>
        /// Synchronized bilateral sound processors share their programs; otherwise each side has its own.
        /// </summary>
        public static ProgramSide GetProgramSideFromSoundProcessorSide(Side side, ConnectionMode connectionMode)
        {
            if (connectionMode == ConnectionMode.BilateralSync)
            {
                return ProgramSide.Both;
            }
            return side == Side.Right ? ProgramSide.Right : ProgramSide.Left;
        }

        public static bool IsAnySoundProcessorInLiveListenMode(Dictionary<Side, IConnectionDevice> devices)
        {
            return devices.Values.Any(IsSoundProcessorInLiveListenMode);
        }

        public static bool IsSoundProcessorInLiveListenMode(IConnectionDevice soundProcessor)
        {
            return soundProcessor != null && soundProcessor.IsInLiveListenMode;
        }
    }
}
