/*
 * Gives a rider's current position as text coordinates, with contact details and assigned zone,
 * for order tracking.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class TrackOrderRiderViewModel
    {
        public string CurrentLatitude { get; set; }
        public string CurrentLongitude { get; set; }
        public string EmailAddress { get; set; }
        public string Mobile { get; set; }
        public string RiderName { get; set; }
        public string RiderZoneDescription { get; set; }
        public string RiderZoneName { get; set; }
    }
}
