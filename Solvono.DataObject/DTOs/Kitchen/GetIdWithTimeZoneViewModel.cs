/*
 * An entity Id paired with its time zone as a string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetIdWithTimeZoneViewModel
    {
        public Guid Id { get; set; }
        public string TimeZone { get; set; }
    }
}
