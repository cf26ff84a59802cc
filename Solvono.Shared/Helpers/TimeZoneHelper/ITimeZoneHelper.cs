namespace Solvono.Shared.Helpers.TimeZoneHelper
{
    public interface ITimeZoneHelper
    {
        DateTime ConvertUtcToUserLocalTime(string userTimeZone, DateTime utcDateTime);
        DateTime ConvertUserLocalTimeToUtc(string userTimeZone, DateTime userLocalDateTime);
        bool CheckAvailability(string userTimeZone);
        IEnumerable<string> GetSystemTimeZones();
        (TimeSpan Offset, DateTime LocalTime) GetOfflineTimezone(decimal latitude, decimal longitude);
    }
}
