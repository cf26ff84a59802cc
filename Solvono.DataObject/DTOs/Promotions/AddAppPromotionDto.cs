namespace Solvono.DataObject.DTOs.Promotions
{
    public class AddAppPromotionDto
    {
        public int Discount { get; set; }
        public bool Is_Percentage { get; set; }
    }
}
