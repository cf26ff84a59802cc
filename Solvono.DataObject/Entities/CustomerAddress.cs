/*
 * Stores one address of a customer, split into street, apartment, post code, city, state and
 * country, with a full Address string and a default flag.
 */
namespace Solvono.DataObject.Entities
{
    public class CustomerAddress
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Customer Customer { get; set; }
        public Guid CustomerId { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Both coordinates share one string, so a reader has to split it.
        /// </summary>
        public string LongitudeLatitude { get; set; }
        public string Address { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Street { get; set; }
        public string Apartment { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }
}
