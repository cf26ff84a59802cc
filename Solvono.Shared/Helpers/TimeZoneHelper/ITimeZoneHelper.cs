namespace Solvono.Shared.Helpers.TimeZoneHelper
{
    public interface ITimeZoneHelper
    {
        DateTime ConvertUtcToUserLocalTime(string userTimeZone, DateTime utcDateTime);
        DateTime ConvertUserLocalTimeToUtc(string userTimeZone, DateTime userLocalDateTime);
        bool CheckAvailability(string userTimeZone);
        IEnumerable<string> GetSystemTimeZones();
    }
}
