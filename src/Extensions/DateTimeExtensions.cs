/*
 * Converts a nullable UTC DateTime to India Standard Time and returns null for null input.
 */
using System;

namespace MembershipPortal.Application.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime? ToIstFromUtc(this DateTime? utc)
        {
            if (!utc.HasValue)
                return null;

            // Ensure Kind=Utc so conversion works deterministically
            var u = utc.Value;
            // An Unspecified Kind is treated as UTC. For example, 06:00 Unspecified becomes 11:30
            // in the Kolkata zone, which is UTC+05:30.
            if (u.Kind == DateTimeKind.Unspecified)
                u = DateTime.SpecifyKind(u, DateTimeKind.Utc);

            var tz = TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata");
            return TimeZoneInfo.ConvertTimeFromUtc(u, tz);
        }
    }
}
