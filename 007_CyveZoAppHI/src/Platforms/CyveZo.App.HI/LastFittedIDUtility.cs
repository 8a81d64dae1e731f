using System;

namespace CyveZo.App.HI
{
    public static class LastFittedIDUtility
    {
        public static readonly DateTime BaseReferenceTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The expected layout is timestamp in the upper 32 bits and version in the lower 32, as
        /// GenerateLastFittedId builds it. If the lower dword falls in the plausible-timestamp
        /// range, the two dwords are exchanged. Zero passes through unchanged.
        /// </summary>
        private static UInt64 SwapDWordsIfNeeded(UInt64 lastFittedID)
        {
            if (lastFittedID != 0)
            {
                // Treat the least significant dword of lastFittedID as a timestamp
                UInt32 swapCheckValue = (UInt32)(lastFittedID & 0xFFFFFFFF);

                // When looking at the bytes from binary format the timestamp may have endianess swapped
                // (timestamps between 2013-01-01 UTC and the current time)
                bool wasSwapped = swapCheckValue >= 1356998400u && swapCheckValue <= DateTime.UtcNow.ToLastFittedIdTimeStamp();
                if (wasSwapped)
                {
                    // Assume all data in bytes with wrong endianess
                    return ((lastFittedID&0xFFFFFFFF)<<32) + (lastFittedID>>32);
                }
                else
                {
                    // All good
                    return lastFittedID;
                }
            }

            return lastFittedID;
        }

        /// <summary>
        /// Bytes 8-5
        /// </summary>
        public static UInt32 ExtractTimestampFromLastFittedID(UInt64 lastFittedID)
        {
            return (UInt32)(SwapDWordsIfNeeded(lastFittedID) >> 32);
        }

        public static string ExtractFSWVersionFromLastFittedID(UInt64 lastFittedID)
        {
            // Bytes 3-0
            byte[] longToBytes = BitConverter.GetBytes((UInt32)(SwapDWordsIfNeeded(lastFittedID)&0xFFFFFFFF));

            byte majorVersion = longToBytes[3];
            byte minorVersion = longToBytes[2];
            byte buildVersion = longToBytes[1];
            byte revisionVersion = longToBytes[0];

            return string.Format("{0}.{1}.{2}.{3}",
                                 majorVersion,
                                 minorVersion,
                                 buildVersion,
                                 revisionVersion);
        }

        public static UInt64 GenerateLastFittedId(Version appVersion, DateTime timeStamp)
        {
            UInt64 versionValue = ToLastFittedIdVersion(appVersion);
            // Example: version 1.2.3 at 10 s after the epoch gives (10 << 32) | 0x01020300 =
            // 0x0000000A01020300.
            return (UInt64) ToLastFittedIdTimeStamp(timeStamp) << 32 | versionValue;
        }

        /// <summary>
        /// Converts a DateTime to a UTC time in seconds
        /// </summary>
        public static UInt32 ToLastFittedIdTimeStamp(this DateTime date)
        {
            UInt32 ret = 0;

            // Dates at or before the epoch give 0. Other Kinds are converted with ToUniversalTime.
            // Convert.ToUInt32 rounds fractional seconds to nearest and throws OverflowException
            // beyond the uint range.
            if (new DateTimeOffset(date) > new DateTimeOffset(BaseReferenceTime))
            {
                ret = Convert.ToUInt32((date.ToUniversalTime() - BaseReferenceTime).TotalSeconds);
            }

            return ret;
        }

        /// <summary>
        /// Take a timestamp in seconds since UTC BaseReferenceTime
        /// and convert it to a DateTime.
        /// </summary>
        public static DateTime ToLastFittedIdDateTime(this int timeStamp) 
        {
            // Negative values yield dates before the epoch.
            return BaseReferenceTime.Add(TimeSpan.FromSeconds(timeStamp));
        }

        public static UInt32 ToLastFittedIdVersion(this Version version)
        {
            if (version == null)
                return 0;

            // Revision is not stored, so the low byte is always 0. Example: 1.2.3 gives
            // 0x01020300. Components above 255 overlap the next field.
            return (UInt32)((version.Major << 24) + (version.Minor << 16) + (version.Build << 8));
        }
    }
}
