/*
 * Describes a store's location with address parts, coordinates as text, an identifier and a
 * WhatsApp contact.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CustomerOrderStoreLocationViewModel
    {
        public string City { get; set; }
        public string CountryRegion { get; set; }
        /// <summary>
        /// Coordinates are text here, as in CustomerOrderLocationViewModel, and need parsing before
        /// use as numbers.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string PostalCode { get; set; }
        public string StateRegion { get; set; }
        public string StoreLocationIdentifier { get; set; }
        public string StreetAddressLine1 { get; set; }
        public string StreetAddressLine2 { get; set; }
        public string WhatsApp { get; set; }
    }
}
