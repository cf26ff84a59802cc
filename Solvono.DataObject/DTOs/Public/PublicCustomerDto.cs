/*
 * Holds an optional customer id with a decimal latitude and longitude.
 */
namespace Solvono.DataObject.DTOs.Public
{
    public class PublicCustomerDto
    {
        public Guid? CustomerId { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }
}
