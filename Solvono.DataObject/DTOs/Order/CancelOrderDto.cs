/*
 * Names the order to cancel and the reason given.
 */
namespace Solvono.DataObject.DTOs.Order
{
    public class CancelOrderDto
    {
        public Guid OrderId { get; set; }
        public string CancelReason { get; set; }
    }
}
