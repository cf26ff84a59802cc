/*
 * Names an order and the delivery mode to set on it.
 */
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.DataObject.DTOs.Order
{
    public class OrderDeliverByDto
    {
        public OrderDeliverBy OrderDeliverBy { get; set; }
        public Guid OrderId { get; set; }
    }
}
