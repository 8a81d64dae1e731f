using System;
using CyveZo.App.HI;

namespace SmartApp.Core.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The time a sound processor was last fitted, read from its fitting id (the last fitted id, whose upper four
        /// bytes are seconds since 1970); today when the id holds no time.
        /// </summary>
        public static DateTime GetFittingDateForDeviceWithTodayOnError(string fittingId)
        {
            if (ulong.TryParse(fittingId, out var lastFittedId))
            {
                var timestamp = LastFittedIDUtility.ExtractTimestampFromLastFittedID(lastFittedId);
                if (timestamp > 0)
                {
                    return LastFittedIDUtility.BaseReferenceTime.AddSeconds(timestamp).ToLocalTime();
                }
            }
            return DateTime.Today;
        }
    }
}
