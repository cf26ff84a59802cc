/*
 * An address string with a combined LongitudeLatitude string.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class LocationDto
    {
        public string Address { get; set; }
        public string LongitudeLatitude { get; set; }
    }
}
