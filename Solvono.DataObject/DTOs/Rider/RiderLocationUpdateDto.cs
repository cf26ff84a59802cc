/*
 * New location for a rider: address lines, a post code, and coordinates packed into one
 * LongitudeLatitude string whose format this class does not fix.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderLocationUpdateDto
    {
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string LongitudeLatitude { get; set; }
        public string PostCode { get; set; }
    }
}
