namespace Solvono.DataObject.DTOs.Rider
{
    public class CompleteRiderOrderDto
    {
        public string DeliveredImage { get; set; }
        public Guid OrderId { get; set; }
    }
}
