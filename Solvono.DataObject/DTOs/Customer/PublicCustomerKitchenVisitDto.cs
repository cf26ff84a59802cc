/*
 * Kitchen id plus the visitor's location as one combined coordinate string.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class PublicCustomerKitchenVisitDto
    {
        public Guid KitchenId { get; set; }
        public string LatitudeLongitude { get; set; }
    }
}
