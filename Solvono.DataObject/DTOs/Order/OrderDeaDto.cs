/*
 * Requests an order of one deal, with an optional address id, a delivery mode and instructions.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDeaDto
    {
        public Guid DealId { get; set; }
        public Guid? CustomerAddressId { get; set; }
        public GlobalEnums.OrderDeliverBy DeliverBy { get; set; }
        public string SpecialInstructions { get; set; }
    }
}
