/*
 * Describes a customer's delivery location as street, city, region and postal fields, plus
 * coordinates and default and active flags.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderLocationViewModel
    {
        public string City { get; set; }
        public string CountryRegion { get; set; }
        public string CustomerOrderLocationIdentifier { get; set; }
        public bool IsActive { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Latitude and Longitude are strings, so they need parsing before any distance arithmetic.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Note { get; set; }
        public string OrderLocationType { get; set; }
        public string PostalCode { get; set; }
        public string StateRegion { get; set; }
        public string StreetAddressLine1 { get; set; }
        public string StreetAddressLine2 { get; set; }
    }
}
