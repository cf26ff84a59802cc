namespace Solvono.DataObject.DTOs.Kitchen
{
    public class RefundDto
    {
        public Guid KitchenId { get; set; }
    }
}
