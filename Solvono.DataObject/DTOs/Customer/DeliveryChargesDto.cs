/*
 * Kitchen id and customer address id for a delivery charges request.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class DeliveryChargesDto
    {
        public Guid KitchenId { get; set; }
        public Guid CustomerAddressId { get; set; }
    }
}
