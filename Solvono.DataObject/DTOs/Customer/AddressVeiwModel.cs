/*
 * Stored address returned to clients: the AddressDto fields plus an Id and an AddressType string.
 * Coordinates stay in one combined LongitudeLatitude string rather than two separate numbers.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class AddressVeiwModel
    {
        public string Address { get; set; }
        public string AddressType { get; set; }
        public string Apartment { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public Guid Id { get; set; }
        public bool IsDefault { get; set; }
        public string LongitudeLatitude { get; set; }
        public string PostCode { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
    }
}
