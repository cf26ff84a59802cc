namespace Solvono.DataObject.DTOs.SuperAdmin.Promotion
{
    public class PromotionDto
    {
        public Guid KitchenId { get; set; }
    }
}
