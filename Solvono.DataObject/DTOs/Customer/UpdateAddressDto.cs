/*
 * Carries the same fields as the saved-address view model, with Id choosing the address to change.
 * LongitudeLatitude is one string, not two numbers.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class UpdateAddressDto
    {
        public Guid Id { get; set; }
        public string Address { get; set; }
        public string Street { get; set; }
        public string Apartment { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string LongitudeLatitude { get; set; }
        public bool IsDefault { get; set; }
    }
}
