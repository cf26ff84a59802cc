/*
 * Contract for converting between UTC and named time zones, checking and listing zone ids, and
 * estimating an offset from coordinates.
 */
namespace Solvono.Shared.Helpers.TimeZoneHelper
{
    public interface ITimeZoneHelper
    {
        DateTime ConvertUtcToUserLocalTime(string userTimeZone, DateTime utcDateTime);
        /// <summary>
        /// A null or empty zone returns the time unchanged; otherwise the call goes to
        /// ConvertUtcToUserLocalTime.
        /// </summary>
        DateTime ConvertoToSpecificTimeZone(DateTime utcDateTime, string userTimeZone) => string.IsNullOrEmpty(userTimeZone) ? utcDateTime : ConvertUtcToUserLocalTime(userTimeZone, utcDateTime);
        DateTime ConvertUserLocalTimeToUtc(string userTimeZone, DateTime userLocalDateTime);
        bool CheckAvailability(string userTimeZone);
        IEnumerable<string> GetSystemTimeZones();
        (TimeSpan Offset, DateTime LocalTime) GetOfflineTimezone(decimal latitude, decimal longitude);
    }
}
