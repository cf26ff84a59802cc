namespace Solvono.DataObject.DTOs.SuperAdmin.Promotion
{
    public class UpdatePromotionDto
    {
        public Guid Id { get; set; }
        public string status { get; set; }
    }
}
