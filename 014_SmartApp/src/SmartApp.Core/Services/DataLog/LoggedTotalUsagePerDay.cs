/*
 * Pairs a logged total usage value with the day it belongs to, both fixed at construction.
 */
using System;

namespace SmartApp.Core.Services.DataLog
{
    public class LoggedTotalUsagePerDay
    {
        public LoggedTotalUsagePerDay(double loggedTotalUsage, DateTime day)
        {
            this.LoggedTotalUsage = loggedTotalUsage;
            this.Day = day;
        }

        public double LoggedTotalUsage { get; }

        public DateTime Day { get; }

        public System.DateTime StartTimeOfInterval { get; }

        public System.DateTime EndTimeOfInterval { get; }

        /// <summary>
        /// Gives, for example, "LoggedTotalUsage:2.5 - Day:" followed by the date, with both values
        /// formatted by the current culture.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(this.LoggedTotalUsage)}:{this.LoggedTotalUsage} - " +
                $"{nameof(this.Day)}:{this.Day}";
        }
    }
}
