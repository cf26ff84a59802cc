/*
 * An order Id with a reason text and an integer RquestTime value.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class CreateOrderTimeRequestDto
    {
        public Guid OrderId { get; set; }
        public string Reason { get; set; }
        public int RquestTime { get; set; }
    }
}
