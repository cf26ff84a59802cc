namespace Solvono.DataObject.DTOs.Order
{
    public class UpdateOrderStatusDto
    {
        public DateTime CookingTime { get; set; }
        public string DeliveredImage { get; set; }
        public Guid Id { get; set; }
        public string reason { get; set; }
        public int status { get; set; }
    }
}
