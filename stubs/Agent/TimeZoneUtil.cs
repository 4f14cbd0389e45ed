// Stand-in for the maker's framework library (Agent.Core.Misc), which no registry serves.
using System;

namespace Agent.Core.Misc
{
    /// <summary>
    /// Time zone conversions.
    /// </summary>
    public static class TimeZoneUtil
    {
        /// <summary>
        /// Converts a UTC time to the local time of the zone named by timezoneId.
        /// </summary>
        public static DateTime UtctoTZ(DateTime utc, string timezoneId)
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById(timezoneId);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone);
        }
    }
}
