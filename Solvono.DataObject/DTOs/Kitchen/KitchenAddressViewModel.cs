/*
 * Structured kitchen address with three address lines, street, building, floor and apartment
 * parts, city, state, country and postcode.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenAddressViewModel
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string ApartmentNumber { get; set; }
        public string BuildingNumber { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string FloorNumber { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Latitude and Longitude are separate strings here, whereas other types hold one
        /// LongitudeLatitude string.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Postcode { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
    }
}
