namespace Solvono.Shared.Helpers.TimeZoneHelper
{
    // Time zones are the system's ids (IANA names, or Windows names that .NET maps to them)
    public class TimeZoneHelper : ITimeZoneHelper
    {
        public DateTime ConvertUtcToUserLocalTime(string userTimeZone, DateTime utcDateTime) => ConvertUtcToLocal(userTimeZone, utcDateTime);

        public static DateTime ConvertUtcToLocal(string userTimeZone, DateTime utcDateTime)
        {
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(userTimeZone);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), timeZone);
        }

        // Offset of a time zone from UTC now; no time zone given, no offset
        public static TimeSpan GetUtcOffset(string timeZone)
        {
            return string.IsNullOrEmpty(timeZone) ? TimeSpan.Zero : TimeZoneInfo.FindSystemTimeZoneById(timeZone).GetUtcOffset(DateTime.UtcNow);
        }

        public DateTime ConvertUserLocalTimeToUtc(string userTimeZone, DateTime userLocalDateTime)
        {
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(userTimeZone);
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(userLocalDateTime, DateTimeKind.Unspecified), timeZone);
        }

        public bool CheckAvailability(string userTimeZone)
        {
            return !string.IsNullOrWhiteSpace(userTimeZone) && TimeZoneInfo.TryFindSystemTimeZoneById(userTimeZone, out _);
        }

        public IEnumerable<string> GetSystemTimeZones()
        {
            return TimeZoneInfo.GetSystemTimeZones().Select(t => t.Id);
        }

        // Current local time at a point without a time-zone service: the nautical zone of its longitude (15 degrees an hour)
        public (TimeSpan Offset, DateTime LocalTime) GetOfflineTimezone(decimal latitude, decimal longitude)
        {
            var offset = TimeSpan.FromHours(Math.Round((double)longitude / 15));
            return (offset, DateTime.UtcNow.Add(offset));
        }
    }
}
