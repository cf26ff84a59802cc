/*
 * Address subset with building, floor, apartment, city, street and separate latitude and longitude
 * strings, but no country, state or postcode.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenMeAddressViewModel
    {
        public string ApartmentNumber { get; set; }
        public string BuildingNumber { get; set; }
        public string City { get; set; }
        public string FloorNumber { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Street { get; set; }
    }
}
